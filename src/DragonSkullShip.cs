/*
 * Drives a boss ship on a runner stage through a scripted launch-and-rise intro, then an endless
 * cycle of attack coroutines, and finally the death and explosion hooks that outside code calls.
 * LaunchFromHead starts RoutineLaunchFromHead, which waits for RiseState to be advanced by
 * ET_FollowRise and ET_RiseFinished. It then flies the ship until its axis x passes 13 and starts
 * the camera, movement and yaw coroutines. A MoveTo callback starts the first BiteDive, and every
 * activity coroutine that ends with the ship alive calls RunNextActivity to pick the next one.
 * Attacks only write a 2D route-plane Position, PitchAngle, SwivelOffset and jaw progress;
 * RoutineMovement turns these into a world pose each fixed step. The jaw runs as one named
 * coroutine, and the jaw closing moves BiteState from BiteFinishing back to Off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragonSkullShip : Character
{
	//=================================================================================================================
	// VARIABLES
	//=================================================================================================================
	//-----------------------------------------------------------------------------------------------------------------
	// PUBLIC VARIABLES
	//-----------------------------------------------------------------------------------------------------------------

	public override int HP
	{
		get
		{
			return _HP;
		}
		// Clamps every assignment to 0..HPMax, so a value above HPMax is stored as HPMax. While
		// ActivityStatus is still Intro, its default until ReachedAIStartPoint calls SetActivity,
		// a value of exactly 0 is stored as 1 instead, so intro damage that lands on 0 leaves the
		// ship on 1 HP.
		set
		{
			_HP = value;
			int minHP = 0;
			if( ActivityStatus == SkullShipActivityType.Intro && _HP == 0 )
			{
				minHP = 1;
			}
			_HP = Mathf.Clamp( value, minHP, HPMax );
		}
	}

	[SerializeField] private PooledPTFX BigThrusterPTFX;
	[SerializeField] private PooledPTFX BigThrusterOnPTFX;
	[SerializeField] private PooledPTFX ThrusterPTFX;

	[SerializeField] private Transform[] SideTurretArray;
	[SerializeField] private ChargeUpFX[] SideGunChargeUpArray;
	[SerializeField] private ChargeUpFX MouthChargeUp;
	[SerializeField] private LaserBeam MouthBeam;
	[SerializeField] private Transform HomingSwordTurret;
	[SerializeField] private Transform[] BiteTurretArray;
	[SerializeField] private DamageCollider BiteCollider;
	[SerializeField] private PooledPTFX BoostPTFX;
	[SerializeField] private DamageCollider BoostDamageCollider;
	[SerializeField] private SoundData[] RoarArray;
	[SerializeField] private SoundData BoostSound;
	[SerializeField] private SoundData LaunchSwordsSound;
	[SerializeField] private DragonBattleManager BattleManager;
	[SerializeField] private Transform BattleCentreTrans;
	[SerializeField] private Transform[] HomingSwordTurretArray;

	/// <summary>
	/// Shared SmoothDamp velocity for easing Position.y to 0, used by both BiteDive and
	/// HomingSwordSpin. BiteDive zeroes it when its back-off ends.
	/// </summary>
	private float ShiftVelYRef;
	/// <summary>
	/// 0 before the rise, 1 after ET_FollowRise, 2 after ET_RiseFinished; the first loop of
	/// RoutineLaunchFromHead runs while it is below 2.
	/// </summary>
	private int RiseState { get; set; }
	/// <summary>
	/// Either +1 or -1. It mirrors rest positions, spin direction and camera targets, and BiteDive
	/// flips it each time the ship crosses the centre.
	/// </summary>
	private int TargetScreenSide { get; set; }
	/// <summary>
	/// Starts as Intro (enum value 0), which the HP setter reads to keep the ship from dying before
	/// the fight starts.
	/// </summary>
	private SkullShipActivityType ActivityStatus { get; set; }
	[SerializeField] private ProjectilePool RapidFirePool;
	[SerializeField] private ProjectilePool HomingSwordPool;

	//-----------------------------------------------------------------------------------------------------------------
	// PROPERTIES
	//-----------------------------------------------------------------------------------------------------------------

	private Vector3 FlightPos { get; set; }
	public override Vector3 PersonalRight { get; set; }
	/// <summary>
	/// Last thruster state applied; EnableThrusters compares against it so repeated calls do not
	/// restart the particle effects. Starts as Off.
	/// </summary>
	private SkullShipJetState JetState { get; set; }
	private Vector3 BattleCentre
	{
		get
		{
			return BattleCentreTrans.position;
		}
	}
	private Vector3 PlayerPosition2D
	{
		get
		{
			return RunnerStage.Player.Position;
		}
	}
	/// <summary>
	/// Projectiles that registered ProjectileDestroyed; whatever is still listed is removed when
	/// the ship dies.
	/// </summary>
	private List<Entity> ProjectileList { get; set; }
	/// <summary>
	/// Holds the head hit collider so the ship's own shots pass through it; the list copy serves
	/// calls that take a List.
	/// </summary>
	private Collider[] IgnoreColliderArray { get; set; }
	private List<Collider> IgnoreColliderList { get; set; }

	private YawTypeEnum YawType { get; set; }
	private float YawAngle { get; set; }
	private float YawSpeedTarget { get; set; }
	private float YawAngleTarget { get; set; }
	/// <summary>
	/// Nose angle set by BiteDive and read by RoutineMovement, which multiplies it by
	/// SwivelMultiplier so it tilts the correct way for either facing.
	/// </summary>
	private float PitchAngle { get; set; }
	/// <summary>
	/// Extra tilt from the jaw: 0 when shut, -13.5 when fully open, written by
	/// UpdateJawOpenFromProgress.
	/// </summary>
	private float JawPitchAngleExtra { get; set; }

/// <summary>
/// Resting x distance from the battle centre on each side; BiteDive also uses it as the back-off
/// acceleration rate.
/// </summary>
private const float DefaultPosX = 14;

	/// <summary>
	/// TurnModuleUpdate sets SwivelAngle = 90 - turnAngle. A turnAngle of 180 gives SwivelAngle -90
	/// and a multiplier of 1; a turnAngle of 0 gives SwivelAngle 90 and a multiplier of -1, so the
	/// pitch sign flips with facing.
	/// </summary>
	private float SwivelMultiplier
	{
		get
		{
			return SwivelAngle / -90;
		}
	}
	/// <summary>
	/// Extra yaw added by Swerve, wrapped into 0..360 when a swerve ends.
	/// </summary>
	private float SwivelOffset { get; set; }

	/// <summary>
	/// Local Z euler angles of JawBone; progress 0 maps to -95 (shut) and progress 1 to -160
	/// (open).
	/// </summary>
	private const float JawCloseAngle = -95;
	private const float JawOpenAngle = -160;

	[SerializeField] private Transform JawBone;
	[SerializeField] private PooledPTFX JawCrunchPTFX;
	[SerializeField] private MeleeWeapon JawMeleeWeapon;

/// <summary>
/// Must match the coroutine method name exactly, because OpenJaw and SetupForExplosion start and
/// stop it by string.
/// </summary>
private const string ROUTINE_OPEN_JAW = "RoutineOpenJaw";
	/// <summary>
	/// Linear jaw progress from 0 (shut) to 1 (open) before easing. BiteDive waits for it to reach
	/// 1 before a re-bite.
	/// </summary>
	private float JawAngleTime { get; set; }

	[SerializeField] private ParticleSystem ExplosionPTFX;

	/// <summary>
	/// Set by ReceivedClash during a bite. It is cleared when a bite starts and again when the bite
	/// finish delay ends.
	/// </summary>
	private bool IsClashing { get; set; }
	[SerializeField] private TextTrigger ChaseTextTrigger;

	private BiteStateType BiteState { get; set; }

	[SerializeField] private Transform ClashCentreTrans;
	[SerializeField] private SwordClasher BiteClasher;
	/// <summary>
	/// Clashes in the current BiteDive, reset at its start; a critical clash sets it to 10, which
	/// forces the knockback branch at once.
	/// </summary>
	private int ClashCount { get; set; }

private const int InitialScreenSide = 1;

	[SerializeField] private PooledPTFX KnockbackPTFX;
	[SerializeField] private PooledPTFX PreExplodePTFX;

/// <summary>
/// Used both as the camera yaw offset in degrees and as BiteDive's ± limit on how far the nose may
/// aim at a target.
/// </summary>
const float CamRotOffsetTargetX_RapidFire = 35;
	/// <summary>
	/// The camera targets below are set by SetCameraToBiteAttackView; RoutineCamera eases its own
	/// copies towards them with a 0.65 s SmoothDamp.
	/// </summary>
	private float CamRotOffsetTargetX { get; set; }
	private Vector2 CamViewOffsetTarget { get; set; }
	private float MovementAreaForwardTargetX { get; set; }
	private float MovementAreaBackwardTargetX { get; set; }
	private float[] RouteBackwardForwardPercentTarget { get; set; }
	/// <summary>
	/// Roll of the whole battle frame about the route forward axis. RoutineCamera advances it, and
	/// RoutineMovement adds it to the ship and turret rotation.
	/// </summary>
	private float RouteAngleY { get; set; }

	//=================================================================================================================
	// FUNCTIONS
	//=================================================================================================================
	//-----------------------------------------------------------------------------------------------------------------
	// GENERAL FUNCTIONS
	//-----------------------------------------------------------------------------------------------------------------

	public override void Initiate( RunnerStage runnerStage )
	{
		// The base runs first so RunnerStage is set before the charge-up effects and jaw weapon
		// are bound to it.
		base.Initiate( runnerStage );

		foreach( ChargeUpFX chargeUp in SideGunChargeUpArray )
		{
			chargeUp.BaseInitiate( RunnerStage );
		}
		JawMeleeWeapon.Initiate( RunnerStage, this );
		MouthChargeUp.BaseInitiate( RunnerStage );
	}

	//-----------------------------------------------------------------------------------------------------------------
	// SEQUENCE FUNCTIONS
	//-----------------------------------------------------------------------------------------------------------------

	public override void Spawn( SpawnType spawnType )
	{
		base.Spawn( spawnType );

		// Two thresholds. RunNextActivity adds the sword spin once PhaseCurrent is above 0, and
		// HomingSwordSpin fires the mouth beam only when PhaseCurrent is 2.
		AddPhases( new float[] { 0.75f, 0.45f } );
		ProjectileList = new List<Entity>();

		// Index 0 is the backward and index 1 the forward target, and RoutineCamera reads both
		// each step, so the array must exist before that routine starts.
		RouteBackwardForwardPercentTarget = new float[2];

		TargetScreenSide = InitialScreenSide;

		IsVisible = true;

		EnableAllColliders( true );

		// Pools are set up here so the pulls in the attack routines have projectiles to return.
		RapidFirePool.Initiate( RunnerStage, false );
		HomingSwordPool.Initiate( RunnerStage, false );
		BattleManager.AddHomingShotPool();
		RunnerStage.ObjectPool.AddProjectilePool( PooledProjectileType.PurplePlasmaShot, false );

		// The head takes only 10% damage during the intro; RoutineLaunchFromHead restores the
		// multiplier to 1 once the ship reaches the fight.
		HitColliders[0].DamageMultiplier = 0.1f;

		IgnoreColliderArray = new Collider[] { HitColliders[0].Collider };

		IgnoreColliderList = new List<Collider>();
		foreach( Collider col in IgnoreColliderArray )
		{
			IgnoreColliderList.Add( col );
		}

		BiteState = BiteStateType.Off;
		BiteClasher.InitiateSphere( this, JawMeleeWeapon );

		// The beam is detached from the ship and reset to the world origin so it does not inherit
		// the ship's transform; it is aimed through Turret when fired.
		MouthBeam.transform.SetParent( null );
		MouthBeam.transform.position = Vector3.zero;
		MouthBeam.transform.localEulerAngles = Vector3.zero;
		MouthBeam.Initiate( RunnerStage, AttackerType.Enemy );

		// Personal axes start aligned with the main route; the camera routine and
		// UpdateAxisPosition read them.
		PersonalForward = MainRouteForward;
		PersonalRight = MainRouteRight;
		PersonalUp = MainRouteUp;
	}

	//-----------------------------------------------------------------------------------------------------------------

	public void LaunchFromHead( Transform headTrans )
	{
		// Control must be active before the rest of the launch, because the coroutines started
		// later run only while EnemyControl.IsActive.
		EnemyControl.Activate( true, SpawnType.Instant );

		// Parenting briefly to the head places the ship in the head's local frame, offset by the
		// swivel depth. Unparenting keeps the resulting world pose.
		transform.SetParent( headTrans );
		transform.localPosition = new Vector3( 0, -SwivelTrans.localPosition.z, 0 );
		transform.localEulerAngles = new Vector3( -90, 0, 90 );
		transform.SetParent( null );

		SetPosition3D( transform.position );
		Rotation = transform.rotation;

		// The jaw is snapped open without callbacks; the first intro state later closes it with an
		// animation.
		SetJawToOpen( true );
		UpdateAxisPosition( PersonalRight, PersonalUp );

		// Interpolation smooths the MovePosition calls during the scripted flight. It is turned
		// off only around the teleport at the end of the intro.
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		StartCoroutine( RoutineLaunchFromHead() );

		if( ChaseTextTrigger != null )
		{
			ChaseTextTrigger.Trigger( RunnerStage );
		}
	}

	//-----------------------------------------------------------------------------------------------------------------

	public void ET_FollowRise()
	{
		// Switches the intro from free flight to blending towards a point above the route; see
		// states 1 and 2 of RoutineLaunchFromHead.
		RiseState = 1;

		RunnerStage.Player.AddFacingTarget( this, 0.5f );
		BattleManager.Moonlight.FadeOutLight( 3.5f );
	}
	private void WarmUpForTest()
	{
	}
	public void ET_RiseFinished()
	{
		BattleManager.RemoveDragonMech();

		// Ends the first intro loop. Physics.gravity is global, so every rigidbody loses gravity
		// from here on.
		RiseState = 2;

		Physics.gravity = Vector3.zero;
	}
	/// <summary>
	/// First loop: the ship drifts up at 4 and slows to a fall of -4 at 5 per second (about 1.6 s),
	/// or until RiseState becomes 1. It then snaps the jaw shut, fires full thrusters and climbs
	/// towards 15 per second. After ET_FollowRise, fixedPointWeight grows to 1 over 2 s, pulling
	/// the ship onto a point 3 units above the route. Second loop: it flies along its rotation
	/// towards PersonalRight until axis x passes 13.
	/// </summary>
	private IEnumerator RoutineLaunchFromHead()
	{
		int state = 0;
		Vector3 vel = new Vector3( 0, 4, 0 );
		float fallSpeedTarget = -4;
		float riseSpeedTarget = 15;
		Quaternion rotTarget = Quaternion.LookRotation( Vector3.up, PersonalForward );

		float fixedPointWeight = 0;

		while( RiseState < 2 )
		{
			if( Stage.CanUpdate )
			{
				switch( state )
				{
				case 0:
					vel.y = Mathf.MoveTowards( vel.y, fallSpeedTarget, Time.deltaTime * 5 );
					// If the rise was already signalled while falling, the weight jumps straight
					// to 1, and state 1 moves on to state 2 on the next step.
					if( Mathf.Approximately( vel.y, fallSpeedTarget ) || RiseState == 1 )
					{
						if( RiseState == 1 )
						{
							fixedPointWeight = 1;
						}

						// Open = false with SlowBite = false is the fast 0.17 s close. When it
						// finishes, RoutineOpenJaw sets BiteState to BiteFinishing and the delay
						// routine returns it to Off.
						OpenJaw( new JawOpenData( false, false ) );
						EnableThrusters( SkullShipJetState.Full );

						StartCoroutine( RoutinePrepareForAutoMovement() );
						state++;
					}
					break;
				case 1:
					vel.y = Mathf.MoveTowards( vel.y, riseSpeedTarget, Time.deltaTime * 6 );
					vel.x = Mathf.MoveTowards( vel.x, 0, Time.deltaTime * 0.8f );
					if( RiseState == 1 )
					{
						state++;
					}
					break;
				case 2:
					fixedPointWeight = Mathf.MoveTowards( fixedPointWeight, 1, Time.deltaTime / 2 );
					break;
				}

				// FlightPos keeps integrating the free-flight velocity, and the blend towards
				// fixedPoint is applied only to the position actually moved to.
				FlightPos = FlightPos + vel * Time.deltaTime;
				Vector3 fixedPoint = MainRouteData.Position + Vector3.up * 3;
				Vector3 movePos = Vector3.Lerp( FlightPos, fixedPoint, fixedPointWeight );
				Rotation = Quaternion.Slerp( Rotation, rotTarget, Time.deltaTime * 1.2f );
				RB.MovePosition( movePos );
				RB.MoveRotation( Rotation );
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		EnableThrusters( SkullShipJetState.On );

		FlightPos = RB.position;
		Velocity = RunnerStage.CameraVelocity;
		float speed = RunnerStage.CamSpeed;
		rotTarget = Quaternion.LookRotation( PersonalRight );
		Quaternion rotVel = new Quaternion();

		bool introFinished = false;
		while( !introFinished )
		{
			if( Stage.CanUpdate )
			{
				// Speed starts at the camera speed and reaches 15 at 7 per second while the nose
				// turns to PersonalRight with a 0.7 s smoothing time.
				speed = Mathf.MoveTowards( speed, 15, Time.deltaTime * 7 );
				Rotation = QuaternionUtil.SmoothDamp( Rotation, rotTarget, ref rotVel, 0.7f );
				FlightPos = FlightPos + Rotation * Vector3.forward * speed * Time.deltaTime;

				RB.MovePosition( FlightPos );
				RB.MoveRotation( Rotation );

				UpdateAxisPosition( PersonalRight, PersonalUp );

				if( AxisPosition.x > 13 )
				{
					introFinished = true;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		// Interpolation is off during the teleport so the rigidbody does not smear between the old
		// and new pose, and it is turned back on afterwards.
		RB.interpolation = RigidbodyInterpolation.None;

		// The ship reappears 21 units out on its side and MoveTo then brings it in to 14; with
		// side 1 that is x from 21 to 14 over 1.85 s.
		Position = Vector3.right * ( TargetScreenSide * 21 );
		UpdatePosition3D();

		transform.position = FlightPos;
		transform.rotation = Rotation;

		RB.interpolation = RigidbodyInterpolation.Interpolate;

		RunnerStage.Player.RemoveFacingTarget();
		RunnerStage.Player.AutoTurn( TargetScreenSide );
		RunnerStage.PlayerControl.SetPlayerControl( true );

		if( IsAlive )
		{
			AddBossBar( BossType.DragonShip );
			RunnerStage.ActivateXylasRage( true );
		}
		// The intro damage reduction ends here.
		HitColliders[0].DamageMultiplier = 1;


		SetJawToOpen( false );

		// The ship turns to face the opposite side, towards the centre and the player.
		TurnModule.ForceTurn( -TargetScreenSide );
		MoveTo( Position, Vector3.right * ( DefaultPosX * TargetScreenSide ), 1.85f, EaseType.EaseOutSine, ReachedAIStartPoint );

		SetCameraToBiteAttackView();
		StartCoroutine( RoutineCamera() );
		StartCoroutine( RoutineMovement() );
		StartCoroutine( RoutineUpdateYaw() );
	}
	private IEnumerator RoutinePrepareForAutoMovement()
	{
		// Waits 1.5 s after the thrusters fire before the battle manager starts its auto movement.
		yield return new WaitForSeconds( 1.5f );

		BattleManager.StartPreDragonSkullAutoMovement();
	}

	//-----------------------------------------------------------------------------------------------------------------

	private void RunNextActivity()
	{
		// BiteDive repeats until PhaseCurrent is above 0, after which bite dives and sword spins
		// alternate. Intro and RapidFire have no case, so nothing follows them.
		switch( ActivityStatus )
		{
		case SkullShipActivityType.BiteDive:
			if( PhaseCurrent > 0 )
			{
				SetActivity( SkullShipActivityType.HomingSwordSpin );
			}
			else
			{
				SetActivity( SkullShipActivityType.BiteDive );
			}
			break;
		case SkullShipActivityType.HomingSwordSpin:
			SetActivity( SkullShipActivityType.BiteDive );
			break;
		}
	}

	private void SetActivity( SkullShipActivityType activityType )
	{
		// Status is stored before the routine starts, so the HP setter sees the new activity at
		// once.
		ActivityStatus = activityType;
		switch( activityType )
		{
		case SkullShipActivityType.RapidFire:
			StartCoroutine( RoutineRapidFire() );
			break;
		case SkullShipActivityType.BiteDive:
			StartCoroutine( RoutineBiteDive() );
			break;
		case SkullShipActivityType.HomingSwordSpin:
			StartCoroutine( RoutineHomingSwordSpin() );
			break;
		}
	}

	private void UpdatePosition3D()
	{
		// Maps the 2D Position onto the route plane; Position.z is ignored. Example: (14, 2) gives
		// the route point plus 14 times RightDir plus 2 times UpDir.
		FlightPos = MainRouteData.Position + MainRouteData.RightDir * Position.x + MainRouteData.UpDir * Position.y;
	}

	private void ReachedAIStartPoint()
	{
		BattleManager.SetMoodToSpace();
		// The first call to leave Intro, so from here HP may reach 0.
		SetActivity( SkullShipActivityType.BiteDive );
	}

	//-----------------------------------------------------------------------------------------------------------------

	private IEnumerator RoutineRapidFire()
	{
		// shotTimer starts at -0.2, so the first volley comes after 0.45 s and then every 0.25 s;
		// within 2.2 s that is about eight volleys. Each volley fires one shot per side turret,
		// with the first flagged as the central cannon, plus one plasma shot from Turret. Only
		// Hard difficulty starts this, alongside the sword spin, and it never calls
		// RunNextActivity.
		float shotInterval = 0.25f;
		float shotTimer = shotInterval - 0.45f;
		float shotSpeed = 15;

		float overallTimer = 0;
		float overallDuration = 2.2f;

		while( IsAlive && overallTimer < overallDuration )
		{
			if( Stage.CanUpdate )
			{
				overallTimer += Time.deltaTime;
				shotTimer += Time.deltaTime;
				if( shotTimer >= shotInterval )
				{
					// The timer resets to 0 rather than subtracting the interval, so leftover time
					// is dropped and the real rate depends on the frame rate.
					shotTimer = 0;

					bool isCentralCannon = true;

					foreach( Transform sideTurret in SideTurretArray )
					{
						Projectile projectile = RapidFirePool.PullProjectile();
						if( projectile != null )
						{
							projectile.SetupIgnoreCollisions( IgnoreColliderArray );
							projectile.Fire( sideTurret.transform.position, sideTurret.transform.forward, MainRouteForward, sideTurret, AttackerType.Enemy, shotSpeed, isCentralCannon, 1 );
						}
						isCentralCannon = false;
					}

					RunnerStage.FirePooledProjectile( PooledProjectileType.PurplePlasmaShot, TurretPoint, TurretDir, MainRouteForward, Turret, AttackerType.Enemy, shotSpeed, false, IgnoreColliderArray );
				}
			}
			yield return null;
		}
	}

	private IEnumerator RoutineHomingSwordSpin()
	{
		float overallTimer = 0;
		float shotInterval = 0;
		// Set while shotInterval is still 0, so the first sword volley comes one full interval
		// after state 1 begins.
		float shotTimer = shotInterval;
		switch( DifficultyLevel )
		{
		case DifficultyType.Easy:
			shotInterval = 0.325f;
			break;
		case DifficultyType.Normal:
			shotInterval = 0.225f;
			break;
		case DifficultyType.Hard:
			shotInterval = 0.2f;
			StartCoroutine( RoutineRapidFire() );
			break;
		}

		int state = 0;
		int fullRotations = 2;
		float spinDuration = 2.3f;
		// Two full turns, 720 degrees signed by TargetScreenSide, over 2.3 s. Sword firing stops
		// 0.5 s before the spin ends, at 1.8 s.
		Spin( fullRotations * 360 * TargetScreenSide, spinDuration, EaseType.EaseInOutSine );

		float stopFiringTime = spinDuration - 0.5f;

		bool fireBeam = false;
		if( PhaseCurrent == 2 )
		{
			fireBeam = true;
		}
		LaserBeam laserSight = null;
		bool hasStartedBeamChargeUp = false;

		while( state < 10 && IsAlive )
		{
			if( Stage.CanUpdate )
			{
				// The height eases back to the route line while spinning.
				float shipHeight = Position.y;
				float heightTarget = 0;
				shipHeight = Mathf.SmoothDamp( shipHeight, heightTarget, ref ShiftVelYRef, 0.8f );
				Position = new Vector3( Position.x, shipHeight, Position.z );

				overallTimer += Time.deltaTime;
				switch( state )
				{
				// States: 0 waits 0.5 s and plays the launch sound. State 1 fires sword volleys
				// until 1.8 s; in phase 2 it also opens the jaw, starts a laser sight and charges
				// up at 1.3 s. State 2 fires the mouth beam after 0.5 s. State 3 stops it after
				// 1.15 s. State 4 closes the jaw slowly after 0.4 s. State 5 ends after 0.2 s.
				// Without the beam, state 1 jumps straight to 10.
				case 0:
					if( overallTimer >= 0.5f )
					{
						SoundPlayer.PlaySound( LaunchSwordsSound );
						state++;
					}
					break;
				case 1:
					shotTimer += Time.deltaTime;
					if( shotTimer >= shotInterval )
					{
						if( IsAlive )
						{
							foreach( Transform turretTrans in HomingSwordTurretArray )
							{
								Projectile swordProj = HomingSwordPool.PullProjectile();
								if( swordProj != null )
								{
									ProjectileList.Add( swordProj );
									swordProj.Fire( turretTrans.transform.position, turretTrans.transform.forward, MainRouteForward, turretTrans, AttackerType.Enemy, 0, false, 1 );
									// Tracked so the swords can be cleared on death; the callback
									// takes each one out of the list when it unregisters.
									swordProj.EntityUnregisteredFunction = ProjectileDestroyed;
								}
							}
						}

						shotTimer = 0;
					}

					if( fireBeam )
					{
						if( ( hasStartedBeamChargeUp == false) && ( overallTimer >= 1.3f ) )
						{
							hasStartedBeamChargeUp = true;

							OpenJaw( new JawOpenData( true, false ) );
							laserSight = RunnerStage.FirePooledLaserBeam( PooledProjectileType.LaserSight, Turret, 0, false, false, 0, IgnoreColliderList );

							MouthChargeUp.Play();
						}
					}

					if( overallTimer >= stopFiringTime )
					{
						if( fireBeam == false )
						{
							state = 10;
						}
						else
						{
							overallTimer = 0;
							state++;
						}
					}
					break;
				case 2:
					if( overallTimer >= 0.5f )
					{
						MouthChargeUp.Stop();
						if( laserSight != null )
						{
							laserSight.Stop();
						}
						MouthBeam.Fire( Turret, 1, true, false, 0, IgnoreColliderList );

						overallTimer = 0;
						state++;
					}
					break;
				case 3:
					if( overallTimer >= 1.15f )
					{
						MouthBeam.Stop();

						overallTimer = 0;
						state++;
					}
					break;
				case 4:
					if( overallTimer >= 0.4f )
					{
						OpenJaw( new JawOpenData( false, true ) );
						overallTimer = 0;
						state++;
					}
					break;
				case 5:
					if( overallTimer >= 0.2f )
					{
						overallTimer = 0;
						state = 10;
					}
					break;
				}
			}
			yield return null;
		}

		// Runs even if the ship died mid-spin, so a sight, beam or charge-up left running is
		// stopped.
		if( laserSight != null )
		{
			laserSight.Stop();
		}
		MouthBeam.Stop();
		MouthChargeUp.Stop();

		if( IsAlive )
		{
			RunNextActivity();
		}
	}

	//-----------------------------------------------------------------------------------------------------------------

	private IEnumerator RoutineBiteDive()
	{
		// speed is measured along the facing direction, so -13 backs the ship away before the
		// lunge. facingDir is read once, so one dive keeps a single facing throughout.
		int state = 0;
		float speed = 0;
		float speedTarget = -13;
		Vector3 dir = Vector3.right * ( -TargetScreenSide );
		float angleLimit = CamRotOffsetTargetX_RapidFire;
		float angleVelRef = 0;
		float angleRotTime = 0.4f;

		float finishHardLimitX = 5;

		float angleToTarget = 0;
		float timer = 0;
		float chasePlayerAcc = 23;
		float chasePlayerSpeedTarget = 19;
		bool targetIsPlayer = true;
		Vector2 endTargetPosition = Vector2.zero;

		float speedSlowDownDistance = 5;
		// Within 5 units of the end target, speed becomes 19 times the distance over 5; at 2.5
		// units away that is 9.5.
		float speedSlowDownDistanceMultiplier = 1 / speedSlowDownDistance;

		int facingDir = FacingDir;

		ClashCount = 0;
		float heightLimit = 5;

		float knockbackDuration = 2.2f;

		while( IsAlive && ( state < 13 ) )
		{
			if( Stage.CanUpdate )
			{
				// Only the chase and return states aim: the nose points at the player or the end
				// target, clamped to ±35 degrees of the facing direction.
				if( ( state == 1 ) || ( state == 3 ) || ( state == 11 ) )
				{
					Vector2 lookDir = Vector2.zero;
					if( targetIsPlayer )
					{
						Vector3 playerPos = PlayerPosition2D;
						Vector2 dirToTarget = Calculations.GetDirBetween2Vectors( Position, playerPos );
						lookDir = EnemyControl.DirWithAngleLimit( dirToTarget, facingDir, angleLimit, -angleLimit );
					}
					else
					{
						Vector2 dirToTarget = Calculations.GetDirBetween2Vectors( Position, endTargetPosition );
						lookDir = EnemyControl.DirWithAngleLimit( dirToTarget, facingDir, angleLimit, -angleLimit );
					}
					if( facingDir == 1 )
					{
						angleToTarget = 90 - Calculations.GetAngle( lookDir );
					}
					else
					{
						angleToTarget = Calculations.GetAngle( lookDir ) + 90;
					}
				}

				switch( state )
				{
				// Backs off at up to 14 per second squared (about 0.93 s to reach -13) while
				// levelling out, then opens the jaw, roars and lunges.
				case 0:
					float shipHeight = Position.y;
					float heightTarget = 0;
					shipHeight = Mathf.SmoothDamp( shipHeight, heightTarget, ref ShiftVelYRef, 0.5f );
					Position = new Vector3( Position.x, shipHeight, Position.z );

					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * DefaultPosX );
					if( Mathf.Approximately( speed, speedTarget ) )
					{
						ShiftVelYRef = 0;
						OpenJaw( new JawOpenData( true, false ) );

						SoundPlayer.PlaySound( RoarArray[ 0 ] );
						EnableThrusters( SkullShipJetState.Full );
						speedTarget = chasePlayerSpeedTarget;
						state++;
					}
					break;
				case 1:
					// Once the ship has passed the player, it stops pitching towards them.
					if( ( ( facingDir == 1 ) && ( Position.x > PlayerPosition2D.x ) ) || ( ( facingDir == -1 ) && ( Position.x < PlayerPosition2D.x ) ) )
					{
						angleToTarget = 0;
					}

					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * chasePlayerAcc );
					// Bites on reaching the player or on crossing x = -5 (facing right) or x = 5
					// (facing left). If AttackBite returns false because a bite is still running,
					// it retries next step.
					if( ( ( facingDir == 1 ) && ( Position.x >= -finishHardLimitX ) ) || ( ( facingDir == -1 ) && ( Position.x <= finishHardLimitX ) ) || InBiteRange( facingDir ) )
					{
						if( AttackBite( true ) )
						{
							EnableThrusters( SkullShipJetState.On );
							state++;
						}
					}
					break;
				case 2:
					// With no clash, the ship brakes to a stop, waits 1.3 s and then boosts
					// across. A clash at any point in that wait sends it back 10 units per second
					// into the re-bite loop.
					if( ClashCount == 0 )
					{
						speed = Mathf.MoveTowards( speed, 0, Time.deltaTime * 35 );
						timer += Time.deltaTime;
						if( timer >= 1.3f )
						{
							EnableThrusters( SkullShipJetState.Full );
							speedTarget = chasePlayerSpeedTarget;

							EnableBoost( true );
							state = 10;
						}
					}
					else
					{
						EnableThrusters( SkullShipJetState.On );

						state = 3;
						speed = -10;
						speedTarget = chasePlayerSpeedTarget;
					}

					break;
				// States 3 to 5 are the re-bite loop: wait until the previous bite is fully Off,
				// reopen the jaw, bite again once the jaw is fully open and the player is in
				// range, then wait for a clash.
				case 3:
				case 4:
				case 5:
					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * chasePlayerAcc );

					if( ( ( facingDir == 1 ) && ( Position.x > PlayerPosition2D.x ) ) || ( ( facingDir == -1 ) && ( Position.x < PlayerPosition2D.x ) ) )
					{
						angleToTarget = 0;
					}

					switch( state )
					{
					case 3:
						if( BiteState == BiteStateType.Off )
						{
							EnableThrusters( SkullShipJetState.Full );
							OpenJaw( new JawOpenData( true, false ) );
							state++;
						}
						break;
					case 4:
						if( Mathf.Approximately( JawAngleTime, 1 ) && InBiteRange( facingDir ) )
						{
							if( AttackBite( false ) )
							{
								state++;
							}
						}
						break;
					case 5:
						if( IsClashing )
						{
							// Each clash below three repeats the loop with a back-off. The third
							// clash, or any critical clash, knocks the ship back with a spin and
							// counter-swerve lasting 2.2 s.
							if( ClashCount < 3 )
							{
								EnableThrusters( SkullShipJetState.On );

								state = 3;
								speed = -10;
								speedTarget = chasePlayerSpeedTarget;
							}
							else
							{
								EnableThrusters( SkullShipJetState.Off );

								angleToTarget = 0;
								Spin( 360 * TargetScreenSide, knockbackDuration, EaseType.EaseOutSine );
								Swerve( 360 * -TargetScreenSide, knockbackDuration, EaseType.EaseOutSine );

								RunnerStage.CreatePooledPTFX( PooledPTFXType.ExplosionLarge, CentralPoint, Turret.transform.rotation );
								KnockbackPTFX.Go( RunnerStage );
								SoundPlayer.PlaySound( RoarArray[ 2 ] );
								MeshFX.DamageFlash( 4 );
								RunnerStage.CreateFlashFade( FaderColour.White, 0.2f, 0.2f );
								timer = 0;

								state = 6;

								speed = -10;
								speedTarget = 0;
							}
						}
						break;
					}

					// If the player lets the bite through and the ship reaches x = 5 (facing
					// right) or -5 (facing left), it flies on to the other side.
					if( !IsClashing )
					{
						if( ( ( facingDir == 1 ) && ( Position.x >= finishHardLimitX ) ) || ( ( facingDir == -1 ) && ( Position.x <= -finishHardLimitX ) ) )
						{
							speedTarget = chasePlayerSpeedTarget;
							state = 10;
						}
					}
					break;
				case 6:
				case 7:
					timer += Time.deltaTime;

					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * 5 );

					// Knockback: the jaw reopens after 1 s, and at 1.8 s the ship closes it slowly
					// and boosts away.
					if( ( state == 6 ) && ( timer > 1 ) )
					{
						OpenJaw( new JawOpenData( true, false ) );
						state = 7;
					}

					if( ( state == 7 ) && ( timer >= knockbackDuration - 0.4f ) )
					{
						timer = 0;
						EnableThrusters( SkullShipJetState.Full );
						OpenJaw( new JawOpenData( false, true ) );

						speedTarget = chasePlayerSpeedTarget;

						EnableBoost( true );
						state = 10;
					}

					break;
				case 8:
					timer += Time.deltaTime;

					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * chasePlayerAcc );
					break;
				// Flies flat until it passes x = 1 (facing right) or -1 (facing left). It then
				// takes the opposite side as its new rest point, at x = 14 on that side, turns the
				// player and resets the camera for that side.
				case 10:
					angleToTarget = 0;
					speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * chasePlayerAcc );

					if( ( ( facingDir == -1 ) && ( Position.x < -1f ) ) || ( ( facingDir == 1 ) && ( Position.x > 1f ) ) )
					{
						TargetScreenSide *= -1;
						targetIsPlayer = false;
						endTargetPosition = new Vector2( DefaultPosX * TargetScreenSide, 0 );

						RunnerStage.Player.AutoTurn( TargetScreenSide );
						OpenJaw( new JawOpenData( false, true ) );
						EnableBoost( false );

						SetCameraToBiteAttackView();

						state++;
					}
					break;
				// State 11 flies towards the rest point. Within 5 units, it turns back to face the
				// centre and enters state 12. State 12 keeps slowing it for 1 s, and state 13 then
				// ends the loop.
				case 11:
				case 12:
					float distToTargetX = Mathf.Abs( Position.x - endTargetPosition.x );
					if( state == 11 )
					{
						speed = Mathf.MoveTowards( speed, speedTarget, Time.deltaTime * chasePlayerAcc );
					}
					if( distToTargetX < speedSlowDownDistance )
					{
						if( state == 11 )
						{
							TurnModule.Turn( -TargetScreenSide, 1.3f, 0, false ); //Delay to look better
							EnableThrusters( SkullShipJetState.On );
							angleToTarget = 0;

							state = 12;
							timer = 0;
						}
						else
						{
							timer += Time.deltaTime;
							if( timer >= 1f )
							{
								state++;
							}
						}

						float speedMultiplier = distToTargetX * speedSlowDownDistanceMultiplier;
						speed = chasePlayerSpeedTarget * speedMultiplier;
					}
					break;
				}

				PitchAngle = Mathf.SmoothDamp( PitchAngle, angleToTarget, ref angleVelRef, angleRotTime );

				// Rotates the facing unit vector by the signed pitch about Z. With facing -1 and
				// pitch 0 the direction is (-1, 0, 0), so a speed of -13 moves the ship +13 per
				// second in x.
				dir = Quaternion.AngleAxis( PitchAngle * facingDir, Vector3.forward ) * ( Vector3.right * facingDir );
				Position = Position + dir * speed * Time.deltaTime;

				// Height is clamped to ±5 after every move.
				if( Position.y > heightLimit )
				{
					Position = new Vector3( Position.x, heightLimit, Position.z );
				}
				else if( Position.y < -heightLimit )
				{
					Position = new Vector3( Position.x, -heightLimit, Position.z );
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		if( IsAlive )
		{
			RunNextActivity();
		}
	}

	private bool InBiteRange( int facingDir )
	{
		// True when the player is up to 5 units ahead in x and less than 2 apart in y. Example,
		// facing right: ship x = -1 and player x = 3 gives a range of -2 to 3, so the ship is in
		// range.
		float xRange = 5;
		float yRange = 2;
		float yDiff = Mathf.Abs( Position.y - PlayerPosition2D.y );
		return ( ( facingDir == 1 ) && ( Position.x >= ( PlayerPosition2D.x - xRange ) ) && ( Position.x < PlayerPosition2D.x ) && ( yDiff < yRange ) ) ||
			( ( facingDir == -1 ) && ( Position.x <= PlayerPosition2D.x + xRange ) && ( Position.x > PlayerPosition2D.x ) && ( yDiff < yRange ) );
	}

	private bool AttackBite( bool isBiteWithMissiles )
	{
		// Only one bite runs at a time; BiteState stays non-Off until RoutineBiteFinishDelay
		// resets it.
		if( BiteState == BiteStateType.Off )
		{
			BiteState = BiteStateType.Biting;
			JawMeleeWeapon.IsClashing = false;
			IsClashing = false;
			BiteClasher.StartSphereCollision();

			StartCoroutine( RoutineBite() );
			Function afterFinishFunction = null;
			if( isBiteWithMissiles )
			{
				afterFinishFunction = SnapJawMissiles;
			}
			// The fast close fires SnapJawShut when the jaw meets. After the 0.13 s finish delay,
			// missiles follow only if the bite was not clashed.
			OpenJaw( new JawOpenData( false, false, SnapJawShut, afterFinishFunction ) );
			return true;
		}
		return false;
	}

	private IEnumerator RoutineBite()
	{
		BiteCollider.gameObject.layer = Constants.Layers.EnemyAttack;
		while( IsAlive && ( BiteState == BiteStateType.Biting ) )
		{
			if( Stage.CanUpdate )
			{
				// The bite only deals damage while the player is not swinging and no clash is
				// under way. Otherwise its collider is moved to the Default layer.
				if( RunnerStage.Player.WeaponManager.MeleeWeapon.IsSwinging || IsClashing )
				{
					BiteCollider.gameObject.layer = Constants.Layers.Default;
				}
				else
				{
					BiteCollider.gameObject.layer = Constants.Layers.EnemyAttack;
				}
			}
			yield return null;
		}
		// The loop ends once the jaw close sets BiteFinishing, so the bite stops dealing damage at
		// that moment.
		BiteCollider.gameObject.layer = Constants.Layers.Default;
	}

	private void SnapJawShut()
	{
		JawCrunchPTFX.Go( RunnerStage );
	}

	private void SnapJawMissiles()
	{
		foreach( Transform biteTurretTrans in BiteTurretArray )
		{
			Projectile missile = BattleManager.HomingShotPool.PullProjectile();
			if( missile != null )
			{
				missile.Fire( biteTurretTrans.transform.position, biteTurretTrans.transform.forward, MainRouteForward, biteTurretTrans.transform, AttackerType.Enemy, 0, true, 1 );
			}
		}
	}

	public override void ReceivedClash( Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength )
	{
		base.ReceivedClash( clashPoint, isCritical, opponentFacingDir, clashStrength );
		IsClashing = true;
		// BiteDive's state 5 reads the count: below 3 it re-bites, from 3 up it takes the
		// knockback.
		ClashCount++;
		if( isCritical )
		{
			ClashCount = 10;
		}
	}

	public override MeleeWeapon GetMeleeWeaponForSwordLock
	{
		get
		{
			return JawMeleeWeapon;
		}
	}

	private IEnumerator RoutineDiveFire()
	{
		int shotTotal = 3;
		float shotInterval = 0.3f;
		// timer starts at -0.3, so the first of the three shots comes after 0.6 s and the rest
		// every 0.3 s. Position and direction are flattened onto the route plane, with the spawn
		// point set 0.4 units ahead.
		float timer = shotInterval - 0.6f;
		float sideShotSpeed = 17;

		while( IsAlive && ( shotTotal > 0 ) )
		{
			if( Stage.CanUpdate )
			{
				timer += Time.deltaTime;
				if( timer >= shotInterval )
				{
					timer = 0;

					Vector3 shotDir = RunnerStage.GetFlattenedZDir( transform.forward, MainRouteForward );
					Vector3 shotPos = RunnerStage.GetFlattenedZPosition( CentralPoint, MainRouteForward );
					Projectile projectile = BattleManager.HomingShotPool.PullProjectile();
					if( projectile != null )
					{
						projectile.Fire( shotPos + shotDir * 0.4f, shotDir, MainRouteForward, Turret, AttackerType.Enemy, sideShotSpeed, false, 1 );

						// Only projectiles still alive after Fire are tracked, so an already-gone
						// projectile is never added to ProjectileList.
						if( projectile && projectile.IsAlive )
						{
							projectile.EntityUnregisteredFunction = ProjectileDestroyed;
							ProjectileList.Add( projectile );
						}
					}

					shotTotal--;
				}
			}
			yield return null;
		}
	}

	public override void TurnModuleUpdate( float turnAngle )
	{
		// Converts the turn module's angle into the swivel angle that SwivelMultiplier and
		// RoutineMovement read; a turnAngle of 90 gives 0.
		SwivelAngle = -( turnAngle - 90 );
	}

	private void MoveTo( Vector3 startPos, Vector3 targetPos, float duration, EaseType easeType, Function reachedDestinationFunction )
	{
		StartCoroutine( RoutineMoveTo( startPos, targetPos, duration, easeType, reachedDestinationFunction ) );
	}
	/// <summary>
	/// Normalised time advances by deltaTime over duration and is eased before the lerp. The
	/// callback runs once, after the target is reached.
	/// </summary>
	private IEnumerator RoutineMoveTo( Vector3 startPos, Vector3 targetPos, float duration, EaseType easeType, Function reachedDestinationFunction )
	{
		float timer = 0;
		while( timer < 1 )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1, Time.deltaTime / duration );
				float moveTime = Calculations.GetEaseValue( timer, easeType );
				Position = Vector3.Lerp( startPos, targetPos, moveTime );
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		if( reachedDestinationFunction != null )
		{
			reachedDestinationFunction();
		}
	}

	private IEnumerator RoutineMovement()
	{
		while( EnemyControl.IsActive )
		{
			if( Stage.CanUpdate )
			{
				UpdatePosition3D();
				RB.MovePosition( FlightPos );

				// Yaw comes from the swivel angle plus any swerve offset. The roll about the route
				// forward axis combines pitch and jaw tilt, with the sign set by facing, plus the
				// frame's RouteAngleY. Example: multiplier 1, pitch 20 and a fully open jaw give
				// -33.5 plus RouteAngleY.
				Quaternion swivelRot = Quaternion.AngleAxis( -90, MainRouteUp ) * Quaternion.AngleAxis( 270 - SwivelAngle + SwivelOffset, Vector3.up );
				Rotation = Quaternion.AngleAxis( ( -PitchAngle + JawPitchAngleExtra ) * SwivelMultiplier + RouteAngleY, MainRouteForward ) * swivelRot;

				RB.MoveRotation( Rotation );

				// The turret gets the frame roll and swivel but not the pitch or jaw tilt.
				Turret.transform.rotation = Quaternion.AngleAxis( RouteAngleY, MainRouteForward ) * swivelRot;
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private IEnumerator RoutineUpdateYaw()
	{
		float angle360 = 360;
		float yawSpeed = 0;
		Vector3 eulerAngles = new Vector3( 0, -90, -90 );
		while( true )
		{
			if( Stage.CanUpdate )
			{
				// YawType defaults to TargetYaw, so YawAngle eases towards YawAngleTarget with a 1
				// s smoothing time. Spinning accelerates at 50 degrees per second squared and
				// wraps into 0..360.
				switch( YawType )
				{
					case YawTypeEnum.TargetYaw:
						YawAngle = Mathf.SmoothDampAngle( YawAngle, YawAngleTarget, ref yawSpeed, 1 );
						break;
					case YawTypeEnum.Spinning:
						yawSpeed = Mathf.MoveTowards( yawSpeed, YawSpeedTarget, 50 * Time.deltaTime );
						YawAngle += yawSpeed * Time.deltaTime;
						if( YawAngle >= angle360 )
						{
							YawAngle -= angle360;
						}
						else if( YawAngle < 0 )
						{
							YawAngle += angle360;
						}
						break;
				}
				eulerAngles.x = YawAngle;
			}
			yield return null;
		}
	}

	private void Spin( float anglesToSpin, float duration, EaseType easeType )
	{
		StartCoroutine( RoutineSpin( anglesToSpin, duration, easeType ) );
	}
	/// <summary>
	/// Lerps YawAngle from its starting value by the full spin amount along the ease curve and
	/// writes it straight to the swivel each frame. Afterwards it wraps into 0..360, so 0 plus 720
	/// ends at 0. A deactivated ship gets its swivel reset to 0.
	/// </summary>
	private IEnumerator RoutineSpin( float anglesToSpin, float duration, EaseType easeType )
	{
		float timer = 0;

		float yawAngleStart = YawAngle;
		float yawAngleEnd = YawAngle + anglesToSpin;

		while( ( timer < 1 ) && EnemyControl.IsActive )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1, Time.deltaTime / duration );
				float rotTime = Calculations.GetEaseValue( timer, easeType );

				YawAngle = Mathf.Lerp( yawAngleStart, yawAngleEnd, rotTime );
				SwivelTrans.localEulerAngles = new Vector3( YawAngle, -90, -90 );
			}
			yield return null;
		}

		float angle360 = 360;

		while( YawAngle >= angle360 )
		{
			YawAngle -= angle360;
		}
		while( YawAngle < 0 )
		{
			YawAngle += angle360;
		}

		if( EnemyControl.IsActive )
		{
			SwivelTrans.localEulerAngles = new Vector3( YawAngle, -90, -90 );
		}
		else
		{
			SwivelTrans.localEulerAngles = new Vector3( 0, -90, -90 );
		}
	}

	private void Swerve( float anglesToSwerve, float duration, EaseType easeType )
	{
		StartCoroutine( RoutineSwerve( anglesToSwerve, duration, easeType ) );
	}
	/// <summary>
	/// Same timing as RoutineSpin, but it drives SwivelOffset, which RoutineMovement adds to the
	/// yaw. A -360 swerve from 0 wraps back to 0.
	/// </summary>
	private IEnumerator RoutineSwerve( float anglesToSwerve, float duration, EaseType easeType )
	{
		float timer = 0;

		float angleStart = SwivelOffset;
		float angleEnd = SwivelOffset + anglesToSwerve;

		while( ( timer < 1 ) && EnemyControl.IsActive )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1, Time.deltaTime / duration );
				float rotTime = Calculations.GetEaseValue( timer, easeType );
				SwivelOffset = Mathf.Lerp( angleStart, angleEnd, rotTime );
			}
			yield return null;
		}

		float angle360 = 360;

		while( SwivelOffset >= angle360 )
		{
			SwivelOffset -= angle360;
		}
		while( SwivelOffset < 0 )
		{
			SwivelOffset += angle360;
		}
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	public override void SetPosition3D( Vector3 pos )
	{
		base.SetPosition3D( pos );
		// Keeps FlightPos in step so the next movement step does not pull the ship back to its old
		// point.
		FlightPos = pos;
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	private struct JawOpenData
	{
		/// <summary>
		/// Open chooses the target. SlowBite changes only the closing speed. FinishFunction runs
		/// when the animation completes, and AfterFinishFunction runs only after a close, once the
		/// bite finish delay ends.
		/// </summary>
		public bool Open;
		public bool SlowBite;
		public Function FinishFunction;
		public Function AfterFinishFunction;
		public JawOpenData( bool open, bool slowBite, Function finishFunction = null, Function afterFinishFunction = null )
		{
			Open = open;
			SlowBite = slowBite;
			FinishFunction = finishFunction;
			AfterFinishFunction = afterFinishFunction;
		}
	}
	private void OpenJaw( JawOpenData jawOpenData )
	{
		// Stopping by name first means only one jaw animation runs at a time; an interrupted
		// animation runs neither of its callbacks.
		StopCoroutine( ROUTINE_OPEN_JAW );
		StartCoroutine( ROUTINE_OPEN_JAW, jawOpenData );
	}
	private void SetJawToOpen( bool open )
	{
		// An instant set with no animation or callbacks; it does not stop a running jaw coroutine.
		if( open )
		{
			JawAngleTime = 1;
		}
		else
		{
			JawAngleTime = 0;
		}
		UpdateJawOpenFromProgress( JawAngleTime );
	}
	private IEnumerator RoutineOpenJaw( JawOpenData jawOpenData )
	{
		// Opening takes 0.6 s eased; closing takes 0.17 s linear, or 0.6 s eased for a slow bite.
		// Durations cover the full 0..1 range, so a fast close from half open takes about 0.085 s.
		float targetTime = 1;
		EaseType easeType = EaseType.EaseInOutSine;
		float openDuration = 0.6f;

		if( jawOpenData.Open == false )
		{
			easeType = EaseType.Linear;
			targetTime = 0;
			openDuration = 0.17f;

			if( jawOpenData.SlowBite )
			{
				easeType = EaseType.EaseInOutSine;
				openDuration = 0.6f;
			}
		}

		// The exact comparison ends the loop because MoveTowards lands on the target exactly.
		// Easing is applied only to the pose, so JawAngleTime stays linear.
		while( ( JawAngleTime != targetTime ) && EnemyControl.IsActive )
		{
			if( Stage.CanUpdate )
			{
				JawAngleTime = Mathf.MoveTowards( JawAngleTime, targetTime, Time.deltaTime / openDuration );
				float jawAngleTime = Calculations.GetEaseValue( JawAngleTime, easeType );
				UpdateJawOpenFromProgress( jawAngleTime );
			}
			yield return null;
		}

		if( EnemyControl.IsActive )
		{
			if( jawOpenData.FinishFunction != null )
			{
				jawOpenData.FinishFunction();
			}

			// Any completed close enters BiteFinishing, including closes that are not bites, and
			// the delay routine then returns the state to Off.
			if( jawOpenData.Open == false )
			{
				BiteState = BiteStateType.BiteFinishing;
				StartCoroutine( RoutineBiteFinishDelay( jawOpenData.AfterFinishFunction ) );
			}
		}
	}

	private IEnumerator RoutineBiteFinishDelay( Function afterFinishFunction )
	{
		float timer = 0;
		float duration = 0.13f;
		// Waits 0.13 s, then fires the after-bite action only if no clash happened. It then
		// releases the clash sphere and flags so AttackBite can run again.
		while( ( timer < 1 ) && IsAlive )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1, Time.deltaTime / duration );
			}
			yield return null;
		}

		if( ( IsClashing == false ) && ( afterFinishFunction != null ) && IsAlive )
		{
			afterFinishFunction();
		}

		BiteClasher.Disable();
		JawMeleeWeapon.IsClashing = false;
		IsClashing = false;
		BiteState = BiteStateType.Off;
	}

	private enum BiteStateType
	{
		Off = 0,
		Biting,
		BiteFinishing
	}
	private void UpdateJawOpenFromProgress( float progress )
	{
		// Example: progress 0.5 gives a jaw Z angle of -127.5 and an extra pitch of -6.75.
		JawBone.localEulerAngles = new Vector3( 0, 0, Mathf.Lerp( JawCloseAngle, JawOpenAngle, progress ) );
		JawPitchAngleExtra = progress * -13.5f;
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	private void EnableBoost( bool com )
	{
		if( com )
		{
			// Boosting turns on the boost damage collider and plays one full 360-degree spin over
			// 1.9 s, always positive regardless of side. Switching off disarms the collider even
			// on a dead ship.
			if( IsAlive )
			{
				BoostDamageCollider.gameObject.layer = Constants.Layers.EnemyAttack;
				BoostPTFX.Go( RunnerStage );
				SoundPlayer.PlaySound( BoostSound );
				Spin( 360, 1.9f, EaseType.EaseInOutSine );
			}
		}
		else
		{
			BoostDamageCollider.gameObject.layer = Constants.Layers.Default;
			BoostPTFX.Stop( 0.2f );
		}
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	private IEnumerator RoutineCamera()
	{
		// Takes over the camera: each step it rebuilds the route around BattleCentre, rolled by
		// RouteAngleY. The route data is built from the previous step's eased values before they
		// are updated.
		RunnerStage.IsRunning = false;

		CamRouteTraveller camRouteTraveller = RunnerStage.MainRouteTraveller;

		float routeAngleSpeedY = 0;
		float routeAngleSpeedTargetY = -20;
		float angle360 = 360;

		Quaternion rotBase = MainRouteData.RotationRight;
		float distanceAlongRoute = RunnerStage.DistanceAlongRoute;
		float depth = 15;
		float fov = 40;

		float camRotOffsetX = 0;
		float camRotOffsetXVel = 0;

		float movementAreaForwardX = 0;
		float movementAreaForwardXVel = 0;
		float movementAreaBackwardX = 0;
		float movementAreaBackwardXVel = 0;
		Vector2 camViewOffset = Vector2.zero;
		Vector2 camViewOffsetVelRef = Vector2.zero;
		float[] backwardForwardPercent = new float[2];
		float[] backwardForwardPercentVelRef = new float[2];

		float changeTime = 0.65f;
		while( EnemyControl.IsActive )
		{
			if( Stage.CanUpdate )
			{
				Quaternion rotRouteY = rotBase * Quaternion.AngleAxis( RouteAngleY, Vector3.forward );
				camRouteTraveller.RouteData = new RouteData( BattleCentre, PersonalRight, rotRouteY, distanceAlongRoute );
				Quaternion mainRotation = rotRouteY * Quaternion.AngleAxis( -90, Vector3.up ) * Quaternion.AngleAxis( camRotOffsetX, Vector3.up );
				camRouteTraveller.CamRouteData = new CamRouteData( camViewOffset, camViewOffset, 0, rotRouteY, mainRotation, depth, fov, 0, 0, 0, 0, 0, 0, backwardForwardPercent[1], backwardForwardPercent[0], 0, 0, movementAreaForwardX, movementAreaBackwardX );

				// The frame roll speeds up to -20 degrees per second at 7 per second squared,
				// about 2.9 s, and is wrapped into 0..360.
				routeAngleSpeedY = Mathf.MoveTowards( routeAngleSpeedY, routeAngleSpeedTargetY, Time.deltaTime * 7 );
				RouteAngleY += routeAngleSpeedY * Time.deltaTime;
				if( RouteAngleY >= angle360 )
				{
					RouteAngleY -= angle360;
				}
				else if( RouteAngleY < 0 )
				{
					RouteAngleY += angle360;
				}

				camRotOffsetX = Mathf.SmoothDamp( camRotOffsetX, CamRotOffsetTargetX, ref camRotOffsetXVel, changeTime );

				camViewOffset = Vector2.SmoothDamp( camViewOffset, CamViewOffsetTarget, ref camViewOffsetVelRef, changeTime );

				for( int i = 0; i < backwardForwardPercent.Length; i++ )
				{
					backwardForwardPercent[i] = Mathf.SmoothDamp( backwardForwardPercent[i], RouteBackwardForwardPercentTarget[i], ref backwardForwardPercentVelRef[i], changeTime );
				}

				movementAreaForwardX = Mathf.SmoothDamp( movementAreaForwardX, MovementAreaForwardTargetX, ref movementAreaForwardXVel, changeTime );
				movementAreaBackwardX = Mathf.SmoothDamp( movementAreaBackwardX, MovementAreaBackwardTargetX, ref movementAreaBackwardXVel, changeTime );

				RunnerStage.UpdateScreen();
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private void SetCameraToBiteAttackView()
	{
		// With side 1: yaw offset 35, view offset (-1.5, 0), backward and forward targets -7.5 and
		// 8, forward area -2.5. Side -1 mirrors these and moves the -2.5 to the backward area.
		CamRotOffsetTargetX = CamRotOffsetTargetX_RapidFire * TargetScreenSide;
		CamViewOffsetTarget = new Vector2( -1.5f * TargetScreenSide, 0 );
		RouteBackwardForwardPercentTarget[0] = -7.5f * TargetScreenSide;
		RouteBackwardForwardPercentTarget[1] = 8 * TargetScreenSide;

		if( TargetScreenSide == 1 )
		{
			MovementAreaForwardTargetX = -2.5f;
			MovementAreaBackwardTargetX = 0;
		}
		else
		{
			MovementAreaForwardTargetX = 0;
			MovementAreaBackwardTargetX = -2.5f;
		}
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	private void EnableThrusters( SkullShipJetState jetState )
	{
		if( JetState != jetState )
		{
			// Off stops both trails. On swaps the big trail for the small one. Full swaps the
			// small trail for the big one and plays the ignition burst.
			switch( jetState )
			{
			case SkullShipJetState.Off:
				BigThrusterPTFX.Stop( 0.2f );
				ThrusterPTFX.Stop( 0.2f );
				break;
			case SkullShipJetState.On:
				BigThrusterPTFX.Stop( 0.2f );
				ThrusterPTFX.Go( RunnerStage );
				break;
			case SkullShipJetState.Full:
				ThrusterPTFX.Stop( 0.2f );
				BigThrusterPTFX.Go( RunnerStage );
				BigThrusterOnPTFX.Go( RunnerStage );
				break;
			}
			JetState = jetState;
		}
	}

	//-----------------------------------------------------------------------------------------------------------------



	private enum SkullShipActivityType
	{
		Intro = 0,
		RapidFire,
		BiteDive,
		HomingSwordSpin
	}
	private enum SkullShipJetState
	{
		Off = 0,
		On,
		Full
	}
	private enum YawTypeEnum
	{
		TargetYaw = 0,
		Spinning
	}

	private void ProjectileDestroyed( Entity projectile )
	{
		// The Contains check means a repeated or unknown callback does nothing.
		if( ProjectileList.Contains( projectile ) )
		{
			ProjectileList.Remove( projectile );
		}
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	protected override void RunDeathAction( DamageData damageData )
	{
		base.RunDeathAction( damageData );

		EnableBoost( false );
		EnableThrusters( SkullShipJetState.Off );

		PreExplodePTFX.Go( RunnerStage );

		// The loop ends only if RemoveInstantly leads to ProjectileDestroyed taking element 0 out
		// of the list; every tracked projectile had that callback set when it was added.
		while( ProjectileList.Count > 0 )
		{
			ProjectileList[0].RemoveInstantly();
		}

		StartCoroutine( RoutineDeath() );
	}

	private IEnumerator RoutineDeath()
	{
		// After 1.45 s the defeat sequence runs, but only if the player is still alive.
		yield return new WaitForSeconds( 1.45f );

		if( RunnerStage.Player.IsAlive )
		{
			RunnerStage.ActivateXylasRage( false );
			BattleManager.RunVrollDefeatSequence();
		}
	}

	// - - - - - - - - - - - - - - - - - - - - - - - - -

	public void SetupForExplosion( int i )
	{
		// Called in two steps. Step 0 deactivates control, which ends every coroutine that loops
		// on EnemyControl.IsActive. Step 1 stops the jaw, shuts it and, with interpolation off so
		// the move is immediate, places the ship at the battle centre facing against the route's
		// right.
		switch( i )
		{
			case 0:
				EnemyControl.Activate( false, SpawnType.Instant );
				EnableThrusters( SkullShipJetState.Off );
				break;
			case 1:
				StopCoroutine( ROUTINE_OPEN_JAW );
				JawBone.localEulerAngles = new Vector3( 0, 0, JawCloseAngle );
				RB.interpolation = RigidbodyInterpolation.None;
				transform.position = BattleCentre;
				transform.rotation = Quaternion.LookRotation( -MainRouteRight );
				break;
		}
	}

	public void FlashBeforeExplode()
	{
		MeshFX.DamageFlash( 0 );
	}

	public override void Explode()
	{
		// The damage flash started by FlashBeforeExplode is stopped before the explosion plays,
		// and the ship is hidden only after the exploding parts are spawned at its centre.
		MeshFX.StopDamageFlash();
		ExplosionPTFX.Play();

		base.Explode();

		PreExplodePTFX.Stop( 0.2f );
		RunnerStage.DramaticSlowDown( 0.85f );
		RunnerStage.CreateStandardBloomExplosion();
		ExplodingPartManager.Explode( RunnerStage, CentralPoint, default( DamageData ) );
		IsVisible = false;
	}
}
