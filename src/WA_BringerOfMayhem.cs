/// <summary>
/// Runs a held-fire lightning weapon with full and weak beams picked by energy, widening each beam
/// from a thin line to its target width when a fire starts. While powered up, a coroutine
/// periodically zaps the nearest eligible enemy using three rotating zap objects. Initiate builds
/// both beams and both zap sets and records the weak beam's original width, then calls SetRank,
/// which sets damage and the full beam's width targets. FireHeld is called with whether fire is
/// held, while the zap routine runs on its own until the player dies or the power-up ends. The zaps
/// avoid targets the beams or other active zaps already hit.
/// </summary>
public class WA_BringerOfMayhem : WeaponAction
{
	private const float LightningWidthBaseMin = 0.08f;
	private const float LightningWidthBaseMax = 0.15f;

	private const float ZapDistanceMin = 0.4f;

	private const float ZapDistanceMax = 5f;

	private const float ZapInterval = 0.35f;

	protected override WeaponActionInterruptMode InterruptMode => WeaponActionInterruptMode.AlwaysInterruptable;

	protected override WeaponActionCooldownMode CooldownMode => WeaponActionCooldownMode.None;

	private LightningBeam BoMBeam { get; set; }

	private LightningBeam BoMBeamWeak { get; set; }

	protected override int EnergyRequired => 5;

	private float LightningWidthMultiplierZero { get; set; }

	private float[] LightningWidth { get; set; }

	private float[] LightningWidthWeak { get; set; }

	private bool IsFullPower { get; set; }

	private UnityEngine.Color LightningBeamColourBase { get; set; }

	private UnityEngine.Color LightningBeamLightColourBase { get; set; }

	private BringerOfMayhemZap[] ZapArray { get; set; }

	private BringerOfMayhemZap[] ZapWeakArray { get; set; }

	private System.Collections.Generic.List<int> ZapTargetLayers { get; set; }

	protected override bool CanInterruptSelf => true;

	public override bool CanBeBuffered => false;

	public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
	{
		base.Initiate(runnerStage, player, weaponManager, weaponData);
		// Starting at full power means the first FireHeld with low energy stops the full beam
		// rather than the weak one.
		IsFullPower = true;
		BoMBeam = UnityEngine.Object.Instantiate(DestroyerWeapon.ObjArray[1], DestroyerTurretTransform).GetComponent<LightningBeam>();
		BoMBeam.Initiate(Player, DestroyerTurretTransform, RunnerStage);
		BoMBeamWeak = UnityEngine.Object.Instantiate(DestroyerWeapon.ObjArray[0], DestroyerTurretTransform).GetComponent<LightningBeam>();
		BoMBeamWeak.Initiate(Player, DestroyerTurretTransform, RunnerStage);
		// The weak beam's prefab width range is saved before any expansion overwrites it and
		// serves as its expansion target; the full beam's targets come from SetRank.
		LightningWidthWeak = new float[2] { BoMBeamWeak.LightningSpline.TrunkWidthRange.Minimum, BoMBeamWeak.LightningSpline.TrunkWidthRange.Maximum };
		LightningBeamColourBase = BoMBeam.LightningSpline.GlowTintColor;
		LightningBeamLightColourBase = BoMBeam.LightningSpline.LightParameters.LightColor;
		BoMBeam.UsedEnergyFunction = BeamUsedEnergy;
		BoMBeamWeak.UsedEnergyFunction = Player.UsedWeakAttack;
		// Three zaps per power level, used in turn by RoutineZap.
		ZapArray = new BringerOfMayhemZap[3];
		ZapWeakArray = new BringerOfMayhemZap[3];
		for (int i = 0; i < ZapArray.Length; i++)
		{
			BringerOfMayhemZap bringerOfMayhemZap = UnityEngine.Object.Instantiate(WeaponBaseData.ObjArray[1]).GetComponent<BringerOfMayhemZap>();
			bringerOfMayhemZap.Initiate(Player, RunnerStage);
			ZapArray[i] = bringerOfMayhemZap;
			BringerOfMayhemZap bringerOfMayhemZap2 = UnityEngine.Object.Instantiate(WeaponBaseData.ObjArray[0]).GetComponent<BringerOfMayhemZap>();
			bringerOfMayhemZap2.Initiate(Player, RunnerStage);
			ZapWeakArray[i] = bringerOfMayhemZap2;
		}
		ZapTargetLayers = RunnerStage.ReferenceHolder.EnemyHitLayers;
		SetRank(weaponData.Rank);
		// If already powered up at creation, the aura and zap routine start here; otherwise
		// PowerUp starts them.
		if (CurrentGameData.IsPoweredUp)
		{
			Player.PlayerFX.EnableBoMAura(true);
			StartCoroutine(RoutineZap());
		}
	}

