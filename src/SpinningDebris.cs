/*
 * Debris that stays dormant until it enters active view (ViewRadius is its Radius). On entering,
 * it spins about the route's forward direction at its own point and can be given a velocity. On
 * leaving, its collider turns off, its spin stops and its body sleeps.
 */
using UnityEngine;

public class SpinningDebris : RouteDependant
{
    [SerializeField] private Rigidbody RB;

    [SerializeField] private float SpinSpeed;
    [SerializeField] private float MovementAngle;
    [SerializeField] private float MovementSpeed;
    [SerializeField] private float Radius = 5f;

    [SerializeField] private Collider Collider;

    protected override float ViewRadius { get { return Radius; } }

    public override void Initiate( RunnerStage runnerStage )
    {
        base.Initiate( runnerStage );

        // The collider stays off until the debris enters active view.
        Collider.gameObject.SetActive( false );
    }

    protected override void SetInActiveView( bool inActiveView )
    {
        if ( inActiveView )
        {
            // The route traveller is set up and moved to this debris's distance along the route,
            // so ForwardDir is the route direction at its own point.
            RouteConnected.RouteTraveller.Initiate( RouteConnected.RouteSpline );
            RouteConnected.RouteTraveller.UpdateRoutePosition( RouteConnected.DistanceAlongRoute );
            Vector3 dir = RouteConnected.RouteTraveller.RouteData.ForwardDir;
            RB.angularVelocity = dir * SpinSpeed;
            Collider.gameObject.SetActive( true );

            if ( MovementSpeed > 0 )
            {
                // A velocity is set only when MovementSpeed is positive; its value comes from the
                // direction returned for MovementAngle.
                RB.velocity = Calculations.ConvertAngleToDirection( MovementAngle );
            }
        }
        else
        {
            Collider.gameObject.SetActive( false );
            RB.angularVelocity = Vector3.zero;
            RB.Sleep();
        }
    }
}
