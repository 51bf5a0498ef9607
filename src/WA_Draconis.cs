/*
 * Melee weapon action whose Initiate and Remove only defer to WA_MeleeStrike and add nothing of
 * their own.
 */
using UnityEngine;

public class WA_Draconis : WA_MeleeStrike {
    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData) {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
    }

    public override void Remove() {
        base.Remove();
    }

}
