/*
 * Attacks with a tracking beam. The turret charges for 0.5 seconds, then fires a pooled MinerBeam
 * for one second while swinging toward the target at a difficulty-based rate, and finally hands
 * control back through ReachedFlightDestinationFunction if alive. The pulsator module is stopped
 * on pooled setup and on death, and started again when restored from the pool.
 */
using System.Collections;
using UnityEngine;

public class MiningDrone : DroneBase
{
    [SerializeField]
    private PulsatorModule PulsatorModule;

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        PulsatorModule.Stop();
    }

    public override void Spawn(SpawnType spawnType)
    {
        
    }

    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
        PulsatorModule.Go();
    }

    protected override void StartAttack()
    {
        StartCoroutine(RoutineFireBeam());
    }

    private IEnumerator RoutineFireBeam()
    {
        float aimAngle = GetAngleToTarget;
        float attackAngle = aimAngle;
        float turretOffset = 0.3f;

        Turret.transform.rotation = GetTurretAttackRotation(attackAngle);
        Turret.transform.localPosition = Vector3.zero;
        Turret.transform.position += (Turret.transform.forward * turretOffset);

        ChargeUp.Play();

        float turretChargeUp = 0.5f;
        float chargeUpCounter = 0.0f;

        while (IsAlive && chargeUpCounter < turretChargeUp)
        {
            // Charge time advances only while the stage can update, so a paused stage holds the
            // charge.
            if (Stage.CanUpdate)
            {
                chargeUpCounter += Time.deltaTime;
            }

            yield return null;
        }

        if (IsAlive)
        {
            ChargeUp.Stop();

            float attackTimer = 0.0f;
            float duration = 1.0f;
            float turnAngleDuration = 0.0f;

            // This sets the smoothing time for the beam's turn; a lower value turns faster. Hard
            // (1.2 s) follows the target much more tightly than Easy (3.8 s).
            switch (CurrentGameData.DifficultyLevel)
            {
                case DifficultyType.Easy:
                    turnAngleDuration = 3.8f;
                    break;

                case DifficultyType.Normal:
                    turnAngleDuration = 2.2f;
                    break;

                case DifficultyType.Hard:
                    turnAngleDuration = 1.2f;
                    break;
            }

            float turnAngleVelRef = 0.0f;

            LaserBeam minerBeam = ProjectilePoolDictionary[PooledProjectileType.MinerBeam].PullLaser();

            if (minerBeam != null)
            {
                minerBeam.Fire(Turret.transform, 1.0f, true, false, 0.0f);
            }

            // The sweep ends after one second of stage time or on death. If the pool had no beam,
            // it ends at once.
            while (IsAlive && attackTimer < 1.0f && minerBeam != null)
            {
                aimAngle = GetAngleToTarget;
                // SmoothDampAngle eases the beam angle toward the current target angle the shorter
                // way round. It keeps its velocity in turnAngleVelRef across frames.
                attackAngle = Mathf.SmoothDampAngle(attackAngle, aimAngle, ref turnAngleVelRef, turnAngleDuration);

                Turret.transform.rotation = GetTurretAttackRotation(attackAngle);
                // The turret is re-placed every frame: reset to its local origin, then moved 0.3
                // units along its new forward.
                Turret.transform.localPosition = Vector3.zero;
                Turret.transform.position += (Turret.transform.forward * turretOffset);

                if (Stage.CanUpdate)
                {
                    // With duration 1, the timer rises by deltaTime on each updating frame and
                    // stops exactly at 1.
                    attackTimer = Mathf.MoveTowards(attackTimer, 1.0f, Time.deltaTime / duration);
                }

                yield return null;
            }

            if (minerBeam != null)
            {
                minerBeam.Stop();
            }
        }

        if (IsAlive)
        {
            ReachedFlightDestinationFunction(false);
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        PulsatorModule.Stop();
    }
}
