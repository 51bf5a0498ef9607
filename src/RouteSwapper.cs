/*
 * Relinks a route chain once. The base route's current next route is deactivated and replaced by
 * NewNextRoute, which is activated and linked back. RouteAfter, if set, now points back to
 * NewNextRoute, and the base route's Area refreshes its event nodes.
 */
using UnityEngine;

public class RouteSwapper : MonoBehaviour
{
    [SerializeField]
    private RouteSpline BaseRouteSpline;
    [SerializeField]
    private RouteSpline NewNextRoute;
    [SerializeField]
    private RouteSpline RouteAfter;

    private bool RoutesHaveBeenSwapped { get; set; }

    public void SwapRoutes()
    {
        if (!RoutesHaveBeenSwapped)
        {
            // BaseRouteSpline must already have a NextRoute.
            BaseRouteSpline.NextRoute.IsActive = false;
            BaseRouteSpline.NextRoute = NewNextRoute;
            NewNextRoute.IsActive = true;

            NewNextRoute.PreviousRoute = BaseRouteSpline;

            if (RouteAfter != null)
            {
                RouteAfter.PreviousRoute = NewNextRoute;
            }

            BaseRouteSpline.Area.UpdateEventNodes();

            RoutesHaveBeenSwapped = true;
        }
    }
}
