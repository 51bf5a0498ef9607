/*
 * Steers a projectile toward a target every fixed step. Launch first restores any speeds that
 * SetRotationSpeeds or SetMovementSpeeds changed on an earlier pooled use. It then sets the start
 * velocity and either begins homing at once (non-player attackers) or waits for one of the
 * InitiatePlayerHoming or InitiateAngelHoming calls. An auto-spiral mode replaces this.
 * UpdateHoming ramps speed and turn rate from their start to their end values over SpeedUpDuration
 * and picks a direction from the current target source. It then turns Rotation toward that
 * direction at a limited rate and writes the velocity. Optional target-only collision uses an
 * overlap sphere or a distance check in place of the base attack layers.
 */
using UnityEngine;

public class ProjectileHoming : ProjectilePhysics
{
	[SerializeField]
	private float SpeedUpDuration = 1f;
	
	[SerializeField]
	private float SpeedStart = 3f;

	[SerializeField]
	private float SpeedEnd = 10f;
	
	[SerializeField]
	private float TurnSpeedStart = 50f;
	
	[SerializeField]
	private float TurnSpeedEnd;
	
	[SerializeField]
	private float GiveUpTime = 0f;
	
	[SerializeField]
	private float RotationOffset = 0f;
	
	[SerializeField]
	private bool UsesTargetOnlyCollision = false;
	
	[SerializeField]
	private float TargetOnlyCollisionRadius;
	
	[SerializeField]
	private TrailRenderer[] TrailList;
	
	[SerializeField]
	private bool AutoSpiral = false;
	
	[SerializeField]
	private bool TryToAlignSelf = false;
	
	[SerializeField]
	private bool AutoFindTargets = false;
	
	private const float AlignSelfDotMinimum = 0.05f;
	private const float AutoFindTargetInterval = 0.15f;
	
	
	public override ProjectileCategoryType ProjectileCategory { get { return ProjectileCategoryType.Homing; } }
	
	
	private int TargetLayerMask { get; set; }
	
	private TargetData TargetData { get; set; }
	
	private HitCollider TargetHitCollider { get; set; }

	private bool FiringAtScreenPoint { get; set; }
	
	private Vector2 ScreenPointTarget { get; set; }
	
	private Vector3 TargetPoint3D { get; set; }
	
	
	private float AutoSpiralCounter { get; set; }
	
	
	private float OriginalSpeedStart { get; set; }
	
	private float OriginalSpeedEnd { get; set; }
	
	private float OriginalTurnSpeedStart { get; set; }
	
	private float OriginalTurnSpeedEnd { get; set; }
	
	private bool SettingsHaveChanged { get; set; }
	

	private bool CanGiveUp { get; set; }
	
	private bool CanHomeIn { get; set; }
	
	private float HomingTimer { get; set; }

	private float Speed { get; set; }
	
	private bool HasTarget { get; set; }
	
	private Quaternion Rotation { get; set; }
	
	private Vector3 DirToTarget { get; set; }
	
	private float TurnSpeed { get; set; }
	
	private bool HasGivenUp { get; set; }
	
	private float GiveUpCounter { get; set; }
	
	private float GiveUpTurnSpeedChange { get; set; }
	
	private float AlignSelfSpeed { get; set; }
	
	private float AutoFindTargetCounter { get; set; }
	
	private bool IsBeingReflected { get; set; }
	
	public override void Initiate (RunnerStage runnerStage)
	{
		base.Initiate (runnerStage);
		
		// A GiveUpTime of 0 disables giving up. The decay rate means a turn speed of TurnSpeedEnd
		// falls to zero in 1.3 seconds; for example, 65 falls at 50 degrees per second.
		if (!Mathf.Approximately(GiveUpTime, 0f))
		{
			CanGiveUp = true;
			GiveUpTurnSpeedChange = TurnSpeedEnd / 1.3f;
		}
	}
	
