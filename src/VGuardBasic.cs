/*
 * A VGuard with two attacks: an aerial volley and a grounded missile loop. The volley fires a
 * plasma bolt from each of the two turrets 0.2 s apart, stops each turret's charge-up, restores
 * the speed multiplier and then marks the guard as not attacking. The grounded loop runs while the
 * guard is alive and grounded and launches a missile cluster each time the shared shot timer's
 * value drops, as it does when the timer wraps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class VGuardBasic : VGuard
{
    [SerializeField] private Transform MissileTurret;
    
    [SerializeField] private ParticleSystem LaunchMissilesPTFX;

    protected override IEnumerator RoutineAerialFireVolley()
    {
        Transform[] turretArray = { Turret, Turret2 };

        // The direction is computed once, so both bolts fly parallel.
        Vector3 fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
        
        for (int i = 0; i <2; i++)
        {           
            if (IsAlive)
            {
                // A bolt is fired only while in view, but the charge-up effect stops either way.
                if (InHitView)
                {
                    Vector3 presetPosition = RunnerStage.GetFlattenedZPosition(turretArray[i].transform.position, PersonalForward);
                    
                    RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardPlasmaBolt, presetPosition, fireDir, PersonalForward, turretArray[i].transform, AttackerType.Enemy, ProjectileSpeed, true);                 
                }

                ChargeUpArray[i].Stop();
            }

            yield return new WaitForSeconds(0.2f);
        }
        
        if (IsAlive)
        {
            FFM.ChangeSpeedMultiplier(1f, 0.5f);
            yield return new WaitForSeconds(0.3f);         

            if (IsAlive)
            {
                AttackStatus = VGuardAttackStatus.NotAttacking;
            }
        }
    }

    protected override void StartGroundedFire()
    {
        StartCoroutine(RoutineGroundedFire());
    }

    private IEnumerator RoutineGroundedFire()
    {
        // Starting 0.1 below the current value stops the first frame from looking like a drop; a
        // fire happens only when a later reading falls below the previous one, such as 0.98 then
        // 0.02.
        float counter = ShotTimer.GetCounterFromOffset(ShotTimerOffset) - 0.1f;
        
        while (IsAlive && IsGrounded)
        {
            if (Stage.CanUpdate)
            {
                float newCounter = ShotTimer.GetCounterFromOffset(ShotTimerOffset);

                if (newCounter < counter)
                {
                    // The missile is skipped without line of sight within 18 units, and the next
                    // drop is awaited.
                    if (EnemyControl.HasLineOfSightToTarget(CentralPoint, 18f))
                    {
                        LaunchMissilesPTFX.Play();
                        
                        RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardMissileCluster,
                            RunnerStage.GetFlattenedZPosition(MissileTurret.transform.position, PersonalForward),
                            RunnerStage.GetFlattenedZDir(MissileTurret.transform.forward, PersonalForward),
                            PersonalForward, MissileTurret, AttackerType.Enemy, speed: 1f);
                    }
                }

                // The previous reading updates only on frames where the stage can update, so
                // paused frames register no drop.
                counter = newCounter;
            }

            yield return null;
        }
    }
}
