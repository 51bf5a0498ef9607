/*
 * A flying carrier enemy has two modes. In normal entry it appears at a screen point or lifts off
 * from a token, rides along with the camera, eases toward a route-relative target, releases five
 * guards, may glide to a new depth, and leaves after passing the barricade's upper bound. The
 * special spawn path instead chases between window points handed out by a TiamatWindowManager,
 * firing bolt volleys, and can be redirected to smash through a large window before switching to
 * normal flight. ActivityStatus picks the UpdateFixed movement branch and ends the take-off and
 * chase coroutines. FlightPos and VelocityRef are shared by the fixed update, terrain pushback and
 * damage knockback.
 */
using UnityEngine;
using System.Collections;

public class TiamatShip : TiamatShipBase
{
	/// <summary>
	/// Landed is the first member, so it is the starting value; a ship set up from a token stays
	/// Landed until RoutineWaitForTakeOff calls BeginMovement.
	/// </summary>
	enum CarrierShipActivityStatus
	{
		Landed,
		Flying,
		Leaving,
		OutdoorChasing,
		SmashingThroughLargeWindow
	}

	[SerializeField] CarrierShipActivityStatus ActivityStatus { get; set; }
	public bool IsLeaving { get { return ActivityStatus == CarrierShipActivityStatus.Leaving; } }

	[SerializeField] Transform GuardSpawnPointTrans = null;
	[SerializeField] SpawnerModule SpawnerModule = null;
	[SerializeField] FallingEnemy FallingEnemy = null;
	[SerializeField] CapsuleCollider CapsuleCollider = null;
	[SerializeField] ParticleSystem DamagedPTFX = null;
	[SerializeField] PooledPTFX ExplodePTFX = null;
	[SerializeField] SoundData EngineLoopSnd = null;
	[SerializeField] SoundData ReleaseGuardSound = null;
	[SerializeField] SoundData FallSound = null;
	[SerializeField] ParticleSystem TakeOffPTFX = null;
	[SerializeField] ChargeUpFX[] FrontChargeUpArray = null;
	SoundLooper EngineSoundLoop { get; set; }
	SoundLooper FallingSoundLooper { get; set; }

	Vector3 TargetOffsetPoint { get; set; }
	[SerializeField] float MoveSpeedNormal = 0;
	[SerializeField] float MoveSpeedFast = 0;
	float MoveSpeed { get; set; }
	Vector3 VelocityRef = Vector3.zero;
	float Pitch { get; set; }
	float PitchTarget { get; set; }
	float PitchRef = 0;
	float Yaw { get; set; }
	float YawTarget { get; set; }
	float YawRef = 0;
	/// <summary>
	/// Degrees about the local forward axis, applied at entry to fast ships that start off the
	/// player's depth; the sign follows the sign of the entry depth.
	/// </summary>
	const float YawAngleSide = 75;
	float MoveSpeedMultiplier { get; set; }
	bool InLineWithPlayer { get; set; }
	Quaternion BaseRotation { get; set; }
	SpawnTriggerSingularData SD { get; set; }
	bool HasStartedChangingDepth { get; set; }
	float TurnAngleCurrent { get; set; }
	TiamatWindowManager WindowManager { get; set; }
	public Vector3 TargetWindowPoint { get; set; }
	float DistanceToTargetWindowPoint { get; set; }
	bool CanSpawnChampion { get; set; }
	Collider[] ColliderIgnoreArray { get; set; }
	int WindowSmashArraySlot { get; set; }
	/// <summary>
	/// Filled by WindowManager.GetWindowSlot; its Destructible is killed part-way through
	/// RoutineSmashThroughWindow.
	/// </summary>
	DestructibleToken BigWindowToken;
	bool ReadyToSmashThroughBigWindow { get; set; }
	[SerializeField] bool IsBlackTiamat = false;

