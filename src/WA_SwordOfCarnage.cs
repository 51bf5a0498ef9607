/*
 * Adds nothing to the melee strike: both overrides just call WA_MeleeStrike, whose SetRank gives
 * this sword boomerang slot 1 at rank 3.
 */
using System.Collections.Generic;
using UnityEngine;

public class WA_SwordOfCarnage : WA_MeleeStrike
{
    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);
    }

    public override void Remove()
    {
        base.Remove();
    }
}
