/*
 * Weapon pickup. SetWeaponData builds the display from the data's pickup object; when that is
 * missing it uses the first object for melee weapons or the weapon object otherwise. It then
 * floats toward the player. Collecting refills energy, marks the weapon owned in the table for its
 * base type and starts a new found-weapon sequence.
 */
using UnityEngine;

public class ItemWeapon : ItemWeaponOrModule
{
	public override string IdPrefix { get { return "WEAP"; } }

	private WeaponBaseData WeaponBaseData { get; set; }

	public override void SetWeaponData(WeaponBaseData weaponBaseData, WeaponDropMovementMode movementMode, Vector3 dir, float force, FunctionBool collectFunction = null)
	{
		WeaponBaseData = weaponBaseData;
		if (WeaponBaseData.ItemPickupObj == null)
		{
			GameObject obj;
			if (weaponBaseData.BaseWeaponType == BaseWeaponType.Melee)
			{
				obj = weaponBaseData.ObjArray[0];
			}
			else
			{
				obj = weaponBaseData.WeaponObj;
            }

            CreateItemDisplayObject(obj);
		}
		else
		{
			CreateItemDisplayObject(WeaponBaseData.ItemPickupObj);
		}
		CollectFunction = collectFunction;

		FloatTowardsPlayer(movementMode, dir, force);
	}

	protected override void ItemCollected()
	{
		RunnerStage.Player.Energy = RunnerStage.Player.EnergyMax;

		switch (WeaponBaseData.BaseWeaponType)
		{
			case BaseWeaponType.Destroyer:
				RunnerStage.CurrentGameData.DestroyerWeapons[WeaponBaseData.DestroyerType].Owned = true;
				break;

			case BaseWeaponType.Melee:
				RunnerStage.CurrentGameData.MeleeWeapons[WeaponBaseData.MeleeType].Owned = true;
				break;

			case BaseWeaponType.Auxiliary:
				RunnerStage.CurrentGameData.AuxiliaryWeapons[WeaponBaseData.AuxiliaryType].Owned = true;
				break;
		}

		ItemDisplay.Remove();

		// The sequence is given this item, its token (still set, because Remove runs after this
		// hook) and the collect callback.
		Instantiate(RunnerStage.ReferenceHolder.FoundNewWeaponSequenceObj).GetComponent<FoundNewWeaponSequence>().Go(RunnerStage, WeaponBaseData, this, ItemToken, CollectFunction);
	}
}
