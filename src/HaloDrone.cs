/*
 * Attacks with lightning: it aims the turret, charges for 1.1 seconds while a targeting bolt
 * plays, strikes, waits 0.5 seconds, then hands control back through
 * ReachedFlightDestinationFunction if still alive.
 */
using System.Collections;
using UnityEngine;

public class HaloDrone : DroneBase
{
    protected override float TargetDestinationOffsetMinX { get { return 6.5f; } }
    protected override float TargetDestinationOffsetMaxX { get { return 9.5f; } }
    protected override float TargetDestinationOffsetMinY { get { return -3.0f; } }
    protected override float TargetDestinationOffsetMaxY { get { return 3.0f; } }

    protected override void StartAttack()
    {
        StartCoroutine(RoutineFireBeam());
    }

    private IEnumerator RoutineFireBeam()
    {
        int state = 0;
        float timer = 0.0f;
        float aimAngle = GetAngleToTarget;
        float turretOffset = 0.2f;

        Turret.transform.rotation = GetTurretAttackRotation(aimAngle);
        Turret.transform.localPosition = Vector3.zero;
        // The turret is reset to its local origin, then pushed 0.2 units along its aimed forward.
        Turret.transform.position += (Turret.transform.forward * turretOffset);

        ChargeUp.Play();

        LightningStrike lightning = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.HaloDroneLightning].PullLightningStrike();

        if (lightning != null)
        {
            lightning.SetupSplines(Turret, PersonalForward);
            lightning.FireTargetingLightning(true);
        }
        else
        {
            // If the pool has no lightning, the state loop is skipped and the drone goes straight
            // to the end steps.
            state = 2;
        }

        while (IsAlive && state < 2)
        {
            timer += Time.deltaTime;

            switch (state)
            {
                case 0:
                    if (timer >= 1.1f)
                    {
                        lightning.FireStrikeLightning(true, false, 0.0f);
                        // Clearing the reference means the cleanup below stops only a bolt that
                        // never struck, such as when the drone dies during charge-up.
                        lightning = null;
                        ChargeUp.Stop();
                        timer = 0.0f;
                        state++;
                    }
                    break;
                case 1:

                    if (timer >= 0.5f)
                    {
                        timer = 0.0f;
                        state++;
                    }
                    break;
            }

            yield return null;
        }

        if (lightning != null)
        {
            lightning.Stop();
        }

        ChargeUp.Stop();

        if (IsAlive)
        {
            ReachedFlightDestinationFunction(false);
        }
    }
}