	public override void SetRank(int rank)
	{
		float num = 0f;
		// Rank scales the full beam's width from 0.8 at rank 0 to 1.25 at rank 3; any other rank
		// leaves num at 0, making both width targets 0.
		switch (rank)
		{
		case 0:
			num = 0.8f;
			break;
		case 1:
			num = 0.95f;
			break;
		case 2:
			num = 1.1f;
			break;
		case 3:
			num = 1.25f;
			break;
		}
		// At rank 2: weak damage 1 to 7, full damage 6 to 25, fork length multiplier 1.6,
		// forkedness 0.4.
		BoMBeamWeak.BaseDamage = 1;
		BoMBeamWeak.MaxDamage = 5 + rank;
		BoMBeam.BaseDamage = 4 + rank;
		BoMBeam.MaxDamage = 15 + rank * 5;
		BoMBeam.LightningSpline.ForkLengthMultiplier = 1f + (float)rank * 0.3f;
		BoMBeam.LightningSpline.Forkedness = 0.3f + (float)rank * 0.05f;
		// At rank 1 the targets are 0.076 and 0.1425.
		LightningWidth = new float[2]
		{
			0.08f * num,
			0.15f * num
		};
	}

	public override void FireHeld(bool com)
	{
		base.FireHeld(com);
		// Switching power level stops the beam no longer in use, so only one fires.
		if (HasEnoughEnergy)
		{
			if (!IsFullPower)
			{
				IsFullPower = true;
				BoMBeamWeak.StopFiring();
			}
		}
		else if (IsFullPower)
		{
			IsFullPower = false;
			BoMBeam.StopFiring();
		}
		if (com)
		{
			ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
			PersonalEnergyBar.SetToEnoughEnergy(EnergyRequired);
			if (IsFullPower)
			{
				// Expansion starts only when Fire returns true; held frames where it returns false
				// leave the width unchanged.
				if (BoMBeam.Fire())
				{
					StartCoroutine(RoutineExpandBeam(BoMBeam, LightningWidth));
				}
			}
			else if (BoMBeamWeak.Fire())
			{
				StartCoroutine(RoutineExpandBeam(BoMBeamWeak, LightningWidthWeak));
			}
		}
		else
		{
			ActionState = WeaponActionState.Off;
			if (IsFullPower)
			{
				BoMBeam.StopFiring();
			}
			else
			{
				BoMBeamWeak.StopFiring();
			}
		}
	}

