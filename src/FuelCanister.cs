/*
 * Canister that spawns a fuel pickup at its gore point, moving along its up axis, counts the
 * destruction toward an achievement outside the tutorial, and then runs the base destructible
 * death.
 */
using UnityEngine;

public class FuelCanister : Destructible
{
    protected override void RunDeathAction(DamageData damageData)
    {
        RunnerStage.SpawnPooledItem(
            PooledItemType.Fuel,
            null,
            GorePoint,
            transform.rotation,
            transform.up,
            FindScreenType.Off,
            false,
            ItemMovementType.Static,
            0);

        if (RunnerStage.StageType != StageType.Tutorial)
        {
            RunnerStage.CurrentGameData.FuelCanistersDestroyed++;
            // The equality check unlocks the achievement only on the call that reaches the exact
            // total.
            if (RunnerStage.CurrentGameData.FuelCanistersDestroyed == Constants.Achievements.FuelCanisterTotal)
            {
                RunnerStage.AchievementManager.UnlockAchievement(AchievementType.FUEL_CANISTERS);
            }
        }

        base.RunDeathAction(damageData);
    }
}
