/*
 * Spawns a wave of flying enemies from a grid formation drawn in the inspector, or a champion
 * instead when the stage has one ready. Trigger checks CanSpawn, stores the stage and starts
 * RoutineSpawn, which waits TimeDelay and then calls SpawnEnemiesOrChampion. That method places a
 * champion, reinitialises the enemy held by SingularEnemyToken, or runs RoutineSpawnEnemies to
 * pull or instantiate one enemy per formation cell, column by column. EnemyCount tracks living
 * enemies through the EnemyDestroyed callback, so the stage hears when the whole wave is gone.
 * MoveSpeed is taken from the first enemy's speed type and can be ramped later by
 * StartMoveIntoTurnSpeedUp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnTrigger : EnemySpawnTriggerBase
{
    public float IntroOffset;

    /// <summary>
    /// Depth lane passed to each enemy; for a champion, any nonzero value places it at a fixed
    /// right-hand offset instead of following ScreenEntryX.
    /// </summary>
    [Range(-3, 3)]
    public int SpawnDepthZ;
    /// <summary>
    /// Seconds between columns; zero spawns the whole formation in one frame.
    /// </summary>
    public float ColumnSpawnTime;

    public FlyingEnemySpeedType SpeedType;
    public List<FlyingEnemyActivityData> ActivityList = new List<FlyingEnemyActivityData>();

    /// <summary>
    /// Entry point in normalized screen space, handed to every spawned enemy as its start position.
    /// </summary>
    [Range(-1, 1)]
    public float ScreenEntryX;
    [Range(-1, 1)]
    public float ScreenEntryY;
    [Range(-1, 1)]
    public float ScreenTargetX;
    [Range(-1, 1)]
    public float ScreenTargetY;


    public int FacingDir = 1;
    /// <summary>
    /// Each entry gives its ItemObj to the enemy whose spawn slot equals EnemySlot.
    /// </summary>
    public EnemySpawnItemDropData[] ItemDropArray;


    /// <summary>
    /// When set, no new enemies are created; the token's existing enemy is reinitialised instead.
    /// </summary>
    public EnemyToken SingularEnemyToken;

    public bool HasFoundTurnInPoint { get; set; }
    public Vector3 TurnInPoint { get; set; }
    public float MoveSpeed { get; set; }
    public bool HasChangedInMoveSpeedForTurningIn { get; set; }

    #region TRIGGER

    public override void Trigger(RunnerStage runnerStage)
    {
        if (CanSpawn(runnerStage))
        {
            // SetupFireStep already ran inside CanSpawn; its FireStepHasBeenSet flag keeps this
            // second call from raising FireStep again.
            SetupFireStep(runnerStage);
            HasPlayedEntranceSound = false;
            // Stored before the coroutine starts because every spawn path reads RunnerStage.
            RunnerStage = runnerStage;
            StartCoroutine(RoutineSpawn());
        }
    }

    IEnumerator RoutineSpawn()
    {
        if (TimeDelay > 0)
        {
            yield return new WaitForSeconds(TimeDelay);
        }

        SpawnEnemiesOrChampion();
    }

    protected override void SpawnEnemiesOrChampion()
    {
        if (TimeForChampion)
        {
            // With DontSpawnIfChampionIsReady set, TimeForChampion still returns true and marks
            // the prevention list, but this trigger spawns nothing at all.
            if (!DontSpawnIfChampionIsReady)
            {
                // Champion offset example: ScreenEntryX -1 gives posX -9.5 and flipDir 1, then
                // -12.5; ScreenEntryX 0.5 gives 4.75 and flipDir -1, then 7.75. The champion is
                // pushed 3 units further toward its entry side and faces back across the screen,
                // while a nonzero depth always gives 12.5 with flipDir -1.
                float posXOffset = 3;
                float posX = 0;
                int flipDir = -1;

                if (SpawnDepthZ != 0)
                {
                    posX = 9.5f + posXOffset;
                }
                else
                {
                    posX = ScreenEntryX * 9.5f;
                    if (posX < 0)
                    {
                        flipDir = 1;
                    }

                    posX += posXOffset * -flipDir;
                }

                Vector3 posBase = RunnerStage.RoutePosition + RunnerStage.MainRouteData.RightDir * posX + RunnerStage.MainRouteData.UpDir * RunnerStage.GetScreenPosY(ScreenEntryY);
                SpawnChampion(posBase, flipDir);
            }
        }
        else
        {
            if (SingularEnemyToken == null)
            {
                if (IsChampion)
                {
                    // A trigger marked as champion raises the stage's champion events and passes
                    // the champion flag on to its prevention list before spawning.
                    RunnerStage.RunChampionSpawnedEvents();
                    DisableChampionPreventionList();
                }

                StartCoroutine(RoutineSpawnEnemies());

            }
            else
            {
                ActivateEnemyFromToken();
            }


        }
    }

    IEnumerator RoutineSpawnEnemies()
    {
        Vector2 spawnPos = new Vector2(ScreenEntryX, ScreenEntryY);

        // Reading GetDistanceSpacing may also set IsWorm.
        Vector2 distanceSpacing = GetDistanceSpacing;

        List<List<Vector2>> formationList = GetSpawnArray(FacingDir);
        float circularMotionAngle = 0;

        int columnsAtOnce = 1;
        int columnTotal = formationList.Count;
        YieldInstruction yield = null;


        // Setting columnsAtOnce to columnTotal drains the whole formation in one pass of the outer
        // loop; yielding null afterwards just waits one frame and ends.
        if (Mathf.Approximately(ColumnSpawnTime, 0))
        {
            columnsAtOnce = columnTotal;
        }
        else
        {
            yield = new WaitForSeconds(ColumnSpawnTime);
        }

        // Counted even when no enemy ends up spawning.
        if (ContributeToWaveTotal)
        {
            RunnerStage.CurrentGameData.WaveTotal++;
        }

        PlayWaveEntrySound();

        int columnCurrent = 0;

        while (columnCurrent < columnTotal)
        {
            for (int i = 0; i < columnsAtOnce; i++)
            {

                for (int j = 0; j < formationList[columnCurrent].Count; j++)
                {
                    FlyingEnemy enemy = null;

                    if (EnemyPool != null)
                    {

                        // PullEnemy may return null, in which case this cell is skipped and not
                        // counted.
                        EnemyControl enemyControl = RunnerStage.EnemyPoolDictionary[EnemyPool.EnemyType].PullEnemy(true);

                        if (enemyControl != null)
                        {
                            enemy = enemyControl.GetComponent<FlyingEnemy>();
                        }


                    }
                    else
                    {
                        enemy = Instantiate(EnemyObj, RunnerStage.EnemyHolder.transform).GetComponent<FlyingEnemy>();
                    }

                    if (enemy != null)
                    {
                        
                            // The cell position is scaled by the spacing, so cell (2, -1) with
                            // spacing (1.5, 1) becomes offset (3, -1). GetCanFire is read once per
                            // enemy and advances its firing cycle.
                            FlyingEnemySpawnData spawnData = new FlyingEnemySpawnData(
                                spawnPos,
                                formationList[columnCurrent][j] * distanceSpacing,
                                IntroOffset,
                                OverallOffset,
                                FacingDir,
                                SpeedType,
                                ActivityList,
                                SpawnDepthZ,
                                circularMotionAngle,
                                RunnerStage.GetEnemyCircularMotionDir,
                                GetCanFire);
                        

                        // MoveSpeed is set only while EnemyCount is zero, which is normally the
                        // first enemy of the wave.
                        if (EnemyCount == 0)
                        {
                            MoveSpeed = enemy.GetSpeedFromSpeedType(spawnData.SpeedType);
                        }

                        enemy.InitiateFlyer(RunnerStage, spawnData, this);
                        enemy.EntityDeathFunction = EnemyDestroyed;

                        if (ItemDropArray != null)
                        {
                            foreach (EnemySpawnItemDropData itemDrop in ItemDropArray)
                            {
                                // Compared before EnemyCount is incremented, so slot 0 is the
                                // first enemy spawned; if several entries share a slot, the last
                                // one wins.
                                if (EnemyCount == itemDrop.EnemySlot)
                                {
                                    enemy.ItemDropObj = itemDrop.ItemObj;
                                }
                            }

                        }

                        // Steps through 0, 60 … 300 and wraps to 0, giving six phase offsets
                        // repeated around the wave.
                        circularMotionAngle += 60;
                        if (circularMotionAngle >= 360)
                        {
                            circularMotionAngle -= 360;
                        }

                        EnemyCount++;
                    }

                }

                columnCurrent++;
            }

            yield return yield;
        }

    }


    /// <summary>
    /// Turns the seven inspector rows into a list of non-empty columns, left to right, each holding
    /// (x, row height) pairs with Upper_3 at +3 and Lower_3 at -3. Empty columns are dropped, so a
    /// formation using only columns 2 and 5 yields two lists whose x values stay 2 and 5.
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


        int[] yPos = new int[] { 3, 2, 1, 0, -1, -2, -3 };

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

    #endregion


    /// <summary>
    /// Marks the turn-in change as made and ramps MoveSpeed toward targetSpeed over a turn of the
    /// given angle and radius.
    /// </summary>
    public void StartMoveIntoTurnSpeedUp(float targetSpeed, float degreesTotal, float spinRadius)
    {
        HasChangedInMoveSpeedForTurningIn = true;

        StartCoroutine(RoutineMoveIntoTurnSpeedUp(targetSpeed, degreesTotal, spinRadius));
    }

    IEnumerator RoutineMoveIntoTurnSpeedUp(float targetSpeed, float degreesTotal, float spinRadius)
    {
        float timer = 0;

        float startSpeed = MoveSpeed;

        while (timer < 1)
        {
            // Both speed and timer freeze while the stage cannot update.
            if (Stage.CanUpdate)
            {
                MoveSpeed = Mathf.Lerp(startSpeed, targetSpeed, timer);

                // degreesTotal cancels out, so timeToRotateFully equals pi times spinRadius over
                // MoveSpeed; with spinRadius 2 and MoveSpeed pi, that is 2 seconds, and the blend
                // speeds up as MoveSpeed rises.
                float degreesPerSecond = degreesTotal * MoveSpeed / (Mathf.PI * spinRadius);

                float degreesRemaining = degreesTotal;

                float timeToRotateFully = degreesRemaining / degreesPerSecond;

                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / timeToRotateFully);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Does nothing unless the token is active and still holds an enemy control. The enemy gets a
    /// zero formation offset and intro offset, and it is neither counted in EnemyCount nor given
    /// EnemyDestroyed.
    /// </summary>
    void ActivateEnemyFromToken()
    {
        if (SingularEnemyToken.IsActive)
        {
            if (SingularEnemyToken.EnemyControl != null)
            {
                float circularMotionAngle = 0;
                FlyingEnemy enemy = SingularEnemyToken.EnemyControl.GetComponent<FlyingEnemy>();
                Vector2 spawnPos = new Vector2(ScreenEntryX, ScreenEntryY);

                FlyingEnemySpawnData spawnData = new FlyingEnemySpawnData(
                            spawnPos,
                            Vector2.zero,
                            0,
                            OverallOffset,
                            FacingDir,
                            SpeedType,
                            ActivityList,
                            SpawnDepthZ,
                            circularMotionAngle,
                            RunnerStage.GetEnemyCircularMotionDir,
                            GetCanFire);
                

                enemy.InitiateSingularFlyer(RunnerStage, spawnData, this);
            }


        }



    }

    /// <summary>
    /// Reached from each counted enemy's death. When the count falls back to zero, the stage is
    /// told the wave is destroyed if this trigger counts toward the wave total.
    /// </summary>
    void EnemyDestroyed(Entity entity)
    {
        EnemyCount--;

        if (EnemyCount == 0 && ContributeToWaveTotal)
        {
            entity.RunnerStage.EnemyWaveDestroyed(entity);
        }
    }
}
