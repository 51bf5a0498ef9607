/*
 * Spawns a line or formation of flying enemies that follow a spline, either a path prefab placed
 * at the entry point or a path driven by a SplineEnemyLeader. Triggers can be chained: one with a
 * PreviousSpawnTrigger waits until that trigger has finished spawning, then until an extra
 * distance has scrolled by, with HasFinishedSpawning and TotalSpawnDistance as the shared handoff.
 * Each spawned enemy is placed a set distance along the path behind the first, counted in
 * EnemyCount, and reports its death back through EnemyDestroyed. A ready champion replaces the
 * whole wave.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySplineSpawnTrigger : EnemySpawnTriggerBase
{
    /// <summary>
    /// The trigger this one waits for; its TotalSpawnDistance and Speed set the delay.
    /// </summary>
    public EnemySplineSpawnTrigger PreviousSpawnTrigger;
    [Range(-1, 1)]
    public float ScreenEntryY;
    [Range(-1, 1)]
    public float ScreenEntryX = 1;
    public bool UseFormation;
    public Vector3 SplineScale = new Vector3(1, 1, 1);

    public GameObject SplinePathObj;
    /// <summary>
    /// Signs of the path's X and Y scale, also passed to GetSpawnArray.
    /// </summary>
    public Vector2Int FlipDir = new Vector2Int(-1, 1);
    public float SplinePathAngle;
    public float DistanceAfterPreviousTrigger;
    public bool HasFinishedSpawning { get; set; }

    public float TotalSpawnDistance { get; set; }

    #region TRIGGER

    public override void Trigger(RunnerStage runnerStage)
    {
        if (CanSpawn(runnerStage))
        {
            HasPlayedEntranceSound = false;

            RunnerStage = runnerStage;

            SetupFireStep(runnerStage);

            // Chained or distance-delayed triggers go through the delay coroutine; all others
            // spawn at once.
            if (PreviousSpawnTrigger != null || DistanceAfterPreviousTrigger > 0)
            {
                StartCoroutine(RoutineSpawnEnemyDelay());
            }
            else
            {
                SpawnEnemiesOrChampion();
            }
        }
    }

    IEnumerator RoutineSpawnEnemyDelay()
    {
        int state = 0;
        float distance = 0;
        float speed = 0;

        // Without a previous trigger, the wait is just DistanceAfterPreviousTrigger, and since
        // speed stays zero, only the camera speed uses it up.
        if (PreviousSpawnTrigger == null)
        {
            distance = DistanceAfterPreviousTrigger;
            state = 1;
        }

        while (state < 2)
        {
            // Counting pauses while the stage cannot update.
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:

                        if (PreviousSpawnTrigger.HasFinishedSpawning)
                        {
                            // Example: previous TotalSpawnDistance 6, DistanceAfterPreviousTrigger
                            // 2, previous Speed 7 and camera speed 3 give 8 units used up at 10
                            // per second, about 0.8 seconds.
                            distance = PreviousSpawnTrigger.TotalSpawnDistance + DistanceAfterPreviousTrigger;
                            speed = PreviousSpawnTrigger.Speed;
                            state++;
                        }


                        break;
                    case 1:
                        distance -= (speed + RunnerStage.CamSpeedFinal) * Time.deltaTime;

                        if (distance < 0)
                        {
                            state++;
                        }
                        break;
                }


            }

            yield return null;
        }

        SpawnEnemiesOrChampion();
    }

    protected override void SpawnEnemiesOrChampion()
    {
        if (TimeForChampion)
        {
            // The champion appears 3 units right of the entry X scaled by 9.5, always facing -1.
            // HasFinishedSpawning is set so that triggers chained after this one can continue.
            Vector3 spawnPos = RunnerStage.RoutePosition + RunnerStage.MainRouteData.RightDir * (ScreenEntryX * 9.5f + 3f) + RunnerStage.MainRouteData.UpDir * ScreenEntryY * 5.34375f;
            SpawnChampion(spawnPos, -1);
            HasFinishedSpawning = true;
        }
        else
        {
            SpawnEnemies();
        }
    }

    void SpawnEnemies()
    {
        PlayWaveEntrySound();

        Vector2 distanceSpacing = GetDistanceSpacing;

        // OverallOffset.x is added to the horizontal scale factor, not to the position, so it
        // widens or narrows the range that ScreenEntryX maps onto.
        Vector3 spawnOrigin = RunnerStage.RoutePosition + RunnerStage.MainRouteData.RightDir * ScreenEntryX * (9.5f + OverallOffset.x) + RunnerStage.MainRouteData.UpDir * (RunnerStage.GetScreenPosY(ScreenEntryY) + OverallOffset.y);

        SplineEnemyLeader leader = null;
        EnemySplinePath splinePath = null;

        float distanceAlongPath = 0;

        if (SplinePathObj != null && !UseFormation)
        {
            // The path is turned 270 degrees about Y in front of the route's rotation, then rolled
            // by SplinePathAngle about the route's forward direction. Its scale takes X from
            // SplineScale.z and Z from SplineScale.x, signed by FlipDir, and CalculatePath runs
            // only after the transform is final.
            Quaternion rotation = Quaternion.Euler(0, 270, 0) * RunnerStage.MainRouteData.Rotation;
            splinePath = Instantiate(SplinePathObj, spawnOrigin, rotation).GetComponent<EnemySplinePath>();
            splinePath.transform.Rotate(RunnerStage.MainRouteData.ForwardDir, SplinePathAngle, Space.World);
            splinePath.transform.localScale = new Vector3(FlipDir.x * SplineScale.z, FlipDir.y * SplineScale.y, SplineScale.x);
            splinePath.CalculatePath();
        }
        else
        {
            leader = new GameObject("SplineEnemyLeader").AddComponent<SplineEnemyLeader>();
            // The leader's path starts at SpawnTotal spacings plus 0.1, so 4 enemies 1.5 apart sit
            // at 6.1, 4.6, 3.1 and 1.6 along it.
            distanceAlongPath = SpawnTotal * distanceSpacing.x + 0.1f;
        }

        if (ContributeToWaveTotal)
        {
            RunnerStage.CurrentGameData.WaveTotal++;
        }

        float extraValueSoLeaderWillStayOnscreen = 2;

        // Formation mode always uses leader, so a path object is not instantiated for it.
        if (!UseFormation)
        {
            if (leader)
            {
                leader.Initiate(RunnerStage, spawnOrigin, Speed, distanceAlongPath);
                splinePath = leader.SplinePath;
            }
            else
            {
                int nodeIndexStart = 0;
                TotalSpawnDistance = SpawnTotal * distanceSpacing.x;

                if (splinePath.SplineNodeStart > 0)
                {
                    // Nodes holds BetweenNodeCount extra points per segment, so start node 2 with
                    // 4 between-nodes maps to index 10.
                    nodeIndexStart = splinePath.SplineNodeStart * (splinePath.BetweenNodeCount + 1);
                }

                distanceAlongPath = splinePath.Nodes[nodeIndexStart].CumulativeDistance + splinePath.StartDistanceOffset;

            }

            for (int i = 0; i < SpawnTotal; i++)
            {
                if (!IsWorm)
                {
                    // Every enemy in the line shares this same side offset.
                    float planeYValue = RunnerStage.GetEnemySideOffset * RadialSpacing;
                    float distanceAlongSpline = distanceAlongPath - i * distanceSpacing.x;

                    FlyingEnemy enemy = SpawnEnemy(RunnerStage, distanceAlongSpline, planeYValue, splinePath, false, RunnerStage.GetEnemyCircularMotionDir);

                    if (enemy != null)
                    {
                        if (leader)
                        {
                                                        // The leader is given the shared offset plus half
                                                        // the enemy's hit height.
                                                        leader.UpdateRadialSpacing(planeYValue + enemy.HitViewSize.y * 0.5f);
                            enemy.SplineEnemyLeader = leader;
                            leader.EnemyList.Add(enemy);
                        }

                        enemy.EntityDeathFunction = EnemyDestroyed;
                        EnemyCount++;

                    }
                }
                else
                {
                    // Worm enemies are instantiated directly from EnemyObj each time, laid on the
                    // path from distance 0, and not added to EnemyCount.
                    FlyingWorm worm = Instantiate(EnemyObj, RunnerStage.EnemyHolder.transform).GetComponent<FlyingWorm>();

                    worm.EnemyControl.InitiateEnemyControl(RunnerStage);
                    worm.SetSpeed(Speed);
                    worm.SetupSegments(splinePath, 0);
                }

            }
        }
        else
        {
            // Playable-space position without the route position, unlike spawnOrigin.
            Vector3 posWithinPlayableSpace = new Vector3(ScreenEntryX * 9.5f, RunnerStage.GetScreenPosY(ScreenEntryY), 0);

            List<List<Vector2>> formationList = GetSpawnArray(FlipDir.x);

            int columnTotal = formationList.Count;

            // Example: 3 columns at spacing 1.5 give 4.5. The leader starts at 6.5 and finishes
            // after 8.5, and the columns sit at 4.5, 3 and 1.5 along its path, each cell offset
            // sideways by its row times spacing.y.
            distanceAlongPath = columnTotal * distanceSpacing.x;
            leader.Initiate(RunnerStage, posWithinPlayableSpace, Speed, distanceAlongPath + extraValueSoLeaderWillStayOnscreen);
            leader.OffScreenFinishLength = columnTotal * distanceSpacing.x + 4;

            TotalSpawnDistance = distanceSpacing.x * columnTotal;

            for (int i = 0; i < columnTotal; i++)
            {
                for (int j = 0; j < formationList[i].Count; j++)
                {
                    FlyingEnemy enemy = SpawnEnemy(RunnerStage, distanceAlongPath - i * distanceSpacing.x, formationList[i][j].y * distanceSpacing.y, leader.SplinePath, true, RunnerStage.GetEnemyCircularMotionDir);

                    if (enemy != null && leader)
                    {
                        // the radial spacing can be really large for large ships, hence we might no longer need it to factor into the leaders radial spacing

                        enemy.EntityDeathFunction = EnemyDestroyed;
                        enemy.SplineEnemyLeader = leader;
                        leader.EnemyList.Add(enemy);
                        EnemyCount++;
                    }
                }
            }
        }

        // Set last so that a chained trigger reads a final TotalSpawnDistance.
        HasFinishedSpawning = true;
    }

    FlyingEnemy SpawnEnemy(RunnerStage runnerStage, float distanceAlongPath, float sideOffset, SplinePath splinePath, bool usingFormation, int circularMotionDir)
    {
        FlyingEnemy enemy = null;

        if (EnemyPool != null)
        {
            // Pooled enemies skip InitiateEnemyControl; only the freshly instantiated path calls
            // it here.
            EnemyControl enemyControl = runnerStage.ObjectPool.EnemyPoolDictionary[EnemyPool.EnemyType].PullEnemy(true);

            if (enemyControl != null)
            {
                enemy = enemyControl.GetComponent<FlyingEnemy>();


            }
        }
        else
        {
            enemy = Instantiate(EnemyObj, runnerStage.EnemyHolder.transform).GetComponent<FlyingEnemy>();
            enemy.EnemyControl.InitiateEnemyControl(runnerStage);
        }

        if (enemy != null)
        {
            // GetCanFire advances the firing cycle once per spawned enemy.
            enemy.SetupSplineMovement(splinePath, null, Speed, sideOffset, distanceAlongPath, usingFormation, circularMotionDir, CircularMotionMultiplier, GetCanFire);
        }

        return enemy;
    }

    /// <summary>
    /// Same column grouping as the non-spline trigger, but rows map Upper_3 to -3 and Lower_3 to
    /// +3, the opposite sign.
    /// </summary>
    List<List<Vector2>> GetSpawnArray(int dir)
    {
        List<List<Vector2>> spawnList = new List<List<Vector2>>();

        bool[][] formationArray = new bool[7][];
        formationArray[0] = FormationBoolArray_Upper_3;
        formationArray[1] = FormationBoolArray_Upper_2;
        formationArray[2] = FormationBoolArray_Upper_1;
        formationArray[3] = FormationBoolArray_Central;
        formationArray[4] = FormationBoolArray_Lower_1;
        formationArray[5] = FormationBoolArray_Lower_2;
        formationArray[6] = FormationBoolArray_Lower_3;

        int[] yPos = new int[] { -3, -2, -1, 0, 1, 2, 3 };

        for (int x = 0; x < FormationSizeMaxX; x++)
        {
            bool addedToList = false;

            for (int y = 0; y < FormationSizeMaxY; y++)
            {
                if (formationArray[y][x])
                {
                    if (!addedToList)
                    {
                        spawnList.Add(new List<Vector2>());
                        addedToList = true;
                    }

                    spawnList[spawnList.Count - 1].Add(new Vector2(x, yPos[y]));
                }
            }
        }

        return spawnList;
    }

    /// <summary>
    /// Only enemies counted in EnemyCount call this. When the last one dies, the stage gets its
    /// wave-destroyed event if this trigger counts toward the wave total.
    /// </summary>
    void EnemyDestroyed(Entity entity)
    {
        EnemyCount--;

        if (EnemyCount == 0 && ContributeToWaveTotal)
        {
            entity.RunnerStage.EnemyWaveDestroyed(entity);
        }
    }

    #endregion
}
