/*
 * An elite VGuard that flies in from its spawn token and plays a jelly effect. The fly-in moves
 * toward a destination at a speed that swings between 0.85 and 1.15 of the token's base value.
 * Over the last 8 units it slows and eases toward the destination's rotation, and then it starts
 * normal flight. Its aerial volley fires two plasma bolts and then runs a frame-by-frame state
 * machine: it turns toward the target, charges for 0.65 s, launches a missile cluster and ends the
 * attack 0.25 s later. The pulsator follows the active view, as in VGuardJellied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class VGuardJelliedElite : VGuard
{
    [SerializeField] private Transform MissileTurret;

    [SerializeField] private ChargeUpFX MissileChargeUp;

    [SerializeField] private ParticleSystem LaunchMissilesPTFX;
    
    [SerializeField] private PulsatorModule PulsatorModule;

    [SerializeField] private ParticleSystem JellyPTFX;
   
    /// <summary>
    /// Spline path speed is a fixed 8 instead of a value taken from FFM.
    /// </summary>
    protected override bool UseFFMToDetermineSplinePathSpeed => false;
    protected override float SplinePathSpeed => 8f;
    
    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);

        // The missile charge-up effect is initiated with the stage here, before any volley plays
        // it.
        MissileChargeUp.BaseInitiate(runnerStage);
        
        PulsatorModule.Stop();
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        JellyPTFX.Play();
    }

    protected override void RunSpecialSpawn()
    {
        IsVisible = true;

        IsSplinePathSpawning = true;

        PlayAnim(Constants.AnimationStates.Fly, 0f);

        // The terrain collider is off for the whole fly-in and is switched back on once the guard
        // arrives alive.
        FFM.EnableTerrainCollider(false);
        
        StartCoroutine(RoutineFlyInFollow());
    }

    private IEnumerator RoutineFlyInFollow()
    {
        Position3D = EnemyToken.transform.position;

        // A negative z scale on the destination flips the starting rotation 180° about up.
        if (EnemyToken.FlyInDestination.transform.localScale.z < 0f)
        {
            Rotation = EnemyToken.transform.rotation * Quaternion.AngleAxis(180f, Vector3.up);
        }
        else
        {
            Rotation = EnemyToken.transform.rotation;
        }
        
        Quaternion rotStart = Rotation;

        float speedBase = EnemyToken.SpecialF;
        
        float speed = speedBase;
        
        float speedMultMin = 0.85f;
        
        float speedMultMax = 1.15f;

        float speedMult = speedMultMin;

        float speedMultChangeDuration = 1.5f;

        int speedMultDir = 1;
        
        // The ping-pong phase starts at the token's offset, so guards that fly in together surge
        // out of step; it sweeps 0 to 1 and back over 1.5 s each way, so a phase of 0.5 gives a
        // multiplier of 1.0.
        float speedMultTime = EnemyToken.UniversalTimerOffset;

        float slowDownPeriod = 8f;

        Vector3 destination = EnemyToken.FlyInDestination.transform.position;

        // Equals 0.125, turning a distance inside 8 units into a 0 to 1 fraction.
        float progressMultiplier = 1f / slowDownPeriod;
        
        float timeZeroToOne = 0f;
        
        while (IsAlive && timeZeroToOne < 1f)
        {
            if (Stage.CanUpdate)
            {
                if (speedMultDir == 1)
                {
                    speedMultTime = Mathf.MoveTowards(speedMultTime, 1f,  Time.deltaTime / speedMultChangeDuration);

                    if (Mathf.Approximately(speedMultTime, 1f))
                    {
                        speedMultDir = -1;
                    }
                }
                else
                {
                    speedMultTime = Mathf.MoveTowards(speedMultTime, 0f,  Time.deltaTime / speedMultChangeDuration);

                    if (Mathf.Approximately(speedMultTime, 0f))
                    {
                        speedMultDir = 1;
                    }
                }

                speedMult = Mathf.Lerp(speedMultMin, speedMultMax, speedMultTime);
                
                Position3D = Vector3.MoveTowards(Position3D, destination, speed * speedMult * Time.deltaTime);
                
                float distance = Vector3.Distance(Position3D, destination);

                // Easing starts only within 8 units; at distance 4, progress is 0.5, speed halves
                // but never drops below 2, and the rotation is eased halfway.
                if (distance < slowDownPeriod)
                {
                    float progress = distance * progressMultiplier;

                    speed = Mathf.Clamp(speedBase * progress, 2f, float.PositiveInfinity);

                    // The loop ends only when progress reaches 0, which means the guard is at the
                    // destination; the minimum speed of 2 ensures it gets there.
                    timeZeroToOne = 1f - progress;
                    
                    float easeValue = Calculations.GetEaseValue(timeZeroToOne, EaseType.EaseInOutSine);

                    Rotation = Quaternion.Slerp(rotStart, EnemyToken.FlyInDestination.transform.rotation, easeValue);
                }

                // The rigidbody is moved once per physics step, matching the fixed-update yield
                // below.
                RB.MovePosition(Position3D);

                RB.MoveRotation(Rotation);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive)
        {
            IsSplinePathSpawning = false;

            FFM.EnableTerrainCollider(true);

            StartFlight(VGuardEntryMode.Normal);
        }
    }

    protected override IEnumerator RoutineAerialFireVolley()
    {
        Transform[] turretArray = { Turret, Turret2 };

        Vector3 fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
        
        Vector3 presetPosition = Vector3.zero;
        
        for (int i = 0; i < 2; i++)
        {           
            if (IsAlive)
            {
                if (InHitView)
                {
                    presetPosition = RunnerStage.GetFlattenedZPosition(turretArray[i].transform.position, PersonalForward);
                    
                    RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardPlasmaBolt, presetPosition, fireDir, PersonalForward, turretArray[i].transform, AttackerType.Enemy, ProjectileSpeed, true);                 
                }

                ChargeUpArray[i].Stop();
            }

            yield return new WaitForSeconds(0.2f);
        }

        float timer = 0f;
        
        int state = 0;

        if (IsAlive)
        {
            // The states are 0 turn toward the target, 1 wait for the turn, 2 aim and charge, 3
            // brief recovery and 4 exit.
            while (IsAlive && state < 4)
            {
                // On frames when the stage cannot update, no state advances and no timer grows.
                if (Stage.CanUpdate)
                {
                    switch (state)
                    {
                        case 0:
                            // A positive x gap means the target lies on the negative side, so a
                            // guard facing +1 turns to -1; a guard already facing the right way
                            // skips the turn.
                            if (AxisPosition.x - EnemyControl.TargetAxisPosition.x > 0f)
                            {
                                if (FacingDir == 1)
                                {
                                    TurnModule.Turn(-1, TurnDuration);
                                }
                            }
                            else
                            { 
                                if (FacingDir == -1)
                                {
                                    TurnModule.Turn(1, TurnDuration);
                                }
                            }                        
                       
                            state++;
                            break;
                        case 1:
                            if (TurnModule.IsTurning)
                            {
                                // do nothing
                            }
                            else
                            {
                                MissileChargeUp.Play();
                                
                                state++;
                            }
                            break;
                        case 2:
                            // Keeps tracking the target during the 0.65 s charge, so the missile
                            // direction is read from the final aim.
                            UpdateRotAngleToTarget();
                            
                            timer += Time.deltaTime;
                            
                            if (timer >= 0.65f)
                            {
                                MissileChargeUp.Stop();
                               
                                LaunchMissilesPTFX.Play();

                                fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);

                                presetPosition = RunnerStage.GetFlattenedZPosition(MissileTurret.transform.position, PersonalForward);
                                
                                RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardMissileCluster, presetPosition, fireDir, 
                                    PersonalForward, MissileTurret, AttackerType.Enemy);
                                
                                FFM.ChangeSpeedMultiplier(1f, 0.5f);
                                
                                state++;
                                
                                timer = 0f;
                            }
                            break;
                        case 3:
                            timer += Time.deltaTime;

                            if (timer >= 0.25f)
                            {
                                // The attack ends while alive; if the guard dies, the loop exits
                                // and the status is left as it was.
                                AttackStatus = VGuardAttackStatus.NotAttacking;

                                state++;
                                
                                timer = 0f;
                            }
                            break;
                    }
                }
                
                yield return null;
            }
        }
    }
    
    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (inView)
        {
            PulsatorModule.Go();
        }
        else
        {
            PulsatorModule.Stop();
        }
    }
    
    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();
        
        // Stops the jelly and charge-up effects, so neither is left running on a pooled object.
        JellyPTFX.Stop();
        
        MissileChargeUp.Stop();
    }
}
