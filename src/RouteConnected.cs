using UnityEngine;

/// <summary>
/// Placement data for an object positioned along a RouteSpline. It holds no behaviour of its own.
/// </summary>
public class RouteConnected : MonoBehaviour
{
    public Area Area;
    public RouteSpline RouteSpline;
    public float DistanceAlongRoute;
    public RouteTraveller RouteTraveller;
    public float OffsetZ;
    public float SwivelAngle;
    public bool SetToRouteY;

    // Only used if a custom surface angle is required, otherwise is set from Route node when connection to a route (either halfway or completely revealed)
    public float SurfaceAngle;
    public float SurfaceOffsetY;

    // Only used by moving Backgrounds and not surface objects
    public float BackgroundAngle;

    // Active Entity's may have a custom angle that is static, so avoid this being called on those particular entity's
    public bool AutoAdjustSurfaceAngle = true;
    public bool SetRotationWhenConnectingToRoute = true;
}
