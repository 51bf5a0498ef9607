/*
 * Holds one camera keyframe on a route point: speed, depth, field of view, position offset, roll,
 * route and view angles, and screen and movement extents. RouteSpline.CalculatePath stamps Node,
 * applies the type presets through the Set methods, copies groups whose Change flag is off from
 * the previous camera node, and blends every value between consecutive keyframes.
 */
using UnityEngine;

public class RouteSplineCameraNode : MonoBehaviour
{
    // This node's position in the spline array/hierarchy 
    public int Node;

    // Speed
    public bool ChangeSpeed;
    /// <summary>
    /// ChangeSpeed and the other Change flags, when false, make CalculatePath copy their group from
    /// the previous camera node, overriding any preset.
    /// </summary>
    public CamSpeedType SpeedType;
    public float Speed = 5f;

    // Depth
    public bool ChangeDepth;
    public CamDepthType DepthType;
    public float DepthZ;

    // FOV
    public bool ChangeFov;
    public CamFovType FovType;
    public float Fov;

    // Camera position offset
    public bool ChangePositionOffset;
    public float PositionOffsetX;
    public float PositionOffsetY;

    // Roll angle
    public bool ChangeRollAngle;
    public float RollAngleOffset;

    // Route angle
    public bool UseIndependentRouteAngle;
    public float RouteAngleX;
    public float RouteAngleY;
    public float RouteAngleZ;

    // View angle
    public bool ChangeViewAngle;
    /// <summary>
    /// When set, the view angle offsets are applied in world space without the route's yaw and
    /// roll, from this node until the next camera node.
    /// </summary>
    public bool UseIndependentViewAngle;
    public float ViewAngleOffsetX;
    public float ViewAngleOffsetY;
    public float ViewAngleOffsetZ;

    // Screen size
    public bool ChangeScreenSize;
    [Range(-10, 30)]
    public float ScreenExtensionUpper;
    [Range(-10, 30)]
    public float ScreenExtensionLower;
    [Range(-10, 30)]
    public float ScreenExtensionPercentUpper;
    [Range(-10, 30)]
    public float ScreenExtensionPercentLower;
    [Range(-10, 30)]
    public float ScreenExtensionForward;
    [Range(-10, 30)]
    public float ScreenExtensionBackward;
    [Range(-10, 30)]
    public float ScreenExtensionPercentForward;
    [Range(-10, 30)]
    public float ScreenExtensionPercentBackward;

    // Movement size
    public bool ChangeMovementArea;
    [Range(-10, 20)]
    public float MovementAreaExtensionUpper;
    [Range(-10, 20)]
    public float MovementAreaExtensionLower;
    [Range(-10, 20)]
    public float MovementAreaExtensionForward;
    [Range(-10, 20)]
    public float MovementAreaExtensionBackward;

    /// <summary>
    /// Applied before inheritance in CalculatePath, so the preset survives only where ChangeDepth
    /// is on or no camera node precedes this one.
    /// </summary>
    public void SetCamDepth()
    {
        DepthZ = GetCamDepth();
    }

    public void SetCamSpeed()
    {
        Speed = GetCamSpeed();
    }

    public void SetCamFov()
    {
        Fov = GetCamFov();
    }

    /// <summary>
    /// Vector forms that CalculatePath uses to blend between camera nodes.
    /// </summary>
    public Vector3 RouteAngle
    {
        get
        {
            return new Vector3(RouteAngleX, RouteAngleY, RouteAngleZ);
        }
    }

    public Vector3 ViewAngleOffset
    {
        get
        {
            return new Vector3(ViewAngleOffsetX, ViewAngleOffsetY, ViewAngleOffsetZ);
        }
    }

    public Vector2 PositionOffset
    {
        get
        {
            return new Vector2(PositionOffsetX, PositionOffsetY);
        }
    }

    /// <summary>
    /// Presets exist for Default, Far and Close; any other type returns DepthZ unchanged, keeping a
    /// value typed in the inspector.
    /// </summary>
    private float GetCamDepth()
    {
        switch (DepthType)
        {
            case CamDepthType.Default:
                return 15f;
            case CamDepthType.Far:
                return 20f;
            case CamDepthType.Close:
                return 6.5f;
            default:
                return DepthZ;
        }
    }

    /// <summary>
    /// Only Default has a preset (40); any other type keeps Fov.
    /// </summary>
    private float GetCamFov()
    {
        switch (FovType)
        {
            case CamFovType.Default:
                return 40f;
            default:
                return Fov;
        }
    }

    /// <summary>
    /// Any type without a preset returns Speed unchanged.
    /// </summary>
    private float GetCamSpeed()
    {
        switch (SpeedType)
        {
            case CamSpeedType.DefaultSlow:
                return 2f;
            case CamSpeedType.DefaultFast:
                return 17f;
            case CamSpeedType.EscapeVelocity:
                return 21f;
            case CamSpeedType.SlightlyFaster:
                return 3f;
            case CamSpeedType.TowerRise:
                return 1.2f;
            case CamSpeedType.TurbineRise:
                return 1f;
            default:
                return Speed;
        }
    }
}
