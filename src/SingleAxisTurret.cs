/*
 * Provides the shared base for turrets with one pivot. UpdateAim turns the lead-adjusted direction
 * to the target axis, corrected by RotationOffset, into a clamped target angle. UpdateNonFixed
 * calls UpdateTurretAngle only while in active view, and each subclass decides how the angle moves
 * and how PivotTrans shows it. Non-pooled turrets take their position and route frame from their
 * token at initiate.
 */
using UnityEngine;

public class SingleAxisTurret : TurretBase
{
    [SerializeField]
    protected Transform PivotTrans = null;

    protected float TurretAngle { get; set; }

    protected float TurretAngleTarget { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (!IsPooled)
        {
            UpdatePositionFromToken();
        }

        // Snaps the pivot to its target so that the turret does not visibly swing on its first
        // frame.
        ForceTurretToAimPoint();
    }

    protected override void SetDefaultAimPoint()
    {
        TurretAngleTarget = RestingAngle;
    }

    protected override void ForceTurretToAimPoint()
    {
        TurretAngle = TurretAngleTarget;
        UpdateTurretAngle();
    }

    protected override void UpdatePositionFromToken()
    {
        base.UpdatePositionFromToken();

        transform.position = EnemyToken.transform.position;
        transform.rotation = EnemyToken.transform.rotation;

        // Read after the transform is moved, so CentralPoint reflects the token's position.
        Position3D = CentralPoint;

        // The traveller is placed at the token's distance along the route so that the RouteData
        // read below matches where the turret stands.
        EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);
        EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);

        PersonalForward = EnemyToken.RouteTraveller.RouteData.ForwardDir;

        UpdateAxisPosition(EnemyToken.RouteTraveller.RouteData.RightDir, EnemyToken.RouteTraveller.RouteData.UpDir);

        float offsetAngle = Quaternion.Angle(EnemyToken.transform.rotation, EnemyToken.RouteTraveller.RouteData.Rotation);
        // Example: a 30 degree gap between the token and route rotations plus a swivel of 10 gives
        // a -40 degree rotation about Z, applied to every aim direction.
        RotationOffset = Quaternion.AngleAxis(-offsetAngle - EnemyToken.SwivelAngle, Vector3.forward);
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (InActiveView)
        {
            UpdateTurretAngle();
        }
    }

    protected virtual void UpdateTurretAngle()
    {

    }

    public override void UpdateAim()
    {
        if (CanAim)
        {
            float distanceToTarget = EnemyControl.DistanceToTargetAxis;
            Vector3 axisOffset = RunnerStage.GetAxisOffsetBasedOnProjectileSpeed(ProjectileSpeed, distanceToTarget);

            Vector3 aimOriginAndOffset = EnemyControl.TargetAxisPosition + axisOffset;

            Vector2 aimDir = RotationOffset * Calculations.GetDirBetween2Vectors(AxisPosition, aimOriginAndOffset);

            // Aiming only runs while CanAim is set; otherwise the last target angle stays in
            // place.
            TurretAngleTarget = Mathf.Clamp(Calculations.GetAngle(aimDir), AimLowerLimit, AimUpperLimit);
        }
    }
}
