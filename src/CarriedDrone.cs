/*
 * Runs a drone that rides on a carrier at a fixed offset and, once released, falls, hovers, chases
 * a point near the player and finally flies off. SetAsCarried must come first, because
 * ReleaseDrone reads DroneCarrier for its velocity. While Carried, each UpdateFixed rebuilds
 * FlightPos from the carrier's transform. After release, UpdateFixed steps through FreeFall,
 * Moving, Diving and FlyingAway, adds Velocity into FlightPos and tests for terrain contact.
 * UpdatePosition then turns FlightPos, the circular offset and the spin into rigidbody moves.
 */
using UnityEngine;

public class CarriedDrone : Character
{
	private enum CarriedDroneStateType
	{
		Off,
		Carried,
		FreeFall,
		Moving,
		Diving,
		FlyingAway
	}

	private CarriedDroneStateType State {get;set;}
	private DroneCarrier DroneCarrier {get;set;}
	/// <summary>
	/// x runs along the carrier's forward axis and y along its up axis.
	/// </summary>
	private Vector2 CarryOffset {get;set;}
	private int DroneId {get;set;}
	private Quaternion RotationTarget {get;set;}
	private float DownVelTarget {get;set;}
	private Vector3 FlightPos {get;set;}
	/// <summary>
	/// Sets how much camera velocity is added to the dive velocity; it starts at 1 and falls by 2
	/// per second, so after 0.5 s of diving the drone moves only along its own heading.
	/// </summary>
	private float InheritedVelocityMultiplier {get;set;}
	private float StateCounter {get;set;}

	private float DiveSpeed {get;set;}
	private const float DiveSpeedMax = 7f;
	private float OffsetCounter {get;set;}
	/// <summary>
	/// Randomised to 1.5–2.5 s; each time OffsetCounter reaches it, a new aim angle around the
	/// player is picked.
	/// </summary>
	private float OffsetCounterTarget {get;set;}
	private float CurrentOffsetAngle {get;set;}
	private Quaternion MovementRotation {get;set;}
	/// <summary>
	/// Radius of the ring around the player's centre on which aim points lie.
	/// </summary>
	private const float OffsetAngleDistance = 4f;

	private float SpinAngle {get;set;}

	private int SpinDir {get;set;}
	private int CarrierFacingDir {get;set;}

	[SerializeField] private CircularMotionModule CircularMotionModule;

	private const float ChaseDuration = 8f;

	/// <summary>
	/// State and InheritedVelocityMultiplier are set in SetAsCarried rather than here.
	/// </summary>
	public override void RestoreFromPool()
	{
		base.RestoreFromPool();
		OffsetCounter = 0f;
		StateCounter = 0f;
		SpinAngle = 0f;
		DiveSpeed = 0f;
	}

	public void SetAsCarried(DroneCarrier droneCarrier, int facingDir, int droneId, Vector2 offset, Vector3 up, Vector3 right, Vector3 forward)
	{
		// Interpolation is off while teleporting and back on at the end, so the rigidbody does not
		// interpolate from its previous position.
		RB.interpolation = RigidbodyInterpolation.None;
		CarrierFacingDir = facingDir;
		State = CarriedDroneStateType.Carried;
		CarryOffset = offset;
		DroneCarrier = droneCarrier;
		DroneId = droneId;
		// Carried drones take 0.7 damage; ReleaseDrone restores 1.
		HitColliders[0].DamageMultiplier = 0.7f;
		SpinDir = RunnerStage.GetEnemyCircularMotionDir;
		PersonalUp = up;
		PersonalRight = right;
		PersonalForward = forward;
		InheritedVelocityMultiplier = 1f;

		SetFlightPosFromCarrier();
		SetPosition3D(FlightPos);
		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}

