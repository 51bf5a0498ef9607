/*
 * A champion VGuard that registers itself on the stage while alive and clears that link when
 * unregistered. Its aerial attack fires one shot from the midpoint of its two turrets and shakes
 * the camera. A dark champion then slows, waits RotDuration and fires a burst of missile clusters
 * that alternate between two missile turrets. Both kinds end by restoring speed, waiting and
 * marking the guard as not attacking. A champion spawned as such reports its defeat on death and
 * destroys its barricade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class VGuardChampion : VGuard
{  
    [SerializeField] private Transform[] MissileTurretArray;

    [SerializeField] private ParticleSystem LaunchMissilesPTFX;

    [SerializeField] private bool IsDarkChampion;
    
    public bool WasSpawnedAsChampion { get; set; }
    protected override float EntranceSoundChance => 1f;
    protected override float SurfaceOffset => 0.975f;
    protected override float TargetDistanceMinX => 6.5f;
    protected override float TargetDistanceMaxX => 8.5f;
    
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (IsAlive)
        {
            // The stage reference is set only if the guard is still alive after base initiation.
            runnerStage.VGuardChampion = this;
        }
    }

    protected override IEnumerator RoutineAerialFireVolley()
    {
        Transform[] turretArray = { Turret, Turret2 };

        // Lerp at 0.5 takes the point halfway between the two turrets.
        Vector3 presetPosition = RunnerStage.GetFlattenedZPosition(Vector3.Lerp(turretArray[0].transform.position, turretArray[1].transform.position, 0.5f),
            PersonalForward); 
        Vector3 fireDir = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);

        if (IsAlive)
        {
            foreach (ChargeUpFX charge in ChargeUpArray)
            {
                charge.Stop();
            }

            RunnerStage.ShakeCamera(0.125f, 0.2f);
            
            RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardChampionShot, presetPosition, fireDir, PersonalForward, transform, AttackerType.Enemy, 
                speed: 1f, damageMultiplier: 1f);
        }

        // State 0 waits for RotDuration, state 1 fires missiles and state 2 ends the loop.
        int state = 0;
        float timer = 0f;

        int missileTotal = 3;

        int missileAlternator = 0;

        // Easy difficulty fires two missiles instead of three.
        if (CurrentGameData.DifficultyLevel == DifficultyType.Easy)
        {
            missileTotal = 2;
        }

        float missileInterval = 0.215f;

        // A dark champion waits 0.15 s at the end instead of 0.5 s, which makes up for its extra
        // missile phase.
        float waitTime = 0.5f;

        if (IsDarkChampion)
        {
            waitTime = 0.15f;
        }

        if(IsDarkChampion && IsAlive)
        {
            FFM.ChangeSpeedMultiplier(0.55f, 0.5f);
            
            // This loop advances every frame, with no Stage.CanUpdate check.
            while (IsAlive && state < 2)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if(timer >= RotDuration)
                        {
                            timer = 10f; // blank counter to start missile fire immediately
                            
                            state++;
                        }
                        break;
                    case 1:
                        if(timer >= missileInterval)
                        {
                            Transform turretTrans = MissileTurretArray[missileAlternator];

                            Vector3 flatDir = RunnerStage.GetFlattenedZDir(turretTrans.forward, PersonalForward);   

                            Vector3 flatPosition = RunnerStage.GetFlattenedZPosition(turretTrans.position, PersonalForward);

                            RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardMissileCluster, flatPosition, flatDir, PersonalForward, 
                                turretTrans, AttackerType.Enemy, speed: 0f);

                            // The alternator toggles between 0 and 1, so three missiles use
                            // turrets 0, 1, 0 and Easy uses 0, 1; only the first two array entries
                            // are ever used.
                            missileAlternator++;

                            if (missileAlternator == 2)
                            {
                                missileAlternator = 0;
                            }

                            missileTotal--;

                            // After the immediate first shot, later missiles leave 0.215 s apart.
                            timer = 0f;

                            if(missileTotal == 0)
                            {
                                state++;
                            }
                        }
                        break;
                }

                yield return null;
            }
        }        
        
        // Speed is restored even if the guard died, but the attack status resets only while alive.
        FFM.ChangeSpeedMultiplier(1f, 0.5f);
        yield return new WaitForSeconds(waitTime);
        
        if (IsAlive)
        {
            AttackStatus = VGuardAttackStatus.NotAttacking;
        }
    }

    public override void UnregisterEnemy()
    {
        // The link is cleared only if it still points here, so another champion registered later
        // is kept.
        if (RunnerStage.VGuardChampion == this)
        {
            RunnerStage.VGuardChampion = null;
        }
        
        base.UnregisterEnemy();
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (WasSpawnedAsChampion)
        {
            RunnerStage.ChampionDefeated(CentralPoint);
            
            Destroy(Barricade.gameObject);
        }
    }
}
