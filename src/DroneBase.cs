/*
 * Base behaviour for drones that hop between nodes of a DroneArea near the player and attack in
 * range. SetupDrone places the drone, subscribes to route changes, then either flies to an initial
 * point or, if already spawned, snaps to a found node. Each hop runs RoutineMove and then
 * ReachedFlightDestinationFunction, by default FinishedMovement. That callback either calls the
 * subclass's StartAttack or waits in RoutineMovementWait, which picks the next node and loops. A
 * drone holds at most one claimed node, giving the old one back when it takes another and when it
 * unregisters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneBase : Character
{
	[SerializeField] private float MoveSpeed = 5f;
	[SerializeField] private float MoveDistanceMax = 4f;
	[SerializeField] private float AttackRange = 7f;

	protected DroneArea DroneArea {get;set;}
	private bool HasMovementNode {get;set;}
	private Vector3 MovementNode {get;set;}
	private const float TerrainRayRadius = 0.3f;

	public override Vector3 PersonalRight {get;set;}
	protected float PivotAngle {get;set;}
	[SerializeField] private CircularMotionModule CircularMotionModule;
	[SerializeField] private GameObject ChargeUpObj;
	[SerializeField] protected ChargeUpFX ChargeUp;

	/// <summary>
	/// Offset from the player where the drone tries to sit: 5–6.5 units along PersonalRight and
	/// none upward by default; subclasses override these.
	/// </summary>
	protected virtual float TargetDestinationOffsetMinX
	{
		get{return 5f;}
	}

	protected virtual float TargetDestinationOffsetMaxX
	{
		get{return 6.5f;}
	}

	protected virtual float TargetDestinationOffsetMinY
	{
		get{return 0f;}
	}

	protected virtual float TargetDestinationOffsetMaxY
	{
		get{return 0f;}
	}

	protected Quaternion BaseRotation
	{
		get{return DroneArea.transform.rotation;}
	}

	private bool HasAlignedWithPlayer {get;set;}
	private bool CanFireBackwards {get;set;}
	protected virtual bool RotatesWhilstMoving {get{return true;}}
	private bool UsesCircularMotion {get;set;}
	/// <summary>
	/// Called on arrival with a "may fire" flag; null stops any follow-up.
	/// </summary>
	protected FunctionBool ReachedFlightDestinationFunction {get;set;}
	private List<RouteSpline> ConnectedRouteList {get;set;}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
	}

	public virtual void SetupDrone(DroneArea droneArea, Vector3 pos, Vector3 initialTargetPos, bool canFireBackwards, List<RouteSpline> connectedRouteList, bool startAlreadySpawned = false)
	{
		SetPosition3D(pos);
		transform.rotation = MainRouteData.Rotation;
		DroneArea = droneArea;
		CanFireBackwards = canFireBackwards;
		ConnectedRouteList = connectedRouteList;

		PersonalRight = DroneArea.transform.right;
		PersonalUp = DroneArea.transform.up;
		PersonalForward = DroneArea.transform.forward;

		ReachedFlightDestinationFunction = FinishedMovement;
		// Unsubscribed in UnregisterEnemy.
		RunnerStage.ChangeRouteEvent += ChangedRoute;

		if(ChargeUpObj != null)
		{
			ChargeUp = RunnerStage.CreateChargeUp(ChargeUpObj, Turret, Vector3.zero);
		}

		if(CircularMotionModule != null)
		{
			UsesCircularMotion = true;
			CircularMotionModule.Dir = RunnerStage.GetEnemyCircularMotionDir;
			CircularMotionModule.EnableCircularMotion(1f, 0.4f);
		}

		UpdateAxisPosition(PersonalRight, PersonalUp);

		FinalDronePreparation();

		if(startAlreadySpawned == false)
		{
			MoveTo(initialTargetPos);
		}
		else
		{
			// An already-spawned drone counts as aligned and searches with extended range. If a
			// node is found, it teleports there and runs the arrival callback with firing
			// disabled.
			bool foundNode = false;
			HasAlignedWithPlayer = true;
			Vector3 towards = FindDestination(out foundNode, true);

			if(foundNode == false)
			{
				HasAlignedWithPlayer = false;
				MoveTo(initialTargetPos);
			}
			else
			{
				SetPosition3D(towards);
				ReachedFlightDestinationFunction(false);
			}
		}
	}

	public void SetAsTutorialDrone(int i, Vector3 dir)
	{
		// Case 0 stays still and can be damaged only by homing missiles; case 1 flies 9 units
		// along dir and then removes itself.
		switch(i)
		{
			case 0:
				ReachedFlightDestinationFunction = null;
				HitCollider hitCollider = HitColliders[0];
				hitCollider.UsesAttackTypeVulnerabilities = true;
				hitCollider.AttackTypeVulnerabilityList = new List<AttackType>();
				hitCollider.AttackTypeVulnerabilityList.Add(AttackType.HomingMissile);
				hitCollider.HardnessType = ColliderHardnessType.CauseCriticalSlash;
				hitCollider.SetLayer(Constants.Layers.EnemyHit);
				break;

			case 1:
				ReachedFlightDestinationFunction = FinishedMovementAndDestroy;
				MoveTo(Position3D + dir * 9f);
				break;
		}
	}

	protected virtual void FinalDronePreparation() {}

	private void FinishedMovementAndDestroy(bool com)
	{
		RemoveInstantly();
	}

	private void MoveTo(Vector3 destination)
	{
		StartCoroutine(RoutineMove(destination));
	}

	private IEnumerator RoutineMove(Vector3 destination)
	{
		Vector3 startPoint = Position3D;
		float distance = Vector3.Distance(startPoint, destination);
		// Duration is distance ÷ MoveSpeed, but at least 0.75 s: 2 units at 5 gives 0.4, clamped
		// to 0.75, while 10 units gives 2 s.
		float moveDuration = Mathf.Clamp(distance/MoveSpeed, 0.75f, float.PositiveInfinity);
		float timer = 0f;

		Vector3 moveVec = destination - startPoint;
		float axisMovementX = Vector3.Dot(PersonalRight, moveVec);
		
		float rotStart = SwivelTrans.transform.localEulerAngles.y;
		// Sideways travel sets the swivel yaw at −80° per unit, so a move of 2 units right turns
		// it by −160°.
		float targetRot = rotStart + (axisMovementX * -80f);

		StartedMovement(axisMovementX, moveDuration);

		while(IsAlive && timer < 1f)
		{
			// While the stage is paused the timer holds, but the loop keeps yielding.
			if(global::Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime/moveDuration);
				float timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

				if(RotatesWhilstMoving)
				{
					float rot = Mathf.Lerp(rotStart, targetRot, timerEased);
					SwivelTrans.transform.localEulerAngles = new Vector3(0f, rot, 0f);
				}

				Position3D = Vector3.Lerp(startPoint, destination, timerEased);
			}

			yield return RunnerStage.YieldFixedUpdate;
		}

		if(IsAlive && ReachedFlightDestinationFunction != null)
		{
			ReachedFlightDestinationFunction(true);
		}
	}

	protected virtual void StartedMovement(float axisMovementX, float duration){}

	public override void UpdateFixed()
	{
		// The rigidbody follows Position3D, which the move coroutine sets, plus any circular bob.
		if(UsesCircularMotion)
		{
			RB.MovePosition(Position3D + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight));
		}
		else
		{
			RB.MovePosition(Position3D);
		}
	}

	private void FinishedMovement(bool canFire = true)
	{
		// Once aligned, the drone fires only if firing is allowed, the player is within
		// AttackRange, and playerDot.x is below 1 or backwards fire is on. Otherwise it waits 0.8
		// s, or 0.3 s when playerDot.x is positive.
		if(HasAlignedWithPlayer && IsAlive)
		{
			Vector3 playerDot = RunnerStage.GetDotToPlayer(Position3D, PersonalRight, PersonalUp);
			bool shouldFire = false;

			if(canFire == true)
			{
				if(playerDot.x < 1f || CanFireBackwards == true)
				{
					if(playerDot.magnitude < AttackRange)
					{
						shouldFire = true;
					}
				}
			}

			if(shouldFire == true)
			{
				StartAttack();
			}
			else
			{
				float waitTime = 0.8f;

				if(playerDot.x > 0f)
				{
					waitTime = 0.3f;
				}

				StartCoroutine(RoutineMovementWait(waitTime));
			}
		}
		else
		{
			// Before alignment, the drone counts as aligned once its offset from the route
			// position along PersonalForward is under 0.1.
			Vector3 dirToPlayerFromPos = RunnerStage.RoutePosition - Position3D;
			float alignment = Mathf.Abs(Vector3.Dot(PersonalForward, dirToPlayerFromPos));

			if(alignment < 0.1f)
			{
				HasAlignedWithPlayer = true;
				StartCoroutine(RoutineMovementWait(0.4f));
			}
			else
			{
				StartCoroutine(RoutineMovementWait(0.65f));
			}
		}
	}

	protected virtual void StartAttack(){}

	private IEnumerator RoutineMovementWait(float waitTime)
	{
		float timer = 0f;

		while(timer < waitTime && IsAlive)
		{
			if(global::Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}

			yield return null;
		}

		if(IsAlive)
		{
			bool foundMovement = false;
			Vector3 towards = FindDestination(out foundMovement);

			float wobbleAngle = UnityEngine.Random.Range(0f, 360f);
			float wobbleDist = UnityEngine.Random.Range(0.2f, 0.4f);

			// Adds a random 0.2–0.4 unit wobble in the plane across PersonalForward.
			towards += Quaternion.AngleAxis(wobbleAngle, PersonalForward) * (PersonalUp * wobbleDist);

			if(foundMovement)
			{
				MoveTo(towards);
			}
			else
			{
				// With no free node, the callback runs directly; by default it re-enters the wait,
				// so the drone retries.
				ReachedFlightDestinationFunction(true);
			}
		}
	}

	/// <summary>
	/// Among open nodes within range, picks the one nearest a randomised spot beside the player. A
	/// node counts only if a 0.3-radius spherecast towards it meets no terrain and no enemy hit
	/// collider lies within 0.25 of it. Range is ignored before alignment, and the method returns
	/// Vector3.zero when nothing is found.
	/// </summary>
	private Vector3 FindDestination(out bool foundDestination, bool extendedRange = false)
	{
		int index = 0;
		foundDestination = false;
		int chosenIndex = 0;

		float maximumDist = MoveDistanceMax;
		// Extended range is 4 × 2.5 = 10 units by default.
		if(extendedRange) maximumDist *= 2.5f;

		Vector3 playerDest = RunnerStage.Player.Position3D + PersonalRight * UnityEngine.Random.Range(TargetDestinationOffsetMinX, TargetDestinationOffsetMaxX) + PersonalUp * UnityEngine.Random.Range(TargetDestinationOffsetMinY, TargetDestinationOffsetMaxY);
		float closestDist = Mathf.Infinity;
		foreach(Vector3 item in DroneArea.NodeOpenList)
		{
			if(Vector3.Distance(Position3D, item) <= maximumDist || HasAlignedWithPlayer == false)
			{
				float alignmentDist = Vector3.Distance(item, playerDest);
				RaycastHit hit;

				if(alignmentDist < closestDist && Physics.SphereCast(Position3D, TerrainRayRadius, Calculations.GetDirBetween2Vectors(Position3D, item), out hit, Vector3.Distance(Position3D, item), ReferenceHolder.LayerMaskTerrain) == false)
				{
					if(Physics.OverlapSphere(item, 0.25f, ReferenceHolder.LayerMaskEnemyHit).Length == 0)
					{
						closestDist = alignmentDist;
						chosenIndex = index;
						foundDestination = true;
					}
				}
			}

			index++;
		}

		if(foundDestination == true)
		{
			if(HasMovementNode)
			{
				// ReturnNodeToList appends, so chosenIndex still points at the chosen node when it
				// is pulled next.
				DroneArea.ReturnNodeToList(MovementNode);
			}
			else
			{
				HasMovementNode = true;
			}

			MovementNode = DroneArea.PullNodeFromSlot(chosenIndex);

			return MovementNode;
		}

		return Vector3.zero;
	}

	public override void UpdateOrbitMovement(Vector3 pos, Quaternion rot, float angularSpeed, float angle, float distanceMultiplier)
	{
		Position3D = pos;
		RB.MovePosition(pos);
		RB.MoveRotation(rot);
		PivotAngle -= angularSpeed * 4f * Time.deltaTime;
		// Keeps PivotAngle within 0–360.
		if(PivotAngle >= 360f) PivotAngle -= 360f;
		else if(PivotAngle < 0f) PivotAngle += 360f;
		SwivelTrans.transform.localEulerAngles = new Vector3(0f, PivotAngle, 0f);
	}

	protected float GetAngleToTarget
	{
		get{return 90f - Calculations.GetAngle((Vector2)Calculations.GetDirBetween2Vectors(AxisPosition, EnemyControl.TargetAxisPosition));}
	}

	protected Quaternion GetTurretAttackRotation(float attackAngle)
	{
		// Rolls the turret about PersonalForward by attackAngle on top of the area's rotation,
		// turned 90° about up.
		return Quaternion.AngleAxis(attackAngle, PersonalForward) * BaseRotation * Quaternion.AngleAxis(90f, Vector3.up);
	}

	private void ChangedRoute(RouteSpline previousRoute, RouteSpline newRoute, bool instant)
	{
		// A null list means route changes never remove this drone.
		if(ConnectedRouteList != null && ConnectedRouteList.Contains(newRoute) == false)
		{
			RemoveInstantly();
		}
	}

	public override void UnregisterEnemy()
	{
		if(HasMovementNode)
		{
			DroneArea.ReturnNodeToList(MovementNode);
		}

		RunnerStage.ChangeRouteEvent -= ChangedRoute;
		base.UnregisterEnemy();
	}

	protected override void UnregisterPooled()
	{
		base.UnregisterPooled();
		HasAlignedWithPlayer = false;
		HasMovementNode = false;
		IsVisible = false;

		if(UsesCircularMotion)
		{
			CircularMotionModule.ForceStop();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		if(ChargeUp != null)
		{
			// A pooled drone only stops its charge-up; otherwise the charge-up and the GameObject
			// are destroyed.
			if(IsPooled == false)
			{
				ChargeUp.Remove();
			}
			else
			{
				ChargeUp.Stop();
			}
		}

		if(DeathSound != null)
		{
			SoundPlayer.PlaySound(DeathSound, GorePoint);
		}

		RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);

		if(ExplodingPTFXManager)
		{
			ExplodingPTFXManager.Explode(IsPooled);
		}
		
		MeshFX.StopDamageFlash();

		if(IsPooled == false)
		{
			GameObject.Destroy(gameObject);
		}
	}
}
