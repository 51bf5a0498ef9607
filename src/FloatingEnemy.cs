/*
 * A base enemy hovers around BasePosition with a small elliptical bob in the route's right/up
 * plane. Initiate draws a random phase and, given an EnemyToken, places the enemy at the token's
 * route position and orientation. Each fixed update in active view advances the bob and moves the
 * rigidbody. Subclasses overriding UpdatePosition move BasePosition and reuse
 * CircularPositionOffset.
 */
using UnityEngine;

public class FloatingEnemy : Character
{
    [SerializeField]
    protected float CircularMotionSpeed = 140f;

    [SerializeField]
    protected float CircularMotionRadius = 0.2f;

    /// <summary>
    /// Vertical scale of the ellipse; 1 makes the bob a circle of CircularMotionRadius.
    /// </summary>
    [SerializeField]
    protected float CircularMotionElipseY = 1f;

    Vector2 CircularMotionElipse { get; set; }
    float CircularMotionAngle { get; set; }

    protected Vector3 BasePosition { get; set; }

    protected Vector3 PlanarRight { get; set; }
    protected Vector3 PlanarUp { get; set; }
    protected Vector3 PlanarForward { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        CircularMotionAngle = Random.Range(0f, 360f);
        CircularMotionElipse = new Vector2(1f, CircularMotionElipseY);

        if (EnemyToken)
        {
            EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);
            EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);

            BasePosition = EnemyToken.transform.position;
            Rotation = EnemyToken.transform.rotation;
            SetPlanarDirectionsFromRouteData(EnemyToken.RouteTraveller.RouteData);

            SetPosition3D(BasePosition);

            // A negative z scale on the token turns the enemy 180° about PlanarUp.
            if (EnemyToken.transform.localScale.z < 0f)
                 Rotation = Rotation * Quaternion.AngleAxis(180f, PlanarUp);
        }

        UpdatePosition(1f);
    }

    protected void SetPlanarDirectionsFromRouteData(RouteData routeData)
    {
        PlanarUp = routeData.UpDir;
        PlanarRight = routeData.RightDir;
        PlanarForward = routeData.ForwardDir;
    }

    public override void UpdateFixed()
    {
        if (InActiveView)
        {
            UpdateCircularMotion();
            UpdatePosition();
        }
    }

    void UpdateCircularMotion()
    {
        // At 140°/s one loop takes about 2.6 s, and the angle wraps within [0, 360).
        CircularMotionAngle += 1f * CircularMotionSpeed * Time.deltaTime;

        if (CircularMotionAngle >= 360f)
            CircularMotionAngle -= 360f;
        else if (CircularMotionAngle < 0f)
            CircularMotionAngle += 360f;
    }

    protected Vector3 CircularPositionOffset
    {
        get
        {
            Vector3 offset = Calculations.GetPointAroundOval(CircularMotionRadius, CircularMotionAngle, CircularMotionElipse);
            return PlanarRight * offset.x + PlanarUp * offset.y;
        }
    }

    public override void SetPosition3D(Vector3 pos)
    {
        base.SetPosition3D(pos);

        BasePosition = pos;
        // Interpolation is cleared around the teleport so the rigidbody jumps instead of blending
        // from its previous spot.
        RB.interpolation = RigidbodyInterpolation.None;
        transform.position = pos;
        SetConstraintsFromRightDir(MainRouteRight, false);
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public override void UpdatePosition(float velocityMultiplier = 1)
    {
        RB.MovePosition(BasePosition + CircularPositionOffset);
    }
}
