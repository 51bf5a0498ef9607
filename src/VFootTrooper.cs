/*
 * A pooled trooper enters by dropping from above or leaping along an arc, then fights from its
 * assigned position. TrooperSetup picks the entry from the spawn type. UpdateFixed handles falling
 * and marching, while coroutines handle the leap, the fire loop, the charge-up and the death
 * flight. Shots are timed by the saved position's shared timer, and troopers marked CanRun fire
 * twice before marching forward and removing themselves. Death either plays an animation in place
 * or flings the body back, and the trooper returns itself to the pool.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Serialization;

public class VFootTrooper : Character
{
	[SerializeField] private ChargeUpFX ChargeUp = null;
	[SerializeField] private SoundData[] DeathVocalArray = null;
	[SerializeField] private SoundData[] DeathSoundArray = null;

	/// <summary>
	/// Used both for the landing height and for raising target points above the ground.
	/// </summary>
	protected virtual float GroundOffsetY {get{return 0.4f;}}
	
	private const float TerminalVelocityY = -8;
	private const float FallAcc = 2f;
	private const float RunSpeedBase = 3.5f;

	private Quaternion RotationTarget {get;set;}
	
	private float SurfaceY {get;set;}
	
	private GroundedStateType GroundedState {get;set;}

	private TrooperSpawnType SpawnType {get;set;}

	private Therion Therion {get{return RunnerStage.Player.PlayerControl.Therion;}}

	private UnityEngine.Vector3 BattleCentrePoint {get;set;}
	protected TherionBattleManager ShooterManager {get;set;}
	private UniversalTimer UniversalShotTimer;

	protected override bool AutoReturnToPool {get{return false;}}
	/// <summary>
	/// The landing height comes from the battle centre, not the target point. Drops and fly-back
	/// landings both snap to it.
	/// </summary>
	private float LandingY {get{ return BattleCentrePoint.y + GroundOffsetY; }}
	
	private float RunSpeed {get;set;}
	private Vector3 TargetPos {get;set;}

	private Vector3 MarchingForwardDir {get;set;}
	
	private TrooperActivityType ActivityType {get;set;}
	private bool HasRestoredSpawnPoint {get;set;}

	private float WaitCounter {get;set;}
	private float WaitCounterTarget {get;set;}

	private enum GroundedStateType
	{
		Grounded,
		DroppingDown,
		Parabola,
		FlyingBack
	}

	private enum TrooperActivityType
	{
		Spawning,
		Waiting,
		MarchingIntoBattle,
		MarchingOutOfBattle,
		Shooting,
		Leaping
	}

	private int AttackCount {get;set;}
	
	private TrooperPositionData SavedTrooperData {get;set;}
	
	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		if(ChargeUp != null) ChargeUp.BaseInitiate(runnerStage);

	}
	
	public void TrooperSetup(TrooperSpawnType spawnType, TherionBattleManager therionShooterManager, TrooperPositionData trooperPositionData, Quaternion rotation, UnityEngine.Vector3 battleCentrePoint, Vector3 forward)
	{
		SpawnType = spawnType;
		SavedTrooperData = trooperPositionData;

		HasRestoredSpawnPoint = false;

		PersonalForward = forward;
		
		AttackCount = 0;
		ActivityType = TrooperActivityType.Spawning;
		WaitCounter = 0;
		// Speed varies per trooper, from 3.325 to 3.675 units/s.
		RunSpeed = RunSpeedBase * Random.Range(0.95f,1.05f);
		BattleCentrePoint = battleCentrePoint;
		ShooterManager = therionShooterManager;
		
		MarchingForwardDir = forward;
		
		// Interpolation is off while the trooper is placed and restored at the end, so the jump to
		// the spawn point is not smoothed from its previous pooled position.
		RB.interpolation = RigidbodyInterpolation.None;
		
		SetPosition3D(trooperPositionData.SpawnPoint);

		RotationTarget = rotation;
		Rotation = rotation;
		transform.rotation = rotation;
		PlayAnim(Constants.AnimationStates.Leap);
		// UpdateFixed moves falling troopers. RoutineLeap moves leaping ones and starts firing
		// itself on landing.
		switch(spawnType)
		{
			case TrooperSpawnType.FallFromCeiling:
			{
				GroundedState = GroundedStateType.DroppingDown;
				TargetPos = trooperPositionData.TargetPoint + Vector3.up * GroundOffsetY;
				// The drop starts at terminal speed, and FallAcc only pulls it toward that same
				// value, so it falls at a steady 8 units/s.
				Velocity = new Vector3(0, TerminalVelocityY, 0);
				break;
			}
			case TrooperSpawnType.AxeTrooper:
			case TrooperSpawnType.GroundTrooperLeapIn:
			{
				ActivityType = TrooperActivityType.Leaping;
				Velocity = Vector3.zero;
				StartCoroutine(RoutineLeap(trooperPositionData.TargetPoint + Vector3.up * GroundOffsetY));
				break;
			}
		}

		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}

	public override void Deactivate()
	{
		
	}
	
	public override void UpdateNonFixed()
	{
		UpdateDamageAccumulation();
		// After a drop landing the trooper waits 0.35–0.7s, then runs toward TargetPos.
		if(ActivityType == TrooperActivityType.Waiting)
		{
			WaitCounter += Time.deltaTime;
			if(WaitCounter >= WaitCounterTarget && IsAlive)
			{
				WaitCounter = 0;
				ActivityType = TrooperActivityType.MarchingIntoBattle;
				PlayAnim(Constants.AnimationStates.Run,0.15f);
			}
		}
	}
	
	public override void UpdateFixed()
	{
		if(IsAlive)
		{
			switch(GroundedState)
			{
				case GroundedStateType.Grounded:
				{
					switch(ActivityType)
					{
						case TrooperActivityType.MarchingIntoBattle:
						case TrooperActivityType.MarchingOutOfBattle:
						{
							// MoveTowards ends exactly on TargetPos, so the equality check is
							// reliable. Arrival either starts firing or, when marching out,
							// removes the trooper.
							Position3D = Vector3.MoveTowards(Position3D, TargetPos, Time.deltaTime * RunSpeed);
							if (Position3D == TargetPos)
							{
								switch (ActivityType)
								{
									case TrooperActivityType.MarchingIntoBattle:
									{
										ActivityType = TrooperActivityType.Shooting;
										PlayAnim(Constants.AnimationStates.Idle, 0.15f);
										StartCoroutine(RoutineFire());
										break;
									}
									case TrooperActivityType.MarchingOutOfBattle:
									{
										RemoveInstantly();
										break;
									}
								}
							}
							break;
						}
					}
					break;
				}
				case GroundedStateType.DroppingDown:
				{
					var v = Velocity.y;
					v = Mathf.MoveTowards (v, TerminalVelocityY, Time.deltaTime * FallAcc);
					Velocity = new Vector3(Velocity.x, v, Velocity.z);
					Position3D = Position3D + Velocity * Time.deltaTime;

					// Crossing below the landing height clamps the trooper onto it and starts the
					// waiting phase.
					if (Position3D.y <= LandingY)
					{
						Position3D = new Vector3(Position3D.x, LandingY, Position3D.z);
						GroundedState = GroundedStateType.Grounded;
						PlayAnim(Constants.AnimationStates.Idle, 0.1f);
						ActivityType = TrooperActivityType.Waiting;
						Velocity = Vector3.zero;
						WaitCounterTarget = Random.Range(0.35f, 0.7f);
					}
					break;
				}
			}
		}
		
		// This runs even after death, so the body keeps easing toward RotationTarget.
		Rotation = Quaternion.Slerp(Rotation, RotationTarget, Time.deltaTime * 7);	
		RB.MovePosition(Position3D);
		RB.MoveRotation(Rotation);
	}
	

	private IEnumerator RoutineFire()
	{
		// The trooper turns toward Therion on the ground plane, and shots then follow
		// transform.forward.
		RotationTarget = Quaternion.LookRotation(Calculations.GetFlattenedDirBetween2Vectors(Position3D, Therion.transform.position));
		
		// As with other timer-driven shooters, seeding 0.1 below the reading prevents an immediate
		// shot. A later reading below the previous one marks a wrap.
		var counter = SavedTrooperData.ShotTimer.GetCounterFromOffset(SavedTrooperData.ShotTimerOffset) - 0.1f;
		while(IsAlive)
		{
			if(Stage.CanUpdate)
			{
				var t = SavedTrooperData.ShotTimer.GetCounterFromOffset(SavedTrooperData.ShotTimerOffset);
				if(t < counter)
				{
					// Troopers that cannot run fire on every wrap for as long as they live.
					if(SavedTrooperData.CanRun == false)
					{
						Fire();
					}
					else
					{
						// Pre-increment: the first two wraps fire, and the third sends the trooper
						// 5 units along PersonalForward, where arrival removes it.
						if(++AttackCount < 3)
						{
							Fire();
						}
						else
						{
							RestoreSpawnPoint();

							ActivityType = TrooperActivityType.MarchingOutOfBattle;
							PlayAnim(Constants.AnimationStates.Run, 0.15f);
						
							RotationTarget = Quaternion.LookRotation(PersonalForward);
							TargetPos = Position3D + PersonalForward * 5;
						}
					}
				}
				
				counter = t;
			}

			yield return null;
		}
	}
	
	private void Fire()
	{
		// Both shooting types charge up and then shoot. AxeTrooper calls the virtual ThrowAxe,
		// which is empty here.
		switch(SpawnType)
		{
			case TrooperSpawnType.FallFromCeiling:
			{
				StartCoroutine(RoutineChargeUpAndFire());
				break;
			}
			case TrooperSpawnType.AxeTrooper:
			{
				ThrowAxe();
				break;
			}
			
			case TrooperSpawnType.GroundTrooperLeapIn:
			{
				StartCoroutine(RoutineChargeUpAndFire());
				break;
			}
		}
	}
	
	private IEnumerator RoutineChargeUpAndFire()
	{
		float timer = 0;
		
		ChargeUp.Play();
				
		// Only frames where the stage can update count toward the 0.6s charge, and death during
		// the charge cancels the shot.
		while(timer < 0.6f && IsAlive)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}
			yield return null;
		}
		
		if(IsAlive)
		{
			ChargeUp.Stop();
			RunnerStage.FirePooledProjectile(PooledProjectileType.TrooperShot, TurretPoint, transform.forward, PersonalRight,Turret, AttackerType.Enemy, ProjectileSpeed, true);	
		}
	}

	protected virtual void ThrowAxe()
	{
		
	}
	
	private IEnumerator RoutineLeap(Vector3 targetPos)
	{
		GroundedState = GroundedStateType.Parabola;
		
		const float Speed = 2.6f;
		
		Vector3 startPos = Position3D;
		
		float timer = 0;
		
		var distance = UnityEngine.Vector3.Distance(startPos, targetPos);
		
		// Flight time scales with distance at 2.6 units/s, so 5.2 units takes 2s.
		var duration = distance/Speed;
		
		timer = 0;
		float height = 2.2f;
		
		while(timer < 1 && IsAlive)
		{
			if(Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				// With u = |0.5 − t| / 0.5, the arc adds 2.2·(1 − u²). It peaks at 2.2 above the
				// straight line at t = 0.5 and adds 0 at both ends.
				var v = Vector3.Lerp(startPos, targetPos, timer);
				var y = startPos.y + (targetPos.y - startPos.y) * timer + 
					height * (1f - Mathf.Abs(0.5f - timer) / 0.5f * (Mathf.Abs(0.5f - timer) / 0.5f));

				Position3D = new Vector3(v.x, y, v.z);
			}

			// UpdateFixed has no Parabola case, so it only pushes this Position3D to the
			// rigidbody.
			yield return RunnerStage.YieldFixedUpdate;
		}
		
		if(IsAlive)
		{
			GroundedState = GroundedStateType.Grounded;
			PlayAnim(Constants.AnimationStates.Idle, 0.1f);
			
			StartCoroutine(RoutineFire());
		}
	}

	public override void RemoveInstantly()
	{
		// Pool return and hiding happen here only for a living trooper, and the base removal runs
		// either way.
		if(IsAlive)
		{
			RB.interpolation = RigidbodyInterpolation.None;
			EnemyControl.ReturnToPool();
			IsVisible = false;
			Animator.enabled = false;
		}
		
		base.RemoveInstantly();
	}
	
	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		
		RestoreSpawnPoint();
				
		RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, GorePoint, Quaternion.identity);
		if(Random.value < 0.6f)
		{
			var randomJumpSound = Random.Range(0, DeathVocalArray.Length);
			SoundPlayer.PlaySound(DeathVocalArray[randomJumpSound]);
		}
		
		var randomSound = Random.Range(0, DeathSoundArray.Length);
		SoundPlayer.PlaySound(DeathSoundArray[randomSound]);

		// The body is flung back when airborne, when hit by an explosion or melee, or on 30% of
		// other deaths. Otherwise the death animation plays in place.
		if(GroundedState != GroundedStateType.Grounded || damageData.AttackType == AttackType.Explosion || damageData.AttackType == AttackType.Melee || Random.value > 0.7f)
		{
			EnemyControl.Activate(false, global::SpawnType.Instant);
			if (damageData.AttackType == AttackType.Explosion)
			{
				Exploded(damageData);
			}
			else
			{
				BlownUp(damageData);
			}
			return;
		}
		
		PlayAnim(Constants.AnimationStates.Death, 0.15f);
		EnemyControl.Activate(false, global::SpawnType.Instant);
	}
	
	private void BlownUp(DamageData damageData)
	{
		// Flattening keeps the push horizontal, and RoutineFlyBack adds the upward part.
		var flyBackDir = Calculations.GetFlattenedDir(damageData.HitDir3D);

		PlayAnim(Constants.AnimationStates.Fall,0.3f);
		StartCoroutine(RoutineFlyBack(flyBackDir));
	}

	/// <summary>
	/// Subclasses can override this, and by default it behaves like BlownUp.
	/// </summary>
	protected virtual void Exploded(DamageData damageData)
	{
		BlownUp(damageData);
	}

	private IEnumerator RoutineFlyBack(Vector3 flyBackDir)
	{

		bool flyingBack = true;

		// The push is 2–2.5 units/s horizontally and 1.8–2.5 units/s upward. Gravity of 8/s² then
		// caps the fall at 20 units/s.
		Velocity = flyBackDir * Random.Range(2f, 2.5f) + Vector3.up * Random.Range(1.8f, 2.5f);

		float rayLength = 1f;
		float removeY = LandingY - 3f;
		var fallAcc = 8f;

		var terminalVelocityY = -20f;
		
		RotationTarget = Quaternion.LookRotation(-flyBackDir);

		while (flyingBack)
		{
			if(Stage.CanUpdate)
			{
				var v = Velocity.y;
				v = Mathf.MoveTowards(v, terminalVelocityY, Time.deltaTime * fallAcc);

				Velocity = new Vector3(Velocity.x, v, Velocity.z);
				Position3D = Position3D + Velocity * Time.deltaTime;

				// Ground is checked only while falling. The ray starts 1 unit above and reaches
				// GroundOffsetY below, and a body that drops 3 units below the landing height
				// without a hit is removed.
				if (v < 0)
				{
					RaycastHit hit;
			 		if(Physics.Raycast(Position3D + Vector3.up * rayLength, Vector3.down, out hit, rayLength + GroundOffsetY, ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Ignore))
					 {
						Position3D = new Vector3(Position3D.x, LandingY, Position3D.z);
						Velocity = Vector3.zero;
						PlayAnim(Constants.AnimationStates.Death2, 0.2f);
						flyingBack = false;
					 }
					else if (Position3D.y < removeY)
					{
						flyingBack = false; 
						Velocity = Vector3.zero;
						RemoveInstantly();
					}
				}

				Rotation = Quaternion.Slerp(Rotation, RotationTarget, Time.deltaTime * 7f);
								
				RB.MovePosition(Position3D);			
				RB.MoveRotation(Rotation);
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Starts a one-second delay, after which the trooper is hidden and returned to the pool.
	/// </summary>
	public override void AE_DeathFinished()
	{
		base.AE_DeathFinished();
		StartCoroutine(RoutineDeathDelay());
	}

	private IEnumerator RoutineDeathDelay()
	{
		yield return new WaitForSeconds(1f);
		IsVisible = false;
		RB.interpolation = RigidbodyInterpolation.None;
		EnemyControl.ReturnToPool();
	}

	protected override void UnregisterPooled()
	{
		// Clearing callbacks and the first-view flag lets a pooled trooper be reused from a fresh
		// state. Stopping ChargeUp ends an effect left playing by a death mid-charge.
		FixedUpdateFunction = null;
		EntityTakenDamageFunction = null;
		HasComeIntoActiveViewForFirstTime = false;
		if(ChargeUp != null) ChargeUp.Stop();
	}

	private void RestoreSpawnPoint()
	{
		// The flag, reset in TrooperSetup, makes this run at most once per spawn, whether reached
		// by dying or by marching out.
		if(!HasRestoredSpawnPoint)
		{
			switch(SpawnType)
			{
				case TrooperSpawnType.FallFromCeiling:
				{
					break;
				}
			}
			
			HasRestoredSpawnPoint = true;
		}
	}
}