	// Collision
	private const float CollisionWidth = 4.5f;
	/// <summary>
	/// UpdateCollision casts rays of this length up and down from two points set CollisionWidth
	/// either side of FlightPos along PersonalRight.
	/// </summary>
	private const float ColRayLength = 2.4f;
	Vector3[] CollisionDirArray { get; set; }
	float[] CollisionOffsetArray { get; set; }
	/// <summary>
	/// Seconds left before terrain probing resumes; UpdateFixed only probes once this has counted
	/// down to zero.
	/// </summary>
	float CollisionCD { get; set; }

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		SpawnerModule.Initiate(runnerStage);
		// Five matches guardsTotal in RoutineReleaseGuards.
		SpawnerModule.SetActiveSpawnLimit(5);
		// The main collider takes reduced damage until RoutineReleaseGuards leaves state 0, where
		// the multiplier is set back to 1.
		HitColliders[0].DamageMultiplier = 0.65f;

		CollisionDirArray = new Vector3[]
		{
			Vector3.up,
			Vector3.down
		};
		CollisionOffsetArray = new float[]
		{
			-CollisionWidth,
			CollisionWidth
		};

		AddMiniHealthBar(MiniHealthBarWidthType.Large, new Vector3(0, 0, 0));

		// Champions
		if (EnemyToken != null && !EnemyToken.CanSpawnChampion) CanSpawnChampion = false;
		else CanSpawnChampion = true;

		// ChargeUpFX
		foreach (var item in FrontChargeUpArray)
		{
			item.BaseInitiate(RunnerStage);
		}

