/*
 * Represents one hittable part of an Entity and turns incoming DamageData into a hit result.
 * Initiate must run first: it sets the parent, remembers the collider's layer and builds the
 * resistance table that Hit reads. Hit scales base damage by resistance, multipliers and any
 * weak-point bonus. It then either passes the hit to the parent, reports it as blocked, or fails
 * it. SetLayer and EnableCollider switch the collider's layer while keeping the saved layer for
 * re-enabling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HitCollider : MonoBehaviour
{
	public float DamageMultiplier { get; set; }

	public Entity Parent { get; set; }

	public Vector3 CentralPoint
	{
		get
		{
			if (this.CentralPointTrans)
			{
				return this.CentralPointTrans.transform.position;
			}
			return base.transform.position;
		}
	}

	/// <summary>
	/// Reads a SphereCollider on this object and scales its radius by the parent transform's X
	/// scale only, so both must exist.
	/// </summary>
	public float Radius
	{
		get
		{
			return base.GetComponent<SphereCollider>().radius * base.transform.parent.localScale.x;
		}
	}

	private int SavedLayer { get; set; }

	public void Initiate(Entity parent)
	{
		this.Parent = parent;
		this.SavedLayer = this.Collider.gameObject.layer;
		this.DamageMultiplier = 1f;
		this.Resistances = new Dictionary<DamageType, DamageResistanceType>();
		this.Resistances[DamageType.Physical] = this.PhysicalResistance;
		this.Resistances[DamageType.Fire] = this.FireResistance;
		this.Resistances[DamageType.Electric] = this.ElectricResistance;
		this.Resistances[DamageType.Cold] = this.ColdResistance;
	}

	public void SetLayer(int layer)
	{
		this.Collider.gameObject.layer = layer;
		this.SavedLayer = layer;
	}

	/// <summary>
	/// Enabling restores SavedLayer. Disabling moves the collider to the Default layer, or to
	/// Terrain when BecomesTerrainWhenDisabled is set.
	/// </summary>
	public void EnableCollider(bool com)
	{
		if (com)
		{
			this.Collider.gameObject.layer = this.SavedLayer;
		}
		else if (this.Collider != null)
		{
			if (!this.BecomesTerrainWhenDisabled)
			{
				this.Collider.gameObject.layer = Constants.Layers.Default;
			}
			else
			{
				this.Collider.gameObject.layer = Constants.Layers.Terrain;
			}
		}
	}

	public DamageData Hit(DamageData damageData)
	{
		damageData.EntityHit = this.Parent;
		// InstantKill skips the alive, invulnerability, block and resistance checks and sets
		// damage to the parent's HPMax.
		if (damageData.AttackType == AttackType.InstantKill)
		{
			damageData.FinalDamage = this.Parent.HPMax;
			damageData.HitResult = this.Parent.Hit(damageData);
			return damageData;
		}
		if (this.Parent.IsAlive && !this.Parent.IsInvulnerable)
		{
			damageData.BodyTypeHit = this.BodyType;
			damageData.HardnessType = this.HardnessType;
			// For example, BaseDamage 10 on Half resistance with multipliers of 1 and 1.5 gives
			// 7.5, which rounds to 8 before any weak-point bonus. An Absorb resistance makes the
			// damage negative.
			float damage = (float)damageData.BaseDamage * this.GetMultiplierForDamageType(damageData.DamageType);
			damage = damage * this.DamageMultiplier * damageData.DamageMultiplier;
			if (this.IsWeakPoint)
			{
				damage *= Constants.Damage.WeakPointDamageMultiplier;
			}
			damageData.FinalDamage = Mathf.RoundToInt(damage);
			// Any of three conditions blocks the hit: the parent's own block check, an AttackLevel
			// below DefenceLevel, or, when the vulnerability list is in use, an attack type
			// missing from it.
			bool flag = this.Parent.CheckForBlock(damageData);
			if (damageData.AttackLevel < this.DefenceLevel)
			{
				flag = true;
			}
			if (this.UsesAttackTypeVulnerabilities && !this.AttackTypeVulnerabilityList.Contains(damageData.AttackType))
			{
				flag = true;
			}
			if (!flag)
			{
				damageData.HitResult = this.Parent.Hit(damageData);
				return damageData;
			}
			// A blocked hit reports Blocked or BlockedPassThrough depending on
			// FailedAttackInteraction. A melee hit on a projectile entity becomes Fail instead and
			// skips AttackWasBlocked.
			if (this.FailedAttackInteraction == FailedAttackInteractionType.Collide)
			{
				damageData.HitResult = HitResultType.Blocked;
			}
			else
			{
				damageData.HitResult = HitResultType.BlockedPassThrough;
			}
			if (damageData.AttackType == AttackType.Melee && damageData.EntityHit.IsProjectile)
			{
				damageData.HitResult = HitResultType.Fail;
			}
			else
			{
				damageData.EntityHit.AttackWasBlocked(damageData);
			}
			return damageData;
		}
		else
		{
			// A dead or invulnerable parent gives Fail without the parent being called.
			damageData.HitResult = HitResultType.Fail;
		}
		return damageData;
	}

	/// <summary>
	/// Initiate fills only Physical, Fire, Electric and Cold, and the dictionary indexer throws
	/// KeyNotFoundException for any other key.
	/// </summary>
	private float GetMultiplierForDamageType(DamageType type)
	{
		switch (this.Resistances[type])
		{
		case DamageResistanceType.Normal:
			return 1f;
		case DamageResistanceType.Double:
			return 2f;
		case DamageResistanceType.Half:
			return 0.5f;
		case DamageResistanceType.OneFifth:
			return 0.2f;
		case DamageResistanceType.Nullify:
			return 0f;
		case DamageResistanceType.Absorb:
			return -1f;
		default:
			return 1f;
		}
	}

	public LockOnLevel LockOnLevel = LockOnLevel.On;

	public Transform CentralPointTrans;

	public int DefenceLevel;

	public EnergyYieldRating EnergyYieldRating;

	public FailedAttackInteractionType FailedAttackInteraction;

	public BodyType BodyType;

	public ColliderHardnessType HardnessType = ColliderHardnessType.CauseCriticalSlash;

	public DamageResistanceType PhysicalResistance;

	public DamageResistanceType FireResistance;

	public DamageResistanceType ElectricResistance;

	public DamageResistanceType ColdResistance;

	public bool IsWeakPoint;

	public bool BecomesTerrainWhenDisabled;

	public bool CanBePenetrated;

	public Collider Collider;

	public bool CanSmashThrough;

	public Dictionary<DamageType, DamageResistanceType> Resistances;

	public bool UsesAttackTypeVulnerabilities;

	public List<AttackType> AttackTypeVulnerabilityList;
}
