/*
 * Pickup whose collection adds an orbiter through the player's orbiter controller.
 */
using UnityEngine;

public class ItemOrbiter : ItemPickup
{
	protected override void ItemCollected()
    {
        RunnerStage.Player.OrbiterController.AddOrbiter(true,true);
    }
}
