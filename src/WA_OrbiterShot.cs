/*
 * Each shot, every 0.14 seconds, asks the player's orbiter controller for orbiter 0 or 1,
 * alternating between them; holding fire does nothing extra.
 */
using UnityEngine;

public class WA_OrbiterShot : WeaponAction
{
    protected override float TimeCD
    {
        get
        {
            return 0.14f;
        }
    }

    private int OrbiterCurrent
    {
        get;
        set;
    }

    public override void FireHeld(bool com)
    {

    }

    public override bool FireShot()
    {
        base.FireShot();

        Player.OrbiterController.GetOrbiter(OrbiterCurrent);

        OrbiterCurrent++;

        if (OrbiterCurrent == 2)
        {
            OrbiterCurrent = 0;
        }

        return true;
    }
}