	public override void InitiatePooled (ProjectilePool projectilePool, RunnerStage runnerStage, AttackerType attackerType)
	{
		// The inspector values are captured before the base pooled setup, so RunLaunchEvents can
		// undo runtime overrides when the projectile is reused.
		OriginalSpeedStart = SpeedStart;
		OriginalSpeedEnd = SpeedEnd;
		OriginalTurnSpeedStart = TurnSpeedStart;
		OriginalTurnSpeedEnd = TurnSpeedEnd;
		
		base.InitiatePooled (projectilePool, runnerStage, attackerType);
	}
	
	protected override void RunLaunchEvents (float speedMultiplier)
	{
		AlignSelfSpeed = 0f; // This is reset in case an enemy is reused and Aligning Self is used on another enemy in the same pool.
		
		if (SettingsHaveChanged)
		{
			// Restore original speed, which may have been changed when an enemy was used before.
			
			SpeedStart = OriginalSpeedStart;
			SpeedEnd = OriginalSpeedEnd;
			TurnSpeedStart = OriginalTurnSpeedStart;
			TurnSpeedEnd = OriginalTurnSpeedEnd;
			
			SettingsHaveChanged = false;
		}
		
		base.RunLaunchEvents (speedMultiplier);
		
		HomingProjectileGo(speedMultiplier);
	}
	
	protected virtual void HomingProjectileGo(float speedMultiplier)
	{
		RunBasicHomingProjectileLaunch();
	}
	
	protected void RunBasicHomingProjectileLaunch()
	{
		// This start velocity applies to every launch, whether or not homing begins.
		RB.velocity = transform.forward * SpeedStart + InheritedCameraVelocity;
		
		
		// Player projectiles do not home from here; they start homing when InitiatePlayerHoming,
		// InitiatePlayerHomingScreenPoint or InitiateAngelHoming is called.
		if (AttackerType != AttackerType.Player && IsAlive)
		{
			if (!AutoSpiral)
			{
				InitiateHoming();
			}
			else
			{
				AutoSpiralDir = 1; // Start off in the same direction.
				SetupAutoSpiral();
			}
		}
		else if (AutoSpiral)
		{
			SetupAutoSpiral();
		}
	}
	
	private void SetupAutoSpiral()
	{
		AutoSpiralCounter = 0f;
		
		Rotation = Quaternion.LookRotation(Dir, ForwardDir);
		transform.rotation = Rotation;
	}
	
	protected override void SetupAttackLayers(AttackerType attackerType)
	{
		// With target-only collision, the base attack layers are not set up. Only the mask is
		// stored, for the overlap sphere in UpdateTargetOnlyCollision.
		if (!UsesTargetOnlyCollision)
		{
			base.SetupAttackLayers(attackerType);
		}
		else
		{
			TargetLayerMask = ReferenceHolder.GetAttackLayerMask(attackerType);
		}
	}
	
	public override void InitiatePlayerHoming (TargetData targetData)
	{
		// The body must be non-kinematic for the velocity writes in UpdateHoming to move it.
		RB.isKinematic = false;
		TargetData = targetData;
		InitiateHoming();
	}
	
	public override void InitiatePlayerHomingScreenPoint (Vector2 screenPoint)
	{
		RB.isKinematic = false;
		FiringAtScreenPoint = true;
		ScreenPointTarget = screenPoint;
		
		InitiateHoming();
	}
	
	public override void InitiateAngelHoming(HitCollider targetHitCollider)
	{
		RB.isKinematic = false;
		TargetHitCollider = targetHitCollider;
		
		InitiateHoming();
	}
	
	protected override void RunDirectionFacingSetup ()
	{
		// Direction facing is setup in InitiateHoming instead.
	}
	
