/*
 * A mounted turret variant that rests aiming 10 units along its own up axis and shows a pooled
 * laser sight while aiming is enabled. It fires by running its own beam for 1.3 s. On defeat it
 * stops and removes that beam and reports a champion defeat at the item drop point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MountedTurretChampion : MountedTurret
{
    [SerializeField]
    private GameObject BeamObj = null;

    private LaserBeam AimingLaser { get; set; }

    private LaserBeam LaserBeam { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // Each turret gets its own beam, instantiated rather than taken from a pool and registered
        // as a Neutral attacker.
        LaserBeam = Instantiate(BeamObj).GetComponent<LaserBeam>();
        LaserBeam.Initiate(runnerStage, AttackerType.Neutral);
    }

    protected override void SetDefaultAimPoint()
    {
        AimPoint = Position3D + transform.up * 10f;
    }

    protected override void AimingEnabled(bool com)
    {
        if (com)
        {
            AimingLaser = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, 1f, true, false, 0f);
        }
        else
        {
            // Expects an earlier call with true; AimingLaser is not null-checked here.
            AimingLaser.Stop();
            AimingLaser = null;
        }
    }

    protected override void Fire()
    {
        StartCoroutine(RoutineFire());
    }

    private IEnumerator RoutineFire()
    {
        float duration = 1.3f;
        float timer = 0f;

        LaserBeam.Fire(Turret, 1f, true, false, 0f);

        while (timer < 1f && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // The timer reaches 1 after 1.3 s of updating frames, and frames where the stage
                // cannot update do not count.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
            }

            yield return null;
        }

        // A beam that finished normally is stopped; if the turret died mid-beam, the beam is
        // removed instead.
        if (IsAlive)
        {
            LaserBeam.Stop();
        }
        else
        {
            LaserBeam.Remove();
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (LaserBeam != null)
        {
            LaserBeam.StopAndDisconnect();
            LaserBeam.Remove();
        }

        RunnerStage.ChampionDefeated(ItemDropPointTrans.transform.position);
    }
}