	/// <summary>
	/// Snaps the trunk width to 0.005, then lerps minimum and maximum to the targets over 0.2 s of
	/// unpaused time (about 12 frames at 60 fps); if the beam stops firing first, the width stays
	/// partway.
	/// </summary>
	private System.Collections.IEnumerator RoutineExpandBeam(LightningBeam lightningBeam, float[] widthArray)
	{
		float timer = 0f;
		float expandDuration = 0.2f;
		float widthMin = 0.005f;
		lightningBeam.LightningSpline.TrunkWidthRange.Minimum = widthMin;
		lightningBeam.LightningSpline.TrunkWidthRange.Maximum = widthMin;
		while (lightningBeam.IsFiring && timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / expandDuration);
				lightningBeam.LightningSpline.TrunkWidthRange.Minimum = UnityEngine.Mathf.Lerp(widthMin, widthArray[0], timer);
				lightningBeam.LightningSpline.TrunkWidthRange.Maximum = UnityEngine.Mathf.Lerp(widthMin, widthArray[1], timer);
			}
			yield return null;
		}
	}

	private void BeamUsedEnergy()
	{
		Player.Energy -= EnergyRequired;
	}

	public override void PowerUp()
	{
		StartCoroutine(RoutineZap());
		Player.PlayerFX.EnableBoMAura(true);
	}

	/// <summary>
	/// Every 0.35 s of unpaused time with auto movement off and assistants enabled, tries one zap.
	/// The index and bend direction advance only on a successful zap, so zaps cycle 0, 1, 2 with
	/// alternating bend. The timer resets whether or not a target was found.
	/// </summary>
	private System.Collections.IEnumerator RoutineZap()
	{
		float timer = 0f;
		int zapCurrent = 0;
		int zapBendDir = 1;
		while (Player.IsAlive && CurrentGameData.IsPoweredUp)
		{
			if (Stage.CanUpdate && Player.PlayerControl.AutoMovementMode == AutoMovmentMode.Off && Player.AssistantsAreEnabled)
			{
				timer += UnityEngine.Time.deltaTime;
				if (timer >= 0.35f)
				{
					BringerOfMayhemZap[] array = ZapArray;
					// The low-power zaps are used at weak power; the index is shared by both
					// arrays, which are both length 3.
					if (!IsFullPower)
					{
						array = ZapWeakArray;
					}
					HitCollider zapTarget = GetZapTarget;
					if ((bool)zapTarget && array[zapCurrent].Zap(zapTarget, zapBendDir, ZapDistanceMax))
					{
						zapCurrent++;
						zapBendDir = -zapBendDir;
						if (zapCurrent == array.Length)
						{
							zapCurrent = 0;
						}
					}
					timer = 0f;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Returns the closest enemy in view that no beam or active zap is hitting, has lock-on level
	/// at least BOM and is on an enemy-hit layer, measured by a 5-unit ray from the player's
	/// centre. Hits closer than 0.4 are ignored, and null is returned if none qualify.
	/// </summary>
	private HitCollider GetZapTarget
	{
		get
		{
			HitCollider result = null;
			float maxDistance = float.PositiveInfinity;
			foreach (HitCollider item in RunnerStage.HitCollidersInView)
			{
				if (HitColliderIsntTargetedByMainBeam(item) && item.LockOnLevel >= LockOnLevel.BOM && ZapTargetLayers.Contains(((UnityEngine.Component)item).gameObject.layer))
				{
					// The ray includes triggers and can hit several colliders; only a hit on this
					// item's own collider counts toward its distance.
					UnityEngine.RaycastHit[] array = UnityEngine.Physics.RaycastAll(Player.CentralPoint, Calculations.GetDirBetween2Vectors(Player.CentralPoint, item.CentralPoint), 5f, RunnerStage.ReferenceHolder.LayerMaskEnemyHit, UnityEngine.QueryTriggerInteraction.Collide);
					foreach (UnityEngine.RaycastHit raycastHit in array)
					{
						if (raycastHit.collider == item.Collider)
						{
							float distance = raycastHit.distance;
							if (distance > 0.4f && distance < maxDistance)
							{
								maxDistance = distance;
								result = item;
							}
						}
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// False if the collider is an impact of either beam or the target of any active zap, full or
	/// weak.
	/// </summary>
	private bool HitColliderIsntTargetedByMainBeam(HitCollider hitCollider)
	{
		foreach (ActiveLightningImpact activeImpact in BoMBeam.ActiveImpacts)
		{
			if (activeImpact != null && activeImpact.HitCollider == hitCollider)
			{
				return false;
			}
		}
		foreach (ActiveLightningImpact activeImpact2 in BoMBeamWeak.ActiveImpacts)
		{
			if (activeImpact2 != null && activeImpact2.HitCollider == hitCollider)
			{
				return false;
			}
		}
		BringerOfMayhemZap[] zapArray = ZapArray;
		foreach (BringerOfMayhemZap bringerOfMayhemZap in zapArray)
		{
			if (bringerOfMayhemZap.IsActive && bringerOfMayhemZap.TargetHitCollider != null && bringerOfMayhemZap.TargetHitCollider == hitCollider)
			{
				return false;
			}
		}
		zapArray = ZapWeakArray;
		foreach (BringerOfMayhemZap bringerOfMayhemZap2 in zapArray)
		{
			if (bringerOfMayhemZap2.IsActive && bringerOfMayhemZap2.TargetHitCollider != null && bringerOfMayhemZap2.TargetHitCollider == hitCollider)
			{
				return false;
			}
		}
		return true;
	}

	public override void CancelAction()
	{
		// Beams are stopped only while the action is active.
		if (IsActive)
		{
			BoMBeam.StopFiring();
			BoMBeamWeak.StopFiring();
		}
		base.CancelAction();
	}

	/// <summary>
	/// Only turns off the aura; the zap routine ends through its own Player.IsAlive check.
	/// </summary>
	public override void PlayerDied()
	{
		Player.PlayerFX.EnableBoMAura(false);
	}

	public override void Remove()
	{
		// Destroys both beams and all six zap objects and turns off the aura.
		base.Remove();
		BoMBeam.Remove();
		UnityEngine.Object.Destroy(BoMBeam.gameObject);
		BoMBeamWeak.Remove();
		UnityEngine.Object.Destroy(BoMBeamWeak.gameObject);
		Player.PlayerFX.EnableBoMAura(false);
		for (int i = 0; i < ZapArray.Length; i++)
		{
			UnityEngine.Object.Destroy(ZapArray[i].gameObject);
			UnityEngine.Object.Destroy(ZapWeakArray[i].gameObject);
		}
	}
}