	private void InitiateHoming()
	{
		CanHomeIn = true;
		HomingTimer = 0f;
		HasTarget = true;
		
		HasGivenUp = false;
		GiveUpCounter = 0f;
			
		// Rotation is the steering heading. It starts from the current direction, so homing begins
		// with no sudden turn.
		Rotation = Quaternion.LookRotation(Dir, ForwardDir);
		transform.rotation = Rotation;
		
		DirToTarget = Dir;
		
		if (AutoFindTargets)
		{
			HasTarget = false;
			// A counter above the 0.15 second interval makes the first homing step search for a
			// target immediately.
			AutoFindTargetCounter = 10f;
		}
	}
	
	protected override void FixedUpdate ()
	{
		base.FixedUpdate ();
		
		if (IsAlive && Stage.CanUpdate)
		{
			// While reflected, homing is skipped so the reflect velocity is not overwritten.
			if (CanHomeIn && !IsBeingReflected)
			{
				UpdateHoming();
			}
			
			if (AutoSpiral)
			{
				UpdateAutoSpiral();
			}
		}
	}
	
	private void UpdateHoming()
	{
		// HomingTimer goes from 0 to 1 over SpeedUpDuration. With the defaults, after 0.5 seconds
		// the speed is lerp(3, 10, 0.5) = 6.5.
		HomingTimer = Mathf.MoveTowards(HomingTimer, 1f, Time.deltaTime / SpeedUpDuration);
		Speed = Mathf.Lerp(SpeedStart, SpeedEnd, HomingTimer);
		
		// After giving up, the turn speed is no longer lerped; the give-up branch below decays it
		// instead.
		if (!HasGivenUp)
		{
			TurnSpeed = Mathf.Lerp(TurnSpeedStart, TurnSpeedEnd, HomingTimer);
		}
		

		if (TryToAlignSelf)
		{
			// When more than 0.05 off the plane, the projectile is nudged along MainRouteForward.
			// The nudge speed ramps toward 10 and each step is clamped so it cannot pass
			// dotToStart; for example, a step of 0.1 against dotToStart 0.08 moves only 0.08.
			float dotToStart = -RunnerStage.GetZDotToPlane(Position3D);

			if (Mathf.Abs(dotToStart) > AlignSelfDotMinimum)
			{
				AlignSelfSpeed = Mathf.MoveTowards(AlignSelfSpeed, 10f, Time.deltaTime * 10f);
				float alignSpeed = AlignSelfSpeed * Time.deltaTime;

				if (dotToStart > 0f)
				{
					alignSpeed = Mathf.Clamp(alignSpeed, 0f, dotToStart);
				}
				else
				{
					alignSpeed = Mathf.Clamp(-alignSpeed, dotToStart, 0f);
				}

				transform.position += MainRouteForward * alignSpeed;
			}
		}
		
		
		if (HasTarget)
		{
			if (AttackerType == AttackerType.Player)
			{
				// Player targets are checked in order: a HitCollider (from angel homing or
				// auto-find) first, then the lock-on TargetData, otherwise the screen point.
				if (AutoFindTargets || TargetHitCollider != null)
				{
					if (TargetHitCollider != null && TargetHitCollider.Parent.IsAlive)
					{
						DirToTarget = Calculations.GetDirBetween2Vectors(Position3D, TargetHitCollider.CentralPoint);
					}
					else
					{
						// Losing the target leaves DirToTarget at its last value, so the
						// projectile keeps turning toward that direction. Only AutoFindTargets can
						// give it a new target afterward.
						HasTarget = false;
						TargetHitCollider = null;
					}
				}
				else
				{
					if (!FiringAtScreenPoint)
					{
						if (TargetData != null && TargetData.IsActive)
						{
							DirToTarget = Calculations.GetDirBetween2Vectors(Position3D, TargetData.HitCollider.CentralPoint);
						}
						else
						{
							HasTarget = false;
							TargetData = null;
						}
					}
					else
					{
						// The screen point is projected into the world again on every step, and
						// TargetPoint3D is also used by UpdateScreenPointCollision.
						TargetPoint3D = RunnerStage.GetPosition3D(ScreenPointTarget);
						DirToTarget = Calculations.GetDirBetween2Vectors(Position3D, TargetPoint3D);
					}
				}
			}
			else
			{
				Vector3 dirToMech = Vector3.zero;
			
				// For non-player attackers, a failed lookup clears HasTarget. Without
				// AutoFindTargets, it is never set again for this launch.
				HasTarget = GetDirToTarget(out dirToMech);
				
				if (HasTarget)
				{
					DirToTarget = dirToMech;
				}
			}
		
			
			// The give-up time only counts while a target is held.
			if (CanGiveUp)
			{
				if (!HasGivenUp)
				{
					GiveUpCounter += Time.deltaTime;
					
					
					if (GiveUpCounter >= GiveUpTime)
					{
						HasGivenUp = true;
					}
				}
				else
				{
					TurnSpeed = Mathf.MoveTowards(TurnSpeed, 0f, Time.deltaTime * GiveUpTurnSpeedChange);
				}
			}
		}
		else if (AutoFindTargets)
		{
			AutoFindTargetCounter += Time.deltaTime;
			
			if (AutoFindTargetCounter >= AutoFindTargetInterval)
			{
				AutoFindTargetCounter = 0f;
				// The search result can be null, in which case the projectile searches again after
				// the next interval.
				TargetHitCollider = FindClosestTarget;
				
				if (TargetHitCollider != null)
				{
					HasTarget = true;
				}
			}
		}
		
		
		// Each step turns by at most TurnSpeed times deltaTime degrees; for example, 50 degrees
		// per second over a 0.02 second step is 1 degree.
		Rotation = Quaternion.RotateTowards(Rotation, Quaternion.LookRotation(DirToTarget, ForwardDir), TurnSpeed * Time.deltaTime);
		
		// The velocity is set outright on every step, so outside forces do not build up while
		// homing.
		Vector3 moveForce = (Rotation * Vector3.forward) * Speed + InheritedCameraVelocity;
		RB.velocity = moveForce;

		// The visible orientation follows the actual velocity, including InheritedCameraVelocity,
		// not just the steering heading.
		RB.MoveRotation( Quaternion.LookRotation(moveForce, ForwardDir) * Quaternion.AngleAxis(RotationOffset + InvertYAngleCurrent - 90f, Vector3.forward) );
		
		
		if (UsesTargetOnlyCollision)
		{
			if (!FiringAtScreenPoint)
			{
				UpdateTargetOnlyCollision();
			}
			else
			{
				UpdateScreenPointCollision();
			}
		}
	}
	
