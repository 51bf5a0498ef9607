/*
 * Detects clashes between melee weapons by running overlap queries against a fixed layer mask. For
 * each SwordClasher found that belongs to another parent, it starts a clash on this weapon at the
 * midpoint between the two. Initiate or InitiateSphere must run first to set the parent, weapon
 * and mask. UpdateAttack is called per swing step and tests a capsule from the swing origin to its
 * destination. StartSphereCollision instead runs a coroutine that tests a sphere every fixed
 * update. Disable clears IsActive, which ends that coroutine, and returns the object to the
 * Default layer.
 */
using System.Collections;
using UnityEngine;

public class SwordClasher : MonoBehaviour
{
	private bool IsActive { get; set; }

	public Entity Parent { get; set; }

	public MeleeWeapon MeleeWeapon { get; set; }

	private int HitMask { get; set; }

	public void Initiate(Entity parent, MeleeWeapon meleeWeapon, float radius)
	{
		this.Parent = parent;
		this.MeleeWeapon = meleeWeapon;
		this.Collider.radius = radius;
		this.HitMask = 536870912;
	}

	public void InitiateSphere(Entity parent, MeleeWeapon meleeWeapon)
	{
		this.Parent = parent;
		this.MeleeWeapon = meleeWeapon;
		this.HitMask = 536870912;
	}

	/// <summary>
	/// The first call after Disable moves the object onto the SwordClash layer; later calls only
	/// update placement and query.
	/// </summary>
	public void UpdateAttack(SwingData swingData)
	{
		if (!this.IsActive)
		{
			this.IsActive = true;
			base.gameObject.layer = Constants.Layers.SwordClash;
		}
		base.transform.position = swingData.Origin;
		// The capsule is positioned along the swing ray at its length, while the overlap test
		// itself uses the swing endpoints and the collider's radius directly.
		this.Collider.height = swingData.RayLength;
		base.transform.rotation = Quaternion.LookRotation(swingData.RayDir);
		Collider[] array = Physics.OverlapCapsule(swingData.Origin, swingData.Destination, this.Collider.radius, this.HitMask, QueryTriggerInteraction.Collide);
		if (array != null && array.Length > 0f)
		{
			foreach (Collider collider in array)
			{
				// Each collider found must carry a SwordClasher. It is skipped once this weapon is
				// clashing, when both belong to the same parent, or when the other weapon is
				// already clashing.
				if (!this.MeleeWeapon.IsClashing)
				{
					SwordClasher component = collider.GetComponent<SwordClasher>();
					if (this.Parent != component.Parent && !component.MeleeWeapon.IsClashing)
					{
						Vector3 clashPoint = Vector3.Lerp(swingData.Origin, collider.transform.position, 0.5f);
						this.MeleeWeapon.InitiateClash(component.Parent, component.MeleeWeapon, clashPoint);
					}
				}
			}
		}
	}

	public void StartSphereCollision()
	{
		if (!this.IsActive)
		{
			this.IsActive = true;
			base.gameObject.layer = Constants.Layers.SwordClash;
			base.StartCoroutine(this.RoutineUpdateSphereCollision());
		}
	}

	/// <summary>
	/// Yields on the stage's fixed-update wait and skips the check on frames where Stage.CanUpdate
	/// is false. The loop ends once Disable clears IsActive.
	/// </summary>
	private IEnumerator RoutineUpdateSphereCollision()
	{
		while (this.IsActive)
		{
			if (Stage.CanUpdate)
			{
				this.UpdateSphereAttack();
			}
			yield return this.Parent.RunnerStage.YieldFixedUpdate;
		}
		yield break;
	}

	public void UpdateSphereAttack()
	{
		// Uses the sphere collider's radius, unscaled by the transform; the clash point is halfway
		// between the two clashers' positions.
		Collider[] array = Physics.OverlapSphere(base.transform.position, this.SphereCollider.radius, this.HitMask);
		if (array != null && (float)array.Length > 0f)
		{
			foreach (Collider collider in array)
			{
				if (!this.MeleeWeapon.IsClashing)
				{
					SwordClasher component = collider.GetComponent<SwordClasher>();
					if (this.Parent != component.Parent && !component.MeleeWeapon.IsClashing)
					{
						Vector3 clashPoint = Vector3.Lerp(base.transform.position, collider.transform.position, 0.5f);
						this.MeleeWeapon.InitiateClash(component.Parent, component.MeleeWeapon, clashPoint);
					}
				}
			}
		}
	}

	public void Disable()
	{
		if (this.IsActive)
		{
			this.IsActive = false;
			base.gameObject.layer = Constants.Layers.Default;
		}
	}

	[SerializeField]
	private CapsuleCollider Collider;

	[SerializeField]
	private SphereCollider SphereCollider;
}
