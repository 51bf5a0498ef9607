/*
 * Shared state and helpers for enemy spawn triggers along a route: the enemy source (prefab or
 * pool), a 7 by 10 formation grid set in the inspector, spacing and timing settings, and champion
 * rules. Subclasses call CanSpawn from Trigger, read GetDistanceSpacing, GetCanFire and
 * TimeForChampion while spawning, and override SpawnEnemiesOrChampion. Some getters change state
 * when read: GetCanFire advances a firing cycle and TimeForChampion marks the prevention list, so
 * the number and order of reads matters.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawnTriggerBase : RouteSplineEventBase
{
    public GameObject EnemyObj;
    /// <summary>
    /// When set, enemies are pulled from the stage pool for this type instead of instantiating
    /// EnemyObj.
    /// </summary>
    public PooledEnemyReference EnemyPool;

    public int SpawnTotal;
    /// <summary>
    /// One enemy in every FireStep + 1 may fire; zero lets all of them fire.
    /// </summary>
    public int FireStep;
    int FireStepCount { get; set; }
    bool FireStepHasBeenSet { get; set; }

    protected int EnemyCount { get; set; }
    public bool ContributeToWaveTotal = true;
    public bool CanFire = true;
    public bool UseStaggeredSpacing;
    public float SpacingMultiplierX = 1;
    public float SpacingMultiplierY = 1;
    public float CircularMotionMultiplier = 1;
    public float TimeDelay;
    public float Speed = 7;


    public const int FormationSizeMaxX = 10;
    public const int FormationSizeMaxY = 7;
    public float RadialSpacing;

    /// <summary>
    /// Rows Upper_3 through Lower_3 form a 7 by 10 grid, where a true cell places an enemy.
    /// </summary>
    public bool[] FormationBoolArray_Upper_3 = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Upper_2 = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Upper_1 = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Central = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Lower_1 = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Lower_2 = new bool[FormationSizeMaxX];
    public bool[] FormationBoolArray_Lower_3 = new bool[FormationSizeMaxX];

    public bool DropsBloodMetal = true;

    protected RunnerStage RunnerStage { get; set; }
    protected bool IsWorm { get; set; }
    protected bool HasPlayedEntranceSound { get; set; }

    public bool CanSpawnChampion;
    public bool IsChampion;
    public bool DontSpawnIfChampionIsReady;
    /// <summary>
    /// Triggers listed here get IsChampion set once a champion spawns, so afterwards they only
    /// spawn when the stage has a champion ready.
    /// </summary>
    public List<EnemySpawnTriggerBase> ChampionSpawnPreventionList;

    /// <summary>
    /// Raises FireStep by one, once per trigger and only on Normal difficulty, so fewer enemies
    /// fire there.
    /// </summary>
    protected void SetupFireStep(RunnerStage runnerStage)
    {
        if (!FireStepHasBeenSet)
        {
            if (runnerStage.CurrentGameData.DifficultyLevel == DifficultyType.Normal)
            {
                FireStepHasBeenSet = true;
                FireStep++;
            }
        }
    }

    protected bool CanSpawn(RunnerStage runnerStage)
    {
        if (Stage.CanSpawnEnemies)
        {
            SetupFireStep(runnerStage);

            // Non-champion triggers spawn whenever the stage allows enemies; champion triggers
            // also need the stage's champion to be ready.
            if (!IsChampion || (IsChampion && runnerStage.ChampionSpawnIsReady))
            {
                return true;
            }
        }

        return false;
    }

    protected Vector2 GetDistanceSpacing
    {
        get
        {
            FlyingEnemy spawnEnemy = null;

            if (EnemyPool != null)
            {
                spawnEnemy = RunnerStage.EnemyPoolDictionary[EnemyPool.EnemyType].EnemyObj.GetComponent<FlyingEnemy>();
            }
            else
            {
                spawnEnemy = EnemyObj.GetComponent<FlyingEnemy>();

                // IsWorm is only detected on the prefab path, not for pooled enemies.
                if (spawnEnemy.GetComponent<EnemyWormBase>())
                {
                    IsWorm = true;
                }
            }

            // Staggered spacing changes only the X spacing; Y always uses FormationSpacingY.
            if (!UseStaggeredSpacing)
            {
                return new Vector2(spawnEnemy.FormationSpacingX * SpacingMultiplierX, spawnEnemy.FormationSpacingY * SpacingMultiplierY);
            }
            else
            {
                return new Vector2(spawnEnemy.StaggeredFormationSpacingX * SpacingMultiplierX, spawnEnemy.FormationSpacingY * SpacingMultiplierY);
            }
        }
    }

    protected void PlayWaveEntrySound()
    {

        // The flag is set even when no sound plays; only pooled types with an entry in
        // WaveSoundDictionary make a sound.
        HasPlayedEntranceSound = true;

        if (EnemyPool != null)
        {
            CommonSounds commonSounds = RunnerStage.SoundPlayer.CommonSounds;

            if (commonSounds.WaveSoundDictionary.ContainsKey(EnemyPool.EnemyType))
            {
                SoundData waveSoundData = commonSounds.WaveSoundDictionary[EnemyPool.EnemyType];

                RunnerStage.SoundPlayer.PlaySound(waveSoundData);
            }
        }
    }

    protected virtual void SpawnEnemiesOrChampion()
    {

    }

    protected bool GetCanFire
    {
        get
        {
            if (!CanFire)
            {
                return false;
            }

            if (FireStep == 0)
            {
                return true;
            }

            // Cycle example with FireStep 2: successive reads return true, false, false, then true
            // again, as FireStepCount runs 1, 2, 3 and resets to 0.
            bool canFire = false;

            if (FireStepCount == 0)
            {
                canFire = true;
            }

            FireStepCount++;

            if (FireStepCount == FireStep + 1)
            {
                FireStepCount = 0;
            }

            return canFire;
        }
    }

    protected bool TimeForChampion
    {
        get
        {
            // Reading this with a champion ready also passes the champion flag to the prevention
            // list, so it is not a pure check.
            if (RunnerStage.ChampionSpawnIsReady)
            {
                if (CanSpawnChampion || DontSpawnIfChampionIsReady)
                {

                    DisableChampionPreventionList();
                    return true;
                }
            }

            return false;
        }
    }

    public Vector2 OverallOffset;
    protected void DisableChampionPreventionList()
    {
        if (ChampionSpawnPreventionList != null)
        {
            foreach (EnemySpawnTriggerBase unused in ChampionSpawnPreventionList)
            {
                unused.IsChampion = true;
            }
        }
    }

    protected virtual void SpawnChampion(Vector3 pos, int facingDir)
    {


        StageType stageType = RunnerStage.StageType;


        // Always spawns the VGuard champion with no extra data at the given position and facing.
        RunnerStage.SpawnChampion(ChampionType.VGuard, null, pos, facingDir);

    }

}