	protected virtual bool GetDirToTarget(out Vector3 dirToTarget)
	{
		// By default, the player's control supplies the direction to its mech and reports whether
		// one was found.
		return RunnerStage.Player.PlayerControl.GetProjectileHomingDirToMech(Position3D, out dirToTarget);
	}
	
	private HitCollider FindClosestTarget
	{
		get
		{
			float closestDistance = Mathf.Infinity;
			HitCollider closestTarget = null;
			
			foreach (HitCollider hitCollider in RunnerStage.HitCollidersInView)
			{
				// Only living targets whose defence level does not exceed this projectile's attack
				// level, and that are on a target layer, are considered. The result is null if
				// none qualify.
				if (hitCollider.Parent.IsAlive && hitCollider.DefenceLevel <= DamageCollider.AttackLevel && TargetLayers.Contains(hitCollider.gameObject.layer))
				{
					float distance = Vector3.Distance(transform.position, hitCollider.CentralPoint);
				
					if (distance < closestDistance)
					{					
						closestDistance = distance;
						closestTarget = hitCollider;
					}
				}
			}
			
			return closestTarget;
		}
	}
	
	private void UpdateAutoSpiral()
	{
		// The spiral uses the same ramp as homing. Each step it rotates the heading around its
		// local up axis by the lerped turn speed, with AutoSpiralDir setting the side.
		AutoSpiralCounter = Mathf.MoveTowards(AutoSpiralCounter, 1f, Time.deltaTime / SpeedUpDuration);
		
		float speed = Mathf.Lerp(SpeedStart, SpeedEnd, AutoSpiralCounter);
		float circleSpeed = Mathf.Lerp(TurnSpeedStart, TurnSpeedEnd, AutoSpiralCounter);
		
		Rotation *= Quaternion.AngleAxis(circleSpeed * AutoSpiralDir * Time.deltaTime, Vector3.up);
		
		Vector3 moveForce = (Rotation * Vector3.forward) * speed + InheritedCameraVelocity;
		RB.velocity = moveForce;
		
		RB.MoveRotation(Rotation * Quaternion.AngleAxis(RotationOffset, Vector3.forward));
	}
	
