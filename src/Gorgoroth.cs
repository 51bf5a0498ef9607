/*
 * Runs a boss character as a set of coroutines that hand control to each other. Spawn places the
 * body and ET_Entrance starts one of two paths: the IsGorgoroth path waits underground through a
 * cannon phase and then rises, while the other path walks in and fires missiles until cancelled.
 * After the rise, RunNextActivity steps through a fixed five-attack cycle, and each attack routine
 * calls it again when it finishes, either directly or through RoutineWalk or the Horns callback.
 * All projectiles and enemies the boss spawns are tracked in EnemySpawnList so they can be killed
 * together. The jaw opens through an offset that a tween sets and UpdateLate applies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gorgoroth : Character
{
	/// <summary>
	/// Chooses the path through Spawn, ET_Entrance, RunDeathAction and RoutineDeath. When false,
	/// the body starts on the surface, walks to WalkToPoint, fires missiles and gets effectively
	/// unlimited HP.
	/// </summary>
	[SerializeField] private bool IsGorgoroth = true; 
	[SerializeField] private Collider[] TerrainBodyColliderArray;
	[SerializeField] private SurfaceCollider MainBodyTerrainCollider;
	[SerializeField] private Collider UndergroundPlayerCollider;
	[SerializeField] private List<Transform> OrbTurretList;
	[SerializeField] private GorgorothCannon Cannon;
	
	[SerializeField] private GorgorothHorns Horns;

	[SerializeField] private Transform[] FootTransArray;
	[SerializeField] private PooledPTFX FootstepPTFX;
	[SerializeField] private SoundData[] FootstepSoundArray;
	/// <summary>
	/// Index into FootstepSoundArray that wraps to 0, so the footstep sounds play in rotation.
	/// </summary>
	private int FootstepCurrent {get; set;}

	[SerializeField] private GorgorothClaws[] GorgorothClawArray;

	[SerializeField] private Transform JawBone;
	[SerializeField] private SoundData[] VocalSoundArray;
	/// <summary>
	/// Unity's string overloads of StartCoroutine and StopCoroutine find the coroutine by method
	/// name, so this string must match RoutineOpenMouth exactly or OpenMouth stops working.
	/// </summary>
	private const string ROUTINE_OPEN_MOUTH = "RoutineOpenMouth";
	/// <summary>
	/// These slots index VocalSoundArray, so the array needs at least seven entries. RoutineRoar
	/// also uses the slot to decide how long the mouth stays open.
	/// </summary>
	private const int VocalSlot_Entrance = 0;
	private const int VocalSlot_Attack_1 = 1;
	private const int VocalSlot_Attack_2 = 2;
	private const int VocalSlot_Pain_1 = 3;
	private const int VocalSlot_Pain_2 = 4;
	private const int VocalSlot_Summon = 5;
	private const int VocalSlot_Death = 6;
	[SerializeField] private PooledPTFX RiseFromGroundPTFX;
	[SerializeField] private PooledPTFX CollapsePTFX;
	[SerializeField] private PooledPTFX[] PreExplodePTFXArray;
	[SerializeField] private ResistanceFighterManager ResistanceFighterManager;
	[SerializeField] private Transform SurfaceStartPointTrans;
	[SerializeField] private Transform WalkToPointTrans;

	private Vector3 SurfaceStartPoint {get; set;}
	private Vector3 WalkToPoint {get; set;}

	[SerializeField] private Transform MouthBeamTurret;
	[SerializeField] private ChargeUpFX MouthBeamChargeUp;
	[SerializeField] private GameObject MouthBeamObj;
	private bool HasSpawnedMouthBeam {get; set;}
	private LaserBeam MouthBeam {get; set;}

	private int WalkDir {get; set;}
	private float WalkToDistanceLeft {get; set;}
	private float WalkToDistanceRight {get; set;}
	/// <summary>
	/// Used both as the world-space walk length along PersonalRight and as the route-distance span
	/// between WalkToDistanceLeft and WalkToDistanceRight.
	/// </summary>
	private const float WalkDistance = 11.5f;
	/// <summary>
	/// In world units per second. A full 11.5-unit walk takes 11.5 / 2.7 ≈ 4.26 s.
	/// </summary>
	private const float WalkSpeed = 2.7f;

	[SerializeField] private EnemyToken[] HarvesterTokenArray;
	
	protected override bool AddsToKillCount
	{
		get
		{
			return true;
		}
	}
	/// <summary>
	/// Set in ET_Entrance to the first hit collider and passed with every Gorgoroth missile fired.
	/// </summary>
	private Collider[] IgnoreHeadColliderArray {get; set;}
	/// <summary>
	/// Holds every live projectile or enemy this boss spawned. Entries leave through
	/// SpawnedEnemyDefeated, and KillAllEnemies kills what remains.
	/// </summary>
	private List<Entity> EnemySpawnList {get; set;}
	private bool PainSoundAlternator {get; set;}

	/// <summary>
	/// UpdateLate clamps the jaw's local z angle to the range 37–90 degrees.
	/// </summary>
	private const float JawOpenAngleLowerLimit = 37f;
	/// <summary>
	/// 0 means closed and -30 means fully open. RoutineOpenMouth tweens it, and UpdateLate adds it
	/// to the jaw angle each late update.
	/// </summary>
	private float JawAngleOffset {get; set;}
	private GorgorothActivityType Activity {get; set;}
	private LateUpdater LateUpdater {get; set;}

	/// <summary>
	/// Position in the five-step attack cycle of RunNextActivity. It wraps from 5 back to 0.
	/// </summary>
	private int ActionCount {get; set;}

	[SerializeField] private GorgorothTestType TestMode;
	private enum GorgorothTestType
	{
		Off,
		SecondPhase,
		HornsLowHP
	}
	public override void Initiate (RunnerStage runnerStage)
	{
		base.Initiate (runnerStage);
		// Spawn turns the Animator back on once the body is placed.
		Animator.enabled = false;
		MouthBeamChargeUp.BaseInitiate(runnerStage);
		Cannon.Initiate(RunnerStage);
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
		EnableAllColliders(false);
		EnableTerrainColliders(false);
		Cannon.EnableAllColliders(false);
		Animator.enabled = false;
	}
	/// <summary>
	/// Moves every terrain body collider onto the Terrain layer when true and onto Default when
	/// false.
	/// </summary>
	private void EnableTerrainColliders(bool com)
	{
		foreach(Collider c in TerrainBodyColliderArray)
		{
			if(com)
			{
				c.gameObject.layer = Constants.Layers.Terrain;
			}
			else
			{
				c.gameObject.layer = Constants.Layers.Default; //We don't need TerrainCheck detection when we're off screen
			}
		}
	}
	public override void Spawn (SpawnType spawnType)
	{
		base.Spawn (spawnType);
		// Flattens the marker to y = 0, because the rise and walk move only along the ground
		// plane.
		SurfaceStartPoint = new Vector3(SurfaceStartPointTrans.transform.position.x,0,SurfaceStartPointTrans.transform.position.z);
		EnemySpawnList = new List<Entity>();
		// Starts at -1 because RoutineWalk flips it before moving, so the first walk goes toward
		// the right-hand end.
		WalkDir = -1;
		FacingDir = -1;
		Cannon.Spawn(spawnType);
		// Interpolation stays off while the body is teleported and is turned back on afterwards,
		// so the rigidbody does not blend from its old position to the new one.
		RB.interpolation = RigidbodyInterpolation.None;
		PersonalForward = MainRouteForward; //Because we're running backwards, but our model and everything are based off of the MainRouteForward
		PersonalRight = MainRouteRight;
		PersonalUp = MainRouteUp;
		if(IsGorgoroth)
		{
			UndergroundPlayerCollider.gameObject.SetActive(true);
			// Starts 3 units below the surface, which matches startY = -3 in RoutineRise.
			Position3D = SurfaceStartPoint - Vector3.up * 3;
			PlayAnim(Constants.AnimationStates.Enemy.Rise,0);
		}
		else
		{
			Position3D = SurfaceStartPoint;
			WalkToPoint = new Vector3(WalkToPointTrans.transform.position.x,0,WalkToPointTrans.transform.position.z);
			EnableAllColliders(true);
			HPMax = 9999999; //Really Unkillable
			HP = HPMax;
		}
		this.transform.position = Position3D;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		// The HornBeam branch of SetActivityType starts no routine that calls RunNextActivity, so
		// the cycle continues after a horn attack only through this callback.
		Horns.SetupHorns(new Function(RunNextActivity));

		Animator.enabled = true;

		EnableTerrainColliders(true);
		IsVisible = true;
	}
	#region EnemyToken Calls
	/// <summary>
	/// Must run after Spawn, because it uses the PersonalRight and PersonalUp values that Spawn
	/// sets. It registers the missile pool, sets the head collider to ignore, and adds a
	/// LateUpdater that calls UpdateLate.
	/// </summary>
	public void ET_Entrance()
	{
		RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.GorgorothMissile,true);
		IgnoreHeadColliderArray = new Collider[]{HitColliders[0].Collider};
		LateUpdater = gameObject.AddComponent<LateUpdater>();
		LateUpdater.LateUpdateFunction = new Function(UpdateLate);
		UpdateAxisPosition(PersonalRight,PersonalUp);
		if(IsGorgoroth)
		{
			Activity = GorgorothActivityType.Underground;
			StartCoroutine(RoutineStartUp());
		}
		else
		{
			StartCoroutine(RoutineStriderEntranceWalk());
		}
	}
	/// <summary>
	/// Polls only while Stage.CanUpdate is true and activates the cannon once the horizontal axis
	/// gap is at most 7. For example, a gap of 9 keeps waiting and a gap of 6.5 activates it.
	/// </summary>
	private IEnumerator RoutineStartUp()
	{
		float axisX = float.PositiveInfinity;
		while(axisX > 7f)
		{
			if(Stage.CanUpdate)
			{
				axisX = AxisPosition.x - RunnerStage.AxisPosition.x;
			}
			yield return null;
		}
		Cannon.Activate();
		StartCoroutine(RoutineCannonPhase());
	}
	public override void UpdateNonFixed ()
	{
		base.UpdateNonFixed ();
		Cannon.UpdateNonFixed();
	}
	/// <summary>
	/// Runs while the cannon lives. State 0 waits 4 s. On non-Easy difficulty it enters state 1
	/// with counter at 1, so the first orb fires at once and each later one fires 0.2 s after the
	/// previous. On Easy it goes to state 2, waits 0.55 s and returns to state 0, so state 1 is
	/// never reached.
	/// </summary>
	private IEnumerator RoutineCannonPhase()
	{
		float counter = 0f;
		int state = 0;
		int volleyCount = 0;
		float volleyInterval = 0.2f;
		while(Cannon.IsAlive == true)
		{
			if(Stage.CanUpdate)
			{
				counter += Time.deltaTime;
				switch (state)
				{
				case 0:
					if(counter >= 4f)
					{
						counter = 1f; //We decrease the back up time because it's difficulty dependent
						switch(DifficultyLevel)
						{
						case(DifficultyType.Easy):
							counter = 0;
							state = 2;
							break;
						default:
							state++;
							break;
						}
					}
					break;
				case 1:
					if(counter >= volleyInterval)
					{
						counter = 0f;
						// Fires one homing plasma from each orb turret in turn. With three
						// turrets, three shots go out 0.2 s apart and then the 4 s wait in state 0
						// starts again.
						Transform orb = OrbTurretList[volleyCount];
						Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma, orb.transform.position, orb.transform.forward, PersonalForward, orb, AttackerType.Enemy, 0, true, 1);
						// Only projectiles that came out alive are tracked.
						if(projectile.IsAlive == true)
						{
							projectile.EntityUnregisteredFunction = SpawnedEnemyDefeated;
							EnemySpawnList.Add(projectile);
						}
						volleyCount++;
						if(volleyCount == OrbTurretList.Count)
						{
							volleyCount = 0;
							state = 0;
						}
					}
					break;
				case 2:
					if(counter >= 0.55f)
					{
						counter = 0f;
						state = 0;
					}
					break;		
				}
			}
			yield return null;
		}
	}
	/// <summary>
	/// Clears every entity the boss spawned during the cannon phase.
	/// </summary>
	public void CannonDefeated()
	{
		KillAllEnemies();
	}
	public void CannonPhaseFinished()
	{
		UndergroundPlayerCollider.gameObject.SetActive(false);
		// Sets the route window the camera moves between during walks. For example, a current
		// distance of 100 gives a left end of 101 and a right end of 112.5.
		WalkToDistanceLeft = RunnerStage.DistanceAlongRoute + 1;
		WalkToDistanceRight = WalkToDistanceLeft + WalkDistance;
		Horns.BodyPartAddMiniHealthBar();
		StartCoroutine(RoutineRise());
	}
	/// <summary>
	/// After 0.5 s the body vibrates in place for 2.5 s (state 0) and then rises over 3.8 s.
	/// Passing riseTime 0.45, 0.7 and 0.85 stops the dust effect, enables the colliders, boss bar
	/// and XylasRage, and switches to the idle animation, in that order. vibrateTime ping-pongs
	/// between 0 and 1 every 0.1 s and is scaled by a limit that starts at 0.04 and shrinks to 0
	/// within 1 s of the rise starting.
	/// </summary>
	private IEnumerator RoutineRise()
	{
		yield return new WaitForSeconds(0.5f);
		//Just like rising from the ground
		float riseTime = 0f;
		float riseDuration = 3.8f;
		float vibrateTimeLimit = 0.04f;
		float vibrateDuration = 0.1f;
		float vibrateTime = 0f;
		int vibrateDir = 1;

		// Unparented so the effect stays at the ground point while the body moves up.
		RiseFromGroundPTFX.transform.SetParent(null);
		RiseFromGroundPTFX.transform.position = new Vector3(Position3D.x,0,Position3D.z);
		RiseFromGroundPTFX.Go(RunnerStage,true);

		int state = 0;
		float counter = 0f;

		float startY = -3f;
		float targetY = 0;
		int riseState = 0;

		while(riseTime < 1f)
		{
			if(Stage.CanUpdate)
			{
				if(vibrateDir == 1)
				{
					vibrateTime = Mathf.MoveTowards(vibrateTime,1,Time.deltaTime/vibrateDuration);
					if(Mathf.Approximately(vibrateTime,1))
					{
						vibrateDir = -1;
					}
				}
				else
				{
					vibrateTime = Mathf.MoveTowards(vibrateTime,0,Time.deltaTime/vibrateDuration);
					if(Mathf.Approximately(vibrateTime,0))
					{
						vibrateDir = 1;
					}
				}
				float vibrateAmount = vibrateTime * vibrateTimeLimit;

				counter += Time.deltaTime;
				switch(state)
				{
				case 0:
					if(counter >= 2.5f)
					{
						RunnerStage.AutoMoveToNextNode(riseDuration,new Function(CameraRiseFinish));
						Roar(VocalSlot_Entrance);
						counter = 0;
						state++;
					}
					break;
				case 1:
					riseTime = Mathf.MoveTowards(riseTime,1,Time.deltaTime/riseDuration);
					vibrateTimeLimit = Mathf.MoveTowards(vibrateTimeLimit,0,Time.deltaTime/1f);
					switch(riseState)
					{
					case 0:
						if(riseTime > 0.45f)
						{
							riseState++;
							RiseFromGroundPTFX.Stop(1);
						}
						break;
					case 1:
						if(riseTime > 0.7f)
						{
							riseState++;
							EnableAllColliders(true);
							AddBossBar(BossType.Gorgoroth,false);
							RunnerStage.ActivateXylasRage(true);
						}
						break;
					case 2:
						if(riseTime > 0.85f)
						{
							riseState++;
							PlayAnim(Constants.AnimationStates.Idle,0.5f);
						}
						break;
					}
					break;
				}
				// The clamp keeps the ease input within 0–1 while vibration is added. The
				// resulting height runs from -3 up to 0, and the same value drives the Animator's
				// Rise parameter.
				float t = Calculations.GetEaseValue(Mathf.Clamp(riseTime + vibrateAmount,0,1), EaseType.EaseOutSine);
				float y = Mathf.Lerp(startY,targetY,t);
				Position3D = new Vector3(Position3D.x,y,Position3D.z);
				RB.MovePosition(Position3D);
				Animator.SetFloat("Rise",t);
			}
			// Waits for the fixed update because the position is moved with RB.MovePosition.
			yield return RunnerStage.YieldFixedUpdate;
		}

		yield return new WaitForSeconds(1);
		RunNextActivity();
	}
	/// <summary>
	/// Called by AutoMoveToNextNode when the camera rise ends. It stops the route speed and hands
	/// the camera to remote control.
	/// </summary>
	private void CameraRiseFinish()
	{
		RunnerStage.RemoteControlCamRouteSpeed = 0;
		RunnerStage.ChangeToRemoteControl(true, 1f);
	}
	private void Roar (int roarSlot)
	{
		StartCoroutine(RoutineRoar(roarSlot));
	}
	/// <summary>
	/// Opens the mouth, plays the vocal sound and closes the mouth after a time that depends on the
	/// slot, for example 4 s with a camera shake for the entrance and 7 s for death.
	/// </summary>
	private IEnumerator RoutineRoar (int roarSlot)
	{
		OpenMouth(true);
		SoundPlayer.PlaySound(VocalSoundArray[roarSlot]);
		float timer = 0.5f; //An Average Random Time
		switch (roarSlot)
		{
		case (VocalSlot_Entrance):
		{
			timer = 4;
			RunnerStage.ShakeCamera(0.15f,3.5f);
			break;
		}
		case (VocalSlot_Attack_1):
		case (VocalSlot_Attack_2):
		{
			timer = 1.1f;
			break;
		}
		case (VocalSlot_Summon):
		{
			timer = 1.5f;
			break;
		}
		case (VocalSlot_Pain_1):
		case (VocalSlot_Pain_2):
		{
			timer = 0.5f;
			break;
		}
		case (VocalSlot_Death):
		{
			timer = 7;
			break;
		}
		}
		yield return new WaitForSeconds(timer);
		OpenMouth(false);
	}
	/// <summary>
	/// Stops any running jaw tween before starting a new one, so only one tween writes
	/// JawAngleOffset. The new tween starts from whatever offset the old one reached.
	/// </summary>
	private void OpenMouth(bool open)
	{
		base.StopCoroutine(ROUTINE_OPEN_MOUTH);
		base.StartCoroutine(ROUTINE_OPEN_MOUTH,open);
	}
	/// <summary>
	/// Lerps JawAngleOffset from its current value to -30 when opening, or to 0 when closing, over
	/// 0.3 s. For example, closing from -15 passes through -7.5 halfway.
	/// </summary>
	private IEnumerator RoutineOpenMouth(bool com)
	{
		float timer = 0f;
		float angleOffsetTarget = 0;
		float duration = 0.3f;
		float jawAngleOffsetStart = JawAngleOffset;
		if(com)
		{
			angleOffsetTarget = -30f;
		}
		while(timer < 1)
		{
			if(Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer,1,Time.deltaTime/duration);
				JawAngleOffset = Mathf.Lerp  (jawAngleOffsetStart,angleOffsetTarget,timer);
			}
			yield return null;
		}
	}
	/// <summary>
	/// Called through the LateUpdater added in ET_Entrance. It adds the offset to the jaw's current
	/// z angle and clamps the sum. For example, 60 + (-30) = 30 is raised to 37, and 80 + 0 stays
	/// 80.
	/// </summary>
	public override void UpdateLate ()
	{
		float angle = Mathf.Clamp(JawBone.transform.localEulerAngles.z + JawAngleOffset,JawOpenAngleLowerLimit,90);
		JawBone.transform.localEulerAngles =  new Vector3(0,0,angle);
	}
	/// <summary>
	/// The cycle order is horn beam, missiles while walking, horn beam, missiles, then summon. Step
	/// 1 starts both the missile and walk routines, and only the walk calls RunNextActivity. Step 4
	/// continues through the RoutineWalk that the summon routine starts.
	/// </summary>
	private void RunNextActivity()
	{
		switch (ActionCount)
		{
		case(0):
			SetActivityType(GorgorothActivityType.HornBeam);
			break;
		case(1):
			SetActivityType(GorgorothActivityType.MouthMissilesWalking);
			StartCoroutine(RoutineWalk());
			break;
		case(2):
			SetActivityType(GorgorothActivityType.HornBeam);
			break;
		case(3):
			SetActivityType(GorgorothActivityType.MouthMissiles);
			break;
		case(4):
			SetActivityType(GorgorothActivityType.SummonHarvesters);
			break;
		}


		ActionCount++;
		if(ActionCount == 5)
		{
			ActionCount = 0; //Loop
		}
	}
	/// <summary>
	/// Once the horns are destroyed, each horn-beam step becomes a mouth beam.
	/// </summary>
	private void SetActivityType (GorgorothActivityType activityType)
	{
		if(activityType == GorgorothActivityType.HornBeam && !Horns.IsAlive)
		{
			activityType = GorgorothActivityType.MouthBeam;
		}
		Activity = activityType;
		switch (activityType)
		{
		case (GorgorothActivityType.MouthMissiles):
			StartCoroutine(RoutineMouthMissiles(false));
			break;
		case (GorgorothActivityType.MouthMissilesWalking):
			StartCoroutine(RoutineMouthMissiles(true));
			break;
		case (GorgorothActivityType.HornBeam):
			Roar(VocalSlot_Attack_2);
			Horns.HornsFire();
			break;
		case (GorgorothActivityType.MouthBeam):
			StartCoroutine(RoutineMouthBeam());
			break;
		case (GorgorothActivityType.SummonHarvesters):
			StartCoroutine(RoutineSummonHarvesters());
			break;
		}
	}
	/// <summary>
	/// Flips WalkDir. At 1 the body walks backwards to the right end and the camera goes to
	/// WalkToDistanceRight. At -1 it walks back to SurfaceStartPoint and the camera goes to
	/// WalkToDistanceLeft. The camera gets the walk time plus 1 s. Death ends the loop early and
	/// skips the next activity.
	/// </summary>
	private IEnumerator RoutineWalk()
	{
		float moveTimer = 0;
		Vector3 startPos = Position3D;
		Vector3 destination = Vector3.zero;
		float endDistance = 0;
		WalkDir = -WalkDir;
		if(WalkDir == 1)
		{
			destination = SurfaceStartPoint + (PersonalRight * WalkDistance);
			PlayAnim(Constants.AnimationStates.Enemy.Reverse,0.45f);
			endDistance = WalkToDistanceRight;
		}
		else
		{
			destination = SurfaceStartPoint;
			PlayAnim(Constants.AnimationStates.Walk,0.45f);
			endDistance = WalkToDistanceLeft;
		}

		float moveDuration = Vector3.Distance(startPos,destination) / WalkSpeed;
		RunnerStage.AutoMoveToDistance(endDistance,moveDuration+1);
		while(moveTimer < 1 && IsAlive)
		{
			if(Stage.CanUpdate)
			{
				moveTimer = Mathf.MoveTowards(moveTimer,1,Time.deltaTime/moveDuration);
				Position3D = Vector3.Lerp(startPos,destination,moveTimer);
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		PlayAnim(Constants.AnimationStates.Idle,0.45f);
		if(IsAlive)
		{
			RunNextActivity();
		}
	}
	/// <summary>
	/// Waits 0.85 s, then fires four volleys 0.5 s apart, with per-volley missile counts set by
	/// difficulty (for example 3, 4, 3, 5 on Normal). It then waits 1 s, closes the mouth and waits
	/// 1 s more. The cycle advances here only when not walking, because the walk routine advances
	/// it otherwise.
	/// </summary>
	private IEnumerator RoutineMouthMissiles(bool isWalking)
	{
		int state = 0;
		float timer = 0f;
		float waitBeforeFireTime = 0.85f;
		float volleyInterval = 0.5f;
		int volleyTotal = 4;
		int volleyCount = 0;
		float missileAngleSpacing = 25f;

		OpenMouth(true);
		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Attack_1]);
		int[] missileTotalArray = null;
		switch (DifficultyLevel)
		{
			case (DifficultyType.Easy):
				missileTotalArray = new int[]{2,3,4,3};
				break;
			case (DifficultyType.Normal):
				missileTotalArray = new int[]{3,4,3,5};
				break;
			case (DifficultyType.Hard):
				missileTotalArray = new int[]{4,5,4,6};
				break;
		}

		while(state < 4 && IsAlive)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				switch (state)
				{
				case 0:
					if(timer >= waitBeforeFireTime)
					{
						state++;
						// 10 is already above volleyInterval, so the first volley fires on the
						// next updating frame.
						timer = 10; //Make the volley be instant
					}
					break;
				case 1:
					if(timer >= volleyInterval)
					{
						Vector3 firePos = RunnerStage.GetFlattenedZPosition(Turret.transform.position,PersonalForward);
						// FacingDir is -1 from Spawn, so missiles fan out around the
						// -MainRouteRight direction.
						Vector3 dirPosition = MainRouteRight*FacingDir;
						bool firstSpawn = true;
						for(int i = 0; i < missileTotalArray[volleyCount]; i++)
						{
							if(i > 0)
							{
								firstSpawn = false;
							}
							// Each missile i gets a rotation about PersonalForward from
							// GetSpacedPosition with 25-degree spacing, which spreads the volley.
							// Only the first missile of a volley is fired with firstSpawn true.
							Quaternion dir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i,missileTotalArray[volleyCount],missileAngleSpacing),PersonalForward);
							Vector3 shootDir = dir * dirPosition;
							Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.GorgorothMissile,firePos,shootDir,PersonalForward,Turret,AttackerType.Enemy,0,firstSpawn,IgnoreHeadColliderArray,1);
							if(projectile != null)
							{
								projectile.EntityUnregisteredFunction = SpawnedEnemyDefeated;
								EnemySpawnList.Add(projectile);
							}
						}
						timer = 0f;
						volleyCount++;
						if(volleyCount == volleyTotal)
						{
							state++;
						}
					}
					break;
				case 2:
					if(timer >= 1)
					{
						OpenMouth(false);
						timer = 0f;
						state++;
					}
					break;
				case 3:
					if(timer >= 1)
					{
						timer = 0f;
						state++;
					}
					break;
				}
			}
			yield return null;
		}
		if(IsAlive && !isWalking)
		{
			RunNextActivity();
		}
	}

	/// <summary>
	/// The big plasma pool is added only on the first mouth beam. The beam waits 1 s, then opens
	/// the mouth and charges for 1.6 s. It fires a big homing plasma along -PersonalRight, and on
	/// Hard also fires two orbs at ±70 degrees from the turret direction. It then closes the mouth
	/// after 0.5 s, waits 0.5 s and advances the cycle.
	/// </summary>
	private IEnumerator RoutineMouthBeam()
	{
		if(!HasSpawnedMouthBeam)
		{
			RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.BigPurpleHomingPlasma,true);
			HasSpawnedMouthBeam = true;
		}
		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Attack_2]);
		int state = 0;
		float timer = 0f;
		while(IsAlive && state < 4)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				switch (state)
				{
				case 0:
					if(timer >= 1)
					{
						OpenMouth(true);
						MouthBeamChargeUp.Play();
						state++;
						timer = 0f;
					}
					break;
				case 1:
					if(timer >= 1.6f)
					{
						MouthBeamChargeUp.Stop();
						Vector3 firePos = RunnerStage.GetFlattenedZPosition(MouthBeamTurret.transform.position,PersonalForward);
						Vector3 dirPosition = -PersonalRight;
						Projectile bigPlasmaProjectile = RunnerStage.FirePooledProjectile(PooledProjectileType.BigPurpleHomingPlasma,firePos,dirPosition,PersonalForward,MouthBeamTurret,AttackerType.Enemy,0,true,1);
						if(bigPlasmaProjectile != null)
						{
							bigPlasmaProjectile.EntityUnregisteredFunction = SpawnedEnemyDefeated;
							EnemySpawnList.Add(bigPlasmaProjectile);
						}

						if(DifficultyLevel == DifficultyType.Hard)
						{
							float[] angle = new float[]{-(70),(70)};
							Vector3 tipDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward,PersonalForward);
							Vector3 tipPos = RunnerStage.GetFlattenedZPosition(TurretPoint,PersonalForward);
							for(int d = 0; d < 2; d++)
							{
								Vector3 newOrbDir = Quaternion.AngleAxis(angle[d],PersonalForward) * tipDir;
								Projectile orbProjectile = RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma,tipPos,newOrbDir,PersonalForward,Turret,AttackerType.Enemy,0,false,1);
								if(orbProjectile != null && orbProjectile.IsAlive)
								{
									orbProjectile.EntityUnregisteredFunction = SpawnedEnemyDefeated;
									EnemySpawnList.Add(orbProjectile);
								}
							}
						}
						state++;
						timer = 0f;
					}
					break;
				case 2:
					if(timer >= 0.5f)
					{
						OpenMouth(false);
						state++;
						timer = 0f;
					}
					break;
				case 3:
					if(timer >= 0.5f)
					{
						state++;
						timer = 0f;
					}
					break;
				}
			}
			yield return null;
		}
		// Also runs when death ends the loop mid-charge, so the charge effect does not keep
		// playing.
		MouthBeamChargeUp.Stop();
		if(IsAlive)
		{
			RunNextActivity();
		}
	}
	/// <summary>
	/// The first harvester spawns and the mouth opens after 0.5 s, and the second spawns 0.4 s
	/// later. The timer is not reset after the second spawn, so the mouth closes and the walk
	/// starts 1.5 s after the first spawn. That walk then continues the cycle.
	/// </summary>
	private IEnumerator RoutineSummonHarvesters()
	{
		float timer = 0f;
		int state = 0;
		while(IsAlive && state < 3)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				switch(state)
				{
				case 0:
					if(timer >= 0.5f)
					{
						SpawnHarvester(0);
						timer = 0;
						state++;
						OpenMouth(true);
					}
					break;
				case 1:
					if(timer >= 0.4f)
					{
						SpawnHarvester(1);
						state++;
					}
					break;
				case 2:
					if(timer >= 1.5f)
					{
						OpenMouth(false);
						StartCoroutine(RoutineWalk());
						timer = 0f;
						state++;
					}
					break;
				}
			}
			yield return null;
		}
	}

	private void SpawnHarvester(int spawnSlot)
	{
		EnemyToken token = HarvesterTokenArray[spawnSlot];
		// Skipped while this token still has an EnemyControl, so each slot holds at most one
		// harvester.
		if(token.EnemyControl == null)
		{
			SplinePath path = token.SplinePath; //we use this one once and come back
			// Moves the token's spline path to 9 units ahead of the route position on x and
			// recalculates it before spawning, so the harvester enters relative to the current
			// route position.
			path.transform.position = new Vector3(RunnerStage.RoutePosition.x+9,path.transform.position.y,path.transform.position.z);
			path.CalculatePath();
			EnemyControl enemyControl = RunnerStage.SpawnEnemy(token.PooledEnemy.EnemyType,token,false);
			enemyControl.Character.EntityUnregisteredFunction = SpawnedEnemyDefeated;
			enemyControl.Activate(true,SpawnType.SplinePath);
			// Spawned harvesters give no BloodMetal.
			enemyControl.Character.BloodMetalValueCurrent = 0;
			EnemySpawnList.Add(enemyControl.Character);
		}
	}
	/// <summary>
	/// Walks from the start point to WalkToPoint at WalkSpeed, waits 0.4 s in idle, then starts the
	/// missile loop.
	/// </summary>
	private IEnumerator RoutineStriderEntranceWalk()
	{

		float moveTimer = 0;
		Vector3 startPos = Position3D;
		PlayAnim(Constants.AnimationStates.Walk,0.45f);
		float moveDuration = Vector3.Distance(startPos,WalkToPoint) / WalkSpeed;
		while(moveTimer < 1)
		{
			if(Stage.CanUpdate)
			{
				moveTimer = Mathf.MoveTowards(moveTimer,1,Time.deltaTime/moveDuration);
				Position3D = Vector3.Lerp(startPos,WalkToPoint,moveTimer);
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		PlayAnim(Constants.AnimationStates.Idle,0.45f);
		yield return new WaitForSeconds(0.4f);
		Activity = GorgorothActivityType.StriderFireMissiles;
		StartCoroutine(RoutineStriderAttack());
	}

	/// <summary>
	/// Alternates volleys of 3 and 4 missiles, 1 s apart, until death or until ET_CancelMissiles
	/// changes Activity. These missiles are not added to EnemySpawnList.
	/// </summary>
	private IEnumerator RoutineStriderAttack()
	{
		float timer = 0f;
		float volleyInterval = 1f;
		int volleyCount = 0;
		float missileAngleSpacing = 25f;
		OpenMouth(true);
		SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Attack_1]);
		int[] missileTotalArray = new int[]{3,4};
		while(IsAlive && Activity == GorgorothActivityType.StriderFireMissiles)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if(timer >= volleyInterval)
				{
					Vector3 firePos = RunnerStage.GetFlattenedZPosition(Turret.transform.position,PersonalForward);
					Vector3 dirPosition = MainRouteRight*FacingDir;
					bool firstSpawn = true;
					for(int i = 0; i < missileTotalArray[volleyCount]; i++)
					{
						if(i > 0)
						{
							firstSpawn = false;
						}
						Quaternion dir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i,missileTotalArray[volleyCount],missileAngleSpacing),PersonalForward);
						Vector3 shootDir = dir * dirPosition;
						RunnerStage.FirePooledProjectile(PooledProjectileType.GorgorothMissile,firePos,shootDir,PersonalForward,Turret,AttackerType.Enemy,0,firstSpawn,IgnoreHeadColliderArray,1);
					}
					timer = 0f;
					volleyCount++;
					if(volleyCount == missileTotalArray.Length)
					{
						volleyCount = 0;
					}
				}
			}
			yield return null;
		}
		OpenMouth(false);
	}
	public void ET_CancelMissiles()
	{
		Activity = GorgorothActivityType.None;
	}
	/// <summary>
	/// The event's argument is ignored, and the sounds play in rotation at CentralPoint.
	/// </summary>
	public override void AE_Footstep (int i)
	{
		SoundPlayer.PlaySound(FootstepSoundArray[FootstepCurrent],CentralPoint);
		FootstepCurrent++;
		if(FootstepCurrent == FootstepSoundArray.Length)
		{
			FootstepCurrent = 0;
		}
	}
	private void SpawnedEnemyDefeated(Entity entity)
	{
		if(EnemySpawnList.Contains(entity))
		{
			EnemySpawnList.Remove(entity);
		}
	}
	/// <summary>
	/// Iterates over a copy, so the loop stays valid if SpawnedEnemyDefeated removes entries during
	/// the kills.
	/// </summary>
	private void KillAllEnemies()
	{
		if(EnemySpawnList.Count > 0)
		{
			List<Entity> killList = new List<Entity>(EnemySpawnList);
			foreach(Entity e in killList)
			{
				e.Kill(default(DamageData));
			}
		}
	}
	/// <summary>
	/// Each destroyed body part raises the first hit collider's damage multiplier by 0.2, so two
	/// parts add 0.4. The pain sounds alternate, and since the flag starts false the first one is
	/// Pain_2.
	/// </summary>
	public override void BodyPartDestroyed (BodyPart bodyPart)
	{
		HitColliders[0].DamageMultiplier += 0.2f;
		if(PainSoundAlternator)
		{
			Roar(VocalSlot_Pain_1);
		}
		else
		{
			Roar(VocalSlot_Pain_2);
		}
		PainSoundAlternator = !PainSoundAlternator;
	}
	public void ET_Death()
	{
		Kill(default(DamageData));
	}
	/// <summary>
	/// On the IsGorgoroth path it also stops the camera's auto move, kills every spawned entity and
	/// stops the resistance fighters, then hands off to RoutineDeath.
	/// </summary>
	protected override void RunDeathAction (DamageData damageData)
	{
		base.RunDeathAction (damageData);
		foreach (PooledPTFX pp in PreExplodePTFXArray)
		{
			pp.Go(RunnerStage,true);
		}
		MeshFX.DamageFlash(0);
		Roar(VocalSlot_Death);
		if(IsGorgoroth)
		{
			RunnerStage.ForceStopAutoMoveToDistance();
			KillAllEnemies(); //In a Boss fight you really don't want enemies left spawned
			ResistanceFighterManager.StopFiring();
		}

		StartCoroutine(RoutineDeath());
	}
	/// <summary>
	/// Drives the Animator's Rise parameter down from 1 to 0.05 at 1/2.3 per second (about 2.2 s),
	/// then bounces it up to 0.1 and back to 0. It waits 2 s, removes the missile pool and eases
	/// the route speed, then waits 5 s and deactivates the enemy.
	/// </summary>
	private IEnumerator RoutineDeath()
	{
		if(IsGorgoroth)
		{
			PlayAnim(Constants.AnimationStates.Idle,0.3f);
			OpenMouth(true);
			yield return new WaitForSeconds(2.5f);
			Cannon.FallOff();
			RunnerStage.ActivateXylasRage(false);
			RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_GORGOROTH);
		}

		//Skip the full rise, cause lets switch this up a bit
		float timer = 1f;
		float fallDuration = 2.3f;
		int fallState = 0;
		float smashIntoGroundTime = 0.05f; //How far up the curve does Therion smash into the ground?
		float bounceDuration = 1.4f;
		float bounceAmount = 0.1f;

		PlayAnim(Constants.AnimationStates.Enemy.Rise,0.2f);
		//Start Fall Off
		while (fallState < 3)
		{		
			if(Stage.CanUpdate)
			{
				switch (fallState)
				{
				case(0):
					timer = Mathf.MoveTowards(timer,smashIntoGroundTime,Time.deltaTime/fallDuration);
					// The moment Rise reaches 0.05 counts as the impact with the ground, so every
					// death effect is stopped and the collapse and shake start here.
					if(Mathf.Approximately(timer,smashIntoGroundTime))
					{
						foreach (PooledPTFX pp in PreExplodePTFXArray)
						{
							pp.Stop(0.2f);
						}
						CollapsePTFX.Go(RunnerStage,true);
						OpenMouth(false);
						MeshFX.Shaker.Shake(0.15f,0.45f,null);
						Horns.StopDeathPTFX();
						MeshFX.StopDamageFlash();
						foreach(GorgorothClaws  clawScript in GorgorothClawArray)
						{
							clawScript.StopDeathPTFX();
						}
						fallState++;
					}
					break;
				case(1):
					timer = Mathf.MoveTowards(timer,bounceAmount,Time.deltaTime/bounceDuration);
					if(Mathf.Approximately(timer,bounceAmount))
					{
						fallState++;
					}
					break;
				case(2):
					timer = Mathf.MoveTowards(timer,0,Time.deltaTime/bounceDuration);
					if(Mathf.Approximately(timer,0))
					{
						fallState++;
					}
					break;
				}
				float easeValue = Calculations.GetEaseValue(timer,EaseType.EaseOutCubic);
				Animator.SetFloat("Rise",easeValue);
			}
			yield return null;
		}
		//We stop crushing now
		MainBodyTerrainCollider.CanCrush	 = false;

		yield return new WaitForSeconds(2f);
		// Removed only after the fall, so no missile is fired from the pool after it is gone.
		RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.GorgorothMissile);
		if(IsGorgoroth)
		{
			SoundPlayer.MusicController.FadeOutMusic(6f); //While we're doing the slowdown, we need the music to drop off fast
			RunnerStage.MainRouteTraveller.SpeedUp(1f);
			RunnerStage.MainRouteTraveller.ChangeRemoteControlSpeed(5,1.5f);
		}
		yield return new WaitForSeconds(5);
		EnemyControl.Activate(false,SpawnType.Instant);
		if(MouthBeam != null)
		{
			Destroy(MouthBeam.gameObject);
		}
	}
	#endregion
	/// <summary>
	/// Drops the remote-control speed from the 5 set in RoutineDeath to 2 over 1.5 s.
	/// </summary>
	public void ET_TherionReachedSlowDownPoint()
	{
		RunnerStage.MainRouteTraveller.ChangeRemoteControlSpeed(2,1.5f);
	}
	/// <summary>
	/// Underground marks the cannon phase. StriderFireMissiles keeps RoutineStriderAttack looping,
	/// and ET_CancelMissiles sets None to end that loop.
	/// </summary>
	private enum GorgorothActivityType
	{
		None,
		Underground,
		MouthMissiles,
		MouthMissilesWalking,
		HornBeam,
		MouthBeam,
		SummonHarvesters,
		StriderFireMissiles,
	}
}
