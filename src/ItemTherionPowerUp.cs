/*
 * Pickup whose collection reports overdrive collected to the Therion.
 */
using UnityEngine;

public class ItemTherionPowerUp : ItemPickup
{
	protected override void ItemCollected()
	{
		RunnerStage.PlayerControl.Therion.OverdriveCollected();
	}
}
