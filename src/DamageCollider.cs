/*
 * Turns its inspector settings into a DamageData for each contact and passes it to the target
 * HitCollider, whose returned result decides whether ImpactFunction runs. Optional per-attack
 * lists stop repeat hits, either per collider (SingleHitPerTarget or NewAttack) or per entity
 * (ActivateEntityList), and subclasses can override the entity check. DamageData is a plain struct
 * that carries attack inputs and hit results; its constructor builds an instant-kill preset.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageCollider : MonoBehaviour
{
	public AttackType AttackType;
    public int AttackLevel;
	public bool SingleHitPerTarget;
	public ImpactLevelType ImpactLevel;
	public DamageAmountType DamageAmountType;
	public int Damage;
	public DamageType DamageType;
	public float DamageMultiplier = 1f;
	public HitSoundType HitSoundType;
	public int BurnBuildUp;
	public int ColdBuildUp;
	public AttackStatusEffect StatusEffect;
	public Collider Collider;
	public bool CreatesSmallImpact;

	private bool UsesColliderList { get; set; }
	public List<HitCollider> ColliderList { get; set; }
	public SlashType SlashType { get; set; }
	public bool UsesEntityList { get; set; }
	public List<Entity> EntityList { get; set; }
	public  Entity Parent { get; set; }
	public DamageDataFunction ImpactFunction { get; set; }

	/// <summary>
	/// A collider with no HitCollider component counts as a failed hit.
	/// </summary>
	public HitResultType Collision(Collider col, Vector3 pos, Vector3 dir)
	{
		HitCollider hitCollider = col.GetComponent<HitCollider>();
		if (hitCollider)
		{
			return Collision(hitCollider, pos, dir);
		}
		return HitResultType.Fail;
	}

	public HitResultType Collision(HitCollider hitCollider, Vector3 pos, Vector3 dir)
	{
		if (!enabled)
		{
			return HitResultType.Fail;
		}
		// A collider already in the list is rejected even when the entity list is the one
		// recording hits.
		if (UsesColliderList && ColliderList.Contains(hitCollider))
		{
			return HitResultType.Fail;
		}
		// The entity list takes precedence: when both lists are active, new hits are recorded only
		// by entity.
		if (UsesEntityList)
		{
			if (!UpdateEntityList(hitCollider))
			{
				return HitResultType.Fail;
			}
		}
		else if (UsesColliderList)
		{
			if(!ColliderList.Contains(hitCollider))
			{
				ColliderList.Add(hitCollider);
			}
			else
			{
				return HitResultType.Fail;
			}
		}

		// The hit point is whatever the caller passes, and the game data comes from the target's
		// stage.
		DamageData damageData = SetDamageData(pos, dir, hitCollider.Parent.RunnerStage.CurrentGameData);
		// DamageData is a struct, so the copy returned by Hit must be kept to read its HitResult.
		damageData = hitCollider.Hit(damageData);

		// Blocked hits also trigger the impact callback; Fail and other results do not.
		if (ImpactFunction != null && (damageData.HitResult == HitResultType.Success || damageData.HitResult == HitResultType.Blocked))
		{
			ImpactFunction(damageData);
		}

		return damageData.HitResult;
	}

	/// <summary>
	/// Returns true only the first time an entity is seen on this attack.
	/// </summary>
	protected virtual bool UpdateEntityList(HitCollider hitCollider)
	{
		if (!EntityList.Contains(hitCollider.Parent))
		{
			EntityList.Add(hitCollider.Parent);
			return true;
		}
		return false;
	}

	private void Awake()
	{
		if (SingleHitPerTarget)
		{
			ActivateColliderList();
		}
	}

	public void ActivateColliderList()
	{
		UsesColliderList = true;
		ColliderList = new List<HitCollider>();
	}

	public void ActivateEntityList()
	{
		UsesEntityList = true;
		EntityList = new List<Entity>();
	}

	public void SetupMelee(Entity parent)
	{
		Parent = parent;
		NewAttack();
	}

	/// <summary>
	/// Replaces the collider list with a new empty one, so every target can be hit once more. It
	/// also turns on collider checks even when SingleHitPerTarget is off.
	/// </summary>
	public void NewAttack()
	{
		ActivateColliderList();
	}

	/// <summary>
	/// Fields not set here, such as FinalDamage, EntityHit and HitResult, keep their default
	/// values.
	/// </summary>
	public DamageData SetDamageData(Vector3 hitPoint, Vector3 hitDir, CurrentGameData currentGameData)
	{
		return new DamageData
		{
			BaseDamage = GetDamageFromAmountType(DamageAmountType),
			DamageType = DamageType,
			Parent = Parent,
			AttackType = AttackType,
			AttackLevel = AttackLevel, 
			ImpactLevel = ImpactLevel,
			DamageMultiplier = DamageMultiplier,
			BurnBuildUp = BurnBuildUp,
			ColdBuildUp = ColdBuildUp,
			StatusEffect = StatusEffect,
			SlashType = SlashType,
			HitSoundType = HitSoundType,
			HitPoint = hitPoint,
			HitDir3D = hitDir,
			CreatesSmallImpact = CreatesSmallImpact
		};
	}

	/// <summary>
	/// Custom uses the Damage field; every other amount type gives a flat 10.
	/// </summary>
	private int GetDamageFromAmountType(DamageAmountType damageAmountType)
	{
		if (damageAmountType == DamageAmountType.Custom)
		{
			return Damage;
		}
		else
		{
			return 10;
		}
	}
}

public struct DamageData
{
    public int BaseDamage;
    public DamageType DamageType;
    public int FinalDamage;
    public float DamageMultiplier;
    public AttackType AttackType;
    public ImpactLevelType ImpactLevel;
    public int AttackLevel;
    public BodyType BodyTypeHit;
    public ColliderHardnessType HardnessType;
    public int BurnBuildUp;
    public int ColdBuildUp;
    public SlashType SlashType;
    public Entity Parent;
    public Entity EntityHit;
    public EnergyYieldRating EnergyYieldRating;
    public HitCollider HitColliderHit;
    public Vector3 HitPoint;
    public Vector3 HitDir3D;
    public Vector3 HitDir2D;
    public int HitDirX;
    public HitResultType HitResult;
    public HitSoundType HitSoundType;
	public bool CreatesSmallImpact;
    public AttackStatusEffect StatusEffect;

    /// <summary>
    /// Instant-kill preset: FinalDamage copies the 999999 base and there is no attacking parent.
    /// Collider traits are read from hitColliderHit, so both it and entityHit must be non-null.
    /// </summary>
    public DamageData(Entity entityHit, HitCollider hitColliderHit, Vector3 dir)
    {
        this.BaseDamage = 999999;
        this.DamageType = DamageType.Physical;
        this.FinalDamage = BaseDamage;
        this.DamageMultiplier = 1f;
        this.AttackType = AttackType.InstantKill;
        this.ImpactLevel = ImpactLevelType.Weak;
        this.AttackLevel = 10;
        this.BurnBuildUp = 0;
        this.ColdBuildUp = 0;
        this.HitColliderHit = hitColliderHit;
        this.BodyTypeHit = hitColliderHit.BodyType;
        this.HardnessType = hitColliderHit.HardnessType;
        this.EnergyYieldRating = hitColliderHit.EnergyYieldRating;
        this.EntityHit = entityHit;
        this.Parent = null;
        this.HitPoint = entityHit.CentralPoint;
        this.HitDir3D = dir;
        this.HitDir2D = Vector2.zero;
        this.HitDirX = 0;
        this.HitResult = HitResultType.Success;
        this.HitSoundType = HitSoundType.None;
        this.SlashType = SlashType.NotSlash;
        this.StatusEffect = AttackStatusEffect.None;
        this.CreatesSmallImpact = false;
    }
}
