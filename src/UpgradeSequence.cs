using System.Collections;
using UnityEngine;

public class UpgradeSequence : MonoBehaviour
{
    /// <summary>
    /// Pays the cost row of the weapon's current rank, raises the rank by one and re-equips the
    /// weapon so the player uses the new rank. The save happens when the landing pad is left.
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
                    currentGameData.AddToBloodMetalValue(-cost.Amount * 100, false, false);
                    break;
                case ResourceItemType.BloodOfValfaris:
                    currentGameData.BloodOfValfaris -= cost.Amount;
                    break;
            }
        }

        weaponData.Rank++;

        PlayerWeaponManager weaponManager = runnerStage.Player.WeaponManager;
        switch (weaponData.BaseWeaponType)
        {
            case BaseWeaponType.Destroyer:
                weaponManager.SetDestroyer(weaponData.DestroyerType);
                break;
            case BaseWeaponType.Melee:
                weaponManager.SetMelee(weaponData.MeleeType);
                break;
            case BaseWeaponType.Auxiliary:
                weaponManager.SetAuxiliary(weaponData.AuxiliaryType);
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
