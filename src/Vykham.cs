/*
 * Runs a boss enemy whose attacks are a set of coroutines. They share the ActivityCurrent field
 * and check it to stop themselves when the activity changes. Movement coroutines write FlightPos,
 * and each fixed step UpdatePosition adds the circular-motion offset to it to get Position3D.
 * Spawn has to run before ET_RiseFromSea and ET_StartAI, because it builds the OrbitRing, the
 * target position arrays and the tentacle list that those later steps use. RunNextActivity steps
 * through a six-slot attack cycle, and most attacks end with MoveToNextPoint passing
 * RunNextActivity as the callback. EyeKilled switches to Falling, where the weak point opens;
 * enough damage or a timeout leads to RisingAgain and ReachedOtherSide, which in the final phase
 * starts the frenzy loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Vykham : Character
{
	//================================================================================
	// Enums / Structs
	//--------------------------------------------------------------------------------
	
	enum CameraMotionStateType
	{
		/// <summary>
		/// SwingCamera sets Cinematic, and RoutineSwingCamera holds the cinematic camera until this
		/// goes back to Normal, which ET_StartAI and ReachedOtherSide do.
		/// </summary>
		Normal,
		Cinematic
	};
	
	enum VykhamActivityType
	{
		/// <summary>
		/// None is the default value of ActivityCurrent before the first activity is chosen, and
		/// SetActivityStatus starts nothing for it.
		/// </summary>
		None,
		SpawnJellies,
		StunRay,
		EyeBeams,
		JellyWorm,
		/// <summary>
		/// Falling and RisingAgain are never picked by RunNextActivity. They come from EyeKilled,
		/// RoutineFrenzy, RoutineFall and NonLethalDamageTaken.
		/// </summary>
		Falling,
		RisingAgain
	};
	
	/// <summary>
	/// Single argument for RoutineMoveToDestination, because a coroutine started by name can
	/// receive only one parameter.
	/// </summary>
	struct VykhamMoveData
	{
		public Vector3 Destination;
		public EaseType EaseType;
		/// <summary>
		/// Compared against the normalised move timer (0 to 1), so 0.85 runs Function when the move
		/// is 85% done. Function runs at most once per move, and a value above 1 means it never
		/// runs.
		/// </summary>
		public float FunctionActivationTime;
		public Function Function;
		/// <summary>
		/// Units per second. The move takes distance / MoveSpeed seconds, clamped to between
		/// TentacleWaveDuration and 10 seconds.
		/// </summary>
		public float MoveSpeed;
		
		public VykhamMoveData(
			float moveSpeed, Vector3 destination, EaseType easeType, float functionActivationTime, Function function
		)
		{
			MoveSpeed = moveSpeed;
			Destination = destination;
			EaseType = easeType;
			FunctionActivationTime = functionActivationTime;
			Function = function;		  
		}
	}
	
	
	//================================================================================
	// Properties (public)
	//--------------------------------------------------------------------------------
	
	[SerializeField]
	private Transform OrbitCentre = null;
	
	[SerializeField]
	private VykhamEye Eye = null;	
	[SerializeField]
	private Transform StartPointTrans = null;
	[SerializeField]
	private Transform AreaCentralPointTrans = null;
	
	/// <summary>
	/// Supplies an offset that UpdatePosition adds on top of FlightPos every fixed step.
	/// </summary>
	[SerializeField]
	private CircularMotionModule CircularMotionModule = null;
			
	/// <summary>
	/// Before spawning, each token is given TentacleTimer, so all tentacles share one timer.
	/// </summary>
	[SerializeField]
	private List<EnemyToken> TentacleTokenList = null;
	
	[SerializeField]
	private LookingEyeManager LookingEyeManager = null;
		
	[SerializeField]
	private Collider BodyTerrainCollider = null;
	
	
	//MOuth
	[SerializeField]
	private Transform MouthSpawnPointTrans = null;
	[SerializeField]
	private Transform JawBone = null;
	
	[SerializeField]
	private GameObject JellyWormObj = null;
	[SerializeField]
	private GameObject JellyWormPathObj = null;
		
	// Weakpoint
	[SerializeField]
	private Transform WeakPointBone = null;
	[SerializeField]
	private Transform WeakPointTurret = null;
	
	[SerializeField]
	private ChargeUpFX WeakPointChargeUp = null;
	
	[SerializeField]
	private PooledPTFX WeakPointDestroyedPTFX = null;
	[SerializeField]
	private SoundData WeakPointExplodeSound = null;
	
	/// <summary>
	/// Needs at least two flaps: index 0 is rotated by +WeakPointFlapAngleOffset and index 1 by the
	/// negative.
	/// </summary>
	[SerializeField]
	private Transform[] WeakPointFlapTransArray = null;
	
	/// <summary>
	/// Flap angle in degrees when fully open. RoutineOpenWeakPoint eases between 0 and this value.
	/// </summary>
	private const float WeakPointOpenAngle = 48;
		
	// Frenzy
	[SerializeField]
	private PooledPTFX FrenzyPTFX = null;
	[SerializeField]
	private PooledPTFX DeathLoopPTFX = null;
	
	[SerializeField]
	private SoundData SplashSound = null;
	[SerializeField]
	private SoundData FireTripleShotSound = null;
	
	// Sounds
	[SerializeField]
	private SoundData[] VocalSoundArray = null;
	
	[SerializeField]
	private StraightLineGroupSpawner StraightLineGroupSpawner = null;

	[SerializeField]
	private PooledPTFX SplashPTFX = null;
	
	[SerializeField]
	private ParticleSystem[] PTFXArray = null;
		
	[SerializeField]
	private Transform[] JellyBlobHolderArray = null;
		
	[SerializeField]
	private UniversalTimer TentacleTimer = null;
		
	[SerializeField]
	private EventTrigger IntroTrigger = null;
	
	[SerializeField]
	private EventTrigger DeathTrigger1 = null;
	[SerializeField]
	private EventTrigger DeathTrigger2 = null;
	
	/// <summary>
	/// Water surface height. It sets FloatY in Spawn and the splash band in RoutineSplash.
	/// </summary>
	[SerializeField]
	private float WaterLevel = -4.5f;
	
	[SerializeField]
	private bool TestFrenzyPhase = false;
	
	private CameraMotionStateType CameraMotionState { get; set; }
		

	// Animation	
	private float WeakPointFlapAngleOffset { get; set; }
	
	private float FloatY { get; set; }
	
	private bool CanSplash { get; set; }
	
	/// <summary>
	/// The setter only wraps values at or below -360 upward, so -450 is stored as -90 and -360 as
	/// 0. Values of 360 or more pass through unchanged until RoutineSpinAround normalises them.
	/// </summary>
	protected override float SwivelAngle 
	{
		get 
		{
			return _SwivelAngle;
		}
		set 
		{
			_SwivelAngle = value;
			while (_SwivelAngle <= -360)
			{
				_SwivelAngle += 360;
			}
		}
	}
	
	protected override bool AddsToKillCount
	{
		get
		{
			return true;
		}
	}
	
	/// <summary>
	/// The route's swivel, captured in Spawn. UpdateRotation adds SwivelAngle on top of it.
	/// </summary>
	private float SwivelBase { get; set; }
	
	//--------------------
	
	private List<JellyMotherTentacle> TentacleList { get; set; }
		
	/// <summary>
	/// The same ID is used to start and stop the body shake in RoutineFall.
	/// </summary>
	private const string SHAKE_ID = "JELLY";
	private const float FacingLeftSwivelAngle = -90.0f;
	private const float FacingRightSwivelAngle = 90.0f;
	
	private const string ROUTINE_MOVE_TO = "RoutineMoveToDestination";
	private const string ROUTINE_OPEN_WEAK_POINT = "RoutineOpenWeakPoint";
	
	private const float OrbitRingSpeed = 100;
	
	/// <summary>
	/// Base flight position, excluding the circular-motion offset. Only RoutineMoveToDestination
	/// and RoutineFall write it.
	/// </summary>
	private Vector3 FlightPos { get; set; }
	
	/// <summary>
	/// Shared guard state: most coroutines recheck it after each wait and stop or skip their
	/// follow-up when it no longer matches their own activity.
	/// </summary>
	private VykhamActivityType ActivityCurrent { get; set; }
		
	/// <summary>
	/// Each float phase ends after this share of HPMax in damage. For example, HPMax 1000 gives
	/// MaxDamagePerPhase = 400.
	/// </summary>
	private const float MaxDamageDecimalPerPhase = 0.4f;
	/// <summary>
	/// Compared with PhaseCurrent: below 1 the boss returns to the side points, and from 1 on it
	/// goes to the frenzy. FinalPhaseForced ends a float on any hit.
	/// </summary>
	private const int FinalPhase = 1;
	private const int FinalPhaseForced = 2;
	
	/// <summary>
	/// Also reused as a general 1.5 second duration: the minimum move time, waits between steps and
	/// the splash particle depth.
	/// </summary>
	private const float TentacleWaveDuration = 1.5f;
	private const float TentacleFrenzyWaveDuration = 1.0f;
	
	/// <summary>
	/// Jaw angles in degrees. UpdateAnimation adds the resulting JawAngle to the jaw bone each late
	/// update.
	/// </summary>
	private const float JawClosedAngle = 5;
	private const float JawFullyOpenAngle = 34;
	
	/// <summary>
	/// Indices into VocalSoundArray, so that array needs at least five entries.
	/// </summary>
	private const int EntranceSoundSlot = 0;
	private const int RoarSoundSlot1 = 1;
	private const int RoarSoundSlot2 = 2;
	private const int SpewWormSoundSlot = 3;
	private const int PainSoundSlot = 4;
	
	//================================================================================
	// Functions
	//--------------------------------------------------------------------------------
	
	//--------------------------------------------------------------------------------
		
	private void SpinAround(float duration, int dir, float numberOfSpins) 
	{
		StartCoroutine(RoutineSpinAround(duration, dir, numberOfSpins));
	}
	
	/// <summary>
	/// Eases SwivelAngle through numberOfSpins full turns in direction dir over duration seconds,
	/// then folds the result into the range 0 to 360.
	/// </summary>
	private IEnumerator RoutineSpinAround(float duration, int dir, float numberOfSpins) 
	{
		float timer = 0;
		
		float startSwivelAngle = SwivelAngle;
		
		float angleToRotate = 360;
		// For example, SwivelAngle -90, one spin and dir 1 give a target of 270.
		float targetSwivelAngle = SwivelAngle + numberOfSpins * angleToRotate * dir;
		
		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				// Timer is normalised. Dividing deltaTime by duration makes it reach 1 after
				// duration seconds, and it stays frozen while Stage.CanUpdate is false.
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				
				float swivelAngle =  Mathf.Lerp(startSwivelAngle, targetSwivelAngle, easeValue);
				SwivelAngle = swivelAngle;
				
				UpdateRotation();
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		
		// Normalises to the range 0 to 360. A spin from -90 with dir -1 passes -450, which the
		// setter stores as -90; this loop then turns that into 270.
		while (SwivelAngle >= 360)
		{
			SwivelAngle -= 360;
		}
		while (SwivelAngle < 0)
		{
			SwivelAngle += 360;
		}
	}
	
	private void SpinToFaceDir(int targetDir)
	{
		StartCoroutine(RoutineSpinToFaceDir(targetDir));
	}
	
	private IEnumerator RoutineSpinToFaceDir(int targetDir)
	{
		float startSwivel = SwivelAngle;
		// Only targetDir 1 faces right (90). Any other value faces left (-90).
		float targetSwivel = 0;
		
		if (targetDir == 1)
		{
			targetSwivel = FacingRightSwivelAngle;
		}
		else
		{
			targetSwivel = FacingLeftSwivelAngle;
		}
		
		float timer = 0.0f;
		float duration = 1.9f;
		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				// The interpolation uses raw angles with no shortest-path wrap, so the turn covers
				// the numeric difference. For example, going from 270 to -90 sweeps a full 360
				// degrees.
				SwivelAngle = Mathf.Lerp(startSwivel, targetSwivel, easeValue);
				
				UpdateRotation();
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}	
	
	//--------------------
	
	private void MoveTo(VykhamMoveData moveData)
	{
		// Started by name so that SetActivityStatus can cancel it with
		// StopCoroutine(ROUTINE_MOVE_TO). Unity's string-based stop only affects coroutines
		// started by string.
		StartCoroutine(ROUTINE_MOVE_TO, moveData);
	}
	
	private void MoveToNextPoint(float moveTimeFunction, Function function)
	{		
		// Cycles 0, 1, 2, 0. The left array's length is used for both sides, and both arrays hold
		// three points.
		MovementSlot += 1;
		
		if (MovementSlot == TargetPositionArrayL.Length)
		{
			MovementSlot = 0;
		}
		
		Vector3 targetPosition = Vector3.zero;
		// ScreenSide 1 picks from the right-hand set of points, and any other value picks from the
		// left.
		if (ScreenSide == 1)
		{
			targetPosition = TargetPositionArrayR[MovementSlot];
		}
		else
		{
			targetPosition = TargetPositionArrayL[MovementSlot];
		}
	
		// At speed 4, a hop of 8 units takes 2 seconds. moveTimeFunction sets when in that hop the
		// callback fires.
		MoveTo(new VykhamMoveData(4.0f, targetPosition, EaseType.EaseInOutSine, moveTimeFunction, function));
	}
	
	public override void UpdatePosition(float velocityMultiplier = 1.0f)
	{
		// Circular motion is layered on FlightPos here, so movement coroutines never have to
		// account for the wobble.
		Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
		base.UpdatePosition(velocityMultiplier);
	}
	
	private IEnumerator RoutineMoveToDestination(VykhamMoveData moveData)
	{
		float timer = 0;
		Vector3 startPoint = FlightPos;
		
		float distance = Vector3.Distance(startPoint, moveData.Destination);
		// For example, a distance of 3 at speed 4 gives 0.75 s, which is clamped up to 1.5 s; a
		// distance of 50 gives 12.5 s, clamped down to 10 s.
		float moveDuration = Mathf.Clamp(distance / moveData.MoveSpeed, TentacleWaveDuration, 10.0f);
		
		bool hasActivatedFunction = false;

		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / moveDuration);
				float easeValue = Calculations.GetEaseValue(timer, moveData.EaseType);
				
				// The callback runs before FlightPos is updated for this step. With an activation
				// time of 1.0 it runs on the final step.
				if (!hasActivatedFunction && moveData.Function != null && timer >= moveData.FunctionActivationTime)
				{
					hasActivatedFunction = true;
					moveData.Function();
				}
				
				FlightPos = Vector3.Lerp(startPoint, moveData.Destination, easeValue);
			}
				
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	
	private void RunNextActivity()
	{
		VykhamActivityType type = VykhamActivityType.None;
		
		// Sequence: SpawnJellies, JellyWorm, EyeBeams, JellyWorm, SpawnJellies, StunRay, after
		// which the counter wraps back to 0.
		switch (AttackCycle)
		{
			case 0:
				type = VykhamActivityType.SpawnJellies;
				break;
				
			case 1:
				type = VykhamActivityType.JellyWorm;
				break;
			
			case 2:
				type = VykhamActivityType.EyeBeams;
				break;
						
			case 3:
				type = VykhamActivityType.JellyWorm;
				break;
				
			case 4:
				type = VykhamActivityType.SpawnJellies;
				break;
			
			case 5:
				type = VykhamActivityType.StunRay;
				break;
		}
		
		// The activity is started before the counter advances, so the current slot is the one
		// used.
		SetActivityStatus(type);
				
		AttackCycle += 1;
	
		if (AttackCycle == 6)
		{
			AttackCycle = 0;
		}
	}
	
	private void SetActivityStatus(VykhamActivityType activityType)
	{
		// According to the current Activity, the boss will act differently.
		ActivityCurrent = activityType;
		
		switch (ActivityCurrent)
		{
			case VykhamActivityType.SpawnJellies:				
				StartCoroutine(RoutineSpawnJellies());				
				break;
				
			case VykhamActivityType.JellyWorm:				
				StartCoroutine(RoutineJellyWormBreath());				
				break;
				
			case VykhamActivityType.StunRay:				
				StartCoroutine(RoutineStunBeam());				
				break;
				
			case VykhamActivityType.EyeBeams:				
				StartCoroutine(RoutineFireEyeBeams(0.5f));				
				break;
			
			case VykhamActivityType.Falling:
				// Stops any running move so that RoutineFall is the only writer of FlightPos.
				StopCoroutine(ROUTINE_MOVE_TO);
				StartCoroutine(RoutineFall());				
				break;
			
			case VykhamActivityType.RisingAgain:
				// RoutineFall turns CanSplash off while floating. It is turned back on here so the
				// rise out of the water splashes again.
				CanSplash = true;
				
				OpenWeakPoint(false);
				
				Vector3 targetPosition = Vector3.zero;
				// Before the final phase the boss rises 6 units toward the side opposite
				// ScreenSide (for example, ScreenSide 1 puts it 6 units left of the area centre).
				// In the final phase it rises at the centre. Both targets are raised by FloatY
				// along PersonalUp.
				if (PhaseCurrent < FinalPhase)
				{
					targetPosition = AreaCentralPointTrans.position + PersonalRight * (float)(-ScreenSide) * 6.0f + PersonalUp * FloatY;
				}	
				else
				{
					targetPosition = AreaCentralPointTrans.position + PersonalUp * FloatY;
				}
				
				// Activation time 1.0 runs ReachedOtherSide on the last step of the move.
				MoveTo(new VykhamMoveData(4.2f, targetPosition, EaseType.EaseInOutSine, 1.0f, ReachedOtherSide));
				break;
		}
	}
	
	// Spawn opposing Jellies
	private IEnumerator RoutineSpawnJellies()
	{
		if (ActivityCurrent == VykhamActivityType.SpawnJellies)
		{
			SpinAround(2, 1, 1.0f);
		}
		
		YieldInstruction spawnInterval = new WaitForSeconds(0.13f);
		// The ring spins against FacingDir. Facing left (-1) gives +100.
		OrbitRing.SetOrbitSpeed(OrbitRingSpeed * -FacingDir);
		
		SoundPlayer.PlaySound(VocalSoundArray[RoarSoundSlot1]);
		
		// First the orbiters appear
		for (int i = 0; i < OrbitTotal; i++)
		{	
			// Once the ring is full or the activity has changed, no orbiters are added, but the
			// loop still spends the full OrbitTotal × 0.13 s.
			if (!OrbitRing.IsFull && ActivityCurrent == VykhamActivityType.SpawnJellies)
			{
				GenerateOrbiter(OrbitRing);
			}
			
			yield return spawnInterval;
		}
		
		yield return new WaitForSeconds(TentacleWaveDuration);
		
		// PointOfInterestState 0 means the eye highlight has not been shown yet. It shows once
		// here, and RoutineFall later moves the state to 2.
		if (PointOfInterestState == 0)
		{
			RunnerStage.ShowPointOfInterest(Eye.CentralPointTrans, 2.0f);
			PointOfInterestState ++;
		}
		
		// The cycle only continues if nothing such as EyeKilled has replaced the activity during
		// the waits.
		if (ActivityCurrent == VykhamActivityType.SpawnJellies)
		{
			RunNextActivity();
		}
	}
	
	//--------------------
		
		
	
	private Player Player
	{
		get 
		{
			return RunnerStage.Player;
		}
	}
	
	
	private Collider[] ColliderIgnoreArray { get; set; }
	
	private OrbitRing OrbitRing { get; set; }
	
	private int OrbitTotal { get; set; }
	
	private int DamageTakenInPhase { get; set; }
	
	private int MaxDamagePerPhase { get; set; }
	
	private int PointOfInterestState { get; set; }
		
	private void GenerateOrbiter(OrbitRing orbitRing)
	{
		// Pulls a pooled enemy. A null result is skipped, so the ring just has one fewer orbiter.
		EnemyControl orbiter = RunnerStage.EnemyPoolDictionary[PooledEnemyType.StormJelly].PullEnemy();
		
		if (orbiter != null)
		{
			// Pulled orbiters are given a zero BloodMetalValueCurrent.
			orbiter.Character.BloodMetalValueCurrent = 0;
			orbitRing.AddOrbiterToFirstAvailable(orbiter.Character, PersonalUp, PersonalRight, PersonalForward);
		}
	}
	
	//--------------------
	
	private float JawAngle { get; set;}
	
	private float _SwivelAngle = 0.0f;
	
	private float MouthOpenTarget { get; set; }
	
	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		
		// Animation starts off disabled
		Animator.enabled = false;
		
		EnableJellyBlobHolders(false);
	}
	
	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);
				
		WeakPointPulsateDir = 1;
		
		foreach (ParticleSystem ptfx in PTFXArray)
		{
			ptfx.Play();
		}
		
		EnableJellyBlobHolders(true);
		
		// UpdateAnimation runs from a late-update hook, after the Animator has applied its pose
		// that frame, so its rotation offsets add to the animated pose.
		LateUpdater = gameObject.AddComponent<LateUpdater>();		
		LateUpdater.LateUpdateFunction = UpdateAnimation;
	
		Animator.enabled = true;
		
		FacingDir = -1;
		
		// Add phases - first which happens before start is important
		AddPhases(new float[] { 0.35f, 0.25f } );
				
		TentacleTimer.Duration = TentacleWaveDuration;
		
		FloatY = WaterLevel;
		
		// For example, HPMax 2000 gives round(2000 × 0.4) = 800 damage per float phase.
		MaxDamagePerPhase = Mathf.RoundToInt(HPMax * MaxDamageDecimalPerPhase);
		
		int orbitSeed = 0;
		
		// Difficulty level settings on phase 1 attacks
		switch (CurrentGameData.DifficultyLevel)
		{
		case DifficultyType.Easy:
			OrbitTotal = 10;
			orbitSeed = 3;
			break;
			
		case DifficultyType.Normal:
			OrbitTotal = 12;
			orbitSeed = 1;
			break;
			
		case DifficultyType.Hard:
			OrbitTotal = 14;
			orbitSeed = 0;
			break;	
		}
		
		OrbitRing = gameObject.AddComponent<OrbitRing>();
		// The main jelly ring has radius 6 and OrbitTotal slots, and it turns at OrbitRingSpeed.
		// UpdateFixed advances it every fixed step.
		OrbitRing.Initiate(OrbitCentre, 6, OrbitTotal, OrbitRingSpeed, MainRouteData.Rotation, true, orbitSeed, TentacleWaveDuration, EaseType.EaseOutSine);	
	
		ColliderIgnoreArray = new Collider[] { HitColliders[0].Collider };
		
		// Interpolation is off while the body is placed at the start point, so the move is not
		// smoothed from the old position. It is turned back on further down.
		RB.interpolation = RigidbodyInterpolation .None;
		
		transform.position = StartPointTrans.transform.position;
		Position3D = transform.position;

		FlightPos = transform.position;	
		
		// Orientation
		PersonalUp = MainRouteUp;
		PersonalForward = MainRouteForward;
		PersonalRight = MainRouteRight;
		SwivelBase = RunnerStage.MainRouteData.SwivelAngle;
		// Starts facing left, which matches FacingDir = -1 set above.
		SwivelAngle = FacingLeftSwivelAngle;
		
		IsVisible = true;
		
		WeakPointChargeUp.BaseInitiate(RunnerStage);

		// TargetPositions
		Vector2 offsetPos1 = new Vector2(6.0f, 3.0f);
		Vector2 offsetPos2 = new Vector2(6.5f, 6.0f);
		Vector2 offsetPos3 = new Vector2(7.0f, 0.0f);
		
		Vector3 targetPos = AreaCentralPointTrans.position;
		
		TargetPositionArrayR = new Vector3[]
		{
			targetPos + PersonalRight * offsetPos1.x + PersonalUp * offsetPos1.y,
			targetPos + PersonalRight * offsetPos2.x + PersonalUp * offsetPos2.y,
			targetPos + PersonalRight * offsetPos3.x + PersonalUp * offsetPos3.y,
		};
		
		TargetPositionArrayL = new Vector3[]
		{
			targetPos + PersonalRight * -offsetPos1.x + PersonalUp * offsetPos1.y,
			targetPos + PersonalRight * -offsetPos2.x + PersonalUp * offsetPos2.y,
			targetPos + PersonalRight * -offsetPos3.x + PersonalUp * offsetPos3.y,
		};
		
		// Eye
		Eye.Initiate(RunnerStage);
			
		// StartCoroutine runs up to the first yield immediately, so TentacleList exists before
		// UpdateNonFixed can iterate it. The tentacles then appear 0.3 s apart.
		StartCoroutine(RoutineSpawnTentacles());
		
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		
		// The weak-point hit collider stays off until OpenWeakPoint(true).
		HitColliders[0].EnableCollider(false);
		
		// Mouth
		StartCoroutine(RoutineUpdateMouth());
	}
	
	private IEnumerator RoutineSpawnTentacles()
	{
		TentacleList = new List<JellyMotherTentacle>();
		
		YieldInstruction spawnInterval = new WaitForSeconds(0.3f);
		
		foreach (EnemyToken token in TentacleTokenList)
		{
			token.UniversalTimer = TentacleTimer;
		
			EnemyControl tentacle = RunnerStage.SpawnEnemy(token.SpawnObj, token);
								
			TentacleList.Add(tentacle.GetComponent<JellyMotherTentacle>());
			
			yield return spawnInterval;
		}
	}
	
	//--------------------
	
	public void ET_RiseFromSea()
	{
		// Puts the camera into cinematic mode. It stays there until ET_StartAI sets the state back
		// to Normal.
		SwingCamera(new Vector2(45, -12.5f), 3.5f);
		
		CircularMotionModule.EnableCircularMotion(TentacleWaveDuration, 2);
		StartCoroutine(RoutineRiseFromSea());
	}
	
	
	/// <summary>
	/// Timeline: wait 1 s, start eye tracking and splashing, spin once and move to right slot 0,
	/// then 2.5 s later roar and fire IntroTrigger.
	/// </summary>
	private IEnumerator RoutineRiseFromSea()
	{
		yield return new WaitForSeconds(1);
		
		LookingEyeManager.AddCentralTargetsToEyes();
		LookingEyeManager.SetLookTarget(Player.CentralPointTrans.gameObject);
		LookingEyeManager.StartLooking();
		
		CanSplash = true;
		StartCoroutine(RoutineSplash());
		
		SpinAround(4, -1, 1.0f);
		
		// MovementSlot is still 0, so the first MoveToNextPoint afterwards heads to slot 1.
		MoveTo(new VykhamMoveData(2.5f, TargetPositionArrayR[0], EaseType.EaseOutSine, 0.0f, null));
		
		yield return new WaitForSeconds(2.5f);
		
		StartCoroutine(RoutineRoar());
		
		LookingEyeManager.SetLookState(LookState.LookingAtTarget);
		
		IntroTrigger.Trigger(RunnerStage);
	}
	
	private IEnumerator RoutineRoar()
	{
		// The mouth opens for 1.7 s during the entrance sound and camera shake.
		OpenMouth(true);
		
		SoundPlayer.PlaySound(VocalSoundArray[EntranceSoundSlot]);
		
		RunnerStage.ShakeCamera(0.1f, TentacleWaveDuration);
		
		yield return new WaitForSeconds(1.7f);
		
		OpenMouth(false);
	}
	
	public void ET_StartAI()
	{
		// Setting Normal lets RoutineSwingCamera shift weight back from the cinematic camera.
		CameraMotionState = CameraMotionStateType.Normal;
		Eye.EnableAllColliders(true);
		
		RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.JellyEmergeSplash, false);
		
		AddBossBar(BossType.Vykham, false);
		RunnerStage.ActivateXylasRage(true);
		
		SoundPlayer.MusicController.PlayAlternateBossMusic();
		
		StartCoroutine(RoutineStartAI());
	}
	
	private IEnumerator RoutineStartAI()
	{
		yield return new WaitForSeconds(TentacleWaveDuration);
		
		// If EyeKilled switched to Falling during the 1.5 s wait, the attack cycle is not started.
		if (ActivityCurrent == VykhamActivityType.Falling)
		{
			// Skipped ahead
		}
		else
		{
			RunNextActivity();
		}
	}
	
	public override void UpdateRotation()
	{
		// Yaw is the route base plus SwivelAngle around PersonalUp. Pitch is applied about local x
		// and negated; only the death tip-over in RoutineFall makes it non-zero.
		float swivel = SwivelBase + SwivelAngle;
		
		Rotation = Quaternion.AngleAxis(swivel, PersonalUp);
		
		if (PitchAngle != 0)
		{
			Rotation = Rotation * Quaternion.AngleAxis(-PitchAngle, Vector3.right);
		}
		
		RB.MoveRotation(Rotation);
	}
	
	public override void UpdateFixed()
	{
		base.UpdateFixed();
		
		UpdatePosition(1f);
		OrbitRing.UpdateOrbit();
	}
	
	public override void UpdateNonFixed ()
	{
		base.UpdateNonFixed();
		
		Eye.UpdateNonFixed();
		
		// TentacleList may still be filling from RoutineSpawnTentacles, so only tentacles spawned
		// so far are updated.
		foreach (JellyMotherTentacle tentacle in TentacleList)
		{
			tentacle.UpdateNonFixed();
		}
	}
	

	private float PitchAngle { get; set; }
	
	private LateUpdater LateUpdater { get; set; }
	
	private float WeakPointPulsateTime { get; set; }
	private int WeakPointPulsateDir { get; set; }

	// Jelly Worm
	private IEnumerator RoutineJellyWormBreath()
	{
		OpenMouth(true);
		
		int state = 0;
		float timer = 0;
		
		// Open mouth
		while (IsAlive && state < 3 && ActivityCurrent == VykhamActivityType.JellyWorm)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				
				switch (state)
				{
					case 0:
						if (timer >= 1.0f)
						{
							FireJellyWorm();
							
							timer = 0;
							state ++;
						}
						break;
					
					case 1:
						if (timer >= 1.7f)
						{
							OpenMouth(false);
							
							timer = 0;
							state ++;
						}
						break;
					
					case 2:
						if (timer >= 0.3f)
						{
							// RunNextActivity fires at 85% of the hop, so the next attack begins
							// before the move ends.
							MoveToNextPoint(0.85f, RunNextActivity);
							
							timer = 0;
							state ++;
						}
						break;
				}
			}
			
			yield return null;
		}
		
		OpenMouth(false);
	}
	
	private void FireJellyWorm()
	{
		SoundPlayer.PlaySound(VocalSoundArray[SpewWormSoundSlot]);
		
		// The spawn point is flattened onto the play plane along PersonalForward.
		Vector3 wormPos = RunnerStage.GetFlattenedZPosition(MouthSpawnPointTrans.transform.position, PersonalForward);
		
		// The worm heads the way the boss is facing: FacingDir -1 sends it along -PersonalRight.
		Vector3 wormDir = PersonalRight * (float)FacingDir;

		EnemyControl obj = RunnerStage.SpawnEnemy(JellyWormObj);
		obj.GetComponent<HernWorm>().Go(wormPos, wormDir, wormDir, PersonalForward, 4.2f);
	}
	
	// Eye Beam
	
	private IEnumerator RoutineFireEyeBeams(float waitDuration)
	{
		yield return new WaitForSeconds(waitDuration);
		
		// Both activities are accepted because StunRay ends by firing eye beams through
		// RoutineStunBeamFinished.
		if (ActivityCurrent == VykhamActivityType.StunRay || ActivityCurrent == VykhamActivityType.EyeBeams)
		{
			Eye.FireEyeBeams();
		}
	}
	
	/// <summary>
	/// Whichever code calls this ends the EyeBeams activity and the StunRay activity in the same
	/// way: after 1 s, hop to the next point and continue the cycle.
	/// </summary>
	public void EyeBeamsFinished()
	{
		StartCoroutine(RoutineFinishEyeBeams());
	}
	
	private IEnumerator RoutineFinishEyeBeams()
	{
		yield return new WaitForSeconds(1);
		
		if (ActivityCurrent == VykhamActivityType.StunRay || ActivityCurrent == VykhamActivityType.EyeBeams)
		{
			MoveToNextPoint(0.85f, RunNextActivity);
		}
	}
	
	// Stun Beam
	private IEnumerator RoutineStunBeam()
	{
		// Waits 1.5 s, then fires only if the activity is still StunRay. The eye tracking is
		// frozen during the beam.
		yield return new WaitForSeconds(TentacleWaveDuration);
		
		if (ActivityCurrent == VykhamActivityType.StunRay)
		{
			// In this case we actually only play a sound for a bit of a roar!
			SoundPlayer.PlaySound(VocalSoundArray[RoarSoundSlot2]);
			
			LookingEyeManager.SetLookState(LookState.FixedInPlace);
		
			Eye.FireStunBeam();	
		}
	}
	
	public void StunBeamFinished()
	{
		StartCoroutine(RoutineStunBeamFinished());
	}
	
	/// <summary>
	/// Follows the stun beam with eye beams straight away, then after 0.5 s resumes tracking the
	/// target, but only if still in StunRay.
	/// </summary>
	private IEnumerator RoutineStunBeamFinished()
	{
		StartCoroutine(RoutineFireEyeBeams(0));
		
		yield return new WaitForSeconds(0.5f);
		
		if (ActivityCurrent == VykhamActivityType.StunRay)
		{
			LookingEyeManager.SetLookState(LookState.LookingAtTarget);
		}		
	}
	

	private int MovementSlot { get; set; }
	
	private int AttackCycle { get; set; }
	
	private Vector3[] TargetPositionArrayL { get; set; }
	private Vector3[] TargetPositionArrayR { get; set; }
	
	

	
	private void SwingCamera(Vector2 targetAngle, float duration)
	{
		CameraMotionState = CameraMotionStateType.Cinematic;
		StartCoroutine(RoutineSwingCamera(targetAngle, duration));
	}
	
	/// <summary>
	/// Composes the cinematic view from the route's view rotation, a yaw about up and a pitch about
	/// right; for example (45, -12.5) turns 45° then tilts -12.5°. The focus point is refreshed
	/// every fixed step, and once CameraMotionState is Normal the weight shifts back over duration,
	/// with the routine ending duration + 0.2 s later.
	/// </summary>
	private IEnumerator RoutineSwingCamera(Vector2 targetAngle, float duration)
	{
		CamStage camStage = RunnerStage.CamStage;
				
		camStage.ShiftWeightToCinematicCam(true, duration);
		
		CamMotionModule cineCamModule = camStage.CinematicModule;
	
		Quaternion originalRot = camStage.CamRouteData.ViewRotation;
		Quaternion sideOffsetRot = Quaternion.AngleAxis(targetAngle.x, Vector3.up);
		Quaternion verticalOffsetRot = Quaternion.AngleAxis(targetAngle.y, Vector3.right);
		Quaternion cineRot = originalRot * sideOffsetRot * verticalOffsetRot;
		
		cineCamModule.ForceFOV(40);
		cineCamModule.ForceRotationAndTarget(cineRot);
		cineCamModule.ForceDepth(15);
		cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint( camStage.MainRouteData.Position));
		
		int camState = 0;
		float counter = 0;
		
		while (camState < 2)
		{
			if (Stage.CanUpdate)
			{
				cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint( camStage.MainRouteData.Position));
		
				switch (camState)
				{
					case 0:
						if (CameraMotionState == CameraMotionStateType.Normal)
						{
							camState = 1;
							camStage.ShiftWeightToCinematicCam(false, duration);
						}
						break;
					
					case 1:
						counter += Time.deltaTime;
						
						if (counter >= duration + 0.2f)
						{
							camState = 2;
						}
						
						break;
				}
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	
	
	
	/// <summary>
	/// Vertical state machine driving FlightPos.y. State 0 accelerates up to 5 at 5 per second² (1
	/// s). State 1 accelerates toward -10 at 9 per second² until below FloatY. State 2 brakes
	/// toward +2.5 until moving up. State 3 rises until within 1 unit of FloatY. State 4 floats.
	/// The loop ends at state 10 or when the activity changes.
	/// </summary>
	private IEnumerator RoutineFall()
	{
		// Circular motion is changed here, and again once the boss reaches float height.
		CircularMotionModule.EnableCircularMotion(0, TentacleWaveDuration);
		
		MeshFX.Shaker.Shake(0.3f, 0.0f, SHAKE_ID);
		
		float velY = 0;
		
		float riseVelY = 5;
		float riseAcc = 5;
		
		float fallVelY = -10;
		float fallAcc = 9;
		
		float floatUpVelY = 2.5f;
		float floatUpAcc = 8.5f;
		
		float yDistanceFromFloat = Mathf.Infinity;
		
		int state = 0;
		
		float counter = 0;
		
		float maximumTimeFloating = 12;
		
		float tipOver = 0;
		
		// Moving straight up
		while (state < 10 && ActivityCurrent == VykhamActivityType.Falling)
		{
			if (Stage.CanUpdate)
			{
				switch (state)
				{		
					case 0:
						velY = Mathf.MoveTowards(velY, riseVelY, Time.deltaTime * riseAcc);
						
						if (Mathf.Approximately(velY, riseVelY))
						{
							state ++; 
							
							// The camera swing only plays while alive. After death,
							// CameraMotionState is left as set here.
							RunnerStage.AutoMoveToNextNode(3.0f);
							
							if (IsAlive)
							{
								SwingCamera(new Vector2(10, 10), 3);
							}
						}
						break;
					
					case 1:						
						velY = Mathf.MoveTowards(velY, fallVelY, Time.deltaTime * fallAcc);
					
						// Crossing FloatY counts as entering the water: the shake stops and the
						// eye is told.
						if (FlightPos.y <= FloatY)
						{
							MeshFX.Shaker.StopShake(SHAKE_ID);
							
							Eye.EnteredWater();
							
							state ++;
						}
						break;
					
					case 2:
					case 3:
						velY = Mathf.MoveTowards(velY, floatUpVelY, Time.deltaTime * floatUpAcc);
						
						yDistanceFromFloat = Mathf.Abs(FlightPos.y - FloatY);
									
						if (state == 2)
						{
							// Once velocity turns upward after the plunge, splashing is switched
							// off so RoutineSplash ends its effect.
							if (velY > 0)
							{								
								CanSplash = false;								
								state ++;
							}
						}
						else
						{
							
							// Within 1 unit of float height the float begins. While alive, the
							// weak point opens, the damage counter resets and spawners start. On
							// the death fall, the particles stop and DeathTrigger1 fires instead.
							if (yDistanceFromFloat < 1)
							{
								CircularMotionModule.EnableCircularMotion(1, TentacleWaveDuration);
								
								if (IsAlive)
								{
									if (DifficultyLevel != DifficultyType.Easy)
									{
										// Floating shots are skipped on Easy.
										StartCoroutine(RoutineFloatingShots());
									}
									
									if (PointOfInterestState < 2)
									{
										RunnerStage.ShowPointOfInterest(HitColliders[0].transform, 2.0f); 
										PointOfInterestState = 2;
									}
									
									// The group spawns from the side opposite ScreenSide:
									// ScreenSide 1 gives an x of -0.35.
									StraightLineGroupSpawner.SetSpawnSide(new Vector2(0.35f * -ScreenSide, StraightLineGroupSpawner.SpawnScreenSide.y));
									StraightLineGroupSpawner.Go(RunnerStage, PersonalRight, PersonalUp, PersonalForward);
									
									DamageTakenInPhase = 0;
									
									OpenWeakPoint(true);
								}
								else
								{
									foreach (ParticleSystem ptfx in PTFXArray)
									{
										ptfx.Stop();
									}
									
									DeathTrigger1.Trigger(RunnerStage);
								}
								state ++;
							}							
						}
						break;
					
					case 4:
						yDistanceFromFloat = Mathf.Abs(FlightPos.y - FloatY);
						
						// Lerp clamps its t value, so velocity scales with the distance up to 1
						// unit: 0.4 units gives 1.0, and 1 or more gives 2.5.
						velY = Mathf.Lerp(0, floatUpVelY, yDistanceFromFloat);
						
						if (IsAlive)
						{
							counter += Time.deltaTime;
							
							// After 12 s afloat, the boss rises again even without enough damage.
							if (counter >= maximumTimeFloating)
							{
							 	SetActivityStatus(VykhamActivityType.RisingAgain);
								state = 10;
							}
						}
						else
						{
							// When dead, the boss tips forward to 50° of pitch over 2 s, eased.
							tipOver = Mathf.MoveTowards(tipOver, 1, Time.deltaTime * 0.5f);
							var tipOverEase = Calculations.GetEaseValue(tipOver, EaseType.EaseInOutSine);
							
							PitchAngle = tipOverEase * 50;
							UpdateRotation();
						}
						
						break;
						
					// these do nothing special
					case 5:
						break;
					case 6:
						break;
					case 7:
						break;
				}
				
				// Integrates velocity once per fixed step, in every state.
				FlightPos += Vector3.up * velY * Time.deltaTime;
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
		
		StraightLineGroupSpawner.Stop();
	}	
	
	/// <summary>
	/// Repeats: wait 2 s, charge 0.8 s, then three volleys of three shots 0.2 s apart. The base aim
	/// steps through offsets 0, -15 and -30 degrees multiplied by ScreenSide. A started volley runs
	/// to the end even if Falling ends meanwhile.
	/// </summary>
	private IEnumerator RoutineFloatingShots()
	{
		int shotsPerVolley = 3;
		
		float shotSpeed = 7.0f;
		
		YieldInstruction volleyInterval = new WaitForSeconds(0.2f);
		
		int state = 0;
		
		float counter = 0;
		float waitTime = 2.0f;
		float chargeTime = 0.8f;
		
		int shotsRemaining = 0;	
		
		float shotAngleOffset = 35;
				
		float[] dirAngleOffsetArray = new float[] {0.0f, -15, -30};
		
		int dirAngleOffsetSlot = 0;
		
		while (ActivityCurrent == VykhamActivityType.Falling)
		{	
			if (Stage.CanUpdate)
			{
				counter += Time.deltaTime;
				
				
				switch (state)
				{
					case 0:
						if (counter >= waitTime)
						{
							counter = 0;
							WeakPointChargeUp.Play();
							
							state ++;
						}
						break;
					
					case 1:
						if (counter >= chargeTime)
						{
							counter = 0;
							
							WeakPointChargeUp.Stop();
							
							state ++;
						}
						break;
					
					case 2:
						shotsRemaining = shotsPerVolley;
							
						Vector3 dir0 = Quaternion.AngleAxis(dirAngleOffsetArray[dirAngleOffsetSlot] * ScreenSide, PersonalForward) * RunnerStage.GetFlattenedZDir(WeakPointTurret.transform.forward, PersonalForward);
						
						Vector3[] shotDir = new Vector3[3];
						shotDir[0] = dir0;
						
						// The side shots are spread ±35° about PersonalForward from the centre
						// shot.
						shotDir[1] = Quaternion.AngleAxis(shotAngleOffset, PersonalForward) * shotDir[0];
						shotDir[2] = Quaternion.AngleAxis(-shotAngleOffset, PersonalForward) * shotDir[0];
						
						while (shotsRemaining > 0)
						{
							Vector3 pos = RunnerStage.GetFlattenedZPosition(WeakPointTurret.transform.position, PersonalForward);
							
							SoundPlayer.PlaySound(FireTripleShotSound);
							
							for (int i = 0; i < shotDir.Length; i ++)
							{
								RunnerStage.FirePooledProjectile(PooledProjectileType.ElectricOrb, pos, shotDir[i], PersonalForward, WeakPointTurret, AttackerType.Enemy, shotSpeed);
							}
							shotsRemaining --;
							yield return volleyInterval;
						}
							
						// The counter does not advance during volleys, so each 2 s wait starts
						// after the last volley.
						counter = 0;
						state = 0;
							
						dirAngleOffsetSlot ++;
						
						if (dirAngleOffsetSlot == dirAngleOffsetArray.Length)
						{
							dirAngleOffsetSlot = 0;
						}
						break;
				}
			}
			yield return null;
		}
		
		WeakPointChargeUp.Stop();
	}	
	
	
	/// <summary>
	/// Runs when the rise after a float ends. Before the final phase it turns the player, faces the
	/// boss back toward the player and resumes the attack cycle. From the final phase on it
	/// disables the eye and flies to the centre for the frenzy.
	/// </summary>
	private void ReachedOtherSide()
	{
		CameraMotionState = CameraMotionStateType.Normal;
		LookingEyeManager.SetLookState(LookState.LookingAtTarget);
		
		// Get to a swoop point before pausing
		MovementSlot = 0;
		
		RunnerStage.AutoMoveToPreviousNode(3.0f);
		
		
		if (PhaseCurrent < FinalPhase)
		{
			Player.AutoTurn(ScreenSide);
			
			MoveToNextPoint(0.8f, RunNextActivity);
			
			SpinToFaceDir(-ScreenSide);
			FacingDir = -ScreenSide;
			
			Eye.RestoreToLife();
		}
		else
		{
			// Go to middle
			Eye.EnableAllColliders(false);
	
			
			Player.AddFacingTarget(this, 0.5f);
			
			FrenzyPTFX.Go(RunnerStage, true);
			
			TentacleTimer.Duration = TentacleFrenzyWaveDuration;
	
			SpinAround(TentacleWaveDuration, FacingDir, 0.25f);
			StartCoroutine(RoutineRoar());
			
			// The frenzy spot is 2 units up and 3 units forward of the area centre.
			// ReachedFrenzyDestination fires at 60% of the move.
			Vector3 targetPos = AreaCentralPointTrans.transform.position + PersonalUp * 2 + PersonalForward * 3;
			
			MoveTo(new VykhamMoveData(2.0f, targetPos, EaseType.EaseInOutSine, 0.6f, ReachedFrenzyDestination));
		}
	}
	
	private void ReachedFrenzyDestination()
	{	
		StartCoroutine(RoutineFrenzy());
	}
	
	
	/// <summary>
	/// Four rings of 9 jellies, alternating spin direction, are reused in turn. Each ring is
	/// cleared 4 s after it fills; at Hard's 1.9 s interval a ring is refilled 7.6 s later, long
	/// after it was cleared. The loop only leaves state 1 on death, then waits 1.5 s and switches
	/// to Falling, so the death plays out in RoutineFall.
	/// </summary>
	private IEnumerator RoutineFrenzy()
	{
		float expandDuration = 4;
		
		int orbitersPerRing = 9;
		
		float radius = 15.0f;
		
		// Difficulty level settings on frenzy attacks
		float orbitSpeed = 0;
		float newRingInterval = 0;
		switch (CurrentGameData.DifficultyLevel)
		{
		case DifficultyType.Easy:
			orbitSpeed = 40;
			newRingInterval = 2.5f;
			break;
			
		case DifficultyType.Normal:
			orbitSpeed = 50;
			newRingInterval = 2.1f;
			break;
			
		case DifficultyType.Hard:
			orbitSpeed = 55;
			newRingInterval = 1.9f;
			break;
		}

		OrbitRing[] orbitRingArray = new OrbitRing[4];
		
		int[] speedMultArray = new int[] { 1, -1, 1, -1 };
		
		for (int i = 0; i < orbitRingArray.Length; i ++)
		{
			 orbitRingArray[i] = this.gameObject.AddComponent<OrbitRing>();
			orbitRingArray[i].Initiate(OrbitCentre, radius, orbitersPerRing, orbitSpeed * speedMultArray[i], MainRouteData.Rotation, false, 0, expandDuration, EaseType.Linear);
		}

		// The counter is preset, but state 0 resets it after 2 s, so the first ring appears
		// newRingInterval after the weak point opens.
		float counter = newRingInterval;
		
		int ringCurrent = 0;
		
		int state = 0;
		
		float frenzyRotSpeed = 170;
		float frenzyRotAngle = 0;
		float frenzyExpandMultiplier = 0;
		float frenzyExpandDuration = 1.0f;
		float frenzyExpandTarget = 1;
		
		while (state < 3)
		{
			if (Stage.CanUpdate)
			{
				foreach (OrbitRing oRing in orbitRingArray)
				{
					oRing.UpdateOrbit();
				}
				
				// Grows the wobble radius from 0 to full over 1 s, and shrinks it back to 0 after
				// death.
				frenzyExpandMultiplier = Mathf.MoveTowards(frenzyExpandMultiplier, frenzyExpandTarget, Time.deltaTime / frenzyExpandDuration);
				
				frenzyRotAngle += Time.deltaTime * frenzyRotSpeed;
				if (frenzyRotAngle >= 360)
				{
					frenzyRotAngle -= 360;
				}
				
				// The look target circles a point 5 units along -PersonalForward with radius 1.75
				// × the multiplier, at 170°/s (about 2.1 s per turn).
				Vector2 offset = Calculations.GetPointAroundCircle(1.75f * frenzyExpandMultiplier, -frenzyRotAngle);
				
				Vector3 targetPosition = FlightPos + PersonalRight * offset.x + PersonalUp * offset.y + PersonalForward * -5;
				
				Vector3 dir = Calculations.GetDirBetween2Vectors(FlightPos, targetPosition);
				RB.MoveRotation(Quaternion.LookRotation(dir));
				
				counter += Time.deltaTime;
				switch (state)
				{
					
					case 0:
						if (counter >= 2.0f)
						{
							OpenWeakPoint(true);
							
							// Damage to the weak point is halved for the frenzy.
							HitColliders[0].DamageMultiplier = 0.5f;
							
							counter = 0;
							state ++;
						}
						break;
					
					case 1:
						if (IsAlive)
						{
							if (counter >= newRingInterval)
							{
								counter = 0;
								
								// generate a new ring of jellies
								for (int i = 0; i < orbitersPerRing; i ++)
								{
									GenerateOrbiter(orbitRingArray[ringCurrent]);
								}
								
								StartCoroutine(RoutineClearRing(orbitRingArray[ringCurrent], expandDuration));
								
								ringCurrent ++;
								if (ringCurrent == orbitRingArray.Length)
								{
									ringCurrent = 0;
								}
							}
						}
						else
						{
							// Remove all rings
							frenzyExpandTarget = 0;
							
							foreach (OrbitRing oRing in orbitRingArray)
							{
								oRing.DestroyAllOrbiters(0.15f);
							}
							
							counter = 0;
							state ++;
						}
							break;
					
					case 2:
						if (counter >= TentacleWaveDuration)
						{
							SetActivityStatus(VykhamActivityType.Falling);
							state ++;
						}
						break;
				}
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	
	private IEnumerator RoutineClearRing(OrbitRing orbitRing, float duration)
	{
		yield return new WaitForSeconds(duration);
		
		orbitRing.DestroyAllOrbiters(0.15f);
	}
	
	//--------------------
	
	private void OpenWeakPoint(bool open)
	{
		HitColliders[0].EnableCollider(open);
		
		if (!open)
		{
			// Closing also cools the hit collider's parent burn handler.
			HitColliders[0].Parent.BurnHandler.CoolOff();
		}
		// Any running flap animation is stopped first. The new one starts from the current flap
		// angle, so reversing mid-way does not jump.
		StopCoroutine(ROUTINE_OPEN_WEAK_POINT);
		StartCoroutine(ROUTINE_OPEN_WEAK_POINT, open);
	}
	
	private IEnumerator RoutineOpenWeakPoint(bool open)
	{
		float timer = 0;
		float duration = 0.45f;
		
		float angleStart = WeakPointFlapAngleOffset;
		float angleTarget = 0;
		
		if (open)
		{
			angleTarget = WeakPointOpenAngle;
		}
		
		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				
				WeakPointFlapAngleOffset = Mathf.Lerp(angleStart, angleTarget, easeValue);
			}
			
			yield return null;	
		}
	}
	
	/// <summary>
	/// Runs for the rest of the boss's life. The splash band is [WaterLevel - 3, WaterLevel + 2),
	/// so the default -4.5 gives [-7.5, -2.5). The effect follows x and z at WaterLevel - 1.5 and
	/// plays once per entry into the band while CanSplash is true.
	/// </summary>
	private IEnumerator RoutineSplash()
	{
		bool inSplashZone = false;
		
		float splashUpperY = WaterLevel + 2;
		float splashLowerY = WaterLevel - 3;
		
		float posY = WaterLevel - TentacleWaveDuration;
		
		while (true)
		{
			if (Stage.CanUpdate)
			{
				SplashPTFX.transform.position = new Vector3(Position3D.x, posY, Position3D.z);
				
				if (FlightPos.y >= splashLowerY && FlightPos.y < splashUpperY)
				{
					if (!inSplashZone && CanSplash)
					{
						inSplashZone = true;						
						
						
						// Eye tracking is switched off whenever a splash starts.
						LookingEyeManager.SetLookState(LookState.None);
						
						
						SplashPTFX.Go(RunnerStage, true);
						SoundPlayer.PlaySound(SplashSound);
					}
				}
				else
				{
					if (inSplashZone)
					{
						inSplashZone = false;
						
						SplashPTFX.Stop(0.5f);
					}
				}
				
				// Turning CanSplash off ends an active splash even while still inside the band.
				if (inSplashZone && !CanSplash)
				{
					inSplashZone = false;

					SplashPTFX.Stop(0.5f);
				}
			}
			
			
			yield return null;
		}
	}
	
	
	private void OpenMouth(bool open)
	{
		if (open)
		{
			MouthOpenTarget = 1.0f;
		}
		else
		{
			MouthOpenTarget = 0.0f;
		}
	}
	
	/// <summary>
	/// Eases the jaw toward MouthOpenTarget at 2.5 per second (0.4 s to open fully). While open it
	/// adds a vibration of up to ±2.5° that swings end to end every 0.15 s, scaled by how open the
	/// jaw is. The loop runs only while EnemyControl.IsActive.
	/// </summary>
	private IEnumerator RoutineUpdateMouth()
	{
		float jawOpenCurrent = 0;
		
		float openSpeed = 2.5f;
		
		float vibrateDir = 1.0f;
		float vibrateDuration = 0.15f;
		float vibrateCurrent = 0;
		
		float vibrateAngle = JawClosedAngle / 2;
		
		while (EnemyControl.IsActive)
		{
			if (Stage.CanUpdate)
			{
				if (jawOpenCurrent != MouthOpenTarget)
				{
					jawOpenCurrent = Mathf.MoveTowards(jawOpenCurrent, MouthOpenTarget, Time.deltaTime * openSpeed);
				}
				
				if (jawOpenCurrent > 0)
				{
					if (vibrateDir == 1)
					{
						vibrateCurrent = Mathf.MoveTowards(vibrateCurrent, 1.0f, Time.deltaTime / vibrateDuration);
						
						if (Mathf.Approximately(vibrateCurrent, 1.0f))
						{
							vibrateDir = -1;
						}
					}
					else
					{
						vibrateCurrent = Mathf.MoveTowards(vibrateCurrent, -1.0f, Time.deltaTime / vibrateDuration);
						
						if (Mathf.Approximately(vibrateCurrent, -1.0f))
						{
							vibrateDir = 1;
						}
					}
				}
				
				// For example, fully open at a vibration peak gives 34 + 2.5 = 36.5°. Closed gives
				// 5° with no vibration.
				JawAngle = Mathf.Lerp(JawClosedAngle, JawFullyOpenAngle, jawOpenCurrent) + vibrateCurrent * vibrateAngle * jawOpenCurrent;
			}
			
			yield return null;
		}
	}
	
	//--------------------
	
	public override void UpdateLate()
	{
		// The weak point pulses: it grows over 0.25 s and shrinks over 0.5 s, scaling y and z
		// between 0.775 and 1 with easing.
		if (WeakPointPulsateDir == 1)
		{
			WeakPointPulsateTime = Mathf.MoveTowards(WeakPointPulsateTime, 1.0f, Time.deltaTime / 0.25f);	
			
			if (Mathf.Approximately(WeakPointPulsateTime, 1.0f))
			{
				WeakPointPulsateDir = -1;
			}
		}
		else
		{
			WeakPointPulsateTime = Mathf.MoveTowards(WeakPointPulsateTime, 0.0f, Time.deltaTime / 0.5f);	
			
			if (Mathf.Approximately(WeakPointPulsateTime, 0.0f))
			{
				WeakPointPulsateDir = 1;
			}
		}
		
		float eased = Calculations.GetEaseValue(WeakPointPulsateTime, EaseType.EaseInOutSine);
		
		const float min = 0.775f;
		const float max = 1.0f;
		
		float size = Mathf.Lerp(min, max, eased);
		
		WeakPointBone.transform.localScale = new Vector3(1, size, size);
	}
	
	private void UpdateAnimation()
	{
		// These rotation offsets are added to the bones' current local angles each late update.
		// JawAngle comes from RoutineUpdateMouth and the flap offset from RoutineOpenWeakPoint.
		Vector3 offsetEulers = new Vector3(0, 0, WeakPointFlapAngleOffset);
		
		WeakPointFlapTransArray[0].transform.localEulerAngles += offsetEulers;
		WeakPointFlapTransArray[1].transform.localEulerAngles -= offsetEulers;
		
		
		Vector3 jawRot = new Vector3(0, 0, JawAngle);
		JawBone.localEulerAngles += jawRot;		
	}
	
	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		base.NonLethalDamageTaken(damageData);
		
		// Damage counts toward ending the float only during Falling. Reaching MaxDamagePerPhase,
		// or any hit in the forced phase, starts RisingAgain.
		if (ActivityCurrent == VykhamActivityType.Falling)
		{
			DamageTakenInPhase += damageData.FinalDamage;
			
			if (DamageTakenInPhase >= MaxDamagePerPhase || PhaseCurrent == FinalPhaseForced)
			{
				SetActivityStatus(VykhamActivityType.RisingAgain);
			}
		}
	}
	
	//--------------------
	
	public void EyeKilled()
	{
		// Losing the eye starts the fall and clears the main jelly ring.
		SoundPlayer.PlaySound(VocalSoundArray[PainSoundSlot]);
			
		SetActivityStatus(VykhamActivityType.Falling);
		OrbitRing.DestroyAllOrbiters(0.1f);
	}
	
	private void EnableJellyBlobHolders(bool com)
	{
		foreach (Transform blobHolder in JellyBlobHolderArray)
		{
			blobHolder.gameObject.SetActive(com);
		}
	}
	
	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		
		SoundPlayer.PlaySound(DeathSound);
		SoundPlayer.PlaySound(WeakPointExplodeSound);
		
		
		
		WeakPointDestroyedPTFX.Go(RunnerStage, true);
		RunnerStage.CreatePooledPTFX(PooledPTFXType.GoreExplosionLarge, MeshFX.MeshList[0].Renderer.transform.position, Quaternion.identity);
		
		MeshFX.MeshList[0].Renderer.enabled = false;
		
		// Tentacles stop colliding once the boss dies, but they stay until Explode removes them.
		foreach (JellyMotherTentacle tentacle in TentacleList)
		{
			tentacle.EnableAllColliders(false);
		}
		
		FrenzyPTFX.Stop(0.5f);
		
		DeathLoopPTFX.Go(RunnerStage, true);
		
		// The tentacle wave slows to 1.8 s during the death sequence.
		TentacleTimer.Duration = 1.8f;
	}
	
	public void ET_Explode()
	{
		Explode(GorePoint);
	}
	
	public override void Explode(Vector3 explodePoint)
	{
		// Tears down the boss after the base explosion. It hides the body and blob holders,
		// releases the player's facing target, removes the tentacles, starts the item drop and
		// deactivates the enemy.
		base.Explode(explodePoint);
		
		WeakPointDestroyedPTFX.Stop(0.2f);
		RunnerStage.ActivateXylasRage(false);
		LookingEyeManager.StopLooking();
		IsVisible = false;
		
		ExplodingPartManager.Explode(RunnerStage, CentralPoint, new DamageData(), false);
		
		EnableJellyBlobHolders(false);
		
		Player.RemoveFacingTarget();
		
		CircularMotionModule.EnableCircularMotion(0, 0.5f);
		
		DeathLoopPTFX.Stop(0.2f);
		
		BodyTerrainCollider.gameObject.SetActive(false);
		
		RunnerStage.BossExplode(CentralPoint);
		
		foreach (JellyMotherTentacle tentacle in TentacleList)
		{
			tentacle.RemoveInstantly();
		}
		
		// The list is emptied after each tentacle is removed, so UpdateNonFixed and RunDeathAction
		// have nothing left to loop over.
		TentacleList.Clear();
		
		StartCoroutine(RoutineSpawnWeapon());
		
		EnemyControl.Activate(false);
		
		// Vykham (steam)
		RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_VYKHAM);
	}
	
	/// <summary>
	/// The Locator module is dropped only if it is not already owned. After 0.75 s the routine
	/// polls each frame until BossWeaponCollectState is no longer ItemIsFloating, then turns the
	/// player and fires DeathTrigger2.
	/// </summary>
	private IEnumerator RoutineSpawnWeapon()
	{
		if (!RunnerStage.CurrentGameData.Modules[ModuleType.Locator].Owned)
		{
			BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
			RunnerStage.SpawnModuleItem(ModuleType.Locator, CentralPoint, Vector3.up, 4.0f, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
		}
		
		yield return new WaitForSeconds(0.75f);
		
		// Wait for Player Collect weapon...
		while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
		{
			yield return null;
		}
		
		Player.AutoTurn(1);
		DeathTrigger2.Trigger(RunnerStage);
	}
	
	/// <summary>
	/// A one-shot cinematic view: 60° of yaw from the route view, focused 2 units left of and 2
	/// units above the route position, blended in over 2.2 s. Unlike SwingCamera, nothing here
	/// tracks the focus or blends back.
	/// </summary>
	public void ET_FinalCamera()
	{	
		CamStage camStage = RunnerStage.CamStage;
		
		CamMotionModule cineCamModule = camStage.CinematicModule;
	
		Quaternion originalRot = camStage.CamRouteData.ViewRotation;

		Quaternion sideOffsetRot = Quaternion.AngleAxis(60, Vector3.up);
		Quaternion cineRot = originalRot * sideOffsetRot;
		
		cineCamModule.ForceFOV(40);
		cineCamModule.ForceRotationAndTarget(cineRot);
		cineCamModule.ForceDepth(15);
		cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(RunnerStage.RoutePosition - PersonalRight * 2 + PersonalUp * 2));
		
		camStage.ShiftWeightToCinematicCam(true, 2.2f);
	}
}
