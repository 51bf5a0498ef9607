/*
 * Forwards trigger enter, trigger stay and each collision contact to the DamageCollider, but only
 * for HitColliders whose parent is InHitView. Trigger stay repeats every physics step, so stopping
 * repeat hits relies on the collider's lists.
 */
using UnityEngine;

public class DamageColliderContact : MonoBehaviour
{
	[SerializeField] protected DamageCollider DamageCollider;

	private void OnTriggerEnter(Collider col)
	{
		Hit(col);
	}

	private void OnTriggerStay(Collider col)
	{
		Hit(col);
	}

	private void OnCollisionEnter(Collision col)
	{
		foreach (ContactPoint contactPoint in col.contacts)
		{
			Hit(contactPoint.otherCollider);
		}
	}

	protected virtual void Hit(Collider col)
	{
		HitCollider hitCollider = col.GetComponent<HitCollider>();
		if (hitCollider && hitCollider.Parent.InHitView)
		{
			Vector3 dir = Calculations.GetDirBetween2Vectors(DamageCollider.transform.position, hitCollider.CentralPoint);
			DamageCollider.Collision(hitCollider, hitCollider.Parent.GorePoint, dir);
		}
	}
}
