/*
 * A tail plate body part whose death only runs the base BodyPart handling.
 */
using UnityEngine;

public class DragonMechTailPlate : BodyPart
{
	[SerializeField] private DamageCollider DamageCollider;

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
	}
}
