/*
 * Edit-mode route builder holding circle parameters: radius, ellipse scale, degree span, angle
 * offset and optional separate end radius and ellipse.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RouteCircleSplineBuilder : RouteSplineBuilder
{
    public float Radius = 1.0f;
    public Vector2 Elipse = new Vector2(1.0f, 1.0f);
    public float Degrees = 360.0f;
    public bool FullCircle = true;
    public float AngleOffset = 0.0f;

    public bool UsesDifferentEndRadius = false;
    public float EndRadius = 1.0f;

    public bool UsesDifferentEndElipse = false;
    public Vector2 EndElipse = new Vector2(1.0f, 1.0f);

    public override void Build()
    {
        
    }
}
