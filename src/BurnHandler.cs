/*
 * Tracks fire and cold build-up on one entity and drives it through a single BurnState. Burn and
 * Freeze add build-up, and crossing a threshold derived from the parent's maximum HP switches the
 * state to Burning or Frozen. Every state change goes through the BurnState setter into
 * UpdateBurnState, which starts the cooldown and damage coroutines and spawns pooled particle
 * effects on the burn bodies. Burn and Freeze both refill one shared cooldown counter, which the
 * running build-up coroutine drains back to Off. A separate holy status builds up from ApplyHoly,
 * fires one pooled beam at its limit, then recovers to Off. CoolOff and OnDestroy force both
 * states Off so that their cleanup runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BurnHandler : MonoBehaviour
{
	[SerializeField] private Entity Parent;
	[SerializeField] public Flammability Flammability;
    [SerializeField] public Flammability Freezability;
    [SerializeField] public HolyBeamType HolyBeamType;
	/// <summary>
	/// Anchor transforms, offsets, sizes and surface areas for spawned effects. Holy effects and
	/// the beam use only the first entry, so the list must be non-empty when holy is applied.
	/// </summary>
	[SerializeField] private List<BurnBodyData> BurnBodyList;
	[SerializeField] private bool ShowGizmos = true;
	private BurnStateType _BurnState;
	/// <summary>
	/// Only a real change reaches UpdateBurnState, so setting the current state again starts no
	/// second coroutine and spawns no duplicate effects.
	/// </summary>
	public BurnStateType BurnState
	{
		get { return _BurnState; }
		set
		{
			if (value != _BurnState)
			{
				BurnStateType previousBurnState = _BurnState;
				_BurnState = value;
				UpdateBurnState(previousBurnState, value);
			}
		}
	}


    #region Burn/Cold Variables
    private float BurnBuildUp { get; set; }
	private float ColdBuildUp { get; set; }
    private List<PooledPTFX> BurnPTFXList { get; set; }
	/// <summary>
	/// Burn and Freeze refill this to CoolingDuration, and the build-up coroutines drain it.
	/// Reaching zero turns the state Off.
	/// </summary>
	private float CooldownCounter { get; set; }

	private float BurnThreshold { get; set; }
	private float FreezeThreshold { get; set; }
	/// <summary>
	/// Thresholds and tick damage are computed once, on first use, so later changes to the parent's
	/// HPMax, Flammability or Freezability are not picked up.
	/// </summary>
	private bool HasSetBurnThreshold { get; set; }
	private bool HasSetFreezeThreshold { get; set; }

	/// <summary>
	/// This is both the refill value and the drain divisor. The counter falls by 1/1.85 per second
	/// from 1.85, so a state lasts about 3.42 s of updating time after the last hit.
	/// </summary>
	private const float CoolingDuration = 1.85f;

	private const float FlamePTFXAreaMultiplier = 12f;
	private const float EmberPTFXAreaMultiplier = 16f;

	private const float FreezeCloudPTFXAreaMultiplier = 9f;
	private const float IceCrystalPTFXAreaMultiplier = 10f;

	private DamageData BurnDamage;
	private DamageData FrostDamage;

    /// <summary>
    /// Records the DamageData whose hit pushed the state into Burning or Frozen.
    /// </summary>
    [HideInInspector] public DamageData BurnOrFreezeTriggerDamageData;
	#endregion

	#region Holy Variables
	private float HolyBuildUp { get; set; }
	private float HolyCooldownCounter { get; set; }
	private enum HolyEffectStatus { Off, Building, Beamed }
	private bool HasSetupHoly { get; set; }
	private PooledProjectileType HolyBeamProjectileType { get; set; }
	private PooledPTFXType HolyBeamImpactType { get; set; }
	private float HolyBuildUpMultiplier { get; set; }
	private float HolyCooldownDuration { get; set; }
	/// <summary>
	/// Holy build-up is clamped to this, and reaching it fires the beam. It is also the refill
	/// value of HolyCooldownCounter.
	/// </summary>
	private const float HolyTimeLimit = 1f;
    /// <summary>
    /// Per-layer emission multipliers for the holy effect. AddBurn fills them in, and ApplyHoly
    /// scales them by HolyBuildUp.
    /// </summary>
    private float[] HolyPTFXCountArray { get; set; }
    private const float HolyPTFXAreaMultiplier1 = 11f;
    private const float HolyPTFXAreaMultiplier2 = 9f;
    private PooledPTFX HolyPTFX { get; set; }
	private ParticleSystem[] HolyPTFXArray { get; set; }

	private HolyEffectStatus _HolyStatus;
	/// <summary>
	/// As with BurnState, only an actual change calls UpdateHolyState.
	/// </summary>
	private HolyEffectStatus HolyStatus
	{
		get { return _HolyStatus; }
		set
		{
			if (value != _HolyStatus)
			{
				HolyEffectStatus previousHolyStatus = _HolyStatus;
				_HolyStatus = value;
				UpdateHolyState(previousHolyStatus, value);
			}
		}
	}
	#endregion


	#region Burn/Cold Function
	/// <summary>
	/// Adds fire build-up, capped at 100, clears cold build-up and refills the cooldown. Entering
	/// from any non-fire state goes through BurnBuilding, and the threshold check below can then
	/// move straight to Burning in the same call.
	/// </summary>
	public void Burn(DamageData damageData)
	{
		BurnBuildUp = Mathf.Clamp(BurnBuildUp + damageData.BurnBuildUp, 0f, 100f);
		ColdBuildUp = 0f;
		CooldownCounter = CoolingDuration;
        
		if (BurnState != BurnStateType.BurnBuilding && BurnState != BurnStateType.Burning)
		{
			if (!HasSetBurnThreshold)
			{
				HasSetBurnThreshold = true;
                float flammabilityMultiplier = 1f;
                switch (Flammability)
                {
                    case Flammability.Average:
                        break;
                    case Flammability.High:
                        flammabilityMultiplier = 0.5f;
                        break;
                    case Flammability.Low:
                        flammabilityMultiplier = 1.5f;
                        break;
                    case Flammability.Instant:
                        flammabilityMultiplier = 0f;
                        break;
                }
				// With HPMax 100 this gives 25, halved to 12.5 for High. HPMax 400 clamps to 60,
				// and Low raises it to 90, still reachable under the 100 cap. Instant gives 0, so
				// the first Burn ignites.
				BurnThreshold = Mathf.Clamp(Parent.HPMax * 0.25f, 10f, 60f) * flammabilityMultiplier;
				BurnDamage = new DamageData();
				BurnDamage.DamageMultiplier = 1f;
				BurnDamage.DamageType = DamageType.Fire;
				// Tick damage is 2% of HPMax, clamped to 1..6 and floored; HPMax 150 gives 3.
				BurnDamage.BaseDamage = Mathf.FloorToInt(Mathf.Clamp(Parent.HPMax * 0.02f, 1f, 6f));
				BurnDamage.AttackType = AttackType.DamageTick;
			}
			BurnState = BurnStateType.BurnBuilding;
		}

        // This is checked after the state switch, so one large hit can ignite at once. While
        // already Burning it is skipped, and the call only refreshes the cooldown.
        if (BurnState == BurnStateType.BurnBuilding && BurnBuildUp >= BurnThreshold)
        {
            BurnOrFreezeTriggerDamageData = damageData;
            BurnState = BurnStateType.Burning;
        }
	}

	/// <summary>
	/// Cold counterpart of Burn. Here BurnBuildUp is left untouched; fire build-up is cleared only
	/// when UpdateBurnState leaves Burning.
	/// </summary>
	public void Freeze(DamageData damageData)
	{
		ColdBuildUp = Mathf.Clamp(ColdBuildUp + damageData.ColdBuildUp, 0f, 100f);
		CooldownCounter = CoolingDuration;

		if (BurnState != BurnStateType.ColdBuilding && BurnState != BurnStateType.Frozen)
		{
			if (!HasSetFreezeThreshold)
			{
				HasSetFreezeThreshold = true;
                float freezabilityMultiplier = 1f;
				switch (Freezability)
				{
					case Flammability.Average:
						break;
					case Flammability.High:
						freezabilityMultiplier = 0.5f;
						break;
					case Flammability.Low:
                        freezabilityMultiplier = 1.5f;
						break;
					case Flammability.Instant:
                        freezabilityMultiplier = 0f;
						break;
				}
				// Same formula as the burn threshold, using Freezability.
				FreezeThreshold = Mathf.Clamp(Parent.HPMax * 0.25f, 10f, 60f) * freezabilityMultiplier;
				FrostDamage = new DamageData();
				FrostDamage.DamageMultiplier = 1f;
				FrostDamage.DamageType = DamageType.Cold;
				FrostDamage.BaseDamage = Mathf.FloorToInt(Mathf.Clamp(Parent.HPMax * 0.02f, 1f, 6f));
				FrostDamage.AttackType = AttackType.DamageTick;
			}
            BurnState = BurnStateType.ColdBuilding;
		}

		if (BurnState == BurnStateType.ColdBuilding && ColdBuildUp >= FreezeThreshold)
        {
            BurnOrFreezeTriggerDamageData = damageData;
            BurnState = BurnStateType.Frozen;
		}
	}

	/// <summary>
	/// One routine covers both BurnBuilding and Burning, because the loop ends only on Off or a
	/// cold state. A frame where Stage.CanUpdate is false leaves the counter unchanged.
	/// </summary>
	private IEnumerator RoutineBurnBuildUp()
	{
		while (Parent.IsAlive && (BurnState != BurnStateType.Off && BurnState != BurnStateType.ColdBuilding && BurnState != BurnStateType.Frozen))
		{
			if (Stage.CanUpdate)
			{
				CooldownCounter = Mathf.MoveTowards(CooldownCounter, 0f, Time.deltaTime / CoolingDuration);
				// Setting Off here ends the loop on its next check.
				if (Mathf.Approximately(CooldownCounter, 0f))
				{
					BurnState = BurnStateType.Off;
				}
			}
			yield return null;
		}
		// If the parent died mid-fire, force Off so that effects are cleared and build-up is
		// reset.
		if (!Parent.IsAlive)
		{
			BurnState = BurnStateType.Off;
		}
	}

	private IEnumerator RoutineColdBuildUp()
	{
		while (Parent.IsAlive && (BurnState != BurnStateType.Off && BurnState != BurnStateType.BurnBuilding && BurnState != BurnStateType.Burning))
		{
			if (Stage.CanUpdate)
			{
				CooldownCounter = Mathf.MoveTowards(CooldownCounter, 0f, Time.deltaTime / CoolingDuration);
				if (Mathf.Approximately(CooldownCounter, 0f))
				{
					BurnState = BurnStateType.Off;
				}
			}
			yield return null;
		}
		// A FrozenFall state is kept on death rather than reset to Off.
		if (!Parent.IsAlive && (BurnState != BurnStateType.FrozenFall))
		{
			BurnState = BurnStateType.Off;
		}
	}

	/// <summary>
	/// Runs once per real state change. Each case undoes what the previous state set up, such as
	/// effects or Parent.Freeze(true), before setting up its own.
	/// </summary>
	private void UpdateBurnState(BurnStateType previousBurnState, BurnStateType newBurnState)
	{
		switch (newBurnState)
		{
			case BurnStateType.Off:
				BurnBuildUp = 0f;
				ColdBuildUp = 0f;
                CooldownCounter = 0f;
				// Only Burning, Frozen and FrozenFall spawn effects, so only leaving them needs a
				// clear. Freeze(false) pairs with the Freeze(true) made on entering Frozen.
				if (previousBurnState == BurnStateType.Burning || previousBurnState == BurnStateType.Frozen || previousBurnState == BurnStateType.FrozenFall)
				{
					ClearPTFX(BurnPTFXList);
					if (previousBurnState == BurnStateType.Frozen)
					{
						Parent.Freeze(false);
					}
				}
				break;
			case BurnStateType.BurnBuilding:
				if (previousBurnState == BurnStateType.Frozen)
				{
					ClearPTFX(BurnPTFXList);
					ColdBuildUp = 0f;
					Parent.Freeze(false);
				}
				// Coming back from Burning keeps the build-up routine that is already running, so
				// none is started twice.
				if (previousBurnState != BurnStateType.Burning)
				{
					StartCoroutine(RoutineBurnBuildUp());
				}
				break;
			case BurnStateType.Burning:
				if (BurnPTFXList == null)
				{
					BurnPTFXList = new List<PooledPTFX>();
				}
                if (previousBurnState == BurnStateType.Frozen)
                {
                    ClearPTFX(BurnPTFXList);
                    ColdBuildUp = 0f;
                    Parent.Freeze(false);
                }

				// Damage starts at once, because the tick routine hits before its first wait.
				StartCoroutine(RoutineBurnDamageTick());
				if (BurnBodyList != null)
				{
					foreach (BurnBodyData burnBody in BurnBodyList)
					{
						PooledPTFX pooledPTFX = AddBurn(burnBody, BurnHandlerStatusType.Burn);
						if (pooledPTFX != null)
						{
							BurnPTFXList.Add(pooledPTFX);
						}
					}
				}

				break;
			case BurnStateType.ColdBuilding:
				if (previousBurnState == BurnStateType.Burning)
				{
					ClearPTFX(BurnPTFXList);
					BurnBuildUp = 0f;
				}
				// Same reuse as for fire: a change from Frozen to ColdBuilding keeps the running
				// cold routine.
				if (previousBurnState != BurnStateType.Frozen)
				{
					StartCoroutine(RoutineColdBuildUp());
				}
				break;
			case BurnStateType.Frozen:
				if (BurnPTFXList == null)
				{
					BurnPTFXList = new List<PooledPTFX>();
				}
                if (previousBurnState == BurnStateType.Burning)
                {
                    ClearPTFX(BurnPTFXList);
                    BurnBuildUp = 0f;
                }
                Parent.Freeze(true);
				// An entity already at 0 HP gets no cold ticks, though it is still frozen and
				// still gets effects.
				if (Parent.HP > 0)
				{
					StartCoroutine(RoutineColdDamageTick());
				}
				if (BurnBodyList != null)
				{
					foreach (BurnBodyData burnBody in BurnBodyList)
					{
						PooledPTFX pooledPTFX = AddBurn(burnBody, BurnHandlerStatusType.Cold);
						if (pooledPTFX != null)
						{
							BurnPTFXList.Add(pooledPTFX);
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Detaching first means the stopping effects no longer follow the burn bodies. The list is
	/// emptied and returned; a null list is returned as is.
	/// </summary>
	private List<PooledPTFX> ClearPTFX(List<PooledPTFX> ptfxList)
	{
		if (ptfxList != null)
		{
			foreach (PooledPTFX ptfx in ptfxList)
			{
				ptfx.transform.SetParent(null);
				ptfx.Stop(0.2f);
			}
			ptfxList.Clear();
		}

		return ptfxList;
	}

	private void ClearHolyPTFX()
	{
		if (HolyPTFX != null)
		{
			HolyPTFX.transform.SetParent(null);
			HolyPTFX.Stop(0.2f);
			HolyPTFX = null;
			HolyPTFXArray = null;
		}
	}

	/// <summary>
	/// Pulls one pooled effect for the given status and fits it to a burn body. It returns null
	/// when the pool gives none, and every caller skips that case. Each effect has two particle
	/// layers, the root system and its first child, which use indexes 0 and 1 of the count arrays.
	/// </summary>
	private PooledPTFX AddBurn(BurnBodyData burnBody, BurnHandlerStatusType fxType)
	{
		PooledPTFXType ptfxType = PooledPTFXType.None;
		float[] ptfxCountArray = null;
		switch (fxType)
		{
			case BurnHandlerStatusType.Burn:
				ptfxType = PooledPTFXType.BurnFlames;
				ptfxCountArray = new float[] { FlamePTFXAreaMultiplier, EmberPTFXAreaMultiplier };
				break;
			case BurnHandlerStatusType.Cold:
				ptfxType = PooledPTFXType.Frost;
				ptfxCountArray = new float[] { FreezeCloudPTFXAreaMultiplier, IceCrystalPTFXAreaMultiplier };
				break;
			case BurnHandlerStatusType.Holy:
				ptfxType = PooledPTFXType.Holy;
                HolyPTFXCountArray = new float[] { HolyPTFXAreaMultiplier1, HolyPTFXAreaMultiplier2 };
                // Holy starts with zero emission. ApplyHoly later sets the rates from
                // HolyPTFXCountArray times the current build-up.
                ptfxCountArray = new float[] { 0f, 0f };
				break;
		}
		RunnerStage runnerStage = Parent.RunnerStage;
		PooledPTFX pooledPTFX = runnerStage.PTFXPoolDictionary[ptfxType].PullPTFX();
		if (pooledPTFX != null)
		{
			pooledPTFX.transform.SetParent(burnBody.Parent);
			pooledPTFX.transform.localEulerAngles = Vector3.zero;
			pooledPTFX.transform.localPosition = burnBody.LocalOffset;
			pooledPTFX.transform.localScale = new Vector3(1f, 1f, 1f);

			ParticleSystem[] ptfxArray = new ParticleSystem[] { pooledPTFX.GetPTFX, pooledPTFX.GetPTFX.transform.GetChild(0).GetComponent<ParticleSystem>() };
			int index = 0;
			foreach (ParticleSystem ptfx in ptfxArray)
			{
				ParticleSystem.ShapeModule shapeModule = ptfx.shape;
				shapeModule.scale = burnBody.Size + runnerStage.GetStatusParticleScale(fxType, index);
				ParticleSystem.EmissionModule emissionModule = ptfx.emission;
				// Emission is surface area times the layer multiplier; surface area 2 gives 24
				// flames and 32 embers per second.
				emissionModule.rateOverTime = burnBody.SurfaceArea * ptfxCountArray[index];
                index++;
			}

			pooledPTFX.Go(runnerStage, true);
		}
		return pooledPTFX;
	}

	/// <summary>
	/// Forces both burn/cold and holy to Off, which runs the same cleanup as their cooldowns.
	/// </summary>
	public void CoolOff()
	{
		BurnState = BurnStateType.Off;
		HolyStatus = HolyEffectStatus.Off;
	}
	#endregion

	#region DamageTick
	private IEnumerator RoutineBurnDamageTick()
	{
		// Always damages through the parent's first hit collider, so HitColliders must have at
		// least one entry.
		HitCollider hitCollider = Parent.HitColliders[0];
		while (BurnState == BurnStateType.Burning && Parent.IsAlive)
		{
			hitCollider.Hit(BurnDamage);
			// The loop ends once the state leaves Burning or the parent dies, checked after each
			// tick wait.
			yield return Parent.RunnerStage.YieldBurnTick;
		}
	}

	private IEnumerator RoutineColdDamageTick()
	{
		HitCollider hitCollider = Parent.HitColliders[0];
		while (BurnState == BurnStateType.Frozen && Parent.IsAlive)
		{
			hitCollider.Hit(FrostDamage);
			yield return Parent.RunnerStage.YieldBurnTick;
		}
	}
	#endregion

	#region Holy Function
	/// <summary>
	/// Ignored while Beamed. Each call refills the holy cooldown and adds holyAmount times the
	/// type's multiplier, clamped to 0..1. A Large target at 0.01 needs 100 total, for example four
	/// hits of 25, while a Small one at 0.018 needs about 56.
	/// </summary>
	public void ApplyHoly(int holyAmount)
	{
		if (HolyStatus != HolyEffectStatus.Beamed)
		{
			HolyCooldownCounter = HolyTimeLimit;
			if (HolyStatus == HolyEffectStatus.Off)
			{
				if (!HasSetupHoly)
				{
					HasSetupHoly = true;
					switch (HolyBeamType)
					{
						case HolyBeamType.Large:
							HolyBeamProjectileType = PooledProjectileType.HolyBeam;
							HolyBeamImpactType = PooledPTFXType.HolyBeamImpact;
							HolyBuildUpMultiplier = 0.01f;
							HolyCooldownDuration = 2.2f;
							break;
						case HolyBeamType.Small:
							HolyBeamProjectileType = PooledProjectileType.HolyBeamSmall;
							HolyBeamImpactType = PooledPTFXType.HolyBeamSmallImpact;
							HolyBuildUpMultiplier = 0.018f;
							HolyCooldownDuration = 1.6f;
							break;
					}
				}
				// Setting Building spawns the holy effect through UpdateHolyState, so
				// HolyPTFXArray is ready for the rate update below in this same call.
				HolyStatus = HolyEffectStatus.Building;
				StartCoroutine(RoutineHolyCooldown());
			}
			HolyBuildUp += holyAmount * HolyBuildUpMultiplier;
			HolyBuildUp = Mathf.Clamp(HolyBuildUp, 0f, HolyTimeLimit);
			int index = 0;
			BurnBodyData burnBody = BurnBodyList[0];
			if (HolyPTFXArray != null)
			{
				foreach (ParticleSystem ptfx in HolyPTFXArray)
				{
					ParticleSystem.ShapeModule shapeModule = ptfx.shape;
					shapeModule.scale = burnBody.Size + Parent.RunnerStage.GetStatusParticleScale(BurnHandlerStatusType.Holy, index);
					ParticleSystem.EmissionModule emissionModule = ptfx.emission;
					// Emission grows with build-up; surface area 2 at build-up 0.25 gives 5.5 per
					// second on the first layer.
					emissionModule.rateOverTime = burnBody.SurfaceArea * HolyPTFXCountArray[index] * HolyBuildUp;
					index++;
				}
			}
			
			if (HolyBuildUp >= HolyTimeLimit)
			{
				HolyStatus = HolyEffectStatus.Beamed;
			}
		}
	}

	/// <summary>
	/// ApplyHoly refills the counter to 1, and it drains at 1/1.85 per second. About 1.85 s of
	/// updating time without holy input therefore resets the status to Off.
	/// </summary>
	private IEnumerator RoutineHolyCooldown()
	{
		while (HolyStatus == HolyEffectStatus.Building && Parent.IsAlive)
		{
			if (Stage.CanUpdate)
			{
				HolyCooldownCounter = Mathf.MoveTowards(HolyCooldownCounter, 0f, Time.deltaTime / CoolingDuration);
				if (Mathf.Approximately(HolyCooldownCounter, 0f))
				{
					HolyStatus = HolyEffectStatus.Off;
				}
			}
			yield return null;
		}
		if (!Parent.IsAlive)
		{
			HolyStatus = HolyEffectStatus.Off;
		}
	}

	private void UpdateHolyState(HolyEffectStatus previousHolyStatus, HolyEffectStatus newHolyStatus)
	{
		// Leaving Building always removes the holy effect, whether the build-up expired or the
		// beam fired.
		if (previousHolyStatus == HolyEffectStatus.Building)
		{
			ClearHolyPTFX();
		}
		switch (newHolyStatus)
		{
			case HolyEffectStatus.Building:
				if (BurnBodyList != null)
				{
					
					PooledPTFX pooledPTFX = AddBurn(BurnBodyList[0], BurnHandlerStatusType.Holy);
					if (pooledPTFX != null)
					{
						HolyPTFX = pooledPTFX;
						HolyPTFXArray = new ParticleSystem[] { HolyPTFX.GetPTFX, HolyPTFX.GetPTFX.transform.GetChild(0).GetComponent<ParticleSystem>() };
					}
				}
				break;
			case HolyEffectStatus.Beamed:
				ObjectPoolManager objectPool = Parent.RunnerStage.ObjectPool;
				LaserBeam laserBeam = objectPool.ProjectilePoolDictionary[HolyBeamProjectileType].PullLaser();
				if (laserBeam != null)
				{
					RunnerStage runnerStage = Parent.RunnerStage;

					BurnBodyData burnBody = BurnBodyList[0];
					Transform burnBodyParent = burnBody.Parent;
					// World point of the burn body's offset, measured along its parent's axes and
					// without the parent's scale.
					Vector3 originPoint = burnBodyParent.position + (burnBodyParent.up * burnBody.LocalOffset.y) + (burnBodyParent.right * burnBody.LocalOffset.x) + (burnBodyParent.forward * burnBody.LocalOffset.z);
					Vector3 pos = runnerStage.GetFlattenedZPosition(originPoint, runnerStage.MainRouteForward);
                    
                    Transform fireOriginTrans = runnerStage.GetHolyOriginTrans;
					// The beam origin sits 20 units above the flattened point along the route's up
					// direction and looks straight down at it.
					fireOriginTrans.position = pos + (runnerStage.MainRouteData.UpDir * 20f);
					Quaternion rotation = Quaternion.LookRotation(-runnerStage.MainRouteData.UpDir);
					fireOriginTrans.rotation = rotation;

					runnerStage.CreatePooledPTFX(HolyBeamImpactType, pos, rotation);
					laserBeam.Fire(fireOriginTrans, 1f, true, false, 0f, null);
				}
				// Recovery starts even if no beam could be pulled, so Beamed always returns to
				// Off.
				StartCoroutine(RoutineBeamedRecovery());
				break;
			case HolyEffectStatus.Off:
				HolyBuildUp = 0f;
				HolyCooldownCounter = 0f;
				break;
		}
	}

	/// <summary>
	/// Holds Beamed for HolyCooldownDuration of updating time (2.2 s Large, 1.6 s Small), which
	/// blocks ApplyHoly. It then sets Off unconditionally, also after the parent's death.
	/// </summary>
	private IEnumerator RoutineBeamedRecovery()
	{
		float timer = 0f;
		while (HolyStatus == HolyEffectStatus.Beamed && Parent.IsAlive && timer < HolyCooldownDuration)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}
			yield return null;
		}
		HolyStatus = HolyEffectStatus.Off;
	}
	#endregion

	/// <summary>
	/// Forcing Off runs the state cleanup, which detaches pooled effects before this object goes
	/// away.
	/// </summary>
	private void OnDestroy()
	{
		BurnState = BurnStateType.Off;
		HolyStatus = HolyEffectStatus.Off;
	}
}
