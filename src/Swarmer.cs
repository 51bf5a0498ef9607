/*
 * A pooled character that orbits an egg sac and then breaks off to fly at the player.
 * ConnectToEggSac sets up free flight against a barricade, randomises animation and orbit speed,
 * subscribes to the parent's in-view event and starts a fixed-update orbit coroutine. When the
 * player comes within a random 9 to 11 units, StartFlight hands movement to the free flight
 * module, and a second coroutine pushes the body onto the route plane. It is removed once both it
 * and its parent are out of view. Returning to the pool unsubscribes and resets the rigidbody.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Swarmer : Character 
{
	[SerializeField]
	private float OrbitSpeed = 100f;
	[SerializeField]
	private FreeFlightModule FFM = null;

	private Entity Parent { get; set; }
	private Vector3 OrbitCentre { get; set; }
	private bool ParentIsInView { get; set; }
	private bool IsConnectedToSac { get; set; }
	private bool ParentInViewEventAdded { get; set; }
	public override Vector3 PersonalRight { get; set; }

	private const float AlignSelfDotMinimum = 0.05f;
	private float? BaseOrbitSpeed = null;

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        // Pooled instances start hidden and kinematic, with no terrain collisions until
        // ConnectToEggSac and StartFlight switch them on.
        IsVisible = false;
		RB.interpolation = RigidbodyInterpolation.None;
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
		FFM.EnableTerrainCollider(false);
    }

	public void ConnectToEggSac(Entity parent, float orbitDistance, Vector3 centralPointOffset, float angleOffset, float orbitAxisAngle, int orbitDir, MovementBarricade barricade, Collider[] ignoreColliderArray)
	{
		// Null entries are skipped, but the array itself must not be null.
		foreach(Collider cIgnore in ignoreColliderArray)
		{
			if(cIgnore != null)
			{
				Physics.IgnoreCollision(FFM.TerrainCollider, cIgnore, true);
			}
		}
		// The barricade's up, right and forward become this swarmer's personal frame for the orbit
		// and flight.
		FFM.ResetForPooledEnemy();
		FFM.Initiate(FreeFlightUpdate, null, barricade);
		PersonalUp = barricade.transform.up;
		PersonalRight = barricade.transform.right;
		PersonalForward = barricade.transform.forward;

		Animator.SetFloat("Time", Random.Range(0.9f, 1.1f));
		Animator.Play(Constants.AnimationStates.Fly, -1, Random.value);
		IsConnectedToSac = true;
		RB.constraints = RigidbodyConstraints.None;
		transform.position = parent.CentralPoint;
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
		// Sign of orbitDir sets the orbit direction; the 0.8 to 1.2 spread keeps a swarm from
		// moving in lockstep. The serialized value is kept as the base, so it does not compound
		// across calls for the same instance.
		if (!BaseOrbitSpeed.HasValue)
		{
			BaseOrbitSpeed = OrbitSpeed;
		}
		OrbitSpeed = BaseOrbitSpeed.Value * Random.Range(0.8f, 1.2f) * orbitDir;
		ParentIsInView = true;
		Parent = parent;
		OrbitCentre = Parent.CentralPoint + centralPointOffset;
		// Removed in UnregisterPooled, guarded by ParentInViewEventAdded.
		Parent.BecameInViewEvent += ParentBecameInView;
		ParentInViewEventAdded = true;

		StartCoroutine(RoutineUpdateEggSacMovement(orbitDistance, angleOffset, orbitAxisAngle, orbitDir));
	}


    public override void UpdateFixed()
	{
		// While orbiting, the coroutine drives movement. The fixed update function runs only after
		// StartFlight clears IsConnectedToSac.
		if(!IsConnectedToSac && FixedUpdateFunction != null)
		{
			FixedUpdateFunction();
		}
	}

	private IEnumerator RoutineUpdateEggSacMovement(float orbitRadius, float angleOffset, float orbitAxisAngle, int orbitDir)
	{
		float orbitDistanceMultiplier = 0f;
		float extendOrbitDuration = 0.5f;
		float orbitDistanceMultiplierTime = 0f;
		// Both orbit axes are tilted by orbitAxisAngle around world forward, and the position
		// rotates rightDir around upDir.
		Vector3 upDir = Quaternion.AngleAxis(orbitAxisAngle, Vector3.forward) * PersonalUp;
		Vector3 rightDir = Quaternion.AngleAxis(orbitAxisAngle, Vector3.forward) * PersonalRight;
		float attackDistance = Random.Range(9f, 11f);
		bool isOrbiting = true;
		float checkDistanceInterval = 0.3f;
		float checkDistanceCounter = 0f;
		bool canCheckDistance = false;

		while(IsAlive && isOrbiting)
		{
			if(Stage.CanUpdate)
			{
				// The radius eases out from 0 to orbitRadius over 0.5 s, so at 0.25 s the ease
				// input is 0.5.
				orbitDistanceMultiplierTime = Mathf.MoveTowards(orbitDistanceMultiplierTime, 1f, Time.deltaTime / extendOrbitDuration);
				orbitDistanceMultiplier = Calculations.GetEaseValue(orbitDistanceMultiplierTime, EaseType.EaseOutSine);

				// Wraps into 0 to 360 for either orbit direction, assuming one step moves less
				// than 360 degrees.
				angleOffset += OrbitSpeed * Time.deltaTime;
				if (angleOffset >= 360)
				{
					angleOffset -= 360;
				}
				else if (angleOffset < 0)
				{
					angleOffset += 360;
				}
				Vector3 prevPosition = Position3D;
				Position3D = OrbitCentre + Quaternion.AngleAxis(angleOffset, upDir) * (rightDir * orbitRadius * orbitDistanceMultiplier);

				// Heading comes from the last step's movement, so the swarmer faces along its
				// orbit.
				Vector3 orbitForwardDir = Calculations.GetDirBetween2Vectors(prevPosition, Position3D);
				RB.MovePosition(Position3D);

				Rotation = Quaternion.LookRotation(orbitForwardDir, PersonalUp);
				RB.MoveRotation(Rotation);
				// Distance checks start only once the orbit is fully extended, and then run every
				// 0.3 s rather than every step.
				if (canCheckDistance)
				{
					checkDistanceCounter += Time.deltaTime;
					if (checkDistanceCounter > checkDistanceInterval)
					{
						if (Vector3.Distance(Position3D, RunnerStage.Player.Position3D) < attackDistance)
						{
							isOrbiting = false;
							// The last orbit heading and a speed of 1.5 seed free flight, so the
							// break-off carries on from the orbit's motion.
							FFM.Dir = orbitForwardDir;
							FFM.Speed = 1.5f;
							StartFlight();
						}
						checkDistanceCounter = 0f;
					}
				}
				else if (!canCheckDistance && Mathf.Approximately(orbitDistanceMultiplierTime, 1f))
				{
					canCheckDistance = true;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private void FreeFlightUpdate()
	{
		// Turns toward the free-flight direction at 5 × deltaTime per step.
		Rotation = Quaternion.Slerp(Rotation, Quaternion.LookRotation(FFM.Dir, PersonalUp), 5f * Time.deltaTime);
		RB.MoveRotation(Rotation);
	}

	private void StartFlight()
	{
		IsConnectedToSac = false;
		FFM.SetTargetMode(FreeFlightTargetMode.Player);
		FFM.EnableTerrainCollider(true);
		FFM.EnableFreeFlight(true);
		StartCoroutine(RoutineAlign());
	}

	private IEnumerator RoutineAlign()
	{
		bool hasAligned = false;
		float alignSpeed = 1f;

		// Rotation is frozen while velocity changes push the body along MainRouteForward toward
		// the route plane.
		RB.constraints = RigidbodyConstraints.FreezeRotation;
		while(IsAlive && !hasAligned)
		{
			if(Stage.CanUpdate)
			{
				// Each step adds at most 1 unit/s, clamped to the remaining offset: an offset of
				// 0.4 adds 0.4, and an offset of -3 adds -1. Within 0.05 the constraints are set
				// from MainRouteRight and the loop ends.
				float planeDot = -RunnerStage.GetZDotToPlane(RB.position);
				if (Mathf.Abs(planeDot) > AlignSelfDotMinimum)
				{
					float moveAmount = alignSpeed;
					if (planeDot > 0)
					{
						moveAmount = Mathf.Clamp(moveAmount, 0f, planeDot);
					}
					else
					{
						moveAmount = Mathf.Clamp(-moveAmount, planeDot, 0f);
					}
					RB.AddForce(MainRouteForward * moveAmount, ForceMode.VelocityChange);
				}
				else
				{
					SetConstraintsFromRightDir(MainRouteRight, true);
					hasAligned = true;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	
	public void ParentBecameInView(bool inView)
	{
		ParentIsInView = inView;
		// Removal needs both the parent and this swarmer out of view, so each handler checks the
		// other's state.
		if (inView == false && InActiveView == false)
		{
			RemoveInstantly();
		}
	}

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
		if (inView == false && ParentIsInView == false)
		{
			RemoveInstantly();
		}
    }

	public override void Freeze(bool freeze)
	{
		FFM.Freeze(freeze);
	}

	public override void RemoveInstantly ()
	{
		// Acts only while IsAlive, so the two view handlers can both call it.
		if (IsAlive)
		{
			base.RemoveInstantly();
			Animator.enabled = false;
			IsVisible = false;
		}
	}

	protected override void UnregisterPooled()
	{
        base.UnregisterPooled();
		// Unsubscribes only if ConnectToEggSac subscribed, so a swarmer that was never connected
		// does not touch Parent.
		if(ParentInViewEventAdded)
		{
			Parent.BecameInViewEvent -= ParentBecameInView;
			ParentInViewEventAdded = false;
		}

		FFM.EnableFreeFlight(false);
		FFM.EnableTerrainCollider(false);
		IsConnectedToSac = false;
		RB.interpolation = RigidbodyInterpolation.None;
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
		RB.velocity = Vector3.zero;
	}

	protected override void RunDeathAction(DamageData damageData)
    {
		base.RunDeathAction(damageData);
		MeshFX.StopDamageFlash();
		FFM.EnableTerrainCollider(false);
		RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
		SoundPlayer.PlaySound(DeathSound, transform.position);

		// Half of deaths raise the animation's Time value to 1.8 to 2 and explode into parts. The
		// rest just hide the body.
		if (Random.value > 0.5f)
		{
			Animator.SetFloat("Time", Random.Range(1.8f, 2f));
			ExplodeParts(damageData, false);
		}
		else
		{
			IsVisible = false;
		}
	}
}
