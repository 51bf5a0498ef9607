/*
 * Runs a boss that switches between a solid body and a swirling sand cloud, flying between points
 * while it is sand and casting spreads of lightning while it is solid. Its position is rebuilt
 * every fixed step from FlightPos plus the offset from CircularMotionModule, so any code that
 * moves it writes FlightPos and leaves the transform alone. MoveToDestination stores a
 * TycridMoveData and morphs to sand. The morph coroutine then runs the eased flight, which reforms
 * the body and, after half a second, calls ContinueActivityAfterReappearing. Appear, StartAction,
 * FinishAction, StartOrbitMovement and that hook are virtual and empty here.
 */
using System.Collections;
using UnityEngine;

public class TycridBase : Character
{
	[SerializeField]
	private Transform[] WingArray;

	[SerializeField]
	public CircularMotionModule CircularMotionModule;

	[SerializeField]
	private PooledPTFX SwirlingSandPTFX;

	[SerializeField]
	protected LightControl Light;

	[SerializeField]
	protected PooledPTFX DeathPTFX;

	[SerializeField]
	private Collider EnemyCollider;

	[SerializeField]
	private DamageCollider SwirlingSandDamageCollider;

	[SerializeField]
	protected SoundData[] VocalSoundArray;

	[SerializeField]
	protected ChargeUpFX ChargeUpLightning;

	[SerializeField]
	protected Transform ExplodeCentreTrans;

	[SerializeField]
	protected EventTrigger DeathTrigger;

	/// <summary>
	/// Filled by MoveToDestination and read only when the sand morph finishes. A second call before
	/// then replaces the pending route.
	/// </summary>
	protected TycridMoveData MoveData { get; set; }

	/// <summary>
	/// While CanBeKilled is false the lower bound is 1, so no hit can finish the boss. For example,
	/// 5 HP hit for 20 becomes 1, not 0.
	/// </summary>
	public override int HP
	{
		get => _HP;
		set
		{
			// Can only be hurt during certain points.
			if (CanBeKilled == false)
			{
				_HP = Mathf.Clamp(value, 1, HPMax);
			}
			else
			{
				_HP = Mathf.Clamp(value, 0, HPMax);
			}
		}
	}

	/// <summary>
	/// Set false only for the first 0.4 s of RoutineMorphIntoSand. Spawn and the end of that window
	/// set it true.
	/// </summary>
	private bool CanBeKilled { get; set; }

	protected override bool AddsToKillCount
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The base point of the flight path, before the circular offset is added. TycridChaser also
	/// writes it while chasing.
	/// </summary>
	public Vector3 FlightPos { get; set; }

	/// <summary>
	/// Only compared with 1. Any other value takes the opposite branch for facing and for turning
	/// the player.
	/// </summary>
	protected int ActivitySide { get; set; }

	protected bool IsBugCloud { get; set; }

	private bool HasExploded { get; set; }

	protected TycridActivityType ActivityStatus { get; set; }

	protected int ActivitySubState { get; set; }

	/// <summary>
	/// Holds the current cast's strikes so later cast states and RunDeathAction can reach them.
	/// Entries can be null when the pool returns nothing.
	/// </summary>
	private LightningStrike[] LightningStrikeArray { get; set; }

	protected float MovementTimer { get; set; }

	protected enum TycridActivityType
	{
		None,
		Entry,
		CastLightningSphere,
		SummonGolems,
		SummonMeteors,
		CastLightningStraight,
		FinalLightning,
		SummonSpikes,
		SummonUndeadBugs
	}

	protected struct TycridMoveData
	{
		public Vector3 Destination;
		public Vector3 OffsetDir;
		public float OffsetAmount;
		public float MoveSpeedMultiplier;
		public bool TurnPlayerHalfwayThrough;

		public TycridMoveData(Vector3 destination, Vector3 offsetDir, float offsetAmount, float moveSpeedMultiplier, bool turnPlayerHalfwayThrough)
		{
			Destination = destination;
			OffsetDir = offsetDir;
			OffsetAmount = offsetAmount;
			MoveSpeedMultiplier = moveSpeedMultiplier;
			TurnPlayerHalfwayThrough = turnPlayerHalfwayThrough;
		}
	}

