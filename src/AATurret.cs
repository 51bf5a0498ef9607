/*
 * Runs a turret that, when charging up, takes a laser sight from the projectile pool and aims it
 * from the turret. When the base class fires, the sight is released and a coroutine shoots up to
 * four pooled shots 0.13 s apart. Between shots the pivot turns toward its target angle at a
 * capped rate. On death it releases the sight, swaps in the destroyed base mesh and hides the
 * second mesh renderer before the base death logic runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AATurret : SingleAxisTurret
{
    [SerializeField]
    private MeshFilter BaseMesh = null;

    [SerializeField]
    private Mesh DestroyedBaseMesh = null;

    private YieldInstruction VolleyYield { get; set; }

    private LaserBeam AimingLaser { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // The wait object is built once here and reused by every volley, so the 0.13 s spacing
        // between shots is fixed at initiate.
        VolleyYield = new WaitForSeconds(0.13f);
    }

    /// <summary>
    /// An empty override, so none of the base class's logic for this step runs for this turret.
    /// </summary>
    protected override void GetShotTimerOffset()
    {
    }

    protected override void UpdateTurretAngle()
    {
        // Turns at most 90 degrees per second toward the target; at 60 fps that is 1.5 degrees per
        // frame.
        TurretAngle = Mathf.MoveTowards(TurretAngle, TurretAngleTarget, 90f * Time.deltaTime);
        PivotTrans.transform.localEulerAngles = new Vector3(-90f - TurretAngle, 0f, 0f);
    }

    public override void ChargeUpAndFire()
    {
        base.ChargeUpAndFire();

        // A new sight is pulled only when none is held, so repeated charge-ups keep the same beam.
        if (AimingLaser == null)
        {
            AimingLaser = RunnerStage.ObjectPool.ProjectilePoolDictionary[PooledProjectileType.LaserSight].PullLaser();
        }

        if (AimingLaser != null)
        {
            AimingLaser.Fire(Turret.transform, 1f, true, false, 0f);
        }
    }

    protected override void Fire()
    {
        base.Fire();

        if (IsAlive)
        {
            if (AimingLaser != null)
            {
                AimingLaser.Stop();
                // Clearing the reference lets the next ChargeUpAndFire pull a fresh sight from the
                // pool.
                AimingLaser = null;
            }

            StartCoroutine(RoutineFireVolley());
        }
    }

    private IEnumerator RoutineFireVolley()
    {
        // A pass that fails the alive and in-view check also skips the wait, so the remaining
        // passes finish at once without firing.
        for (int i = 0; i < 4; i++)
        {
            if (IsAlive && InActiveView)
            {
                Vector3 projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                Vector3 projectileDir = RunnerStage.GetFlattenedZDir(TurretDir, PersonalForward);
                RunnerStage.FirePooledProjectile(PooledProjectileType.AATurretShot, projectileForward, projectileDir, PersonalForward,
                    Turret, AttackerType.Enemy, ProjectileSpeed, playFireSound: true, damageMultiplier: 1f);

                yield return VolleyYield;
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        if (AimingLaser != null)
        {
            AimingLaser.Stop();
            AimingLaser = null;
        }

        BaseMesh.mesh = DestroyedBaseMesh;
        MeshFX.MeshList[1].Renderer.enabled = false;

        base.RunDeathAction(damageData);
    }
	
}
