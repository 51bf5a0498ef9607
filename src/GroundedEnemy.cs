/*
 * Base for enemies placed on a route. Initiate sets the collision shape, moves the token's route
 * traveller to its stored distance, copies the route axes, and places the body at the token's
 * transform. A negative local z scale on the token flips the enemy to face left. While in active
 * view, the enemy is kept in RunnerStage.GroundedEnemiesInView. It is removed from that list when
 * it leaves view or is unregistered. Every axis update refreshes its x extent.
 */
using UnityEngine;

public class GroundedEnemy : Character
{
    protected Vector3 Forward { get; set; }

    protected Vector3 Up { get; set; }

    public override Vector3 PersonalRight { get; set; }

    protected Quaternion FacingRightRot { get; set; }

    public float AxisRadiusPlus { get; set; }
    public float AxisRadiusMinus { get; set; }
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        SetupCollisionShape();

        EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);

        // The traveller must be positioned before RouteData is read for the axes below.
        EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);

        Up = EnemyToken.RouteTraveller.RouteData.UpDir;
        PersonalRight = EnemyToken.RouteTraveller.RouteData.RightDir;
        Forward = EnemyToken.RouteTraveller.RouteData.ForwardDir;

        transform.position = EnemyToken.transform.position;
        transform.rotation = EnemyToken.transform.rotation;

        FacingRightRot = GetFacingRightRot;

        Position3D = EnemyToken.transform.position;

        // A mirrored token (scale z < 0) sets FacingDir −1 and turns the body 180° about up on top
        // of the facing-right rotation.
        if (EnemyToken.transform.localScale.z < 0)
        {
            FacingDir = -1;
            SwivelAngle = 180;
            transform.rotation = FacingRightRot * Quaternion.AngleAxis(SwivelAngle, Vector3.up);
        }

        SwivelAngleTarget = SwivelAngle;

        UpdateAxisPosition(PersonalRight, MainRouteUp);
    }

    /// <summary>
    /// Subclasses can supply another base rotation. By default it is the token's own rotation.
    /// </summary>
    protected virtual Quaternion GetFacingRightRot
    {
        get { return EnemyToken.transform.rotation; }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        if (inView)
        {
            RunnerStage.GroundedEnemiesInView.Add(this);
        }
        else
        {
            RunnerStage.GroundedEnemiesInView.Remove(this);
        }
    }

    public override void UpdateAxisPosition(Vector3 right, Vector3 up)
    {
        base.UpdateAxisPosition(right, up);

        // This is the x extent on the axis. For example, x 10 with radius 0.5 gives 10.5 and 9.5.
        AxisRadiusPlus = AxisPosition.x + CollisionRadius;
        AxisRadiusMinus = AxisPosition.x - CollisionRadius;
    }
    
    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        // The membership check lets unregistering run whether or not the enemy was in view.
        if (RunnerStage.GroundedEnemiesInView.Contains(this))
        {
            RunnerStage.GroundedEnemiesInView.Remove(this);
        }
    }
}
