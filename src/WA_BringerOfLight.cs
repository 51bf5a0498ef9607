/// <summary>
/// Runs a held-fire beam weapon with a full and a weak beam, picked each frame by whether the
/// player has enough energy, plus a charge-up that releases a large pooled laser when fire is
/// pressed after charging. Initiate builds the weak beam, the pools, the firing transform and the
/// charge effects, then calls SetRank, which builds the full beam and sets damage. FireHeld is
/// called with whether fire is held and runs both the beam and the charge state machine. It also
/// sets the barrel's target spin, which UpdateNonFixed eases toward. Remove tears down what
/// Initiate and SetRank created.
/// </summary>
public class WA_BringerOfLight : WeaponAction
{
	private const int MegaBeamEnergyRequired = 120;
	private const int MinimumEnergyToCharge = 50;
	private WeaponAction.ChargeUpStateType _ChargeUpState;
	private const float ChargeUpDuration = 2.5f;
	private const float AfterUnleashDuration = 0.5f;
	private const float BarrelRotAcc = 1000f;
	private const float BarrelRotDec = 700f;
	private const float BarrelRotSpeedMax = 500f;
	private const float BarrelRotSpeedMin = 110f;

	protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.AlwaysInterruptable;

	protected override WeaponActionCooldownMode CooldownMode => WeaponActionCooldownMode.None;

	protected override int EnergyRequired => 16;

	/// <summary>
	/// The setter acts only on a real change: it stops the effect of the state being left and plays
	/// the effect of the state entered, so the Charging and FullyCharged effects never play at
	/// once; NotCharging and AfterUnleash play nothing.
	/// </summary>
	protected WeaponAction.ChargeUpStateType ChargeUpState
	{
		get
		{
			return _ChargeUpState;
		}

		set
		{
			if (value != _ChargeUpState)
			{
				switch (_ChargeUpState)
				{
				case WeaponAction.ChargeUpStateType.Charging:
					ChargeUp.Stop();
					break;
				case WeaponAction.ChargeUpStateType.FullyCharged:
					FullyCharged.Stop();
					break;
				}
				switch (value)
				{
				case WeaponAction.ChargeUpStateType.Charging:
					ChargeUp.Play();
					break;
				case WeaponAction.ChargeUpStateType.FullyCharged:
					FullyCharged.Play();
					break;
				}
				_ChargeUpState = value;
			}
		}
	}

	private BringerOfLightBeam Beam { get; set; }

	private BringerOfLightBeam BeamWeak { get; set; }

	protected override bool CanInterruptSelf => true;

	private bool IsFullPower { get; set; }

	private ChargeUpFX ChargeUp { get; set; }

	private ChargeUpFX FullyCharged { get; set; }

	private float ChargeUpCounter { get; set; }

	private float AfterUnleashCounter { get; set; }

	private float BarrelRotAngle { get; set; }

	private float BarrelRotSpeed { get; set; }

	private float BarrelRotSpeedTarget { get; set; }

	private UnityEngine.Transform TrueTurret { get; set; }

