/*
 * Runs a single-axis turret on the mounted-turret timer whose pivot turns about local X at up to
 * 90 degrees per second. Each Fire sends one temple cannonball flattened onto the play plane.
 */
using UnityEngine;

public class TempleTurret : SingleAxisTurret
{
    protected override void GetShotTimerOffset()
    {
        ShotTimer = CurrentGameData.MountedTurretTimer;
        base.GetShotTimerOffset();
    }

    protected override void UpdateTurretAngle()
    {
        TurretAngle = Mathf.MoveTowards(TurretAngle, TurretAngleTarget, 90f * Time.deltaTime);
        // An angle of 0 gives a pivot pitch of -90 degrees; for example, 20 gives -110.
        PivotTrans.transform.localEulerAngles = new Vector3(-90f - TurretAngle, 0f, 0f);
    }

    protected override void Fire()
    {
        Vector3 projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
        Vector3 projectileDir = RunnerStage.GetFlattenedZDir(TurretDir, PersonalForward);

        RunnerStage.FirePooledProjectile(PooledProjectileType.TempleCannonball, projectileForward, projectileDir, PersonalForward,
            Turret, AttackerType.Enemy, ProjectileSpeed, playFireSound: true, damageMultiplier: 1f);
    }
}
