/*
 * Runs a flying boss mech whose movement is a set of coroutines chosen through SetMovementType.
 * Each movement loop runs only while MovementType still holds its own value. It steps a 2D
 * AxisPosition measured along PersonalRight and PersonalUp, and rebuilds the world FlightPos from
 * it plus ZOffsetV3. It then adds circular-motion wobble to Position3D and moves the rigidbody
 * every fixed step. Appear has to run before any loop that calls UpdateCollisions, because it sets
 * the personal axes, CamRotation and the box-cast data. Sword combat goes dash, then Attack, then
 * clashes that count toward a sword lock, and losing that lock brings a push-away and a timed
 * recovery. Death ends in a timed explosion sequence that waits for the dropped weapon before
 * firing DefeatedTrigger.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
public class BossMech : Character
{
	protected enum MechMovementType
	{
		None,
		FlyingAround,
		AutoMovement,
		Dashing,
		Landing,
		SwordLocked,
		FloatingInPlace,
		MovingAlongSpline
	}
	protected enum MechTargetType
	{
		Player,
		AxisPosition
	}
	[SerializeField]
	private bool KillTest;
	[SerializeField]
	protected ChargeUpFX ChargeUp;
	[SerializeField]
	protected ParticleSystem BodyPTFX;
	[SerializeField]
	protected PooledPTFX PreExplodePTFX;
	/// <summary>
	/// This mech's own side of a lock, passed to LockSwords together with the player's locker.
	/// </summary>
	[SerializeField]
	private SwordLocker SwordLocker;
	[SerializeField]
	protected CircularMotionModule CircularMotionModule;
	[SerializeField]
	protected EnemySplineMovementModule SplineMovementModule;
	[SerializeField]
	protected TextTrigger [] TextTriggerArray;
	[SerializeField]
	protected MeleeWeapon Sword;
	[SerializeField]
	protected SoundData [] SlashVocalSoundArray;
	[SerializeField]
	protected SoundData [] VocalSoundArray;
	[SerializeField]
	protected EventTrigger DefeatedTrigger;
	protected override bool AddsToKillCount
	{
		get {
			return true;
		}
	}
	/// <summary>
	/// The point handed to ExplodingPartManager.Explode at the end of the death sequence;
	/// subclasses can override it.
	/// </summary>
	protected virtual Vector3 ExplodePoint
	{
		get {return CentralPoint;}
	}
	/// <summary>
	/// Returns false, so AxisPosition is kept by this class itself: the movement routines,
	/// SetPosition3D and UpdateAxisPosition all write it.
	/// </summary>
	protected override bool AutomaticallyUpdateAxisPosition
	{
		get {return false;}
	}
	public override Vector3 PersonalRight
	{
		get;
		set;
	}
	/// <summary>
	/// The rotation used for every box cast in DetectSurface; Appear copies it from
	/// MainRouteData.Rotation.
	/// </summary>
	Quaternion CamRotation
	{
		get;
		set;
	}
	/// <summary>
	/// A world-space depth offset added on top of the axis position; MoveZOffsetDepth eases it and
	/// ReachedEndOfSplinePath sets it.
	/// </summary>
	protected Vector3 ZOffsetV3
	{
		get;
		set;
	}
	protected Player Player
	{
		get {return RunnerStage.Player;}
	}
	/// <summary>
	/// Tells RoutineFly whether to follow the player at an offset or to fly to the fixed
	/// AxisTarget.
	/// </summary>
	protected MechTargetType TargetType
	{
		get;
		set;
	}
	protected Vector3 AxisTarget
	{
		get;
		set;
	}
	protected MechMovementType MovementType
	{
		get;
		set;
	}
	protected float DistanceToTarget
	{
		get;
		set;
	}
	/// <summary>
	/// The world position before wobble. Each step copies it into Position3D and only then adds the
	/// circular motion, so the wobble never builds up inside FlightPos.
	/// </summary>
	protected Vector3 FlightPos
	{
		get;
		set;
	}
	protected override int SetFacingDirOnSpawn
	{
		get {return 0;}
	}
	/// <summary>
	/// The dead zone TurnCheck allows past the target's x before the mech turns round.
	/// </summary>
	protected virtual float TurnDistanceLimit
	{
		get {return 0.5f;}
	}
	protected bool IsTurning
	{
		get {return TurnModule.IsTurning;}
	}
	protected virtual float TurnDuration
	{
		get {return 0.325f;}
	}
	public override bool IsSlashing
	{
		get {return Sword.IsSwinging;}
	}
	/// <summary>
	/// RoutineSwordApproach copies this into AttackCount just before calling Attack.
	/// </summary>
	protected virtual int AttackCountMax
	{
		get {return 0;}
	}
	protected int AttackCount
	{
		get;
		set;
	}
	protected int ClashCount
	{
		get;
		set;
	}
	protected int SwordLockCount
	{
		get;
		set;
	}
	/// <summary>
	/// The distance the dash target sits behind the player's x, against the facing direction; 0
	/// aims straight at the player.
	/// </summary>
	protected virtual float MeleeIdealAttackDistance
	{
		get {return 0;}
	}
	/// <summary>
	/// The dash attacks only while both axis gaps are under these values and the mech is not
	/// turning.
	/// </summary>
	protected virtual float MeleeAttackDistanceX
	{
		get {return 1.35f;}
	}
	protected virtual float MeleeAttackDistanceY
	{
		get {return 1.9f;}
	}
	protected virtual int SwordLockClashTotal
	{
		get {return 0;}
	}
	protected virtual SwordLockerChallenge SwordLockChallengeRating
	{
		get {return SwordLockerChallenge.Easy;}
	}
	protected float AimAngle
	{
		get;
		set;
	}
	protected float AimAngleTarget
	{
		get;
		set;
	}
	protected virtual float AimAngleLimitUpper
	{
		get {return 0;}
	}
	protected virtual float AimAngleLimitLower
	{
		get {return 0;}
	}
	/// <summary>
	/// The animator direction. UpdateNonFixed eases it toward AnimationDirTarget and writes it to
	/// DirX and DirY.
	/// </summary>
	Vector2 AnimationDir
	{
		get;
		set;
	}
	protected Vector2 AnimationDirTarget
	{
		get;
		set;
	}
	BoxCollisionDetectionData[] CollisionDataArray
	{
		get;
		set;
	}
	protected BoxCollisionDetectionData LowerCollisionDetection
	{
		get;
		set;
	}
	/// <summary>
	/// When true, SetupCollisionData adds an upward cast to the three default casts.
	/// </summary>
	protected virtual bool CanDetectCeiling
	{
		get {return false;}
	}
	protected virtual float AfterDeathTriggerWaitTime
	{
		get {return 1.5f;}
	}
	public override void Initiate (RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);					
		SetupCollisionShape();
	}
	/// <summary>
	/// Points the personal axes along the main route and builds the collision data, so it must come
	/// before any movement that checks collisions. It also resets MoveSpeedMultiplier to 1.
	/// </summary>
	protected virtual void Appear()
	{
		IsVisible = true;
		MoveSpeedMultiplier = 1f;
		if(ChargeUp != null)
			ChargeUp.BaseInitiate(RunnerStage);
		ActivateFX(true);
		PersonalUp = MainRouteUp;
		PersonalForward = MainRouteForward;
		PersonalRight = MainRouteRight;
		CamRotation = MainRouteData.Rotation;
		SetupCollisionData();
	}
	public virtual void ET_EnterBattle ()
	{
		Appear();
	}
	public override void Deactivate()
	{
		base.Deactivate();
		IsVisible = false;
		EnableAllColliders(false);
	}
	/// <summary>
	/// Each entry pairs a direction built from the personal axes with the matching unit direction.
	/// Every box is half a unit thick along its cast, and every cast is shortened by that same 0.5,
	/// so the leading face stops at the collision bound. For example, with CollisionRadius 2 the
	/// side casts are 1.5 long with half extents (0.5, CollisionHeight*0.25, 0.5).
	/// </summary>
	void SetupCollisionData()
	{
		float dim = 1f;
		float depth = 1f;
		float raySizeSmallerBy = dim * 0.5f;
		LowerCollisionDetection = new BoxCollisionDetectionData(Vector3.zero, -PersonalUp, Vector3.down, -CollisionLower - raySizeSmallerBy,
			new Vector3(CollisionRadius, dim, depth) * 0.5f);
		BoxCollisionDetectionData leftD = new BoxCollisionDetectionData(Vector3.zero, -PersonalRight, Vector3.left, CollisionRadius - raySizeSmallerBy,
			new Vector3(dim, CollisionHeight * 0.5f, depth) * 0.5f);
		BoxCollisionDetectionData rightD = new BoxCollisionDetectionData(Vector3.zero, PersonalRight, Vector3.right, CollisionRadius - raySizeSmallerBy,
			new Vector3(dim, CollisionHeight * 0.5f, depth) * 0.5f);
		if(!CanDetectCeiling)
			CollisionDataArray = new BoxCollisionDetectionData[]{LowerCollisionDetection, rightD, leftD};
		else
		{
			BoxCollisionDetectionData upperD = new BoxCollisionDetectionData(Vector3.zero, PersonalUp, Vector3.up, CollisionUpper - raySizeSmallerBy,
				new Vector3(CollisionRadius, dim, depth) * 0.5f);
			CollisionDataArray = new BoxCollisionDetectionData[]{upperD, LowerCollisionDetection, rightD, leftD};	/// Starts with the upper region
		}
	}
	public virtual void ET_StartAI ()
	{
	}
	protected virtual void CheckForActionInterupt ()
	{
		
	}
	/// <summary>
	/// Keeps FlightPos and AxisPosition in step with a teleport, so the next routine step builds
	/// from the new spot instead of snapping back.
	/// </summary>
	public override void SetPosition3D (Vector3 pos)
	{
		base.SetPosition3D(pos);
		FlightPos = pos;
		AxisPosition = RunnerStage.GetAxisPos(pos, PersonalUp, PersonalRight);
	}
	/// <summary>
	/// Example: right (1,0,0), up (0,1,0), AxisPosition (2,3) and ZOffsetV3 (0,0,5) give (2,3,5).
	/// The z of AxisPosition is ignored.
	/// </summary>
	protected virtual Vector3 GetPosition3DFromAxisPosition
	{
		get {return PersonalRight * AxisPosition.x + PersonalUp * AxisPosition.y + ZOffsetV3;}
	}
	protected void MoveTo (Vector3 targetAxisPos, float speed, Function halfwayFunction = null, Function reachedDestinationFunction = null)
	{
		SetMovementType(MechMovementType.AutoMovement);
		StartCoroutine(RoutineMoveTo(targetAxisPos, speed, halfwayFunction, reachedDestinationFunction));
	}
	/// <summary>
	/// SmoothDamp uses duration as its smooth time. A gap of 6 at speed 3 gives 2 seconds, and a
	/// gap of 0.6 at speed 10 gives 0.06, which is raised to 0.3. The loop does not check
	/// MovementType; it runs until arrival. It starts from the current Velocity for a smooth
	/// hand-off but never writes Velocity back.
	/// </summary>
	IEnumerator RoutineMoveTo (Vector3 targetAxisPos, float speed, Function halfwayFunction, Function reachedDestinationFunction)
	{
		Vector3 velRef = Velocity;
		bool moving = true;
		DistanceToTarget = Vector2.Distance(AxisPosition, targetAxisPos);
		float distanceMin = 0.5f;
		// A gap of 6 gives a halfway mark of 3, while a gap of 0.8 gives 0.4, which is raised to
		// 0.5.
		float halfwayDistance = Mathf.Clamp(DistanceToTarget * 0.5f, distanceMin, float.PositiveInfinity);//force to be somewhat accurate
		bool reachedHalfway = false;
		float duration = Mathf.Clamp(DistanceToTarget / speed, 0.3f, 10f);
		float timer = 0;
		while(moving)
		{
			if(Stage.CanUpdate)
			{
				AxisPosition = Vector3.SmoothDamp (AxisPosition, targetAxisPos, ref velRef, duration);
				FlightPos = GetPosition3DFromAxisPosition;
				if(velRef.magnitude > 0)
				{
					Vector2 animationDir = velRef.normalized;
					// Mirrors x into facing-relative space, so a mech facing left that moves left
					// reads as moving forward.
					animationDir.x *= FacingDir;
					AnimationDirTarget = animationDir;
				}
				else
				{
					AnimationDirTarget = Vector2.zero;
				}
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
				DistanceToTarget = Vector2.Distance(AxisPosition, targetAxisPos);
				if(!reachedHalfway && DistanceToTarget <= halfwayDistance)
				{
					reachedHalfway = true;
					if(halfwayFunction != null)
						halfwayFunction();//please only put one function in here, for performance sake
				}
				// The 0.2 second floor stops a move that starts within 0.5 of its goal from ending
				// on its first step.
				if(DistanceToTarget <= distanceMin && timer >= 0.2f)
				{
					moving = false;
				}
				timer += Time.deltaTime;
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		AnimationDirTarget = Vector2.zero;
		if(reachedDestinationFunction != null)
			reachedDestinationFunction();
	}
	protected void MoveZOffsetDepth (Vector3 targetDepthOffset, float duration, Function reachedDestinationFunction)
	{
		StartCoroutine(RoutineMoveZOffsetDepth(targetDepthOffset, duration, reachedDestinationFunction));
	}
	/// <summary>
	/// The eased progress runs from 0 to 1 over duration seconds of updating time. Only the depth
	/// offset changes while the axis position stays put.
	/// </summary>
	IEnumerator RoutineMoveZOffsetDepth (Vector3 targetDepthOffset, float duration, Function reachedDestinationFunction)
	{
		float timer = 0;
		Vector3 depthOffsetStart = ZOffsetV3;
		while(timer < 1f)
		{
			if(Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				ZOffsetV3 = Vector3.Lerp(depthOffsetStart, targetDepthOffset, timerEased);
				FlightPos = GetPosition3DFromAxisPosition;
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		if(reachedDestinationFunction != null)
			reachedDestinationFunction();
	}
	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		// A factor of deltaTime*1.5 is about 0.025 per frame at 60 fps, so turns in the animation
		// blend in over a second or more.
		AnimationDir = Vector2.Lerp(AnimationDir, AnimationDirTarget, Time.deltaTime * 1.5f);
		UpdateAnimatorValues();
	}
	/// <summary>
	/// Acts only on a real change, so asking for FlyingAround twice never starts a second
	/// RoutineFly. Each loop exits on its next step once MovementType moves on. MovingAlongSpline
	/// has no case here; TravelAlongPath starts its own routine.
	/// </summary>
	protected void SetMovementType (MechMovementType movementType)
	{
		if(MovementType != movementType)
		{
			MovementType = movementType;
			switch(movementType)
			{
				case MechMovementType.None:
				SetAllThrustersOff();
				break;
				case MechMovementType.FloatingInPlace:
				StartCoroutine(RoutineFloatInPlace());
				break;
				case MechMovementType.FlyingAround:
				case MechMovementType.AutoMovement:
				case MechMovementType.Landing:
				SetThrustersForFlying();
				if(movementType == MechMovementType.FlyingAround)
					StartCoroutine(RoutineFly());
				break;
				case MechMovementType.Dashing:
				case MechMovementType.SwordLocked:
				SetThrustersForDashAndSwordLock();
				if(movementType == MechMovementType.Dashing)
				{
					StartSwordApproach();
				}
				break;
			}
		}
	}
	protected virtual void SetAllThrustersOff ()
	{
		//presently we don't have enough of these mechs with different setups of thrusters to allow for general functions for thrusters, so for now they'll
		//be part of an empty method with its own override
	}
	protected virtual void SetThrustersForFlying ()
	{}
	protected virtual void SetThrustersForDashAndSwordLock ()
	{}
	/// <summary>
	/// Scales both the speed and the speed cap in RoutineFly. Appear sets it to 1 and
	/// ChangeMoveSpeedMultiplier eases it.
	/// </summary>
	float MoveSpeedMultiplier
	{
		get;
		set;
	}
	/// <summary>
	/// These clamp the player-following target in RoutineFly. With every default at 0, the clamped
	/// target falls to the axis origin.
	/// </summary>
	protected virtual float LeftMovementLimit
	{
		get {return 0;}
	}
	protected virtual float RightMovementLimit
	{
		get {return 0;}
	}
	protected virtual float UpperMovementLimit
	{
		get {return 0;}
	}
	protected virtual float LowerMovementLimit
	{
		get {return 0;}
	}
	/// <summary>
	/// Speed grows with distance, at 4 times the gap capped at 5 before the multiplier. A gap of 1
	/// gives 4 and a gap of 2 gives the cap of 5. Within 0.6 the velocity is left alone and the
	/// mech drifts. Braking uses dec when the current velocity points away from the target.
	/// </summary>
	IEnumerator RoutineFly ()
	{
		float velDistanceMult = 4f;
		float velMax = 5f;
		float acc = 5f;
		float dec = 8.5f;
		float idealDistanceToTarget = 9f;
		int targetSide = 1;
		float playerSideChangeLimit = 3;
		UpdateAxisPosition(PersonalRight, MainRouteUp);
		DistanceToTarget = float.PositiveInfinity;
		while(IsAlive && MovementType == MechMovementType.FlyingAround)
		{
			if(Stage.CanUpdate)
			{
				// A switch with a gap in the middle: past +3 the mech moves to the player's left,
				// past -3 to the right, and between the two it keeps its side.
				if(Player.Position.x > playerSideChangeLimit)
				{
					targetSide = -1;
				}
				else if(Player.Position.x < -playerSideChangeLimit)
				{
					targetSide = 1;
				}
				Vector2 targetPosInAxis = Vector2.zero;
				switch(TargetType)
				{
					case MechTargetType.Player:
					// The target x is the player's axis x plus 9 on the chosen side, then clamped
					// to the movement limits.
					targetPosInAxis = new Vector2(Mathf.Clamp(EnemyControl.TargetAxisPosition.x + idealDistanceToTarget * targetSide, LeftMovementLimit, RightMovementLimit), 
					                              Mathf.Clamp(EnemyControl.TargetAxisPosition.y, LowerMovementLimit, UpperMovementLimit));
					break;
					case MechTargetType.AxisPosition:
					targetPosInAxis = AxisTarget;
					break;
				}
				DistanceToTarget = Vector3.Distance(AxisPosition, targetPosInAxis);
				float moveSpeed = Mathf.Clamp(DistanceToTarget * velDistanceMult * MoveSpeedMultiplier, 0, velMax * MoveSpeedMultiplier);
				if(DistanceToTarget > 0.6f)
				{
					Vector3 dirBetween = Calculations.GetDirBetween2Vectors(AxisPosition, targetPosInAxis);
					float velocityTowardsCurrentDir = Vector3.Dot(dirBetween, Velocity);
					float accAmount = acc;
					if(velocityTowardsCurrentDir < 0)
					{
						accAmount = dec;
					}
					Velocity = Vector3.MoveTowards(Velocity, dirBetween * moveSpeed, Time.deltaTime * accAmount);
					Vector3 tempAnimationDir = Velocity.normalized;
					AnimationDirTarget = new Vector2(tempAnimationDir.x * FacingDir, tempAnimationDir.y);
				}
				AxisPosition += Velocity * Time.deltaTime;
				FlightPos = GetPosition3DFromAxisPosition;
				Position3D = FlightPos;
				UpdateCollisions();
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	bool IsPositioningForSwordAttack
	{
		get;
		set;
	}
	/// <summary>
	/// Turns toward the player for one second of updating time, then starts the dash. It does not
	/// dash if CancelPositioningForSwordAttack is called or the mech dies first. It steps every
	/// frame, not every fixed step.
	/// </summary>
	protected IEnumerator RoutinePositionForSwordAttack ()
	{
		IsPositioningForSwordAttack = true;
		float timer = 0;
		float timeMin = 1;
		while(IsAlive && timer < timeMin && IsPositioningForSwordAttack)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				TurnCheck();
			}
			yield return null;
		}
		if(IsAlive && IsPositioningForSwordAttack)
		{
			SetMovementType(MechMovementType.Dashing);
		}
		IsPositioningForSwordAttack = false;
	}
	public void CancelPositioningForSwordAttack ()
	{
		IsPositioningForSwordAttack = false;
	}
	/// <summary>
	/// StopCoroutine with a name only stops coroutines started by that name, which is why the
	/// string overload is used. A new request therefore cancels a ramp still running. The Vector2
	/// packs the target value and duration because that overload takes a single argument.
	/// </summary>
	protected void ChangeMoveSpeedMultiplier (float newMoveSpeedMultiplier, float duration)
	{
		StopCoroutine(ROUTINE_CHANGE_MOVE_SPEED_MULTIPLIER);
		if(duration > 0)
		{
			StartCoroutine(ROUTINE_CHANGE_MOVE_SPEED_MULTIPLIER, new Vector2 (newMoveSpeedMultiplier, duration));
		}
		else
		{
			MoveSpeedMultiplier = newMoveSpeedMultiplier;
		}
	}
	const string ROUTINE_CHANGE_MOVE_SPEED_MULTIPLIER = "RoutineChangeMoveSpeedMultiplier";
	IEnumerator RoutineChangeMoveSpeedMultiplier (Vector2 info)
	{
		float timer = 0;
		float startMoveSpeedMultiplier = MoveSpeedMultiplier;
		while(timer < 1f)
		{
			if(Stage.CanUpdate)
			{
				// For example, a 0.65 second ramp moves about 1.54 of progress per second.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime/info.y);
				MoveSpeedMultiplier = Mathf.Lerp(startMoveSpeedMultiplier, info.x, timer);
			}
			yield return null;
		}
	}
	/// <summary>
	/// Projects FlightPos onto the two axes. FlightPos (2,3,5) with the world right and up axes
	/// gives (2,3,0).
	/// </summary>
	public override void UpdateAxisPosition (Vector3 right, Vector3 up)
	{
		float x = Vector3.Dot(right, FlightPos);
		float y = Vector3.Dot(up, FlightPos);
		AxisPosition = new Vector3 (x, y, 0);
	}
	protected void RestoreAnimationState (float changeDuration)
	{
		PlayAnim(Constants.AnimationStates.Fly, changeDuration);
	}
	/// <summary>
	/// With the default limit of 0.5, a mech facing right with the target at x 2 turns only once
	/// its own x passes 2.5.
	/// </summary>
	protected void TurnCheck ()
	{
		if(FacingDir == 1)
		{
			if(AxisPosition.x > EnemyControl.TargetAxisPosition.x + TurnDistanceLimit)
				TurnModule.Turn(-1, TurnDuration, 0f);
		}
		else
		{
			if(AxisPosition.x < EnemyControl.TargetAxisPosition.x - TurnDistanceLimit)
				TurnModule.Turn(1, TurnDuration, 0f);
		}
	}
	protected void ForceAnimationDir (Vector2 dir)
	{
		AnimationDir = dir;
		AnimationDirTarget = dir;
	}
	public override void UpdateAnimatorValues()
	{
		Animator.SetFloat("DirX", AnimationDir.x);
		Animator.SetFloat("DirY", AnimationDir.y);
	}
	protected virtual void StartSwordApproach ()
	{
		StartCoroutine(RoutineSwordApproach());
	}
	/// <summary>
	/// Dashes toward the ideal attack spot and calls Attack once, when both gaps are in range and
	/// no turn is running. After that it stops turn checks and interrupt checks but keeps moving.
	/// Inside 0.6 on x and 1 on y it brakes, and outside it accelerates toward velMax. It runs
	/// until MovementType leaves Dashing.
	/// </summary>
	IEnumerator RoutineSwordApproach ()
	{
		float velMax = 9f;
		float acc = 20f;
		float dec = 9f;
		bool isSlashing = false;
		AnimationDirTarget = Vector2.right;
		while(IsAlive && MovementType == MechMovementType.Dashing)
		{
			if(Stage.CanUpdate)
			{
				float targetAxisPosX = EnemyControl.TargetAxisPosition.x - MeleeIdealAttackDistance * FacingDir;
				float targetAxisPosY = EnemyControl.TargetAxisPosition.y;
				Vector2 targetAxisPos = new Vector2(targetAxisPosX, targetAxisPosY);
				float distanceX = Mathf.Abs(AxisPosition.x - targetAxisPos.x);
				float distanceY = Mathf.Abs(AxisPosition.y - targetAxisPos.y);
				if(!isSlashing)
				{
					TurnCheck();
					if(distanceX < MeleeAttackDistanceX && distanceY < MeleeAttackDistanceY && !IsTurning)
					{
						AttackCount = AttackCountMax;
						Attack();
						isSlashing = true;
					}
					else
					{
						CheckForActionInterupt();
					}
				}
				if(distanceX < 0.6f && distanceY < 1)
				{
					Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, Time.deltaTime * dec);
				}
				else
				{
					Vector3 dirBetween = Calculations.GetDirBetween2Vectors(AxisPosition, targetAxisPos);
					Velocity = Vector3.MoveTowards(Velocity, dirBetween * velMax, Time.deltaTime * acc);
				}
				AxisPosition += Velocity * Time.deltaTime;
				FlightPos = GetPosition3DFromAxisPosition;
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				UpdateCollisions();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	public virtual void Attack ()
	{
		
	}
	/// <summary>
	/// Holds FlightPos fixed while the wobble plays. It refreshes AxisPosition each step so the
	/// next routine starts from the right spot.
	/// </summary>
	IEnumerator RoutineFloatInPlace ()
	{
		while(MovementType == MechMovementType.FloatingInPlace)
		{
			if(Stage.CanUpdate)
			{
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
				UpdateAxisPosition(PersonalRight, MainRouteUp);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	/// <summary>
	/// MovementType has to read MovingAlongSpline before the routine starts, or its loop would exit
	/// at once. ReachedEndOfSplinePath ends it by setting None.
	/// </summary>
	protected void TravelAlongPath (SplinePath splinePath, float speed, bool useRotation)
	{
		SplineMovementModule.UseRotation = useRotation;
		SetMovementType(MechMovementType.MovingAlongSpline);
		SplineMovementModule.SetupSplineMovement(this, splinePath, speed, 0, 0, false, null, true);
		SplineMovementModule.SplineMover.EndOfPathFunction = ReachedEndOfSplinePath;
		StartCoroutine(RoutineTravelAlongPath());
	}
	IEnumerator RoutineTravelAlongPath ()
	{
		while(MovementType == MechMovementType.MovingAlongSpline)
		{
			if(Stage.CanUpdate)
			{
				FlightPos = SplineMovementModule.UpdateFixedWithFlightPos(FlightPos);
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	/// <summary>
	/// The offset goes into Position3D only, after FlightPos was copied in. This is why every
	/// routine calls it after setting Position3D and before MovePosition.
	/// </summary>
	protected void UpdatePosition3DFromCircularMotion ()
	{
		if(CircularMotionModule != null)
		{
			Position3D += CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
		}
	}
	/// <summary>
	/// Keeps the spline's end depth as ZOffsetV3 so later axis-based moves keep it. With
	/// PersonalForward (0,0,1) and FlightPos (2,3,7), the offset becomes (0,0,7).
	/// </summary>
	protected virtual void ReachedEndOfSplinePath ()
	{
		SetMovementType(MechMovementType.None);
		ZOffsetV3 = Vector3.Dot(PersonalForward, FlightPos) * PersonalForward;
		UpdateAxisPosition(PersonalRight, MainRouteUp);
	}
	/// <summary>
	/// Colliders stay off for the whole lock; FinishSwordLock turns them back on.
	/// </summary>
	public override void StartSwordLock (float weight)
	{
		if(BurnHandler)
			BurnHandler.CoolOff();
		EnableAllColliders(false);
		StartCoroutine(RoutineShowHitButtonText());
		base.StartSwordLock (weight);
	}
	/// <summary>
	/// Shows the repeated hit prompt after 0.6 seconds, and only if the mech is still alive.
	/// </summary>
	protected IEnumerator RoutineShowHitButtonText ()
	{
		yield return new WaitForSeconds(0.6f);
		if(IsAlive)
			Stage.UISystem.TextManager.ShowHitAttackRepeatedly();
	}
	/// <summary>
	/// Knockback speed is |Velocity.x| clamped to 7 through 9, plus 5 when clashStrength is above
	/// 0. For example, 3 becomes 7 and then 12. It points along the opponent's facing, keeps y and
	/// sets z to 0. A lock starts only when the two face each other and either enough clash
	/// strength has built up or the hit is critical.
	/// </summary>
	public override void ReceivedClash (Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength)
	{
		ClashInternal();
		if(CanBeKnockedBack)
		{
			float knockBackForce = Mathf.Clamp(Mathf.Abs(Velocity.x), 7, 9);
			if(clashStrength > 0)
				knockBackForce += 5;
			Velocity = new Vector3(knockBackForce * opponentFacingDir, Velocity.y);
		}
		if(ClashCanResultInSwordLock)
		{
			ClashCount += clashStrength;
			if(opponentFacingDir == -FacingDir && (ClashCount >= SwordLockClashTotal | isCritical))
			{
				RunnerStage.SwordLockManager.LockSwords(Player.SwordLocker, SwordLocker, SwordLockChallengeRating);
			}
		}
	}
	protected virtual bool ClashCanResultInSwordLock
	{
		get {return true;}
	}
	protected virtual void ClashInternal ()
	{
		Sword.ClashInternal();
	}
	/// <summary>
	/// Resets the clash count, turns the colliders back on and rebuilds FlightPos and AxisPosition
	/// from the transform. This lets the movement routines resume from wherever the lock left the
	/// mech.
	/// </summary>
	public override void FinishSwordLock (bool win)
	{
		RunnerStage.UISystem.TextManager.CancelTextBox();
		RunnerStage.UISystem.TextManager.CancelHitAttackRepeatedly();
		ClashCount = 0;
		SwordLockCount ++;
		EnableAllColliders(true);
		FlightPos = RunnerStage.GetFlattenedZPosition(transform.position, PersonalForward);
		UpdateAxisPosition(PersonalRight, MainRouteUp);
		base.FinishSwordLock (win);
	}
	protected virtual void LoseSwordLock (Vector3 dir, float force)
	{
		PushAway(dir, force);
		StartCoroutine(RoutineSwordLockLoseRecovery());
	}
	protected void PushAway (Vector3 dir, float force)
	{
		StartCoroutine(RoutinePushAway(dir, force));
	}
	/// <summary>
	/// Starts at dir*force and slows at 9 per second. A force of 10 stops after about 1.1 seconds.
	/// MoveTowards reaches zero exactly, which ends the loop.
	/// </summary>
	IEnumerator RoutinePushAway (Vector2 dir, float force)
	{
		Velocity = dir * force;
		float dec = 9f;
		AnimationDirTarget = dir;
		while(IsAlive && Velocity != Vector3.zero)
		{
			if(Stage.CanUpdate)
			{
				Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, Time.deltaTime * dec);
				AxisPosition += Velocity * Time.deltaTime;
				FlightPos = GetPosition3DFromAxisPosition;
				Position3D = FlightPos;
				UpdateCollisions();
				UpdatePosition3DFromCircularMotion();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	/// <summary>
	/// Any difficulty not listed here gives 0, so recovery follows at once.
	/// </summary>
	protected virtual float GetSwordLockRecoveryTime
	{
		get
		{
			switch(RunnerStage.CurrentGameData.DifficultyLevel)
			{
				case DifficultyType.Easy:
				return 2.9f;
				case DifficultyType.Normal:
				return 2.5f;
				case DifficultyType.Hard:
				return 1.9f;
			}
			return 0;
		}
	}
	IEnumerator RoutineSwordLockLoseRecovery ()
	{
		float recoveryTime = GetSwordLockRecoveryTime;
		MeshFX.Shaker.Shake(0.08f, recoveryTime);
		yield return new WaitForSeconds(recoveryTime);
		if(IsAlive)
			RecoverFromSwordLockLoss();
	}
	protected virtual void RecoverFromSwordLockLoss ()
	{
	}
	protected override void SetVisibility (bool isVisible)
	{
		base.SetVisibility(isVisible);
		Animator.enabled = isVisible;
	}
	protected virtual void ActivateFX (bool com)
	{
		if(com)
		{
			if(BodyPTFX != null)
				BodyPTFX.Play();
		}
		else
		{
			if(BodyPTFX != null)
				BodyPTFX.Stop();
		}
	}
	protected virtual void ActivateDownwardThruster (bool com)
	{
		//Not usually in most mechs, so lets make a empty method
	}
	protected virtual void ActivateBackBooster (bool com)
	{
		//Not usually in most mechs, so lets make a empty method
	}
	/// <summary>
	/// The casts run in array order, and each uses FlightPos as already corrected by the casts
	/// before it.
	/// </summary>
	protected void UpdateCollisions ()
	{
		foreach(BoxCollisionDetectionData boxCollisionDetectionData in CollisionDataArray)
		{
			DetectSurface(boxCollisionDetectionData);
		}
	}
	/// <summary>
	/// Pushes the mech back by the part of the cast that went past the hit. A cast of 1.5 that hits
	/// at 0.4 moves it back 1.1 against the axis direction. It returns whether anything was hit.
	/// </summary>
	protected bool DetectSurface (BoxCollisionDetectionData collisionData)
	{
		RaycastHit hit;
		if(Physics.BoxCast(FlightPos + collisionData.OriginOffset, collisionData.BoxSize, collisionData.RayDir, out hit, CamRotation, collisionData.RayLength, ReferenceHolder.LayerMaskTerrainEnemy, QueryTriggerInteraction.Ignore))
		{
			AxisPosition -= collisionData.AxisDir * (collisionData.RayLength - hit.distance);
			FlightPos = GetPosition3DFromAxisPosition;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Knockback applies only while flying around. Each impact level adds 2 units of speed, or 0.8
	/// for clash hits.
	/// </summary>
	protected override void NonLethalDamageTaken (DamageData damageData)
	{
		damageData = SetDamageDirections(damageData);
		base.NonLethalDamageTaken(damageData);
		if(damageData.ImpactLevel > 0 && MovementType == MechMovementType.FlyingAround && CanBeKnockedBack)
		{
			if(damageData.AttackType != AttackType.Clash)
			{
				Velocity = Velocity + (damageData.HitDir2D * (int)damageData.ImpactLevel * 2);
			}
			else
			{
				Velocity = Velocity + (damageData.HitDir2D * (int)damageData.ImpactLevel * 0.8f);
			}
		}
	}
	protected virtual bool CanBeKnockedBack
	{
		get {return true;}
	}
	/// <summary>
	/// Eases the speed multiplier back to 1 over 0.65 seconds and starts the pre-explosion effect.
	/// </summary>
	protected override void RunDeathAction (DamageData damageData)
	{
		base.RunDeathAction (damageData);
		ChangeMoveSpeedMultiplier(1f, 0.65f);
		PreExplodePTFX.Go(RunnerStage);
		if(ChargeUp)
		{
			ChargeUp.Stop();
		}
	}
	public virtual void ET_FinishDeath ()
	{
		RunMechDeathSequence();
	}
	protected void RunMechDeathSequence ()
	{
		StartCoroutine(RoutineExplodeDelay());
	}
	/// <summary>
	/// The timeline runs 0.45 seconds, then a flash, then 1.2 seconds, then the explosion and music
	/// fade. After 2 more seconds it waits while the dropped weapon is still floating. It then
	/// waits AfterDeathTriggerWaitTime before the trigger fires, so at least 5.15 seconds pass with
	/// the defaults. The named shake id lets this one shake be stopped alone.
	/// </summary>
	IEnumerator RoutineExplodeDelay ()
	{
		string shakeId = "MECH_BOSS_SHAKE";
		PlayAnim(Constants.AnimationStates.Mech.SwordLockLose, 0.4f);
		MeshFX.Shaker.Shake(0.1f, 0, shakeId);
		yield return new WaitForSeconds(0.45f);
		GameObject.Instantiate(ReferenceHolder.PreExplosionObj, GorePoint, Quaternion.identity).GetComponent<PooledPTFX>().Go(RunnerStage);
		MeshFX.DamageFlash(0);
		yield return new WaitForSeconds(1.2f);
		MeshFX.Shaker.StopShake(shakeId);
		MeshFX.StopDamageFlash();
		IsVisible = false;
		SetMovementType(MechMovementType.None);
		PreExplodePTFX.Stop(0.2f);
		RunnerStage.BossExplode(CentralPoint);
		Player.RemoveFacingTarget();
		DropWeapon();
		RunnerStage.ActivateXylasRage(false);
		Explode();
		ExplodingPartManager.Explode(RunnerStage, ExplodePoint, new DamageData());
		SoundPlayer.MusicController.FadeOutMusic(4.5f);
		yield return new WaitForSeconds(2);
		while(BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
		{
			yield return null;
		}
		yield return new WaitForSeconds(AfterDeathTriggerWaitTime);
		Player.AutoTurn(1);
		if(DefeatedTrigger != null)
			DefeatedTrigger.Trigger(RunnerStage);
		MechHasExploded();
	}
	protected virtual void DropWeapon ()
	{}
	protected virtual void MechHasExploded ()
	{
	}
}
