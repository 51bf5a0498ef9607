/*
 * Runs a single-axis turret whose pivot eases about local Z toward its target angle with
 * SmoothDamp. Each Fire sends one pooled plasma orb flattened onto the play plane along the
 * turret's forward and plays its own fire sound. The shot timer comes from game data.
 */
using UnityEngine;

public class MaggotTurret : SingleAxisTurret
{
    private float TurretAngleVelRef = 0f;

    private const float AngleChangeTime = 0.35f;

    [SerializeField]
    private SoundData FireSound = null;

    protected override void GetShotTimerOffset()
    {
        // The timer is assigned before the base call so that the base offset logic works on this
        // value.
        ShotTimer = CurrentGameData.MaggotTurretTimer;
        base.GetShotTimerOffset();
    }

    protected override void UpdateTurretAngle()
    {
        // TurretAngleVelRef carries the damping velocity from frame to frame, and AngleChangeTime
        // is roughly how long the turn takes to settle.
        TurretAngle = Mathf.SmoothDamp(TurretAngle, TurretAngleTarget, ref TurretAngleVelRef, AngleChangeTime);
        PivotTrans.transform.localEulerAngles = new Vector3(0f, 0f, -TurretAngle);
    }

    protected override void Fire()
    {
        Vector3 projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
        Vector3 projectileDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward, PersonalForward);

        RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, projectileForward, projectileDir, PersonalForward,
            transform, AttackerType.Enemy, ProjectileSpeed, playFireSound: true, damageMultiplier: 1f);

        SoundPlayer.PlaySound(FireSound, transform.position);
    }

    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();
        // Zeroed so that a reused pooled instance does not start turning with leftover velocity.
        TurretAngleVelRef = 0f;
    }
}
