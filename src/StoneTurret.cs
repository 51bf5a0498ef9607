/*
 * Runs a mounted turret that fires stone cannonballs as a Neutral attacker, skipping collision
 * with its own first hit collider. Tokens with no Z offset count as aligned with the player, and
 * their shots are flattened onto the play plane. Other turrets keep a full 3D shot path and resize
 * their active view for their depth.
 */
using UnityEngine;

public class StoneTurret : MountedTurret
{
    private bool IsAlignedWithPlayer { get; set; }

    private Collider[] IgnoreCollisionArray { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        // Built before base.Initiate so that the array exists before any base logic runs.
        IgnoreCollisionArray = new Collider[] { HitColliders[0].Collider };

        base.Initiate(runnerStage);

        // Approximately also treats very small offsets as zero.
        if (Mathf.Approximately(EnemyToken.OffsetZ, 0f))
        {
            IsAlignedWithPlayer = true;
        }
        else
        {
            UpdateActiveViewSizeFromDepthZ(EnemyToken.OffsetZ);
        }
    }

    protected override void GetShotTimerOffset()
    {
        ShotTimer = CurrentGameData.StoneTurretTimer;
        base.GetShotTimerOffset();
    }

    protected override void Fire()
    {
        Vector3 projectileForward = TurretPoint;
        Vector3 projectileDir = TurretDir;
        
        if (IsAlignedWithPlayer)
        {
            projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, transform.forward);
            projectileDir = RunnerStage.GetFlattenedZDir(TurretDir, transform.forward);
        }

        RunnerStage.FirePooledProjectile(PooledProjectileType.StoneCannonball, projectileForward, projectileDir, transform.forward,
            Turret, AttackerType.Neutral, ProjectileSpeed, playFireSound: true, ignoreColliderArray: IgnoreCollisionArray, damageMultiplier: 1f);
    }
}
