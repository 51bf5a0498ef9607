/*
 * Entity-list variant that forgets each entity DamageTickInterval seconds after hitting it, so a
 * target that stays in contact is hit again once per interval. Its list is created by
 * ActivateEntityList.
 */
using System.Collections;
using UnityEngine;

public class DamageColliderTicker : DamageCollider
{
	private YieldInstruction YieldDamageTick { get; set; }

	public float DamageTickInterval = 0.1f;

	private void Awake()
	{
		YieldDamageTick = new WaitForSeconds(DamageTickInterval);
	}

	protected override bool UpdateEntityList(HitCollider hitCollider)
	{
		if (!EntityList.Contains(hitCollider.Parent))
		{
			EntityList.Add(hitCollider.Parent);
			StartCoroutine(RoutineDamageTick(hitCollider.Parent));
			return true;
		}
		return false;
	}

	private IEnumerator RoutineDamageTick(Entity entity)
	{
		yield return YieldDamageTick;
		if (entity != null && EntityList.Contains(entity))
		{
			EntityList.Remove(entity);
		}
	}
}