	public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
	{
		base.Initiate(runnerStage, player, weaponManager, weaponData);
		// The weak beam is built once here and reused across ranks, while the full beam is made
		// anew by each SetRank.
		BeamWeak = UnityEngine.Object.Instantiate(WeaponBaseData.ObjArray[2]).GetComponent<BringerOfLightBeam>();
		BeamWeak.Initiate(RunnerStage, AttackerType.Player);
		// Weak beam energy use is reported to the player, whereas the full beam deducts
		// EnergyRequired through BeamUsedEnergy.
		BeamWeak.EnergyUsedFunction = Player.UsedWeakAttack;
		ObjectPool.AddProjectilePool(PooledProjectileType.SkysplitterMegaBeam, instant: true);
		ObjectPool.AddProjectilePool(PooledProjectileType.HolyBeam, instant: true);
		ObjectPool.AddProjectilePool(PooledProjectileType.HolyBeamSmall, instant: true);
		// A bare child of the player at a fixed local offset; both beams and the large laser fire
		// from it.
		TrueTurret = new UnityEngine.GameObject("Bringer Of Light Turret").GetComponent<UnityEngine.Transform>();
		TrueTurret.transform.SetParent(Player.transform);
		TrueTurret.transform.localPosition = new UnityEngine.Vector3(-0.18f, 0.184f, 1.35f);
		TrueTurret.transform.localEulerAngles = UnityEngine.Vector3.zero;
		// The charge effects hang on DestroyerTurretTransform, not on TrueTurret.
		ChargeUp = RunnerStage.CreateChargeUp(WeaponBaseData.ObjArray[0], DestroyerTurretTransform, UnityEngine.Vector3.zero);
		FullyCharged = RunnerStage.CreateChargeUp(WeaponBaseData.ObjArray[1], DestroyerTurretTransform, UnityEngine.Vector3.zero);
		ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpact);
		ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpactWeak);
		ObjectPool.AddPTFXPool(PooledPTFXType.SkysplitterBeamImpactMega);
		ObjectPool.AddPTFXPool(PooledPTFXType.Holy);
		ObjectPool.AddPTFXPool(PooledPTFXType.HolyBeamImpact);
		ObjectPool.AddPTFXPool(PooledPTFXType.HolyBeamSmallImpact);
		// SetRank must come after BeamWeak exists, since it sets the weak beam's pulses and status
		// effect.
		SetRank(weaponData.Rank);
	}

	public override void SetRank(int rank)
	{
		base.SetRank(rank);
		// Each call creates a new full beam object.
		Beam = UnityEngine.Object.Instantiate(WeaponBaseData.ObjArray[3]).GetComponent<BringerOfLightBeam>();
		Beam.Initiate(RunnerStage, AttackerType.Player);
		Beam.EnergyUsedFunction = BeamUsedEnergy;
		// Damage grows by 3 per rank: rank 0 gives 12, rank 3 gives 21.
		Beam.DamageCollider.Damage = 12 + rank * 3;
		// Rank 0 sets no pulses; higher ranks use entry 4 + rank for the full beam (rank 2 uses
		// entry 6), while the weak beam always uses entry 4.
		if (rank > 0)
		{
			Beam.PulseSetup(WeaponBaseData.ObjArray[4 + rank]);
			BeamWeak.PulseSetup(WeaponBaseData.ObjArray[4]);
		}
		// Only lasers currently available in the pool get the new damage of 150 + 25 per rank,
		// e.g. 200 at rank 2.
		foreach (LaserBeam availableLaserBeam in ObjectPool.ProjectilePoolDictionary[PooledProjectileType.SkysplitterMegaBeam].AvailableLaserBeamList)
		{
			availableLaserBeam.DamageCollider.Damage = 150 + rank * 25;
		}
		UpdateHolyPower();
	}

	private void UpdateHolyPower()
	{
		// IsPoweredUp adds the HolyBeam status effect to both beams; otherwise both are cleared to
		// None.
		if (IsPoweredUp)
		{
			Beam.DamageCollider.StatusEffect = AttackStatusEffect.HolyBeam;
			BeamWeak.DamageCollider.StatusEffect = AttackStatusEffect.HolyBeam;
		}
		else
		{
			Beam.DamageCollider.StatusEffect = AttackStatusEffect.None;
			BeamWeak.DamageCollider.StatusEffect = AttackStatusEffect.None;
		}
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		// The barrel speeds up at 1000 degrees per second squared and slows at 700, so going from
		// 110 to 500 takes 0.39 s and back down about 0.56 s.
		if (BarrelRotSpeed != BarrelRotSpeedTarget)
		{
			if (BarrelRotSpeed < BarrelRotSpeedTarget)
			{
				BarrelRotSpeed = UnityEngine.Mathf.MoveTowards(BarrelRotSpeed, BarrelRotSpeedTarget, UnityEngine.Time.deltaTime * 1000f);
			}
			else
			{
				BarrelRotSpeed = UnityEngine.Mathf.MoveTowards(BarrelRotSpeed, BarrelRotSpeedTarget, UnityEngine.Time.deltaTime * 700f);
			}
		}
		if (BarrelRotSpeed > 0f)
		{
			// The angle wraps with one subtraction of 360; at up to 500 degrees per second a
			// single frame's step stays below 360 unless deltaTime exceeds 0.72 s.
			BarrelRotAngle += BarrelRotSpeed * UnityEngine.Time.deltaTime;
			if (BarrelRotAngle >= 360f)
			{
				BarrelRotAngle -= 360f;
			}
			WeaponManager.DestroyerWeapon.RotatingPartTrans.transform.localEulerAngles = new UnityEngine.Vector3(0f, 0f, BarrelRotAngle);
		}
	}

	public override void PowerUp()
	{
		UpdateHolyPower();
	}

	/// <summary>
	/// Clears pulses on both beams and removes the full beam made for the previous rank.
	/// </summary>
	protected override void UndoPreviousRank(int rankPrevious)
	{
		Beam.ClearPulses();
		if (Beam != null)
		{
			Beam.Remove();
		}
		BeamWeak.ClearPulses();
	}

	public override void FireHeld(bool com)
	{
		base.FireHeld(com);
		// Switching power level stops the beam that is no longer in use, so only one of the two
		// fires.
		if (HasEnoughEnergy)
		{
			if (!IsFullPower)
			{
				IsFullPower = true;
				BeamWeak.Stop();
			}
		}
		else if (IsFullPower)
		{
			IsFullPower = false;
			Beam.Stop();
		}
		// While FullyCharged or AfterUnleash, holding fire skips the normal beam and falls through
		// to the release and cooldown handling below.
		bool flag = true;
		if (ChargeUpState == WeaponAction.ChargeUpStateType.FullyCharged || ChargeUpState == WeaponAction.ChargeUpStateType.AfterUnleash)
		{
			flag = false;
		}
		// Firing the active beam resets any charge and spins the barrel up to 500.
		if (com & flag)
		{
			BarrelRotSpeedTarget = 500f;
			ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
			PersonalEnergyBar.SetToEnoughEnergy(EnergyRequired);
			if (IsFullPower)
			{
				Beam.Fire(TrueTurret);
			}
			else
			{
				BeamWeak.Fire(TrueTurret);
			}
			ChargeUpCounter = 0f;
			ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
			return;
		}
		// When not firing the beam, the barrel idles at 110 and the beam used this frame is
		// stopped.
		BarrelRotSpeedTarget = 110f;
		if (IsFullPower)
		{
			Beam.Stop();
		}
		else
		{
			BeamWeak.Stop();
		}
		// Pressing fire while fully charged releases the large laser and deducts 120 energy
		// directly.
		if (com && ChargeUpState == WeaponAction.ChargeUpStateType.FullyCharged)
		{
			ChargeUpState = WeaponAction.ChargeUpStateType.AfterUnleash;
			RunnerStage.FirePooledLaserBeam(PooledProjectileType.SkysplitterMegaBeam, TrueTurret);
			WeaponManager.FireArmRecoilLarge();
			Player.Energy -= 120;
		}
		// AfterUnleash holds the action for 0.5 s via AfterUnleashCounter, then returns to
		// NotCharging; the assignment after the block still leaves ActionState InProgress for that
		// frame.
		if (ChargeUpState == WeaponAction.ChargeUpStateType.AfterUnleash)
		{
			AfterUnleashCounter += UnityEngine.Time.deltaTime;
			if (AfterUnleashCounter >= 0.5f)
			{
				AfterUnleashCounter = 0f;
				ActionState = WeaponActionState.Off;
				ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
			}
			ActionState = WeaponActionState.InProgress;
			return;
		}
		ActionState = WeaponActionState.Off;
		// Any charge is reset while the auxiliary or boost action is active, the player is dead or
		// assistants are disabled.
		if (WeaponManager.AuxiliaryAction.IsActive || WeaponManager.BoostAction.IsActive || !Player.IsAlive || !Player.AssistantsAreEnabled)
		{
			ChargeUpCounter = 0f;
			ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
			return;
		}
		// Charging begins at 50 energy or more and needs 2.5 s at that level; falling below 50
		// returns to NotCharging but leaves ChargeUpCounter as it is.
		if (ChargeUpState == WeaponAction.ChargeUpStateType.NotCharging && Player.Energy >= 50)
		{
			ChargeUpState = WeaponAction.ChargeUpStateType.Charging;
		}
		if (ChargeUpState == WeaponAction.ChargeUpStateType.Charging)
		{
			if (Player.Energy >= 50)
			{
				ChargeUpCounter += UnityEngine.Time.deltaTime;
				if (ChargeUpCounter >= 2.5f)
				{
					ChargeUpCounter = 0f;
					ChargeUpState = WeaponAction.ChargeUpStateType.FullyCharged;
				}
			}
			else
			{
				ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
			}
		}
	}

	/// <summary>
	/// Callback given to the full beam; each call deducts 16 energy.
	/// </summary>
	private void BeamUsedEnergy()
	{
		Player.Energy -= EnergyRequired;
	}

	/// <summary>
	/// Only while active: stops both beams, resets both counters and lets the barrel spin down to
	/// zero.
	/// </summary>
	public override void CancelAction()
	{
		if (IsActive)
		{
			Beam.Stop();
			BeamWeak.Stop();
			AfterUnleashCounter = 0f;
			ChargeUpCounter = 0f;
			ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
			BarrelRotSpeedTarget = 0f;
		}
		base.CancelAction();
	}

	/// <summary>
	/// Resets only the charge; beams and AfterUnleashCounter are left alone.
	/// </summary>
	public override void PlayerDied()
	{
		ChargeUpCounter = 0f;
		ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
	}

	public override void Remove()
	{
		base.Remove();
		// Leaving any charge state first stops a playing charge effect before those effects are
		// destroyed below.
		ChargeUpState = WeaponAction.ChargeUpStateType.NotCharging;
		ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpact);
		ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpactWeak);
		ObjectPool.RemovePTFXPool(PooledPTFXType.SkysplitterBeamImpactMega);
		ObjectPool.RemovePTFXPool(PooledPTFXType.Holy);
		ObjectPool.RemovePTFXPool(PooledPTFXType.HolyBeamImpact);
		ObjectPool.RemovePTFXPool(PooledPTFXType.HolyBeamSmallImpact);
		UnityEngine.Object.Destroy(ChargeUp.gameObject);
		UnityEngine.Object.Destroy(FullyCharged.gameObject);
		Beam.ClearPulses();
		Beam.Remove();
		BeamWeak.Remove();
		ObjectPool.RemoveProjectilePool(PooledProjectileType.SkysplitterMegaBeam);
		ObjectPool.RemoveProjectilePool(PooledProjectileType.HolyBeam);
		ObjectPool.RemoveProjectilePool(PooledProjectileType.HolyBeamSmall);
		UnityEngine.Object.Destroy(TrueTurret.gameObject);
	}
}