		// Two phase thresholds are registered; SetPhase below starts DamagedPTFX when phase 2 is
		// reached.
		AddPhases(new float[]
		{
			0.8f,
			0.3f
		});
	}

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);

		if (spawnType == SpawnType.Special)
		{
			// Interpolation stays off while the ship is placed directly and is switched back on
			// after placement, so the rigidbody does not blend from its previous position.
			RB.interpolation = RigidbodyInterpolation.None;
			PersonalForward = MainRouteForward;
			PersonalRight = MainRouteRight;
			PersonalUp = MainRouteUp;
			DepthZ = EnemyToken.OffsetZ;
			BaseRotation = RunnerStage.MainRouteData.RotationRight;
			MoveSpeed = 7.5f;
			// Places the ship at screen point (1, 0) scaled by ActiveViewSize, at the token's
			// depth.
			FlightPos = GetWorldPositionFromScreenPoint(new Vector2(1, 0), new Vector2(1, 0) * ActiveViewSize, true, DepthZ);
			transform.position = FlightPos;
			UpdateAxisPosition(PersonalRight, PersonalUp);
			// Bolts fired in RoutineWindowChase ignore this collider so they do not hit their own
			// ship.
			ColliderIgnoreArray = new Collider[] { HitColliders[0].Collider };

			// Glows
			SetupUndersideJetRotation();
			ActivateUndersideJets(true);

			// position/rotation
			TurnModule.UpdateParentTurn(1, 0.5f);
			UpdateRotation();
			UpdatePosition();
			transform.rotation = Rotation;

			RB.interpolation = RigidbodyInterpolation.Interpolate;
			IsVisible = true;
			ActivateGlows(true);

			// Circular motion
			CircularMotionModule.EnableCircularMotion(1);

			// OutdoorChasing makes UpdateFixed steer toward TargetWindowPoint. RoutineWindowChase
			// reads WindowManager at once, so ET_TiamatWindowsSetup must have run before this
			// spawn.
			ActivityStatus = CarrierShipActivityStatus.OutdoorChasing;

			StartCoroutine(RoutineWindowChase());
		}
	}

	public void ET_TiamatWindowsSetup(EventMessage eventMessage)
	{
		// Stores the window manager found on the event's Object2 and initiates it for the chase
		// and bolt pool.
		WindowManager = eventMessage.Object2.GetComponent<TiamatWindowManager>();
		WindowManager.Initiate();
	}

	public void TiamatShipSetup(SpawnTriggerSingularData sd)
	{
		SD = sd;
		// Normal entry uses MoveSpeedNormal and any other speed type uses MoveSpeedFast. For
		// example, EntryDepth -2 with a fast entry gives DepthZ -10 and Yaw -75 in the lines
		// below.
		if (sd.EntrySpeedType == FlyingEnemySpeedType.Normal) MoveSpeed = MoveSpeedNormal;
		else MoveSpeed = MoveSpeedFast;

		RB.interpolation = RigidbodyInterpolation.None;
		PersonalForward = MainRouteForward;
		PersonalRight = MainRouteRight;
		PersonalUp = MainRouteUp;
		DepthZ = GetDepthFromInt(sd.EntryDepth);
		BaseRotation = RunnerStage.MainRouteData.RotationRight;

		// Glows
		SetupUndersideJetRotation();

		if (sd.EntryDepth != 0)
		{
			InLineWithPlayer = false;
			if (sd.EntrySpeedType != FlyingEnemySpeedType.Normal)
			{
				if (sd.EntryDepth > 0) Yaw = YawAngleSide;
				else Yaw = -YawAngleSide;
			}
		}
		else InLineWithPlayer = true;

		// Without a token the ship appears at the screen entry and flies at once. With a token it
		// starts at the token, facing 0, and waits in RoutineWaitForTakeOff.
		if (EnemyToken == null)
		{
			FlightPos = GetWorldPositionFromScreenPoint(SD.ScreenEntry, SD.ScreenEntry * ActiveViewSize, true, DepthZ);
			transform.position = FlightPos;
			FacingDir = SD.EntryFacingDir;
			TurnModule.UpdateParentTurn(FacingDir, 1);
			MoveSpeedMultiplier = 1;
			// Only a ship already at the player's depth plays the entrance sound here; other ships
			// play it in RoutineChangeDepth when they reach depth 0.
			if (InLineWithPlayer) StartCoroutine(RoutineEntrySound(2));
			BeginMovement();
		}
		else
		{
			FacingDir = 0;
			FlightPos = EnemyToken.transform.position;
			transform.position = FlightPos;
			UpdateAxisPosition(PersonalRight, PersonalUp);

			// position/rotation
			TurnModule.UpdateParentTurn(1, 0.5f);
			UpdateRotation();
			UpdatePosition();
			transform.rotation = Rotation;

			StartCoroutine(RoutineWaitForTakeOff());
		}

		RB.interpolation = RigidbodyInterpolation.Interpolate;
		transform.rotation = Rotation;
	}

	IEnumerator RoutineEntrySound(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		// Skipped if the ship died during the wait.
		if (IsAlive) SoundPlayer.PlaySound(EntranceSound);
	}

	/// <summary>
	/// Needs SD to be set, because it reads ScreenTarget and EntrySpeedType. The take-off path
	/// passes true, which gives 1.2 seconds before terrain probing starts.
	/// </summary>
	void BeginMovement(bool delayCollisionTimeStart = false)
	{
		ActivityStatus = CarrierShipActivityStatus.Flying;
		ActivateGlows(true);
		if(delayCollisionTimeStart) CollisionCD = 1.2f;

		// This is an offset that UpdateFixed adds to MainRouteData.Position, so the target moves
		// with the route.
		TargetOffsetPoint = GetWorldPositionFromScreenPoint(SD.ScreenTarget, Vector2.zero, false, 0);
		CircularMotionModule.EnableCircularMotion(1, 2f);
		StartCoroutine(RoutineReleaseGuards());

		if (SD.EntrySpeedType == FlyingEnemySpeedType.HighSpeed) ActivateBackThrusters(true);
		else ActivateUndersideJets(true);
	}

	float GetDepthFromInt(int depthInt)
	{
		// Each depth step is 5 units; for example 2 gives 10 and -1 gives -5.
		return depthInt * 5f;
	}

	IEnumerator RoutineWaitForTakeOff()
	{
		while (IsAlive && ActivityStatus == CarrierShipActivityStatus.Landed)
		{
			if (Stage.CanUpdate)
			{
				// Takes off when the ship is ahead of the stage by less than SpecialF, or once it
				// has been damaged into a later phase. For example, SpecialF 20 with the ship at
				// 130 and the stage at 115 gives 15 < 20. BeginMovement sets Flying, which ends
				// this loop.
				if (AxisPosition.x - RunnerStage.AxisPosition.x < EnemyToken.SpecialF || PhaseCurrent > 0)
				{
					TurnModule.Turn(SD.TargetFacingDir, 3f, 0, true, false);
					SoundPlayer.PlaySound(EnginePowerUpSnd);
					StartCoroutine(RoutineEntrySound(1.8f));

					BeginMovement(true);
				}
			}
			yield return null;
		}
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
	}

	public override void UpdateFixed()
	{
		if (IsAlive)
		{
			Vector3 posTarget = Vector3.zero;
			float velocityAdj = 0;
			switch (ActivityStatus)
			{
				case CarrierShipActivityStatus.Flying:
				case CarrierShipActivityStatus.Leaving:
					// The multiplier rises toward 1 at one unit per 1.5 seconds. It starts at 0
					// where it was never set, as in the take-off path, so the ship picks up camera
					// velocity gradually.
					if (MoveSpeedMultiplier < 1) MoveSpeedMultiplier = Mathf.MoveTowards(MoveSpeedMultiplier, 1, Time.deltaTime / 1.5f);
					FlightPos += RunnerStage.CameraVelocity * MoveSpeedMultiplier * Time.deltaTime;
					posTarget = MainRouteData.Position + TargetOffsetPoint + PersonalForward * DepthZ;
					// The smooth time is the distance divided by MoveSpeed, clamped to 1 to 10
					// seconds. For example, 30 units at speed 7.5 gives 4 s, and 3 units gives
					// 0.4, which is clamped to 1.
					velocityAdj = Mathf.Clamp(Vector3.Distance(FlightPos, posTarget) / MoveSpeed, 1, 10f);
					FlightPos = Vector3.SmoothDamp(FlightPos, posTarget, ref VelocityRef, velocityAdj);

					// Pitch follows vertical velocity; for example, VelocityRef.y of 2 gives a
					// target of 14 degrees.
					PitchTarget = VelocityRef.y * 7;
					Pitch = Mathf.SmoothDamp(Pitch, PitchTarget, ref PitchRef, 0.6f);

					// MoveTowards lands exactly on 0, so Approximately catches the end of the
					// cooldown and probing then runs every step.
					if (Mathf.Approximately(CollisionCD, 0)) UpdateCollision();
					else CollisionCD = Mathf.MoveTowards(CollisionCD, 0, Time.deltaTime);

					UpdateRotation();
					UpdatePosition();

					// Check to see if it's reached its depth to start rotating
					if (!HasStartedChangingDepth && !InLineWithPlayer && Mathf.Abs(Vector3.Dot(PersonalRight, posTarget - FlightPos)) < 6)
					{
						HasStartedChangingDepth = true;
						if (SD.EntrySpeedType == FlyingEnemySpeedType.HighSpeed)
						{
							ActivateBackThrusters(false);
							ActivateUndersideJets(true);
						}
						StartCoroutine(RoutineChangeDepth(GetDepthFromInt(SD.TargetDepth), SD.TargetFacingDir));
					}

					switch (ActivityStatus)
					{
						case CarrierShipActivityStatus.Flying:

							// Check to see if it's left the screen
							if (AxisPosition.x > SD.Barricade.BoundaryXUpper)
							{
								ActivityStatus = CarrierShipActivityStatus.Leaving;
								SoundPlayer.PlaySound(ThrustersOnSound);
								ActivateBackThrusters(true);
								TargetOffsetPoint = GetWorldPositionFromScreenPoint(SD.ScreenExit * ActiveViewSize, Vector2.zero, false, 0);
								TurnModule.Turn(SD.ExitFacingDir, 3f, 0, false, false);
							}
							break;

						case CarrierShipActivityStatus.Leaving:

							// Check to see if it's not in the active view and removed it
							if (!InActiveView) RemoveInstantly();
							break;
					}

					break;

				case CarrierShipActivityStatus.OutdoorChasing:
				case CarrierShipActivityStatus.SmashingThroughLargeWindow:

					// Both cases aim at the window point pushed out by DepthZ. Smashing uses a
					// fixed 0.1 s smooth time and zero roll and pitch, so the ship locks onto the
					// window.
					posTarget = TargetWindowPoint + PersonalForward * DepthZ;
					DistanceToTargetWindowPoint = Vector3.Distance(FlightPos, posTarget);
					float velocityX = Vector3.Dot(VelocityRef, PersonalRight);
					switch (ActivityStatus)
					{
						case CarrierShipActivityStatus.OutdoorChasing:
							velocityAdj = Mathf.Clamp(DistanceToTargetWindowPoint / MoveSpeed, 1, 10f);
							// Roll follows sideways velocity times 4. Pitch follows the height
							// above the player, clamped to ±15 degrees; for example, 20 units
							// above gives 15.
							YawTarget = velocityX * 4f;
							PitchTarget = Mathf.Clamp((FlightPos.y - RunnerStage.Player.Position3D.y) * 1, -15f, 15);
							break;

						case CarrierShipActivityStatus.SmashingThroughLargeWindow:
							velocityAdj = 0.1f;
							YawTarget = 0;
							PitchTarget = 0;
							break;
					}

					Yaw = Mathf.SmoothDamp(Yaw, YawTarget, ref YawRef, 0.8f);
					Pitch = Mathf.SmoothDamp(Pitch, PitchTarget, ref PitchRef, 0.6f);
					FlightPos = Vector3.SmoothDamp(FlightPos, posTarget, ref VelocityRef, velocityAdj);
					UpdateRotation();
					UpdatePosition();
					break;
			}
		}
	}

	IEnumerator RoutineChangeDepth(float targetDepth, int targetFacingDir)
	{
		SoundPlayer.PlaySound(EnginePowerUpSnd);

		// The duration is the depth difference divided by MoveSpeedNormal; for example, 10 to 0 at
		// speed 5 takes 2 s. Roll eases back to 0 and speed to MoveSpeedNormal over the same time.
		// The ship only turns if its facing differs and is not 0.
		float duration = Mathf.Abs(DepthZ - targetDepth) / MoveSpeedNormal;
		float timer = 0;
		float startDepth = DepthZ;
		bool turns = false;
		float moveSpeedStart = MoveSpeed;
		if (FacingDir != targetFacingDir && FacingDir != 0) turns = true;
		float startYaw = Yaw;
		Yaw = startYaw;

		while (IsAlive && timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				DepthZ = Mathf.Lerp(startDepth, targetDepth, easeValue);
				Yaw = Mathf.Lerp(startYaw, 0, easeValue);
				MoveSpeed = Mathf.Lerp(moveSpeedStart, MoveSpeedNormal, easeValue);
				if (turns) TurnModule.UpdateParentTurn(targetFacingDir, easeValue);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		if (IsAlive)
		{
			// Reaching depth 0 sets InLineWithPlayer, which starts the guard timers and shot
			// animation in RoutineReleaseGuards.
			if (Mathf.Approximately(targetDepth, 0))
			{
				InLineWithPlayer = true;
				SoundPlayer.PlaySound(EntranceSound);
			}
			FacingDir = targetFacingDir;
		}
	}

	void UpdateCollision()
	{
		// Casts four rays, two directions at two offsets. Each hit pushes FlightPos back along the
		// ray by the overlap; for example, a down ray hitting at 1.0 lifts the ship by 1.4. If
		// both offsets hit, the push is applied twice.
		for (int i = 0; i < CollisionDirArray.Length; i++)
		{
			for (int j = 0; j < CollisionOffsetArray.Length; j++)
			{
				RaycastHit hit;
				if (Physics.Raycast(FlightPos + PersonalRight * CollisionOffsetArray[j], CollisionDirArray[i], out hit, ColRayLength, ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Ignore))
				{
					FlightPos -= CollisionDirArray[i] * (ColRayLength - hit.distance);
				}
			}
		}
	}

	// Update functions
	public override void UpdatePosition(float velocityMultiplier = 1)
	{
		if (IsAlive)
		{
			// The circular-motion offset is added only here, so FlightPos stays the undisturbed
			// path point that smoothing and collision work on.
			RB.MovePosition(FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight));
			RB.MoveRotation(Rotation);
		}
	}

	public override void UpdateRotation()
	{
		// Rotations apply in order: route base rotation, then turn about up, pitch about right,
		// and yaw about forward. The underside jets also tilt by Pitch on top of their base x
		// angle.
		Rotation = BaseRotation * Quaternion.AngleAxis(TurnAngleCurrent, Vector3.up) * Quaternion.AngleAxis(Pitch, Vector3.right) * Quaternion.AngleAxis(Yaw, Vector3.forward);
		for (int i = 0; i < UndersideJetTransArray.Length; i++)
		{
			UndersideJetTransArray[i].transform.localEulerAngles = new Vector3(UndersideJetBaseRotationArray[i].x + Pitch, UndersideJetBaseRotationArray[i].y, UndersideJetBaseRotationArray[i].z);
		}
	}

	IEnumerator RoutineReleaseGuards()
	{
		// States: 0 waits 4 seconds in line with the player; 1 spawns one guard every 0.3 s until
		// five are out; 2 waits 5 s; 3 does nothing more. The counter only advances while in line
		// with the player.
		int state = 0;
		float counter = 0;
		int guardsCount = 0;
		int guardsTotal = 5;
		float guardSpawnInterval = 0.3f;
		float guardAngleInterval = 10;
		float shotTimer = 0;
		float shotDuration = 2.2f;
		PooledEnemyType enemyType = IsBlackTiamat ? PooledEnemyType.BlackGuard : PooledEnemyType.VGuard;

		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				// Shooting animation
				if (InLineWithPlayer)
				{
					shotTimer = Mathf.MoveTowards(shotTimer, 1, Time.deltaTime / shotDuration);
					// shotTimer wraps within 0 to 1 once every 2.2 seconds and drives the living
					// body parts' shot counters.
					if (shotTimer >= 1) shotTimer--;
					foreach (var item in BodyPartList)
					{
						if (item.IsAlive)
						{
							item.UpdateShotCounter(shotTimer);
						}
					}
				}

				// Timers
				if (InLineWithPlayer) counter += Time.deltaTime;

				switch (state)
				{
					case 0:
						if (counter >= 4)
						{
							HitColliders[0].DamageMultiplier = 1;
							// Setting the counter to the interval makes the first guard spawn on
							// the next step.
							counter = guardSpawnInterval;
							state++;
						}
						break;

					case 1:
						if (counter >= guardSpawnInterval)
						{
							counter = 0;

							// Spawn the Guard
							bool champion = false;
							EnemyControl spawnedEnemy = null;
							Vector3 worldPosition = RunnerStage.GetFlattenedZPosition(GuardSpawnPointTrans.transform.position, MainRouteForward);
							// Only the last guard, index 4, can be a champion, and only when the
							// stage has one ready.
							if (RunnerStage.ChampionSpawnIsReady && CanSpawnChampion && guardsCount == (guardsTotal - 1))
							{
								spawnedEnemy = RunnerStage.SpawnChampion(ChampionType.VGuard, null, worldPosition, -1, false);
								champion = true;
							}
							else spawnedEnemy = SpawnerModule.SpawnEnemy(enemyType, GuardSpawnPointTrans.transform.position);

							// If it's spawned
							if (spawnedEnemy != null)
							{
								VGuard vGuard = spawnedEnemy.GetComponent<VGuard>();
								// Non-champion guards are set up at the flattened spawn position,
								// with the barricade taken from SD, before they drop.
								if (!champion)
								{
									vGuard.RestoreFromPool();
									vGuard.VGuardSetup(
										worldPosition,
										MainRouteData.RotationRight,
										false,
										SD.Barricade, -1, false);
									vGuard.GoPooled();
								}

								// Guard n drops along down rotated by n × 10° about forward; for
								// example, guard 3 drops at 30° to a point 2.5 units away.
								Vector3 fleeAngle = Quaternion.AngleAxis(guardsCount * guardAngleInterval, PersonalForward) * Vector3.down;
								Vector3 destPoint = worldPosition + fleeAngle * 2.5f;
								SoundPlayer.PlaySound(ReleaseGuardSound, transform.position);
								vGuard.DropDown(new FlyInDestinationData(destPoint, fleeAngle, 0.75f));
							}

							// The count rises even when no enemy was spawned, so a failed spawn
							// still uses up one of the five.
							guardsCount++;
							if (guardsCount == guardsTotal) state++;
						}
						break;

					case 2:
						if (counter >= 5)
						{
							counter = 0;
							state++;
						}
						break;
				}
			}

			yield return null;
		}
	}

	public override void TurnModuleUpdate(float turnAngle)
	{
		// Stored for UpdateRotation, which applies it about the up axis.
		TurnAngleCurrent = turnAngle;
	}

	IEnumerator RoutineWindowChase()
	{
		// States: 0 waits 1 s, then asks for the next window point and goes to 2 if a slot was
		// given, or to 1 if not. 1 turns for 0.4 s. 2 approaches the point for up to 3 s. 3
		// charges for 0.6 s. 4 fires 8 volleys. 5 waits to smash. Both 0 and 2 can jump to 5 once
		// ET_MoveToBigWindow has run.
		int state = 0;
		float timer = 0;
		float shotInterval = 0.145f;
		int shotTotal = 8;
		int shotCount = 0;
		float shotSpeed = 28;
		float conicAngle = 5;

		bool noMoreSlots = false;
		TargetWindowPoint = WindowManager.GetWindowPoint(this, Vector3.zero, false, out noMoreSlots);
		while (IsAlive && ActivityStatus == CarrierShipActivityStatus.OutdoorChasing)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;

				switch (state)
				{
					// Getting ready to turn
					case 0:
						if (timer >= 1)
						{
							timer = 0;
							TargetWindowPoint = WindowManager.GetWindowPoint(this, TargetWindowPoint, true, out noMoreSlots);
							if (!noMoreSlots) state = 2;
							else state++;
						}
						else if (timer >= 0.6f && ReadyToSmashThroughBigWindow)
						{
							SetSmashThroughWindowPoint();
							state = 5;
						}
						break;

					// Turning
					case 1:
						if (timer >= 0.4f)
						{
							timer = 0;
							state = 3;
							foreach (var item in FrontChargeUpArray) item.Play();
						}
						break;

					// Getting ready to dash off (no window exists)
					case 2:
						if (timer >= 3)
						{
							state = 0;
							// A timer of 10 makes state 0 ask for a new point on the next step.
							timer = 10;
							break;
						}
						if (DistanceToTargetWindowPoint < 2.5f)
						{
							timer = 0;
							state++;
							foreach (var item in FrontChargeUpArray) item.Play();
						}
						else if (ReadyToSmashThroughBigWindow)
						{
							SetSmashThroughWindowPoint();
							state = 5;
						}
						break;

					// Getting ready to shoot
					case 3:
						if (timer >= 0.6f)
						{
							foreach (var item in FrontChargeUpArray) item.Stop();
							// A timer of 10 makes the first volley fire on the next step; volleys
							// follow every 0.145 s.
							timer = 10;
							state++;
						}
						break;

					// Shooting
					case 4:
						if (timer >= shotInterval)
						{
							int boltCount = 0;
							foreach (var item in FrontChargeUpArray)
							{
								Projectile projectile = WindowManager.BoltPool.PullProjectile();
								if (projectile != null)
								{
									bool useRandomRotation = true;
									// The second emitter fires without random rotation. boltCount
									// still rises when the pool is empty, so emitter positions
									// stay matched.
									if (boltCount == 1) useRandomRotation = false;
									// A random rotation within a 5° cone is applied to the
									// emitter's forward direction.
									Vector3 conic = Calculations.GetRandomInsideCone(conicAngle, Vector3.right, Vector3.up) * item.transform.forward;
									projectile.SetupIgnoreCollisions(ColliderIgnoreArray);
									projectile.Fire(item.transform.position, conic, PersonalForward, item.transform, AttackerType.Enemy, shotSpeed, useRandomRotation);
								}
								boltCount++;
							}
							shotCount++;
							timer = 0;
							if (shotCount == shotTotal)
							{
								shotCount = 0;
								state = 0;
							}
						}
						break;

					// Preparing for a dash
					case 5:
						float axisDistance = RunnerStage.AxisPosition.x - AxisPosition.x;
						// Waits until the ship is at the window point and no more than 11 units
						// ahead of the stage.
						if (DistanceToTargetWindowPoint < 1 && axisDistance > -11)
						{
							ActivityStatus = CarrierShipActivityStatus.SmashingThroughLargeWindow;
							StartCoroutine(RoutineSmashThroughWindow());
						}
						break;
				}
			}
			yield return null;
		}
	}

	public void ET_MoveToBigWindow()
	{
		// Read by chase states 0 (after 0.6 s) and 2, which then call SetSmashThroughWindowPoint.
		ReadyToSmashThroughBigWindow = true;
	}

	public void GetReadyToSmashThroughWindow()
	{
		
	}

	public void SetSmashThroughWindowPoint()
	{
		// Circular motion is turned off over 0.5 s. SD is replaced with the slot's trigger data,
		// so BeginMovement after the smash uses that data's screen target, facing and speed.
		CircularMotionModule.EnableCircularMotion(0, 0.5f);

		EnemySpawnTriggerSingular ESTS = null;
		WindowManager.GetWindowSlot(this, out BigWindowToken, out ESTS);
		SD = ESTS.GetData;

		TargetWindowPoint = RunnerStage.GetFlattenedZPosition(BigWindowToken.transform.position, PersonalForward);
		// A distance of 100 keeps state 5 from acting on the old distance before UpdateFixed
		// measures to the new point.
		DistanceToTargetWindowPoint = 100;
	}

	IEnumerator RoutineSmashThroughWindow()
	{
		float timer = 0;
		float depthSpeed = 8;
		// The duration is the starting depth divided by 8; for example, depth 20 gives 2.5 s. The
		// window is killed once depth falls below 14, and the turn starts once the eased value
		// passes 0.75.
		float duration = DepthZ / depthSpeed;
		bool startedTurning = false;
		float depthStart = DepthZ;

		EnableAllColliders(true);
		MoveSpeed = MoveSpeedNormal;

		bool windowHasBeenSmashed = false;
		while (timer < 1 && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float easedValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				DepthZ = Mathf.Lerp(depthStart, 0, easedValue);

				// Destroy the window
				if (!windowHasBeenSmashed && DepthZ < 14f)
				{
					windowHasBeenSmashed = true;
					BigWindowToken.Destructible.Kill();
				}

				// Start turning
				if (!startedTurning && easedValue > 0.75f)
				{
					startedTurning = true;
					TurnModule.Turn(SD.TargetFacingDir, 3f, 0, true, false);
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		// Ends the smash in normal Flying, driven by the SD set in SetSmashThroughWindowPoint.
		if (IsAlive) BeginMovement();
	}

	protected override void SetPhase(int phase)
	{
		base.SetPhase(phase);
		if (phase == 2) DamagedPTFX.Play();
	}

	public override void UnregisterEnemy()
	{
		base.UnregisterEnemy();
		DeactivateAllFX();
		ReleasePTFX(DamagedPTFX, 1.5f);
	}

	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		base.NonLethalDamageTaken(damageData);

		// Impact
		if (damageData.ImpactLevel > 0 && ActivityStatus != CarrierShipActivityStatus.Landed)
		{
			float speedMultiplier = 1;
			if (ActivityStatus == CarrierShipActivityStatus.Leaving) speedMultiplier = 0.15f;
			float adj = 2;
			if (damageData.AttackType == AttackType.Melee) adj = 3.8f;
			// Knockback is 2, or 3.8 for melee, and only 15% while leaving; for example, a melee
			// hit while leaving gives 0.57. The existing vertical velocity is added on top.
			VelocityRef = damageData.HitDir3D * adj * speedMultiplier + new Vector3(0, VelocityRef.y);
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		MeshFX.StopDamageFlash();
		BodyPartsParentDestroyed();
		ExplodeParts(damageData, false);

		RunnerStage.SpawnPooledItem(PooledItemType.Heart, null, CentralPoint, Quaternion.identity, Vector2.zero, FindScreenType.On);

		// Change the mesh fx
		MeshData originalMesh = MeshFX.MeshList[0];
		MeshFX.MeshList.Clear();
		MeshFX.MeshList.Add(originalMesh);
		MeshFX.DamageFlash(0);

		FallingSoundLooper = RunnerStage.CreateSoundLooper(FallSound, transform, true);
		FallingSoundLooper.Play();

		ActivateGlows(false);

		// Falling enemy
		CapsuleCollider.height = 5.5f;
		CapsuleCollider.radius = 1;
		FallingEnemy.Go(damageData, PersonalForward, FellIntoWater);
	}

	private void FellIntoWater()
	{
		// Called back by FallingEnemy.Go, and uses the looper created in RunDeathAction.
		FallingSoundLooper.FadeOut(0.6f);
	}

	public override void Explode(Vector3 explodePoint)
    {
		MeshFX.StopDamageFlash();
		ExplodePTFX.Go(RunnerStage, true);
		RemoveVents();
		MeshFX.MeshList[0].Renderer.enabled = false;
		_IsVisible = false;

		RunnerStage.CreateStandardBloomExplosion();
		// FallingSoundLooper is created in RunDeathAction, so this needs the death action to have
		// run first; the object is destroyed 2 seconds later.
		FallingSoundLooper.FadeOut(0.15f);
		Destroy(gameObject, 2);
	}
}
