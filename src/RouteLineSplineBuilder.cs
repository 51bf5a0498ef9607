/*
 * Route builder with a single Length setting, default 10.
 */
using UnityEngine;

public class RouteLineSplineBuilder : RouteSplineBuilder
{
    public float Length = 10.0f;

    public override void Build()
    {
        
    }
}
