/*
 * Callback type that receives the previous and new RouteSpline plus an instant flag.
 */
using UnityEngine;

public delegate void RoutePreviousAndNewFunction(RouteSpline previousRoute, RouteSpline newRoute, bool instant);
