/*
 * Pickup that spawns facing back along the main route. On collection it adds one to both the
 * current and lifetime blood counts, shows an acquisition message, and unlocks achievements at set
 * lifetime totals.
 */
using UnityEngine;

public class ItemBloodOfValfaris : ItemPickup
{
    public override void Go(
        Vector3 pos,
        Quaternion rotation,
        Vector3 force,
        ItemToken itemToken,
        bool grows, FindScreenType findScreenType,
        bool usesNewMovementType = false,
        ItemMovementType movementType = ItemMovementType.Static,
        int itemId = 0)
    {
        rotation = Quaternion.LookRotation(-RunnerStage.MainRouteForward);
        base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
    }

    protected override void ItemCollected()
    {
        RunnerStage.CurrentGameData.BloodOfValfaris++;
        RunnerStage.CurrentGameData.OverallBloodOfValfaris++;
        RunnerStage.UISystem.TextManager.ShowMessage("ITEM_BloodOfValfarisAcquired", true, TextAnchor.UpperCenter);

        // Equality checks fire each achievement only on the pickup that makes the lifetime count
        // exactly 1 or exactly ManyBloodOfValfaris; other counts unlock nothing.
        if (RunnerStage.CurrentGameData.OverallBloodOfValfaris == 1)
        {
            RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.FIRST_BLOOD_OF_VALFARIS);
        }
        else if (RunnerStage.CurrentGameData.OverallBloodOfValfaris == Constants.Achievements.ManyBloodOfValfaris)
        {
            RunnerStage.AchievementManager.UnlockAchievement(global::AchievementType.MANY_BLOOD_OF_VALFARIS);
        }
    }
}
