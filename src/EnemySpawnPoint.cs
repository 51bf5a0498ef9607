/*
 * Spawns one trigger's enemies onto a spline path, in one of these modes: all at once, one per
 * spacing as a lead point advances at Speed, a scripted list of waves and gaps, or a single worm.
 * Go applies the optional delay and GoPrivate picks the mode; the coroutines step once per fixed
 * update while IsActive and Stage.CanUpdate. EnemyDeathCount holds one remaining count per wave,
 * indexed by each enemy's SpawnID. EnemyDestroyed decrements that count to report a cleared wave.
 * Stop ends spawning and, for all-at-once groups or worms, removes what was spawned.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class EnemySpawnPoint : EnemySpawnTriggerBase
{
    public EnemySplinePath SplinePath;
    public bool SpawnAllAtOnce;
    public RouteConnected RouteConnected;
    public List<EnemySpawnPointEvent> SpawnEventList;
    /// <summary>
    /// Sets how many passes are made through SpawnEventList; 0 repeats until the point is stopped.
    /// </summary>
    public int LoopEventListTotal;
    public float PathStartDistance;

    public bool DamageOffOnSpawn;
    public float DamageOffDuration;

    /// <summary>
    /// Index of the event-list wave being spawned. It becomes each enemy's SpawnID and thus its
    /// index into EnemyDeathCount.
    /// </summary>
    int WaveCurrent { get; set; }

    List<int> EnemyDeathCount { get; set; }

    public EnemyWormBase SpawnedWorm { get; set; }

    public List<FlyingEnemy> SpawnList { get; set; }


    public void Go(RunnerStage runnerStage)
    {
        IsActive = true;
        RunnerStage = runnerStage;

        if (CanSpawn(runnerStage))
        {
            if (Mathf.Approximately(0, TimeDelay))
                GoPrivate();
            else
                StartCoroutine(RoutineGoDelay());
        }
    }

    IEnumerator RoutineGoDelay()
    {
        yield return new WaitForSeconds(TimeDelay);

        // Checked after the delay so a Stop during the wait cancels spawning.
        if (IsActive)
            GoPrivate();
    }

    void GoPrivate()
    {
        EnemyDeathCount = new List<int>();

        // A worm prefab sets IsWorm and skips creating SpawnList, and SpawnEnemy then builds the
        // worm.
        if (EnemyObj != null && EnemyObj.GetComponent<EnemyWormBase>())
            IsWorm = true;
        else
            SpawnList = new List<FlyingEnemy>();

        // A total of 1 spawns a lone enemy at distance 0, with circular direction 1. Other totals
        // use the group modes, and a nonpositive total in continuous mode has no limit.
        if (SpawnTotal != 1)
        {
            if (SpawnAllAtOnce && SpawnTotal > 0)
            {
                EnemyDeathCount.Add(SpawnTotal);
                SpawnAll();
            }
            else
            {
                if (SpawnEventList != null && SpawnEventList.Count > 0)
                {
                    StartCoroutine(RoutineGoEventList());
                }
                else
                {
                    EnemyDeathCount.Add(SpawnTotal);
                    StartCoroutine(RoutineGoContinuous());
                }
            }
        }
        else
        {
            EnemyDeathCount.Add(SpawnTotal);
            SpawnEnemy(0.0f, 0f, 1);
        }
    }

    public void Stop()
    {
        if (!IsWorm)
        {
            IsActive = false;

            // Only all-at-once groups are removed; enemies from the other modes stay on the path.
            if (SpawnAllAtOnce)
                RemoveAll();
        }
        else
        {
            if (SpawnedWorm != null && SpawnedWorm.IsAlive)
                SpawnedWorm.RemoveInstantly();
        }
    }

    void SpawnAll()
    {
        float distanceAlongPath = PathStartDistance;
        // spacing.x is the gap between enemies. For example, start 2 with spacing 3 gives five
        // enemies at 2, 5, 8, 11 and 14. This mode counts once toward WaveTotal for the whole
        // group.
        Vector2 spacing = GetDistanceSpacing;

        if (ContributeToWaveTotal)
            RunnerStage.CurrentGameData.WaveTotal++;

        for (int count = 0; count < SpawnTotal; count++)
        {
            SpawnEnemy(distanceAlongPath, RunnerStage.GetEnemySideOffset, RunnerStage.GetEnemyCircularMotionDir);
            distanceAlongPath += spacing.x;
        }
    }

    IEnumerator RoutineGoContinuous()
    {
        Vector2 spacing = GetDistanceSpacing;
        // Starting one spacing ahead spawns the first enemy on the first update. The overshoot
        // past each threshold is kept as the start distance, so spawns stay evenly spaced. For
        // example, speed 4 and spacing 2 gives one every 0.5 s.
        float leadDistanceAlongPath = spacing.x;
        int spawnCount = 0;
        bool reachedSpawnedLimit = false;

        while (IsActive && !reachedSpawnedLimit)
        {
            if (Stage.CanUpdate)
            {
                leadDistanceAlongPath += Speed * Time.deltaTime;

                if (leadDistanceAlongPath >= spacing.x)
                {
                    leadDistanceAlongPath -= spacing.x;

                    SpawnEnemy(leadDistanceAlongPath, RunnerStage.GetEnemySideOffset, RunnerStage.GetEnemyCircularMotionDir);

                    spawnCount++;

                    if (SpawnTotal > 0 && spawnCount == SpawnTotal)
                        reachedSpawnedLimit = true;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    IEnumerator RoutineGoEventList()
    {
        // Each wave's counter is seeded with that wave's own count. With waves of 3 and 5, the
        // counters start at 3 and 5.
        EnemyDeathCount.Add(SpawnEventList[0].SpawnTotal);

        bool isFinished = false;
        Vector2 enemySpacing = GetDistanceSpacing;
        // Only the first wave adds PathStartDistance. Later waves reset the lead to one spacing
        // and start near 0.
        float leadDistanceAlongPath = enemySpacing.x + PathStartDistance;
        float gapDistance = 0f;
        int eventSlot = 0;
        EnemySpawnPointEvent currentEvent = SpawnEventList[eventSlot];
        int spawnCount = 0;
        int loopCount = 0;

        while (IsActive && !isFinished)
        {
            if (Stage.CanUpdate)
            {
                bool isCurrentEventFinished = false;

                switch (currentEvent.EventType)
                {
                    case EnemySpawnPointEventType.SpawnWave:

                        leadDistanceAlongPath += Speed * Time.deltaTime;

                        if (leadDistanceAlongPath >= enemySpacing.x)
                        {
                            leadDistanceAlongPath -= enemySpacing.x;

                            SpawnEnemy(leadDistanceAlongPath, RunnerStage.GetEnemySideOffset, RunnerStage.GetEnemyCircularMotionDir, WaveCurrent);

                            spawnCount++;

                            if (spawnCount == currentEvent.SpawnTotal)
                                isCurrentEventFinished = true;
                        }

                        break;

                    case EnemySpawnPointEventType.Space:

                        gapDistance += Speed * Time.deltaTime;

                        // A Space event spawns nothing. It ends after GapSize of travel, for
                        // example 2 s for gap 6 at speed 3.
                        if (gapDistance >= currentEvent.GapSize)
                            isCurrentEventFinished = true;

                        break;
                }

                if (isCurrentEventFinished)
                {
                    spawnCount = 0;
                    leadDistanceAlongPath = enemySpacing.x;
                    gapDistance = 0f;
                    eventSlot++;

                    // With LoopEventListTotal 2, the list runs twice and then finishes.
                    if (eventSlot < SpawnEventList.Count)
                        currentEvent = SpawnEventList[eventSlot];
                    else
                    {
                        loopCount++;

                        if (LoopEventListTotal == 0 || loopCount < LoopEventListTotal)
                        {
                            eventSlot = 0;
                            currentEvent = SpawnEventList[eventSlot];
                        }
                        else
                            isFinished = true;
                    }

                    if (!isFinished)
                    {
                        // Every following event gets a new wave index and count entry, including
                        // Space events, so EnemyDeathCount stays aligned with WaveCurrent.
                        WaveCurrent++;
                        EnemyDeathCount.Add(currentEvent.SpawnTotal);
                    }
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        IsActive = false;
        // Reset so a later Go indexes from the first entry, while GoPrivate rebuilds the counts.
        WaveCurrent = 0;
    }

    void SpawnEnemy(float distanceAlongPath, float sideOffset, int circularMotionDir, int spawnID = 0)
    {
        if (!IsWorm)
        {
            FlyingEnemy spawnedEnemy = null;

            if (EnemyPool != null)
            {
                var spawnedEnemyControl = RunnerStage.ObjectPool.EnemyPoolDictionary[EnemyPool.EnemyType].PullEnemy(true);

                // A null pull spawns nothing.
                if (spawnedEnemyControl != null)
                    spawnedEnemy = spawnedEnemyControl.GetComponent<FlyingEnemy>();
            }
            else
            {
                spawnedEnemy = Instantiate(EnemyObj, RunnerStage.EnemyHolder.transform).GetComponent<FlyingEnemy>();
                spawnedEnemy.SpawnID = spawnID;

                spawnedEnemy.EnemyControl.InitiateEnemyControl(RunnerStage);
            }

            if (spawnedEnemy != null)
            {
                bool canFire =GetCanFire;

                spawnedEnemy.SetupSplineMovement(SplinePath, RouteConnected, Speed, sideOffset * RadialSpacing, distanceAlongPath, false, circularMotionDir, CircularMotionMultiplier, canFire);
                spawnedEnemy.SpawnID = spawnID;
                spawnedEnemy.EnemySpawnPoint = this;

                if (!DropsBloodMetal)
                    spawnedEnemy.BloodMetalValueCurrent = 0;

                // The death callback is attached only when SpawnTotal is positive, so unlimited
                // spawns never complete a wave.
                if (SpawnTotal > 0)
                    spawnedEnemy.EntityDeathFunction = new EntityFunction(EnemyDestroyed);

                // RemoveAll uses this list.
                SpawnList.Add(spawnedEnemy);
            }
        }
        else
        {
            SpawnedWorm = Instantiate(EnemyObj, RunnerStage.EnemyHolder.transform).GetComponent<EnemyWormBase>();

            SpawnedWorm.EnemyControl.InitiateEnemyControl(RunnerStage);

            if (!DropsBloodMetal)
                SpawnedWorm.BloodMetalValueCurrent = 0;

            SpawnedWorm.SetSpeed(Speed);
            // The worm starts at PathStartDistance; the distance argument is not used.
            SpawnedWorm.SetupSegments(SplinePath, PathStartDistance);

            if(DamageOffOnSpawn)
                SpawnedWorm.StartDamageOffTime(DamageOffDuration);
        }
    }

    void RemoveAll()
    {
        if (SpawnList != null)
        {
            // The loop relies on each RemoveInstantly call taking that enemy out of SpawnList.
            while (SpawnList.Count > 0)
                SpawnList[0].RemoveInstantly();

            SpawnList = null;
        }
    }

    void EnemyDestroyed(Entity entity)
    {
        if (ContributeToWaveTotal)
        {
            EnemyDeathCount[entity.SpawnID]--;

            // For example, a wave of 3 reports cleared on its third death.
            if (EnemyDeathCount[entity.SpawnID] == 0)
                entity.RunnerStage.EnemyWaveDestroyed(entity);
        }
    }
}
