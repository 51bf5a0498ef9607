/*
 * Edit-mode route builder holding figure-of-eight settings: fullness limited to 0–2, radii, degree
 * span and an axis flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RouteFigureOfEightSplineBuilder : RouteSplineBuilder
{
    [Range(0.0f, 2.0f)]
    public float FigureOfEightFullness = 2.0f;
    public Vector2 Radius = new Vector2(10.0f, 10.0f);
    public float Degrees = 360.0f;
    public bool FullCircle = true;

    public bool ReverseAxis = false;

    public override void Build()
    {
        
    }
}