	public void ReleaseDrone()
	{
		HitColliders[0].DamageMultiplier = 1f;
		State = CarriedDroneStateType.FreeFall;
		FlightPos = RunnerStage.GetFlattenedZPosition(Position3D, PersonalForward);
		CircularMotionModule.Dir = RunnerStage.GetEnemyCircularMotionDir;
		CircularMotionModule.EnableCircularMotion(1f, 0.5f);

		// Id 0 settles at −4 and id 1 at −3; any other id leaves DownVelTarget unchanged.
		switch(DroneId)
		{
			case 0:
				DownVelTarget = -4f;
				break;
			case 1:
				DownVelTarget = -3f;
				break;
		}

		Velocity = DroneCarrier.Velocity;
		RotationTarget = RunnerStage.MainRouteData.Rotation;
	}

	private void SetFlightPosFromCarrier()
	{
		FlightPos = DroneCarrier.Position3D + DroneCarrier.transform.forward * CarryOffset.x + DroneCarrier.transform.up * CarryOffset.y;
	}

	public override void UpdateFixed()
	{
		base.UpdateFixed();

		switch(State)
		{
			case CarriedDroneStateType.Off:
			default:
				break;
			case CarriedDroneStateType.Carried:
				if(DroneCarrier != null)
				{
					SetFlightPosFromCarrier();
					Rotation = DroneCarrier.Rotation;
				}
				break;
			case CarriedDroneStateType.FreeFall:
			case CarriedDroneStateType.Moving:
			case CarriedDroneStateType.Diving:
			case CarriedDroneStateType.FlyingAway:

				// Spin grows with DiveSpeed: at the 7 maximum this is 490 degrees per second, and
				// it stays 0 until diving starts, because only Diving and FlyingAway raise
				// DiveSpeed.
				SpinAngle += DiveSpeed * 70f * Time.deltaTime;
				if(SpinAngle >= 360f) SpinAngle -= 360f;

			switch(State)
			{
				case CarriedDroneStateType.FreeFall:
					Velocity = Vector3.MoveTowards(Velocity, Vector3.up * DownVelTarget + RunnerStage.CameraVelocity, Time.deltaTime * 6f);
					// Only the y component is compared, against DownVelTarget alone, even though
					// the target also includes camera velocity.
					if(Mathf.Abs(Velocity.y - DownVelTarget) < 0.25f)
					{
						State = CarriedDroneStateType.Moving;
					}
					break;

				case CarriedDroneStateType.Moving:
					Velocity = Vector3.MoveTowards(Velocity, RunnerStage.CameraVelocity, Time.deltaTime * 4f);
					StateCounter += Time.deltaTime;
					// One second of hovering, or a heavy hit that sets the counter to 1000, starts
					// the dive.
					if(StateCounter >= 1f)
					{
						CurrentOffsetAngle = Random.Range(0f, 360f);
						SetCounterOffsetTarget();
						State = CarriedDroneStateType.Diving;
						StateCounter = 0f;
						// GetRotToPlayer also sets MovementRotation, which the dive velocity below
						// depends on.
						RotationTarget = GetRotToPlayer();
					}
					break;
				case CarriedDroneStateType.Diving:
				case CarriedDroneStateType.FlyingAway:
					if(InheritedVelocityMultiplier > 0f)
					{
						InheritedVelocityMultiplier = Mathf.MoveTowards(InheritedVelocityMultiplier, 0f, Time.deltaTime * 2f);
					}

					if(State == CarriedDroneStateType.Diving)
					{
						// The visible rotation turns at most 150° per second, but the
						// GetRotToPlayer call updates MovementRotation to the full aim every step.
						// In FlyingAway this call is skipped, so the heading freezes and the drone
						// flies straight.
						RotationTarget = Quaternion.RotateTowards(RotationTarget, GetRotToPlayer(), 150f * Time.deltaTime);
						StateCounter += Time.deltaTime;
						if(StateCounter >= ChaseDuration)
						{
							StateCounter = 0f;
							State = CarriedDroneStateType.FlyingAway;
						}
					}
					// Reaches 7 after 1.4 s at 5 per second.
					DiveSpeed = Mathf.MoveTowards(DiveSpeed, DiveSpeedMax, Time.deltaTime * 5f);
					Velocity = Vector3.MoveTowards(Velocity, MovementRotation * Vector3.forward * DiveSpeed + RunnerStage.CameraVelocity * InheritedVelocityMultiplier, Time.deltaTime * 10f);

					OffsetCounter += Time.deltaTime;
					if(OffsetCounter >= OffsetCounterTarget)
					{
						OffsetCounter = 0f;
						CurrentOffsetAngle = Random.Range(0f, 360f);
					}
					break;
			}

			Rotation = Quaternion.Slerp(Rotation, RotationTarget, Time.deltaTime * 7f);
			FlightPos += Velocity * Time.deltaTime;

			// Tests Position3D, which still holds the previous step's position until
			// UpdatePosition runs below.
			UpdateCollision();
			break;
		}

		UpdatePosition();
	}