	protected enum TycridAfterMorphMovementType // After morphing into sand, the following movement will occur.
	{
		None,
		Move,
		Orbit
	}

	/// <summary>
	/// Indices into VocalSoundArray, so the array needs at least nine entries for every slot used
	/// here.
	/// </summary>
	protected const int VocalSlot_Entrance = 0;
	protected const int VocalSlot_FireLightning = 1;
	protected const int VocalSlot_SummonGolems = 2;
	protected const int VocalSlot_SummonSpikes = 3;
	protected const int VocalSlot_Transform = 4;
	protected const int VocalSlot_Reform = 5;
	protected const int VocalSlot_Pain = 6;
	protected const int VocalSlot_Death = 7;
	protected const int VocalSlot_SummonMeteors = 8;

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		// Stop animation from playing during intro.
		Animator.enabled = false;

		// The light stays hidden until a reform fades it in.
		Light.Initiate();
		Light.IsVisible = false; // Hide light at start.
	}

	public override void Spawn(SpawnType spawnType)
	{
		CanBeKilled = true;

		// These personal axes are used for the circular offset, the lightning rotation axis and
		// turret flattening.
		PersonalForward = MainRouteForward;
		PersonalRight = MainRouteRight;
		PersonalUp = MainRouteUp;

		ChargeUpLightning.BaseInitiate(RunnerStage);
	}

	public virtual void Appear()
	{
	}

	public override void Deactivate()
	{
		base.Deactivate();
		IsVisible = false;
		Light.IsVisible = false;
		CircularMotionModule.ForceStop();
	}

	public void PlayEntranceSound()
	{
		// Literal 0 is the same index as VocalSlot_Entrance.
		SoundPlayer.PlaySound(VocalSoundArray[0]);
	}

	protected void StartMovementUpdate()
	{
		// The loop ends only once Explode sets HasExploded. While Stage.CanUpdate is false it
		// keeps yielding without moving.
		StartCoroutine(RoutineUpdateMovement());
	}

	public override void UpdatePosition(float velocityMultiplier = 1)
	{
		base.UpdatePosition(velocityMultiplier);

		// Move along FlightPos with circular motion.
		Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
		// Moving through the rigidbody lets its interpolation setting apply, which RoutineChase
		// switches around its first step.
		RB.MovePosition(Position3D);
	}

	private IEnumerator RoutineUpdateMovement()
	{
		while (HasExploded == false)
		{
			if (Stage.CanUpdate == true)
			{
				UpdatePosition();
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Only records the route and asks for sand form. If the boss is already a cloud, MorphIntoBugs
	/// skips the transition and the flight starts at once.
	/// </summary>
	protected void MoveToDestination(Vector3 destination, Vector3 offsetDir, float offsetAmount, float moveSpeedMultiplier = 1, bool turnPlayerHalfwayThrough = false, bool canLaunchFlies = true)
	{
		MoveData = new TycridMoveData(destination, offsetDir, offsetAmount, moveSpeedMultiplier, turnPlayerHalfwayThrough);
		MorphIntoBugs(true, TycridAfterMorphMovementType.Move, canLaunchFlies);
	}

	/// <summary>
	/// com true means turn to sand, false means reform. Asking to reform while already solid does
	/// nothing.
	/// </summary>
	protected void MorphIntoBugs(bool com, TycridAfterMorphMovementType movementType = TycridAfterMorphMovementType.Move, bool canLaunchFlies = true)
	{
		if (IsBugCloud != com)
		{
			IsBugCloud = com;

			if (com == true)
			{
				// Morph into sand.
				StartCoroutine(RoutineMorphIntoSand(movementType, canLaunchFlies));
			}
			else
			{
				// Morph back into the boss.
				if (ActivityStatus == TycridActivityType.SummonGolems ||
					ActivityStatus == TycridActivityType.SummonMeteors ||
					ActivityStatus == TycridActivityType.CastLightningStraight ||
					ActivityStatus == TycridActivityType.SummonUndeadBugs)
				{
					// Use this angle for these attacks.
					if (ActivitySide == 1)
					{
						// Side 1 gives dir -1, which SetFacingDir turns into a yaw of 75 degrees.
						// The other side gets -75.
						SetFacingDir(-1); // Face this way.
					}
					else
					{
						SetFacingDir(1); // Face this way.
					}
				}
				else
				{
					// Every other activity faces straight ahead with zero yaw.
					SetFacingDir(0);
				}

				SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Reform]);

				// Colliders come back only in FadeInFinished, after the 0.5 s mesh fade, so the
				// body stays unhittable while it fades in.
				MeshFX.FadeIn(0.5f, FadeInFinished);
				Light.FadeInLight(0.5f);

				RunnerStage.ShakeCamera(0.15f, 0.2f);
				SwirlingSandPTFX.Stop(0.2f);
				CircularMotionModule.EnableCircularMotion(1, 0.5f);
				SwirlingSandDamageCollider.gameObject.SetActive(false);

				// A normalized time of 0.25 starts the Transform state a quarter of the way
				// through.
				Animator.Play(Constants.AnimationStates.Enemy.Transform, -1, 0.25f);

				// The 0.5 s wait matches the fade-in before the activity resumes.
				StartCoroutine(RoutineMorphBackToNormal());
			}
		}
		else
		{
			if (com == true)
			{
				// Already sand: no transition, just start the follow-up movement.
				MorphIntoSandFinished(movementType, canLaunchFlies);
			}
		}
	}

	void FadeInFinished()
	{
		EnableAllColliders(true);
	}

	/// <summary>
	/// Timeline: the circle radius eases to 0 and the transform animation plays, with the boss
	/// unkillable for 0.4 s. The body then fades out, colliders switch off and sand FX plus the
	/// damage collider start. After another 0.5 s, roughly 0.9 s in all, movement begins.
	/// </summary>
	private IEnumerator RoutineMorphIntoSand(TycridAfterMorphMovementType movementType, bool canLaunchFlies)
	{
		CircularMotionModule.EnableCircularMotion(0, 0.5f);

		// Play transition from boss state to sand state.
		PlayAnimForced(Constants.AnimationStates.Enemy.Transform, 0.05f);
		CanBeKilled = false;
		yield return new WaitForSeconds(0.4f);

		Light.FadeOutLight(0.5f);

		MeshFX.FadeOut(0.5f, null);
		BurnHandler.CoolOff();
		EnableAllColliders(false);
		CanBeKilled = true;

		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Transform]);

		SwirlingSandDamageCollider.gameObject.SetActive(true);
		RunnerStage.ShakeCamera(0.15f, 0.2f);
		SwirlingSandPTFX.Go(RunnerStage);

		yield return new WaitForSeconds(0.5f);

		MorphIntoSandFinished(movementType, canLaunchFlies);
	}

	protected virtual void MorphIntoSandFinished(TycridAfterMorphMovementType movementType, bool canLaunchFlies)
	{
		// Move starts the route flight and Orbit calls the orbit hook. None does nothing and
		// leaves the boss as sand.
		switch (movementType)
		{
			case TycridAfterMorphMovementType.Move:
				{
					StartCoroutine(RoutineMoveToDestination());
					break;
				}

			case TycridAfterMorphMovementType.Orbit:
				{
					// Start orbit movement.
					StartOrbitMovement();
					break;
				}
		}
	}

	protected virtual void StartOrbitMovement()
	{
	}

	private IEnumerator RoutineMoveToDestination()
	{
		// Speed is 4 units per second times the multiplier, with the trip time clamped to 1.5–10
		// s. At multiplier 1, a 20-unit trip takes 5 s, a 2-unit trip is raised to 1.5 s and a
		// 60-unit trip is cut to 10 s.
		float moveSpeed = 4 * MoveData.MoveSpeedMultiplier; // unit / sec
		MovementTimer = 0;

		Vector3 startPoint = FlightPos;
		float dist = Vector3.Distance(startPoint, MoveData.Destination);
		float moveDuration = Mathf.Clamp(dist / moveSpeed, 1.5f, 10f);

		bool bends = false;
		// A zero offset skips the bend, so the path is a straight eased line.
		if (Mathf.Approximately(MoveData.OffsetAmount, 0) == false)
		{
			bends = true;
		}

		bool hasTurned = false;

		// Currently moving to a destination.
		while (MovementTimer < 1)
		{
			if (Stage.CanUpdate == true)
			{
				// MovementTimer runs from 0 to 1, gaining deltaTime/moveDuration each step, so it
				// reaches 1 after moveDuration seconds of unpaused time.
				MovementTimer = Mathf.MoveTowards(MovementTimer, 1, Time.deltaTime / moveDuration);

				float moveLerp = Calculations.GetEaseValue(MovementTimer, EaseType.EaseInOutSine);
				FlightPos = Vector3.Lerp(startPoint, MoveData.Destination, moveLerp);

				if (MoveData.TurnPlayerHalfwayThrough == true)
				{
					if (hasTurned == false)
					{
						// Turn player to face this bug.
						float xDif = AxisPosition.x - RunnerStage.AxisPosition.x;
						if (ActivitySide == 1)
						{
							if (xDif > 0)
							{
								RunnerStage.Player.AutoTurn(1);
								hasTurned = true;
							}
						}
						else
						{
							if (xDif < 0)
							{
								RunnerStage.Player.AutoTurn(-1);
								hasTurned = true;
							}
						}
					}
				}

				if (bends == true)
				{
					// Add bend to flight path.
					float bendAmount = Mathf.Sin(Mathf.PI * moveLerp) * MoveData.OffsetAmount;
					FlightPos += MoveData.OffsetDir * bendAmount;
				}
			}

			yield return RunnerStage.YieldFixedUpdate;
		}

		// Reaching the destination always reforms the body. The movement type does not matter when
		// reforming.
		MorphIntoBugs(false, TycridAfterMorphMovementType.Move);
	}

	private IEnumerator RoutineMorphBackToNormal()
	{
		// Wait until form has finished reconstructing before continuing.
		yield return new WaitForSeconds(0.5f);
		// The follow-up hook runs only after the reform wait.
		ContinueActivityAfterReappearing();
	}

	protected virtual void ContinueActivityAfterReappearing()
	{
	}

	protected virtual void StartAction(TycridActivityType activityType)
	{
		// Start the given activity (this can be for main boss or pair).
	}

	protected virtual void FinishAction()
	{
		// Finish the given activity (this can be for main boss or pair).
	}

	public void PlaySummonGolemsAnimation()
	{
		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SummonGolems]);
		PlayAnimForced(Constants.AnimationStates.Enemy.Cast3, 0.1f);
	}

	public void PlaySummonSpikesAnimation()
	{
		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SummonSpikes]);
		PlayAnimForced(Constants.AnimationStates.Enemy.Cast2, 0.1f);
	}

	public void CastLightning()
	{
		StartCoroutine(RoutineCastLightning());
	}

	/// <summary>
	/// A five-state machine. Each state fires when timer reaches 1 over `duration` seconds. Order:
	/// a lightningChargeDuration wait, then charge FX, then 0.6 s later spawn the strikes, then
	/// after chargeUpDuration pause them, then 0.2 s later fire them, then 0.9 s later call
	/// FinishAction.
	/// </summary>
	private IEnumerator RoutineCastLightning()
	{
		float lightningChargeDuration = 0.5f;
		float chargeUpDuration = 0.7f;

		if (ActivityStatus == TycridActivityType.FinalLightning)
		{
			// SubState 1 gives 0.6 s and 0.4 s, SubState 2 gives 0.5 s and 0.3 s, and from
			// SubState 3 on the clamps hold them at 0.5 s and 0.2 s.
			chargeUpDuration = Mathf.Clamp(chargeUpDuration - ActivitySubState * 0.1f, 0.5f, 1f);
			lightningChargeDuration = Mathf.Clamp(lightningChargeDuration - ActivitySubState * 0.1f, 0.2f, 1f);
		}

		float timer = 0;
		float duration = lightningChargeDuration;
		int state = 0;

		// Ticks every rendered frame, not every fixed step. Pausing stage updates freezes the
		// timer.
		while (IsAlive == true && state < 5)
		{
			if (Stage.CanUpdate == true)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

				if (Mathf.Approximately(timer, 1))
				{
					switch (state)
					{
						case 0:
							{
								// Play animation.
								PlayAnimForced(Constants.AnimationStates.Enemy.CastLoop1, 0.25f);
								CircularMotionModule.EnableCircularMotion(0, 0.6f);
								ChargeUpLightning.Play();

								timer = 0;
								duration = 0.6f;
								state++;
								break;
							}

						case 1:
							{
								// Normally the ring has a random rotation. FinalLightning instead
								// rotates it 12.5 degrees per sub-state, so successive waves are
								// offset in a fixed pattern.
								float angleOffset = UnityEngine.Random.Range(0, 360f);
								if (ActivityStatus == TycridActivityType.FinalLightning)
								{
									angleOffset = ActivitySubState * 12.5f;
								}

								// By default, 8 strikes over 360 degrees sit 45 degrees apart.
								// Aimed casts narrow this by difficulty: Easy 50/2 and Normal 75/3
								// both give 25, Hard 90/4 gives 22.5. Any other difficulty keeps
								// 360/8.
								float fireAngle = 360f;
								int lightningCount = 8;
								bool setSpacing = true;

								if (ActivityStatus == TycridActivityType.CastLightningStraight)
								{
									// Fire direct at player's position.
									angleOffset = -Calculations.GetAngle(Calculations.GetDirBetween2Vectors(AxisPosition, EnemyControl.TargetAxisPosition));

									switch (CurrentGameData.DifficultyLevel)
									{
										case DifficultyType.Easy:
											fireAngle = 50;
											lightningCount = 2;
											break;

										case DifficultyType.Normal:
											fireAngle = 75;
											lightningCount = 3;
											break;

										case DifficultyType.Hard:
											fireAngle = 90;
											lightningCount = 4;
											break;
									}

									setSpacing = false;
								}

								float spacing = fireAngle / lightningCount;

								LightningStrikeArray = new LightningStrike[lightningCount];

								// The turret point is flattened along PersonalForward before the
								// strikes are set up from it.
								Vector3 trueTurretPoint = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
								for (int index = 0; index < lightningCount; index++)
								{
									// One lightning per circle.
									float angle = 0;
									if (setSpacing == true)
									{
										angle = angleOffset + (spacing * index);
									}
									else
									{
										angle = angleOffset + Calculations.GetSpacedPosition(index, lightningCount, spacing);
									}

									// Find point rotated around forward axis...
									Vector3 upDir = Quaternion.AngleAxis(angle, PersonalForward) * Vector3.up;

									LightningStrikeArray[index] = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike();
									if (LightningStrikeArray[index] != null)
									{
										LightningStrikeArray[index].SetupSplines(trueTurretPoint, upDir, PersonalForward);
										LightningStrikeArray[index].FireTargetingLightning();
									}
								}

								timer = 0;
								duration = chargeUpDuration;
								state++;
								break;
							}

						case 2:
							{
								// Come to a halt.
								foreach (LightningStrike lightning in LightningStrikeArray)
								{
									if (lightning != null)
									{
										lightning.PauseTargetingLightning();
									}
								}

								timer = 0;
								duration = 0.2f;
								state++;
								break;
							}

						case 3:
							{
								// Play animation.
								PlayAnimForced(Constants.AnimationStates.Enemy.Cast1, 0);

								RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(30, 6.5f, 0.15f, 0.3f, 0.4f, BloomColourType.Yellow));
								SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_FireLightning]);

								foreach (LightningStrike lightning in LightningStrikeArray)
								{
									if (lightning != null)
									{
										lightning.FireStrikeLightning(false);
									}
								}

								ChargeUpLightning.Stop();
								// Brings the circular motion back to full over 0.6 s, undoing the
								// stop from state 0.
								CircularMotionModule.EnableCircularMotion(1, 0.6f);

								timer = 0;
								duration = 0.9f;
								state++;
								break;
							}

						case 4:
							{
								// FinishAction runs 0.9 s after the strikes fire.
								FinishAction();
								state++;
								break;
							}
					}
				}
			}

			yield return null;
		}

		// Dying breaks the loop early. FinishAction still runs, while RunDeathAction stops any
		// strikes already out.
		if (IsAlive == false)
		{
			FinishAction();
		}
	}

	/// <summary>
	/// -1 yaws the swivel to 75 degrees, 1 to -75 and 0 to zero. Other values reach only the base
	/// class.
	/// </summary>
	public override void SetFacingDir(int dir)
	{
		base.SetFacingDir(dir);

		switch (dir)
		{
			case 0:
				{
					SwivelTrans.transform.localEulerAngles = Vector3.zero;
					break;
				}

			case -1:
				{
					SwivelTrans.transform.localEulerAngles = new Vector3(0, 75, 0);
					break;
				}

			case 1:
				{
					SwivelTrans.transform.localEulerAngles = new Vector3(0, -75, 0);
					break;
				}
		}
	}

	/// <summary>
	/// The wings ping-pong between two poses, 0.06 s each way, so one full beat takes 0.12 s.
	/// WingArray must hold at least two transforms. The loop ends when the enemy deactivates or
	/// explodes.
	/// </summary>
	protected IEnumerator RoutineWingFlap()
	{
		float timer = 0;
		int flapDir = 1;
		float flapDuration = 0.06f;

		Vector3[] flapAngleStart = new Vector3[]
		{
			new Vector3(-125, 150, -35),
			new Vector3(-125, 30, 35)
		};

		Vector3[] flapAngleEnd = new Vector3[]
		{
			new Vector3(-155, 160, 60),
			new Vector3(-155, 20, -60)
		};

		while (EnemyControl.IsActive == true && HasExploded == false)
		{
			if (Stage.CanUpdate == true)
			{
				if (flapDir == 1)
				{
					timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / flapDuration);

					if (Mathf.Approximately(timer, 1))
					{
						flapDir = -1;
					}
				}
				else
				{
					timer = Mathf.MoveTowards(timer, 0, Time.deltaTime / flapDuration);

					if (Mathf.Approximately(timer, 0))
					{
						flapDir = 1;
					}
				}

				for (int index = 0; index < 2; index++)
				{
					WingArray[index].localEulerAngles = Vector3.Lerp(flapAngleStart[index], flapAngleEnd[index], timer);
				}
			}

			yield return null;
		}
	}

	public override void EnableAllColliders(bool com)
	{
		base.EnableAllColliders(com);
		// The extra body collider is toggled through its GameObject, alongside the base colliders.
		EnemyCollider.gameObject.SetActive(com);
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		DeathPTFX.Go(RunnerStage);

		// Stops every strike from an interrupted cast and clears the array, so nothing keeps
		// firing after death.
		if (LightningStrikeArray != null)
		{
			foreach (LightningStrike lightning in LightningStrikeArray)
			{
				if (lightning != null)
				{
					lightning.Stop();
				}
			}

			LightningStrikeArray = null;
		}

		ChargeUpLightning.Stop();
	}

	public void ET_Explode()
	{
		// Flashes for 0.5 s and then runs the explosion.
		StartCoroutine(RoutineExplode());
	}

	private IEnumerator RoutineExplode()
	{
		MeshFX.DamageFlash(0);
		yield return new WaitForSeconds(0.5f);

		Explode();
	}

	public override void Explode(Vector3 explodePoint)
	{
		MeshFX.StopDamageFlash();
		base.Explode(explodePoint);
		// Setting this ends the movement and wing-flap loops.
		HasExploded = true;

		Animator.enabled = false;
		IsVisible = false;

		DeathPTFX.Stop(0.2f);
		Light.FadeOutLight(0.5f);

		// Show original model so it can be exploded.
		MeshFX.MeshList[0].Renderer.enabled = true;
		// Body parts burst outward around ExplodeCentreTrans rather than the given point.
		ExplodingPartManager.Explode(RunnerStage, ExplodeCentreTrans.transform.position, default);
		RunnerStage.BossExplode(GorePoint);
	}
}
