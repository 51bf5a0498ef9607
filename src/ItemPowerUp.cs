/*
 * Power-up pickup whose display object is created after the base spawn. Collecting it while not
 * powered up powers the player up. The first such collection recorded in the game data opens the
 * special item menu after 0.1 seconds; later ones only show the enhancement name. While already
 * powered up, it only renews the flame shield, and only when the Manowar destroyer is equipped and
 * renewal is allowed.
 */
using UnityEngine;

public class ItemPowerUp : ItemWeaponOrModule
{
	private CurrentGameData CurrentGameData { get { return RunnerStage.CurrentGameData; } }
	/// <summary>
	/// Waits 1 second before returning to the pool, instead of the base 0.4.
	/// </summary>
	protected override float ReturnToPoolWaitTime { get { return 1; } }

	public override void Go(Vector3 pos, Quaternion rotation, Vector3 force, ItemToken itemToken, bool grows, FindScreenType findScreenType, bool usesNewMovementType = false, ItemMovementType movementType = ItemMovementType.Static, int itemId = 0)
	{
		base.Go(pos, rotation, force, itemToken, grows, findScreenType, usesNewMovementType, movementType, itemId);
		CreateItemDisplayObject(RunnerStage.Persistence.RenderTextureManager.PowerUpObj);
	}

	protected override void ItemCollected()
	{
		ItemDisplay.Remove();

		if (!CurrentGameData.IsPoweredUp)
		{
			RunnerStage.Player.PowerUp();
			if (CurrentGameData.HasCollectedPowerUp)
			{
				DisplayPowerUpName(true);
			}
			else
			{
				CurrentGameData.HasCollectedPowerUp = true;
				StartCoroutine(RoutinePickupItemDelay());
			}
		}
		else
		{
			if(CurrentGameData.EquippedDestroyer == DestroyerType.Manowar && RunnerStage.Player.FlameShieldCanBeRenewed)
			{
				RunnerStage.Player.RenewFlameShield();
				RunnerStage.UISystem.TextManager.ShowMessage(CurrentGameData.DestroyerWeapons[DestroyerType.Manowar].GetNameCode + "_RENEW", true);
			}
		}
	}

	private System.Collections.IEnumerator RoutinePickupItemDelay()
	{
		yield return new WaitForSeconds(0.1f);

		// DisplayPowerUpName is passed to the menu as its callback; the menu opens only if the
		// player is still alive.
		RunnerStage.UISystem.MenuDictionary[MenuType.SpecialItem].GetComponent<MenuSpecialItem>().ItemSetup(PooledItemType.PowerUp, 0, false, DisplayPowerUpName);
		if (RunnerStage.Player.IsAlive)
		{
			RunnerStage.UISystem.OpenMenu(MenuType.SpecialItem);
		}
	}

	private void DisplayPowerUpName(bool com)
	{
		RunnerStage.UISystem.TextManager.ShowMessage(CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].EnhancementNameCode, true);
	}
}
