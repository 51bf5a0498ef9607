/*
 * Fires a three-shot spread from a single-axis turret, with IsTutorial choosing the projectile
 * type and the shared shot timer. Because GetShotTimerOffset assigns ShotTimer, pooled instances
 * fire on TurretBase's stage-timer routine.
 */
using UnityEngine;

public class TutorialTurret : SingleAxisTurret
{
    [SerializeField] SoundData FireSound;

    [SerializeField] bool IsTutorial;

    Collider[] IgnoreCollisionArray { get; set; }

    float[] ShotAngleOffsetArray { get; set; }

    PooledProjectileType PooledProjectileType { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (IsTutorial)
        {
            PooledProjectileType = PooledProjectileType.PlasmaOrb;
        }
        else
        {
            PooledProjectileType = PooledProjectileType.GreenPlasmaShot;
        }

        // Shots ignore the turret's first hit collider so that they do not hit the turret itself.
        IgnoreCollisionArray = new Collider[1] { HitColliders[0].Collider };

        // Spread offsets in degrees: the centre shot, then 13 to either side.
        ShotAngleOffsetArray = new float[3] { 0f, -13f, 13f };
    }

    protected override void GetShotTimerOffset()
    {
        if (IsTutorial)
        {
            ShotTimer = CurrentGameData.TutorialTurretTimer;
        }
        else
        {
            ShotTimer = CurrentGameData.StoneTurretTimer;
        }

		base.GetShotTimerOffset ();
    }

    protected override void UpdateTurretAngle()
    {
        TurretAngle = Mathf.MoveTowards(TurretAngle, TurretAngleTarget, 90f * Time.deltaTime);
        // The pivot turns at 90 degrees per second; e.g. a TurretAngle of 30 sets the pivot's x
        // rotation to -120.
        PivotTrans.transform.localEulerAngles = new Vector3(-90f - TurretAngle, 0f, 0f);
    }

    protected override void Fire()
    {
        base.Fire();

        Vector3 turretPoint = RunnerStage.GetFlattenedZPosition(TurretPoint, transform.forward);
        Vector3 dir = RunnerStage.GetFlattenedZDir(TurretDir, transform.forward);

        SoundPlayer.PlaySound(FireSound, transform.position);

        // Fire 3 shots in different dirs

        for (int i = 0; i < ShotAngleOffsetArray.Length; i++)
        {
            // Each shot rotates the flattened direction about MainRouteForward by its offset.
            Vector3 shotDir = Quaternion.AngleAxis(ShotAngleOffsetArray[i], MainRouteForward) * dir;
            RunnerStage.FirePooledProjectile(PooledProjectileType, turretPoint, shotDir, MainRouteForward, Turret, AttackerType.Enemy, ProjectileSpeed, false, IgnoreCollisionArray);
        }
    }
}
