/*
 * Runs a mini-boss encounter. Go starts the mini-boss music, sets the SpawnerModule limits from
 * the SpawnBattleData for the current difficulty, and starts a spawn loop. The loop sends out
 * drones, or a champion when the stage has one ready, every 0.1 seconds. AllEnemiesDefeated is the
 * callback handed to SetOverallSpawnLimit: it stops the loop, snaps the tentacles back and fires
 * the first trigger. ET_GuardsDefeated then drops the Reaper module if it is not owned, waits
 * while it floats, and fires the second trigger.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AsteroidDroneEncounter : EnemyEncounter
{
    [SerializeField]
    private List<Transform> SpawnPointTransList = null;
    [SerializeField]
    private DroneArea DroneArea = null;

    [SerializeField]
    private EventTrigger DefeatedTrigger1 = null;

	[SerializeField]
	private EventTrigger DefeatedTrigger2 = null;

	[SerializeField]
    private Transform ModuleSpawnPointTrans = null;

    [SerializeField]
    private SpawnBattleData[] SpawnDataArray = null;

    [SerializeField]
    private EnemyToken[] CoiledTentacleTokenArray = null;

    private BossItemCollectState BossWeaponCollectState { get; set; }

    public override void Go(RunnerStage runnerStage)
    {
        base.Go(runnerStage);

        RunnerStage.SoundPlayer.MusicController.PlayMiniBossMusic();

        // Indexes by the difficulty's integer value, so the array needs an entry for every
        // difficulty level.
        SpawnBattleData spawnData = SpawnDataArray[(int)runnerStage.CurrentGameData.DifficultyLevel];

        SpawnerModule.Initiate(RunnerStage);
        SpawnerModule.SetActiveSpawnLimit(spawnData.ActiveLimit);
        SpawnerModule.SetOverallSpawnLimit(spawnData.SpawnTotal, AllEnemiesDefeated);
        StartCoroutine(RoutineSpawn());
    }

    private IEnumerator RoutineSpawn()
    {
        WaitForSeconds spawnInterval = new WaitForSeconds(0.1f);
        // Spawn points are drawn without replacement; with three points, each is used once before
        // the copy is refilled.
        List<Transform> spawnPointListCopy = new List<Transform>(SpawnPointTransList);

        while (IsSpawning)
        {
            int randomIndex = Random.Range(0, spawnPointListCopy.Count);
            Transform spawnPointTrans = spawnPointListCopy[randomIndex];

            EnemyControl spawnedControl = null;
            bool isChampion = false;

            if (!RunnerStage.ChampionSpawnIsReady)
            {
                spawnedControl = SpawnerModule.SpawnEnemy(EnemyPool.EnemyType, spawnPointTrans.transform.position, false, true);
            }
            else
            {
                spawnedControl = SpawnerModule.SpawnEnemy(RunnerStage.ReferenceHolder.ChampionObjDictionary[ChampionReference.ChampionType], spawnPointTrans.transform.position, false, true);
                isChampion = true;
            }

            // A null spawn leaves the point in the pool, and the loop tries again after the
            // interval.
            if (spawnedControl != null)
            {
                // The drone is set to travel from its spawn point to a spot 6 to 8 units ahead
                // along the point's forward direction.
                spawnedControl.GetComponent<DroneBase>().SetupDrone(DroneArea, spawnPointTrans.transform.position, spawnPointTrans.transform.position + spawnPointTrans.transform.forward * Random.Range(6f, 8f), true, null, false);

                if (isChampion)
                {
                    RunnerStage.RunChampionSpawnedEvents();
                }

                spawnPointListCopy.RemoveAt(randomIndex);

                if (spawnPointListCopy.Count == 0)
                {
                    spawnPointListCopy = new List<Transform>(SpawnPointTransList);
                }
            }

            // One spawn attempt per 0.1 seconds; the loop ends at the next check after IsSpawning
            // turns false.
            yield return spawnInterval;
        }
    }
    
    private void AllEnemiesDefeated()
    {
        // Every token's EnemyControl must carry a CoiledTentacle component.
        foreach (EnemyToken enemyToken in CoiledTentacleTokenArray)
        {
            enemyToken.EnemyControl.GetComponent<CoiledTentacle>().SnapBack();
        }

        IsSpawning = false;
        DefeatedTrigger1.Trigger(RunnerStage);
    }
    
    public void ET_GuardsDefeated()
    {
        StartCoroutine(RoutineDropModule());
    }

    private IEnumerator RoutineDropModule()
    {
        yield return new WaitForSeconds(0.4f);

        // The floating state is set only when a module is actually spawned, because the module is
        // not owned yet.
        if (!RunnerStage.CurrentGameData.Modules[ModuleType.Reaper].Owned)
        {
            BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
            RunnerStage.SpawnModuleItem(ModuleType.Reaper, ModuleSpawnPointTrans.transform.position, ModuleSpawnPointTrans.transform.forward, 6f, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
        }

        // After a 1 second pause, waits each frame until the callback reports the module collected
        // or failed.
        yield return new WaitForSeconds(1f);

        while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
        {
            yield return null;
        }

        DefeatedTrigger2.Trigger(RunnerStage);
    }

    private void BossItemCollected(bool com)
    {
        if (com)
        {
            BossWeaponCollectState = BossItemCollectState.ItemCollected;
        }
        else
        {
            BossWeaponCollectState = BossItemCollectState.FailedToCollected;
        }
    }
}