	public override void ReflectProjectile (Entity parent, Vector3 reflectDir, float reflectSpeed)
	{
		base.ReflectProjectile (parent, reflectDir, reflectSpeed);
		IsBeingReflected = true;
		
		// Homing is already blocked by IsBeingReflected, so this velocity is what the projectile
		// keeps.
		RB.velocity = reflectDir * reflectSpeed;
	}
	
	public void SetRotationSpeeds(float speedStart, float speedEnd)
	{
		TurnSpeedStart = speedStart;
		TurnSpeedEnd = speedEnd;
		// This flag makes the next RunLaunchEvents restore the captured original values.
		SettingsHaveChanged = true;
	}
	
	public void SetMovementSpeeds(float speedStart, float speedEnd)
	{
		SpeedStart = speedStart;
		SpeedEnd = speedEnd;
		SettingsHaveChanged = true;
	}
	
	protected override void EmitTrail (bool com)
	{
		base.EmitTrail(com);
		
		if (TrailList != null)
		{
			foreach (TrailRenderer trail in TrailList)
			{
				// The extra trails follow the same emitting and enabled switches as the base
				// trail.
				trail.emitting = com;
			}
		}
	}
	
	protected override void EnableTrail (bool com)
	{
		base.EnableTrail(com);
		
		if (TrailList != null)
		{
			foreach (TrailRenderer trail in TrailList)
			{
				trail.enabled = com;
			}
		}
	}
	
	private void UpdateTargetOnlyCollision()
	{
		// Any overlapping HitCollider is hit unless an active lock-on exists, in which case only
		// that locked collider is hit.
		Collider[] targetList = Physics.OverlapSphere(RB.position, TargetOnlyCollisionRadius, TargetLayerMask);
		
		if (targetList != null && targetList.Length > 0)
		{
			foreach (Collider targetCollider in targetList)
			{
				// IsAlive is checked for each collider, so no further hits are made once a hit has
				// killed the projectile.
				if (IsAlive)
				{
					HitCollider hitCollider = targetCollider.gameObject.GetComponent<HitCollider>();
					
					if (hitCollider != null)
					{
						if (TargetData != null && TargetData.IsActive)
						{
							if (hitCollider == TargetData.HitCollider)
							{
								HitTarget(hitCollider, RB.position, transform.forward, Vector3.zero);
							}
						}
						else
						{
							HitTarget(hitCollider, RB.position, transform.forward, Vector3.zero);
						}
					}
				}
			}
		}
	}
	
	private void UpdateScreenPointCollision()
	{
		// A screen-point shot explodes and dies once within TargetOnlyCollisionRadius of the
		// projected point.
		if (Vector3.Distance(RB.position, TargetPoint3D) < TargetOnlyCollisionRadius)
		{
			ExplodeProjectile(false);
			Kill(new DamageData());
		}
	}

	public override void UnregisterEnemy ()
	{
		IsBeingReflected = false;
		base.UnregisterEnemy ();
		
		CanHomeIn = false;
		
		if (TargetData != null)
		{
			// The lock-on marker is hidden and released so a pooled reuse does not keep the old
			// lock-on target.
			TargetData.Hide();
			TargetData = null;
		}
	}
}
