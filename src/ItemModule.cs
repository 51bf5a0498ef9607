/*
 * Pickup that grants a module. SetModuleData stores the module data, builds its display object and
 * sets it floating toward the player. On collection the module is marked owned, the display is
 * removed, and the module is granted with the collect callback after a 0.1 second delay.
 */
using UnityEngine;

public class ItemModule : ItemWeaponOrModule
{
	public override string IdPrefix { get { return "MODULE"; } }

	private ModuleBaseData ModuleBaseData { get; set; }

	public override void SetModuleData(ModuleBaseData moduleBaseData, WeaponDropMovementMode movementMode, Vector3 dir, float force, FunctionBool collectFunction = null)
	{
		ModuleBaseData = moduleBaseData;
		CreateItemDisplayObject(moduleBaseData.ModuleItemObj);
		CollectFunction = collectFunction;

		FloatTowardsPlayer(movementMode, dir, force);
	}

	protected override void ItemCollected()
	{
		RunnerStage.CurrentGameData.Modules[ModuleBaseData.ModuleType].Owned = true;
		ItemDisplay.Remove();
		StartCoroutine(RoutinePickupModuleDelay());
	}

	private System.Collections.IEnumerator RoutinePickupModuleDelay()
	{
		yield return new WaitForSeconds(0.1f);

		RunnerStage.GainModule(ModuleBaseData.ModuleType, CollectFunction);
	}
}
