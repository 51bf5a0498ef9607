/*
 * A champion spider that is always allowed to fire, drives a list of tentacles and tells the stage
 * when it first appears, is killed while held in reserve, or is defeated. Every frame it advances
 * two shared motion timers and passes them to each tentacle, so all tentacles weave and pulsate in
 * step. Instead of one blade, an attack launches a spark from each live tentacle 0.3 s apart and
 * re-arms 2 s later. The champion is destroyed rather than returned to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpiderChampion : Spider
{
    [SerializeField] private List<SpiderTentacle> TentacleList;

    /// <summary>
    /// The period at which both tentacle timers wrap, and also the re-arm delay after a volley.
    /// </summary>
    private const float MotionTimeLimit = 2f;
   
    public float TentacleWeaveTime { get; set; }

    public float TentaclePulsateTime { get; set; }

    private bool IsInReserve { get; set; }

    protected override float FireDistanceToPlayerMin => 10f;

    public override void Initiate(RunnerStage runnerStage)
    {
        // If the champion is unregistered before it is ever seen, UnregisterEnemy clears this flag
        // and reports ReservedChampionKilled instead.
        IsInReserve = true;
        
        base.Initiate(runnerStage);
    }

    public override void SpiderSetup(SpiderGenerator spiderGenerator, SplinePath splinePath, Transform planarTrans, float speed, 
        bool canFire, float distanceAlongPath)
    {
        // Overrides the caller's choice so the champion can always attack.
        canFire = true;
        
        base.SpiderSetup(spiderGenerator, splinePath, planarTrans, speed, canFire, distanceAlongPath);

        foreach (SpiderTentacle tentacle in TentacleList)
        {
            tentacle.Initiate(RunnerStage);
        }
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();

        // checking for isInReserve is a clever way to make sure this only happens one time in the game
        if (IsInReserve)
        {
            IsInReserve = false;
            
            RunnerStage.ReservedChampionAppeared();
        }
    }    

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        
        // Wrapping by subtraction keeps the remainder; 1.99 plus 0.02 gives 2.01, which becomes
        // 0.01.
        TentacleWeaveTime += Time.deltaTime * 1f;

        if (TentacleWeaveTime >= MotionTimeLimit)
        {
            TentacleWeaveTime -= MotionTimeLimit;
        }

        TentaclePulsateTime += Time.deltaTime * 1f;

        if (TentaclePulsateTime >= MotionTimeLimit)
        {
            TentaclePulsateTime -= MotionTimeLimit;
        }

        foreach (var tentacle in TentacleList)
        {
            tentacle.SetManualMotionTimes(TentacleWeaveTime, TentaclePulsateTime);
            
            tentacle.UpdateNonFixed();
        }
    }

    protected override void FireBlade(float distanceToPlayer)
    {
        // StartCoroutine runs RoutineFire up to its first yield at once, so HasFired is already
        // true before the next UpdateFixed check.
        StartCoroutine(RoutineFire());
    }

    private IEnumerator RoutineFire()
    {
        HasFired = true;
        
        YieldInstruction fireInterval = new WaitForSeconds(0.3f);
        
        foreach (SpiderTentacle tentacle in TentacleList)
        {
            // Dead tentacles are skipped, but each one still costs the 0.3 s wait; four tentacles
            // take about 1.2 s before the 2 s re-arm.
            if (IsAlive && tentacle.IsAlive)
            {
                tentacle.LaunchSpark();
            }

            yield return fireInterval;
        }

        // If the champion dies mid-volley, HasFired stays true and no further volley starts.
        if (IsAlive)
        {
            yield return new WaitForSeconds(MotionTimeLimit);
            
            HasFired = false;
        }
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        // Stops the walking branch of UpdateFixed, which ends movement and firing.
        MovementType = SpiderMovementType.Death;

        if (IsInReserve)
        {
            IsInReserve = false;
            
            RunnerStage.ReservedChampionKilled();
        }
        
        foreach (SpiderTentacle tentacle in TentacleList)
        {
            if (tentacle.IsAlive)
            {
                tentacle.UnregisterEnemy();
            }
        }
    }

    protected override void RemoveSpiderInstantly()
    {
        Destroy(gameObject);
    }

    protected override void SpiderDeath()
    {
        // Skips the base death step, so no death sound and no pool return; the object is destroyed
        // 3 s after its live tentacles are killed.
        RunnerStage.ChampionDefeated(CentralPoint);
		
        foreach (SpiderTentacle tentacle in TentacleList)
        {
            if (tentacle.IsAlive)
            {
                tentacle.Kill();
            }
        }

        Destroy(gameObject, 3f);
    }    
}