	private void SetCounterOffsetTarget()
	{
		OffsetCounterTarget = Random.Range(1.5f, 2.5f);
	}

	private Quaternion GetRotToPlayer()
	{
		// The aim point is PersonalUp × 4 rotated by CurrentOffsetAngle about PersonalForward, so
		// angle 0 aims 4 units "above" the player's centre and angle 180 aims 4 units below.
		Vector3 dir = Calculations.GetDirBetween2Vectors(FlightPos,  RunnerStage.Player.CentralPoint + (Quaternion.AngleAxis(CurrentOffsetAngle, PersonalForward) * (PersonalUp * OffsetAngleDistance)));
		MovementRotation = Quaternion.LookRotation(dir, PersonalForward);
		// The extra roll of 90° × CarrierFacingDir affects only the visible rotation;
		// MovementRotation leaves it out so travel direction is unchanged.
		return Quaternion.LookRotation(dir, PersonalForward) * Quaternion.AngleAxis(90f * CarrierFacingDir, Vector3.forward);
	}

	public override void UpdatePosition(float velocityMultiplier = 1f)
	{
		RB.MoveRotation(Rotation * Quaternion.AngleAxis(SpinAngle, Vector3.up));

		// While carried, the position follows the carrier exactly, without the circular bob.
		if(State == CarriedDroneStateType.Carried)
		{
			Position3D = FlightPos;
		}
		else
		{
			Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
		}

		base.UpdatePosition();
	}

	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		base.NonLethalDamageTaken(damageData);

		if(damageData.ImpactLevel > ImpactLevelType.Weak)
		{
			Velocity = damageData.HitDir3D * 8f;

			if(State == CarriedDroneStateType.Moving) StateCounter = 1000f;
		}
	}

	private void UpdateCollision()
	{
		// Any terrain within 0.35 units kills the drone.
		Collider[] hitArray = Physics.OverlapSphere(Position3D, 0.35f, ReferenceHolder.LayerMaskTerrain);
		if(hitArray != null && hitArray.Length > 0)
		{
			Kill(new DamageData());
		}
	}

	public override void UnregisterEnemy()
	{
		base.UnregisterEnemy();
		IsVisible = false;
		State = CarriedDroneStateType.Off;
	}

	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		// Only drones that are flying away and leave view are removed, and this skips the death
		// action.
		if(inView == false && IsAlive && State == CarriedDroneStateType.FlyingAway)
		{
			RemoveInstantly();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		// A released drone fires a plasma orb at the player on death unless it was killed by
		// melee.
		if(State != CarriedDroneStateType.Off && State != CarriedDroneStateType.Carried && damageData.AttackType != AttackType.Melee)
		{
			Vector3 flatForward = RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(CentralPoint, RunnerStage.Player.CentralPoint), PersonalForward);
			Vector3 flatCenter = RunnerStage.GetFlattenedZPosition(CentralPoint, PersonalForward);
			RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, flatCenter, flatForward, PersonalForward, transform, AttackerType.Enemy, ProjectileSpeed);
		}

		base.RunDeathAction(damageData);

		SoundPlayer.PlaySound(DeathSound, GorePoint);
		RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
		ExplodingPTFXManager.Explode(IsPooled);
		MeshFX.StopDamageFlash();
	}
	
}
