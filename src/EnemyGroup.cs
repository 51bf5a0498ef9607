/*
 * Treats a set of enemy tokens as one group. Activate spawns an enemy for each token that the
 * difficulty allows, or reuses one already linked. It points each enemy's death and unregister
 * callbacks at the group and works out how many enemies count. Deaths raise KillCount until it
 * matches that total, which reports the wave destroyed. Unregisters count EnemiesRemaining down to
 * flag HasBeenDefeated. If an unregister arrives before Activate, it recomputes the total on its
 * own.
 */
using UnityEngine;

public class EnemyGroup : MonoBehaviour
{
    public EnemyToken[] EnemyTokenArray;
    [SerializeField]
    private int EnemyTotal;

    [SerializeField]
    private bool ContributeToWaveTotal = true;

    #region Deactivation Variables

    private int KillCount { get; set; }

    private int NewEnemyTotal { get; set; }
    public int EnemiesRemaining { get; set; }

    public bool HasBeenDefeated { get; set; }
    public bool HasAdjustedEnemyCount { get; set; }

    #endregion

    #region Activation
    public void Activate(RunnerStage runnerStage)
    {
        NewEnemyTotal = EnemyTotal;

        // Difficulty is compared as an integer. Tokens above it, and tokens whose spawn yields no
        // control, are taken off the total. For example, EnemyTotal 5 with one token too hard and
        // one failed spawn gives 3.
        int currentMode = (int)runnerStage.CurrentGameData.DifficultyLevel;

        foreach (var enemyToken in EnemyTokenArray)
        {
            if (currentMode >= (int)enemyToken.MinimumDifficultyMode)
            {
                // Only spawns when no control is linked yet; pooled tokens spawn by enemy type and
                // others by prefab.
                if (!enemyToken.EnemyControl)
                {
                    if (enemyToken.PooledEnemy != null)
                        runnerStage.SpawnEnemy(enemyToken.PooledEnemy.EnemyType, enemyToken, enemyToken.CanSpawnChampion);
                    else
                        runnerStage.SpawnEnemy(enemyToken.SpawnObj, enemyToken, enemyToken.CanSpawnChampion);
                }

                if (enemyToken.EnemyControl)
                {
                    enemyToken.EnemyControl.Character.EntityUnregisteredFunction = GroupEnemyUnregistered;
                    enemyToken.EnemyControl.Character.EntityDeathFunction = GroupEnemyDefeated;
                    enemyToken.EnemyControl.Activate(true, enemyToken.SpawnType);
                }
                else
                    NewEnemyTotal--;
            }
            else
                NewEnemyTotal--;
        }

        EnemiesRemaining = NewEnemyTotal;

        // When no token counts, the group is defeated at once.
        if (NewEnemyTotal == 0)
            HasBeenDefeated = true;

        HasAdjustedEnemyCount = true;
    }

    public void SetDeathAndUnregisterFunctions(Character character)
    {
        character.EntityUnregisteredFunction = GroupEnemyUnregistered;
        character.EntityDeathFunction = GroupEnemyDefeated;
    }
    #endregion

    #region Deactivation
    public void GroupEnemyDefeated(Entity entity)
    {
        if (ContributeToWaveTotal)
        {
            KillCount++;

            // The wave is reported once, at the kill that makes the count equal the adjusted
            // total.
            if (KillCount == NewEnemyTotal)
                entity.RunnerStage.EnemyWaveDestroyed(entity);
        }
    }

    public void GroupEnemyUnregistered(Entity entity)
    {
        // This fallback only subtracts the difficulty-skipped tokens, since no spawn results exist
        // yet.
        if (!HasAdjustedEnemyCount)
        {
            NewEnemyTotal = EnemyTotal;

            int currentMode = (int)entity.RunnerStage.CurrentGameData.DifficultyLevel;

            foreach (var enemyToken in EnemyTokenArray)
            {
                if (currentMode < (int)enemyToken.MinimumDifficultyMode)
                    NewEnemyTotal--;
            }

            HasAdjustedEnemyCount = true;
            EnemiesRemaining = NewEnemyTotal;
        }

        EnemiesRemaining--;

        if (EnemiesRemaining == 0)
            HasBeenDefeated = true;
    }
    #endregion

    public void GroupMemberActivated()
    {

    }
}
