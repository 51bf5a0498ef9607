/*
 * Runs a locked-in fight in three stages, started by ET_BattleGo. First a coroutine spawns priests
 * from the token array, keeping no more than MaxPriestsAllowed alive at once and spacing spawns
 * 0.9 seconds apart, until EnemyTotal spawn attempts have been made. Each spawned character gets
 * PriestDestroyed as its unregister callback, which removes it from ActivePriestList and, on Hard,
 * switches the spider generators on when the destroyed count hits the threshold. Once every priest
 * is gone, the elite guard group is activated. After the group is defeated, the spiders are
 * switched off on Hard and the finish trigger fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CathedralLockInBattle : MonoBehaviour
{
    [SerializeField] RunnerStage RunnerStage = null;
    [SerializeField] EnemyToken[] EnemyTokenArray = null;
    [SerializeField] int EnemyTotal = 12;
    [SerializeField] EnemyGroup EliteGuardGroup = null;
    [SerializeField] SpiderGenerator[] SpiderGeneratorArray = null;
    [SerializeField] int SpiderSpawnEnemyDestroyedStart = 7;
    [SerializeField] EventTrigger BattleFinishedTrigger = null;

    int MaxPriestsAllowed { get; set; }
    int DestroyedTotal { get; set; }
    int SpawnSlotCurrent { get; set; }
    bool IsActive { get; set; }
    List<Entity> ActivePriestList { get; set; }
    int SpawnedTotal { get; set; }


    /*******************************************************************************/

    public void ET_BattleGo()
    {
        RunnerStage.SoundPlayer.MusicController.PlayMiniBossMusic();
        IsActive = true;
        // ActivePriestList must exist before the coroutine starts, because both the spawn loop and
        // PriestDestroyed read it.
        ActivePriestList = new List<Entity>();
        MaxPriestsAllowed = 2;
        StartCoroutine(RoutineSpawn());
    }

    private IEnumerator RoutineSpawn()
    {
        // Starting at 100 puts the timer far past the 0.9 s interval, so the first priest spawns
        // on the first frame a slot is free.
        float timer = 100f;
        float spawnInterval = 0.9f;
        while (SpawnedTotal < EnemyTotal)
        {
            if (Stage.CanUpdate == true)
            {
                if (ActivePriestList.Count < MaxPriestsAllowed)
                {
                    // The timer only advances while a slot is free, so after a kill the next spawn
                    // waits a full 0.9 seconds.
                    timer += Time.deltaTime;
                    if (timer > spawnInterval)
                    {
                        SpawnPriest();
                        // The count rises even when the token produced no EnemyControl, so such a
                        // spawn still uses up one of EnemyTotal.
                        SpawnedTotal++;
                        timer = 0f;
                    }
                }
            }
            yield return null;
        }

        while (ActivePriestList.Count > 0)
        {
            yield return null;
        }

        EliteGuardGroup.Activate(RunnerStage);
        while (EliteGuardGroup.HasBeenDefeated == false || EliteGuardGroup.HasAdjustedEnemyCount == false)
        {
            yield return null;
        }
        if (RunnerStage.CurrentGameData.DifficultyLevel == DifficultyType.Hard)
        {
            foreach (SpiderGenerator spiderGen in SpiderGeneratorArray)
            {
                spiderGen.Activate(false);
            }
        }
        BattleFinishedTrigger.Trigger(RunnerStage);
    }

    private void SpawnPriest()
    {
        EnemyToken enemyToken = EnemyTokenArray[SpawnSlotCurrent];
        SpawnSlotCurrent++;
        // Wraps the slot index around the array. With 5 tokens and 12 enemies the slots run 0–4,
        // 0–4, then 0, 1.
        if (SpawnSlotCurrent == EnemyTokenArray.Length)
        {
            SpawnSlotCurrent = 0;
        }
        RunnerStage.SpawnEnemy(enemyToken.PooledEnemy.EnemyType, enemyToken, enemyToken.CanSpawnChampion);
        if (enemyToken.EnemyControl)
        {
            enemyToken.EnemyControl.Character.EntityUnregisteredFunction = PriestDestroyed;
            ActivePriestList.Add(enemyToken.EnemyControl.Character);
            enemyToken.EnemyControl.Activate(true, enemyToken.SpawnType);
        }
    }

    private void PriestDestroyed(Entity mechPriest)
    {
        // The Contains check makes a repeated or unknown callback change nothing, so each priest
        // is counted once. Because the threshold test uses ==, the spiders are switched on only
        // once.
        if (ActivePriestList.Contains(mechPriest) == true)
        {
            ActivePriestList.Remove(mechPriest);
            DestroyedTotal++;
            if (DestroyedTotal == SpiderSpawnEnemyDestroyedStart && RunnerStage.CurrentGameData.DifficultyLevel == DifficultyType.Hard)
            {
                foreach (SpiderGenerator spiderGen in SpiderGeneratorArray)
                {
                    spiderGen.Activate(true);
                }
            }
        }
    }
}
