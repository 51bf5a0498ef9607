using System.Collections;
using UnityEngine;

public class UpgradeSequence : MonoBehaviour
{
    /// <summary>
    /// Pays the cost row of the weapon's current rank, raises the rank by one, unlocks
    /// UPGRADE_WEAPON (and at RankMax the FULLY_UPGRADE_ of its type) and re-equips the weapon so
    /// the player uses the new rank. The save happens when the landing pad is left.
    /// </summary>
    public void Go(RunnerStage runnerStage, Function sequenceFinishFunction, WeaponData weaponData)
    {
        CurrentGameData currentGameData = runnerStage.CurrentGameData;

        foreach (UpgradeCostData cost in weaponData.UpgradeCostArray[weaponData.Rank])
        {
            switch (cost.ResourceItemType)
            {
                case ResourceItemType.BloodMetal:
                    // Costs are in whole units and BloodMetal is kept in hundredths, so 20 takes
                    // 2000. Spending leaves the overall total and the threat level alone.
                    currentGameData.AddToBloodMetalValue(-cost.Amount * Constants.Upgrade.BloodMetalFragmentTotal, false, false);
                    break;
                case ResourceItemType.BloodOfValfaris:
                    currentGameData.BloodOfValfaris -= cost.Amount;
                    break;
            }
        }

        weaponData.Rank++;
        runnerStage.AchievementManager.UnlockAchievement(AchievementType.UPGRADE_WEAPON);

        PlayerWeaponManager weaponManager = runnerStage.Player.WeaponManager;
        switch (weaponData.BaseWeaponType)
        {
            case BaseWeaponType.Destroyer:
                weaponManager.SetDestroyer(weaponData.DestroyerType);
                if (weaponData.Rank == weaponData.RankMax) runnerStage.AchievementManager.UnlockAchievement(AchievementType.FULLY_UPGRADE_DESTROYER);
                break;
            case BaseWeaponType.Melee:
                weaponManager.SetMelee(weaponData.MeleeType);
                if (weaponData.Rank == weaponData.RankMax) runnerStage.AchievementManager.UnlockAchievement(AchievementType.FULLY_UPGRADE_MELEE);
                break;
            case BaseWeaponType.Auxiliary:
                weaponManager.SetAuxiliary(weaponData.AuxiliaryType);
                if (weaponData.Rank == weaponData.RankMax) runnerStage.AchievementManager.UnlockAchievement(AchievementType.FULLY_UPGRADE_AUX);
                break;
        }
        runnerStage.LandingPadExitTaggedForSaving = true;

        StartCoroutine(RoutineUpgradeSequence(sequenceFinishFunction));
    }

    private IEnumerator RoutineUpgradeSequence(Function sequenceFinishFunction)
    {
        // Gives the closing panels time to leave before the caller builds its menu again.
        yield return new WaitForSeconds(0.4f);

        // The caller's callback runs before this object is destroyed.
        sequenceFinishFunction();
        Destroy(gameObject);
    }
}
