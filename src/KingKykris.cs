/*
 * Runs the King Kykris boss fight as a sequence of stages held in ActionMode: None, then
 * Descending, then MovingToMainBattle, then MainBattle. Public event methods step through the
 * cocoon intro (StartCocoonShake, FireCocoonShot, EmergeFromCocoon) and then start the descending
 * attack and the move to the final chamber. Until MainBattle, several coroutines write FlightPos,
 * and UpdateFixed moves the rigidbody to FlightPos plus a circular-motion offset. In MainBattle
 * the free-flight module moves the boss instead, while RoutineFinalChamberActivity alternates two
 * swipe attacks with two flamethrower bursts. Damage interrupts and animation events clear the
 * IsAttacking and IsInterrupted flags that gate this loop.
 */
using Rewired;
using System;
using System.Collections;
using UnityEngine;

public class KingKykris : KykrisBase
{
	/// <summary>
	/// Stages only move forward through ET_ and Reached calls, and the coroutine loops end when
	/// their stage is left.
	/// </summary>
	private enum KykrisActionMode
	{
		None,
		Descending,
		MovingToMainBattle,
		MainBattle
	}

	private enum KingKykrisAttackModeType
	{
		Flamethrower,
		Swipe
	}

	[SerializeField]
	private FreeFlightModule FFM;

	[SerializeField]
	private KykrisCocoon Cocoon;

	[SerializeField]
	private MeleeWeapon[] ClawArray;

	[SerializeField]
	private Transform SwarmBallSpawnPointTrans;

	[SerializeField]
	private Transform IntroFlyToPointTrans;

	[SerializeField]
	private Transform FinalChamberFlyToPointTrans;

	[SerializeField]
	private GameObject EnemyWormObj;

	[SerializeField]
	private GameObject FlamethrowerObj;

	[SerializeField]
	private MovementBarricade SwarmBarricadeDescending;

	[SerializeField]
	private MovementBarricade SwarmBarricadeFinalChamber;

	[SerializeField]
	private ChargeUpFX InCocoonChargeUp;

	[SerializeField]
	private Transform InCocoonTurret;

	[SerializeField]
	private SoundData InCocoonShotSound;

	[SerializeField]
	private SoundData LaunchSwarmBallSound;

	[SerializeField]
	private SoundData SwooshMoveSound;

	[SerializeField]
	private EnemySplinePath[] WormSplinePathArray;

	private const float SwipeMovementSpeedMultiplier = 1.5f;

	public override int HP
	{
		get
		{
			return this._HP;
		}
		set
		{
			// Before MainBattle the floor is 1, so damage can never bring HP to 0. For example,
			// setting -5 while Descending stores 1.
			int hpMin = 1;
			if (this.ActionMode == KingKykris.KykrisActionMode.MainBattle)
			{
				hpMin = 0;
			}
			this._HP = Mathf.Clamp(value, hpMin, this.HPMax);
		}
	}

	private Flamethrower Flamethrower { get; set; }

	private KingKykris.KykrisActionMode ActionMode { get; set; }

	private bool CanLookAtPlayer { get; set; }

	private bool IsAttacking { get; set; }

	private bool IsInterrupted { get; set; }

	/// <summary>
	/// Counts Powerful hits in MainBattle. It is reset after an interrupt.
	/// </summary>
	private int InterruptCounter { get; set; }

	/// <summary>
	/// Caps the pitch toward the player at ±55 degrees in UpdateNonFixed.
	/// </summary>
	protected virtual float PitchAngleLimit
	{
		get
		{
			return 55f;
		}
	}

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);
		this.InCocoonChargeUp.BaseInitiate(this.RunnerStage);
		if (this.DifficultyLevel == DifficultyType.Hard)
		{
			// On Hard, the free-flight speed range becomes 2..6.
			this.FFM.MinimumSpeed = 2f;
			this.FFM.MaximumSpeed = 6f;
		}
		// Seeds FlightPos from the spawn position so the first UpdateFixed does not pull the body
		// elsewhere.
		this.FlightPos = base.transform.position;
		// Damage taken on collider 0 is scaled to 0.4 until ReachedFinalChamber sets it back to 1.
		this.HitColliders[0].DamageMultiplier = 0.4f;
		this.Animator.SetFloat("FlySpeed", 0f);
		foreach (EnemyWing enemyWing in this.Wings)
		{
			// Starts with every wing unflapped and fully folded.
			enemyWing.UpdateWingAngle(0f, 1f);
		}
	}

	public void StartCocoonShake(float shakeTime)
	{
		// Advances the route over 2 seconds while the mesh shakes for shakeTime.
		this.RunnerStage.AutoMoveToNextNode(2f, null);
		this.MeshFX.Shaker.Shake(0.15f, shakeTime, null);
	}

	public void EmergeFromCocoon()
	{
		this.RunnerStage.ShakeCamera(0.2f, 0.4f, null);
		this.SoundPlayer.PlaySound(this.ChallengeSound);
		float duration = 2f;
		// The turn, the move, the rotation and the circular motion all run concurrently over the
		// same 2 seconds. Only the move calls back, to ReachedIntroPoint.
		this.TurnModule.Turn(-1, duration, 0f, false, false);
		this.MoveTo(this.IntroFlyToPointTrans.transform.position, duration, EaseType.EaseInOutSine, new Function(this.ReachedIntroPoint));
		this.ChangeRotation(this.MainRouteData.Rotation, duration);
		this.CircularMotionModule.EnableCircularMotion(1f, 0.5f);
		this.EnableWingFlap(true);
		this.EnableAllColliders(true);
	}

	private void ReachedIntroPoint()
	{
		base.StartCoroutine(this.RoutineReachedIntroPointDelay());
	}

	private IEnumerator RoutineReachedIntroPointDelay()
	{
		// After a 1.5 second pause, the boss turns to face straight down and dives 40 units below
		// the intro point over 3 seconds. Then the route traveller speeds up.
		yield return new WaitForSeconds(1.5f);
		Quaternion quaternion = Quaternion.LookRotation(Vector3.down) * Quaternion.AngleAxis(90f, Vector3.up);
		this.ChangeRotation(quaternion, 1.7f);
		this.MoveTo(this.IntroFlyToPointTrans.transform.position - Vector3.up * 40f, 3f, EaseType.EaseInSine, null);
		this.SoundPlayer.PlaySound(this.SwooshMoveSound);
		yield return new WaitForSeconds(0.2f);
		this.RunnerStage.MainRouteTraveller.SpeedUp(1.1f);
		yield break;
	}

	public void ET_StartDescendingAttack()
	{
		this.StartDescendingAttack(false);
	}

	public void StartDescendingAttack(bool testStart)
	{
		// ActionMode is set before StartCoroutine. The coroutine's first step runs immediately and
		// needs Descending for its loop condition to hold.
		base.transform.rotation = this.MainRouteData.Rotation;
		this.ActionMode = KingKykris.KykrisActionMode.Descending;
		this.SoundPlayer.PlaySound(this.SwooshMoveSound);
		base.StartCoroutine(this.RoutineFigureOfEightMovement(testStart));
		// Refills HP to max, since the HP floor of 1 kept it alive during the intro.
		this.HP = this.HPMax;
		this.AddBossBar(BossType.Kykris, false);
		this.RunnerStage.ActivateXylasRage(true);
	}

	public void ET_GoToFinalChamber()
	{
		// If the descending stage was skipped, the boss is activated here and the figure-eight
		// starts already at full weight, so the switch below still has a running coroutine to act
		// on.
		if (this.ActionMode == KingKykris.KykrisActionMode.None)
		{
			this.EnemyControl.Activate(true, SpawnType.Instant);
			this.StartDescendingAttack(true);
			this.EnableAllColliders(true);
			this.EnableWingFlap(true);
			this.Animator.SetFloat("FlySpeed", 1f);
			this.SoundPlayer.MusicController.PlayMiniBossMusic();
		}
		foreach (MeleeWeapon meleeWeapon in this.ClawArray)
		{
			meleeWeapon.Initiate(this.RunnerStage, this, null);
		}
		this.SetupSwarmModule(4);
		// The flamethrower exists only after this call. MainBattle is reached only through
		// MovingToMainBattle, which is set here, so Interrupted and the activity loop can rely on
		// it.
		this.Flamethrower = UnityEngine.Object.Instantiate<GameObject>(this.FlamethrowerObj).GetComponent<Flamethrower>();
		this.Flamethrower.Initiate(this.RunnerStage, this.Turret, AttackerType.Enemy, null);
		this.SoundPlayer.PlaySound(this.SwooshMoveSound);
		// Switching to MovingToMainBattle makes the running figure-eight coroutine blend toward
		// FinalChamberFlyToPointTrans.
		this.ActionMode = KingKykris.KykrisActionMode.MovingToMainBattle;
	}

	private void MoveTo(Vector3 destination, float duration, EaseType easeType, Function reachedDestinationFunction)
	{
		base.StartCoroutine(this.RoutineMoveTo(destination, duration, easeType, reachedDestinationFunction));
	}

	private IEnumerator RoutineMoveTo(Vector3 destination, float duration, EaseType easeType, Function reachedDestinationFunction)
	{
		// Starts from the current FlightPos, not the transform, so moves chain smoothly.
		Vector3 startPoint = this.FlightPos;
		float timer = 0f;
		while (timer < 1f && this.IsAlive)
		{
			if (Stage.CanUpdate)
			{
				// Progress rises by Time.deltaTime/duration per step. For example, with a duration
				// of 2 and a 0.02 step, progress rises by 0.01 per step. Progress does not advance
				// while Stage.CanUpdate is false. A duration of 0 gives an infinite step, which
				// finishes at once.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float ease = Calculations.GetEaseValue(timer, easeType);
				this.FlightPos = Vector3.Lerp(startPoint, destination, ease);
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		// The callback is skipped if the boss died during the move.
		if (this.IsAlive && reachedDestinationFunction != null)
		{
			reachedDestinationFunction();
		}
		yield break;
	}

	private void ChangeRotation(Quaternion targetRotation, float duration)
	{
		base.StartCoroutine(this.RoutineChangeRotation(targetRotation, duration));
	}

	private IEnumerator RoutineChangeRotation(Quaternion targetRotation, float duration)
	{
		// Eases RB.rotation with EaseInOutSine and, unlike RoutineMoveTo, has no alive check.
		Quaternion startRotation = this.RB.rotation;
		float timer = 0f;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float ease = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				this.RB.rotation = Quaternion.Slerp(startRotation, targetRotation, ease);
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		yield break;
	}

	private IEnumerator RoutineFigureOfEightMovement(bool testStart)
	{
		// movementTimer wraps 0..1 every 8 seconds, and angle is that value times 2π.
		float movementTimer = 0f;
		float movementDuration = 8f;
		Vector2 radius = new Vector2(6.6f, 3f);
		float sineWave = 6.28318548f;
		float figureOfEightWeightTimer = 0f;
		float currentWeight = 0f;
		if (testStart)
		{
			// A test start begins fully on the curve, skipping the 3 second rise from below.
			figureOfEightWeightTimer = 1f;
			currentWeight = 1f;
		}
		this.ForcePitchAngle(90f);
		float turnAngleMax = 45f;
		this.CircularMotionModule.ForceStop();
		// Alternates between 0 and 1 and also indexes WormSplinePathArray, so that array needs two
		// entries.
		int wormSpawnState = 0;
		float wormSpawnCentralOffsetX = 3f;
		float wormSpawnRangeMaxX = 3f;
		bool hasStartedMovingToFinalChamber = false;
		float turnAngleMoveToFinalChamberStart = 0f;
		float swarmBallTimer = 0f;
		float swarmBallInterval = 2.5f;
		float swamBallShotSpeed = 12.5f;
		while (this.ActionMode == KingKykris.KykrisActionMode.Descending || this.ActionMode == KingKykris.KykrisActionMode.MovingToMainBattle)
		{
			if (Stage.CanUpdate)
			{
				movementTimer += Time.deltaTime / movementDuration;
				if (movementTimer >= 1f)
				{
					// Subtracting 1 instead of resetting to 0 keeps the leftover phase.
					movementTimer -= 1f;
				}
				float angle = movementTimer * sineWave;
				float cos = Mathf.Cos(angle);
				if (this.ActionMode == KingKykris.KykrisActionMode.Descending)
				{
					// At cos 1 the turn angle is +45, and at cos -1 it is -45, so the yaw follows
					// the horizontal sway.
					float yawT = (cos + 1f) * 0.5f;
					this.TurnAngle = Mathf.Lerp(-turnAngleMax, turnAngleMax, yawT);
				}
				// Figure-eight parametrisation. At angle 0: scale = 2/(3-1) = 1, x = 6.6, y = 0. At
				// angle pi/2: scale = 2/(3+1) = 0.5, x = 0, y = 0. The curve crosses itself at the
				// centre.
				float scale = 2f / (3f - Mathf.Cos(2f * angle));
				float x = scale * cos * radius.x;
				float y = scale * Mathf.Sin(2f * angle) / 2f * radius.y;
				// The point on the curve is raised 4 units and placed in the boss's own up/right
				// frame around the current route position.
				Vector3 a = this.RunnerStage.RoutePosition + this.PersonalUp * (y + 4f) + this.PersonalRight * x;
				Vector3 b = Vector3.zero;
				if (this.ActionMode == KingKykris.KykrisActionMode.Descending)
				{
					if (figureOfEightWeightTimer < 1f)
					{
						// Over 3 seconds, with EaseOutSine, the boss rises from 14 units below the
						// route onto the curve while pitch goes from 90 to -45.
						figureOfEightWeightTimer = Mathf.MoveTowards(figureOfEightWeightTimer, 1f, Time.deltaTime / 3f);
						currentWeight = Calculations.GetEaseValue(figureOfEightWeightTimer, EaseType.EaseOutSine);
						b = this.RunnerStage.RoutePosition - this.PersonalUp * 14f;
						this.FlightPos = Vector3.Lerp(b, a, currentWeight);
						this.PitchAngleTarget = Mathf.Lerp(90f, -45f, currentWeight);
					}
					else
					{
						this.FlightPos = a;
						swarmBallTimer += Time.deltaTime;
						// A swarm ball is fired every 2.5 seconds. The timer resets even if the
						// pool returns no projectile.
						if (swarmBallTimer >= swarmBallInterval)
						{
							Vector3 spawnPos = this.RunnerStage.GetFlattenedZPosition(this.SwarmBallSpawnPointTrans.transform.position, this.PersonalForward);
							Vector3 dir = this.RunnerStage.GetFlattenedZDir(Vector3.down, this.PersonalForward);
							Projectile projectile = this.RunnerStage.FirePooledProjectile(PooledProjectileType.SwarmBall, spawnPos, dir, this.PersonalForward, this.SwarmBallSpawnPointTrans, AttackerType.Enemy, swamBallShotSpeed, true, this.ColliderIgnoreArray, 1f);
							if (projectile != null)
							{
								this.SoundPlayer.PlaySound(this.LaunchSwarmBallSound);
								projectile.GetComponent<SwarmBall>().StartHatchCountDown(2f, this.SwarmBarricadeDescending);
							}
							swarmBallTimer = 0f;
						}
					}
				}
				else
				{
					if (!hasStartedMovingToFinalChamber)
					{
						// Only runs on the first frame of MovingToMainBattle. It records the turn
						// angle so the blend to a turn angle of 90 starts from where the sway left
						// off.
						hasStartedMovingToFinalChamber = true;
						turnAngleMoveToFinalChamberStart = this.TurnAngle;
						this.PitchAngleTarget = 0f;
						this.FacingDir = -1;
					}
					// The weight falls back to 0 over 3.5 seconds, from whatever value it had. The
					// position moves from the curve to the chamber point.
					figureOfEightWeightTimer = Mathf.MoveTowards(figureOfEightWeightTimer, 0f, Time.deltaTime / 3.5f);
					currentWeight = Calculations.GetEaseValue(figureOfEightWeightTimer, EaseType.EaseInOutSine);
					b = this.FinalChamberFlyToPointTrans.transform.position;
					this.FlightPos = Vector3.Lerp(b, a, currentWeight);
					this.TurnAngle = Mathf.Lerp(90f, turnAngleMoveToFinalChamberStart, currentWeight);
					if (Mathf.Approximately(figureOfEightWeightTimer, 0f))
					{
						// ReachedFinalChamber sets MainBattle, which ends this loop.
						this.ReachedFinalChamber();
					}
				}
				// Worms spawn only once the boss is fully on the curve. Each band of cos is only a
				// few frames wide, and the state change stops repeats within a band.
				if (this.ActionMode == KingKykris.KykrisActionMode.Descending && Mathf.Approximately(figureOfEightWeightTimer, 1f))
				{
					if (wormSpawnState != 0)
					{
						if (wormSpawnState == 1)
						{
							if (cos > -0.6f && cos < -0.5f)
							{
								this.SpawnWorm(wormSpawnCentralOffsetX + UnityEngine.Random.Range(-wormSpawnRangeMaxX, wormSpawnRangeMaxX), wormSpawnState);
								wormSpawnState = 0;
							}
						}
					}
					else if (cos < 0.6f && cos > 0.5f)
					{
						// State 0 spawns when cos is in (0.5, 0.6), at x = -3 + Random.Range(-3,
						// 3), so x is in -6..0, using path 0. State 1 then waits for cos in (-0.6,
						// -0.5) and spawns at 0..6 using path 1.
						this.SpawnWorm(-wormSpawnCentralOffsetX + UnityEngine.Random.Range(-wormSpawnRangeMaxX, wormSpawnRangeMaxX), wormSpawnState);
						wormSpawnState++;
					}
				}
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		yield break;
	}

	private void SpawnWorm(float x, int wormSide)
	{
		// The shared path for this side is moved 11 units above the route and recalculated before
		// the new worm reads it.
		Vector3 position = this.RunnerStage.RoutePosition + this.PersonalUp * 11f + this.PersonalRight * x;
		EnemySplinePath enemySplinePath = this.WormSplinePathArray[wormSide];
		enemySplinePath.transform.position = position;
		enemySplinePath.CalculatePath();
		EnemyWormBase component = UnityEngine.Object.Instantiate<GameObject>(this.EnemyWormObj, this.RunnerStage.EnemyHolder.transform).GetComponent<EnemyWormBase>();
		component.EnemyControl.InitiateEnemyControl(this.RunnerStage, null);
		component.SetSpeed(8.75f);
		component.SetupSegments(enemySplinePath, 0f);
	}

	private void ReachedFinalChamber()
	{
		// MainBattle ends the figure-eight loop and stops UpdateFixed from writing the position,
		// so the free-flight module takes over. The HP floor also drops to 0 here.
		this.ActionMode = KingKykris.KykrisActionMode.MainBattle;
		this.FFM.Initiate(null, null, null);
		this.FFM.EnableFreeFlight(true);
		this.HitColliders[0].DamageMultiplier = 1f;
		this.CanLookAtPlayer = true;
		base.StartCoroutine(this.RoutineFinalChamberActivity());
		this.FFM.SetTargetMode(FreeFlightTargetMode.Player);
		this.RunnerStage.Player.AddFacingTarget(this, 0.75f);
	}

	private IEnumerator RoutineFinalChamberActivity()
	{
		// Starts in Swipe with changedAttackMode true, so the first frame applies the swipe speed
		// of 1.5 and a distance of 3.
		KingKykris.KingKykrisAttackModeType attackMode = KingKykris.KingKykrisAttackModeType.Swipe;
		float turnDuration = 0.5f;
		float activityCounter = 0f;
		int activityState = 0;
		bool isFiring = false;
		float swarmSpawnTimer = 0f;
		float swarmSpawnInterval = 3f;
		bool changedAttackMode = true;
		float targetDistanceX = 0f;
		int attackCycleCount = 0;
		while (this.IsAlive)
		{
			if (Stage.CanUpdate)
			{
				if (changedAttackMode)
				{
					changedAttackMode = false;
					// Each mode runs two attack cycles before handing over to the other mode.
					attackCycleCount = 0;
					switch (attackMode)
					{
					case KingKykris.KingKykrisAttackModeType.Flamethrower:
						this.FFM.ChangeSpeedMultiplier(1f, 0.4f);
						targetDistanceX = 6f;
						break;
					case KingKykris.KingKykrisAttackModeType.Swipe:
						this.FFM.ChangeSpeedMultiplier(1.5f, 0.25f);
						targetDistanceX = 3f;
						break;
					}
				}
				// The offset places the boss on the side it faces from. For example, facing 1 in
				// swipe mode gives (-3, 0), to the left of the target.
				this.FFM.TargetAxisOffset = new Vector3((float)this.FacingDir * -targetDistanceX, 0f);
				if (!isFiring && !this.IsAttacking && !this.IsInterrupted)
				{
					// When idle, the boss turns around once the target is behind it along x.
					if (this.FacingDir == 1)
					{
						if (this.AxisPosition.x > this.EnemyControl.TargetAxisPosition.x && !this.TurnModule.IsTurning)
						{
							this.TurnModule.Turn(-1, turnDuration, 0f, false, false);
						}
					}
					else if (this.AxisPosition.x < this.EnemyControl.TargetAxisPosition.x && !this.TurnModule.IsTurning)
					{
						this.TurnModule.Turn(1, turnDuration, 0f, false, false);
					}
				}
				// Swarmers spawn every 3 seconds whatever the attack state.
				swarmSpawnTimer += Time.deltaTime;
				if (swarmSpawnTimer >= swarmSpawnInterval)
				{
					swarmSpawnTimer = 0f;
					Vector3 spawnPos = this.RunnerStage.GetFlattenedZPosition(this.SwarmSpawnPointTrans.transform.position, this.PersonalForward);
					Vector3 dir = this.RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(this.SwarmSpawnPointTrans.transform.position, this.EnemyControl.TargetPosition3D), this.PersonalForward);
					this.SpawnSwarmer(this.SwarmBarricadeFinalChamber, spawnPos, dir);
				}
				if (!this.IsAttacking)
				{
					// The counter still runs while interrupted, but stages only advance when not
					// interrupted.
					activityCounter += Time.deltaTime;
					if (!this.IsInterrupted)
					{
						switch (attackMode)
						{
						case KingKykris.KingKykrisAttackModeType.Flamethrower:
							switch (activityState)
							{
							case 0:
								// Flamethrower sequence: after 2.3 seconds the charge-up starts;
								// 0.75 seconds later, once not turning, the boss fires at half
								// speed; after 1.15 seconds it stops. That is about 4.2 seconds
								// per cycle.
								if (activityCounter >= 2.3f)
								{
									this.FlamethrowerChargeUp.Play();
									this.SoundPlayer.PlaySound(this.HowlSoundArray[2]);
									activityCounter = 0f;
									activityState++;
								}
								break;
							case 1:
								if (activityCounter >= 0.75f && !this.TurnModule.IsTurning)
								{
									this.FFM.ChangeSpeedMultiplier(0.5f, 0.3f);
									isFiring = true;
									this.FlamethrowerChargeUp.Stop();
									this.Flamethrower.ActivateFlame(true, true);
									if (this.CurrentGameData.DifficultyLevel == DifficultyType.Hard)
									{
										// On Hard, plasma volleys are also fired during the flame.
										base.StartCoroutine(this.RoutineFireAlongsideFlamethrower());
									}
									activityCounter = 0f;
									activityState++;
								}
								break;
							case 2:
								if (activityCounter >= 1.15f)
								{
									this.Flamethrower.ActivateFlame(false, true);
									this.FFM.ChangeSpeedMultiplier(1f, 0.3f);
									isFiring = false;
									activityCounter = 0f;
									activityState = 0;
									attackCycleCount++;
									if (attackCycleCount == 2)
									{
										changedAttackMode = true;
										attackMode = KingKykris.KingKykrisAttackModeType.Swipe;
									}
								}
								break;
							}
							break;
						case KingKykris.KingKykrisAttackModeType.Swipe:
							// A swipe starts within 4 units. IsAttacking then pauses this branch
							// until AE_AttackFinished clears it.
							if (this.EnemyControl.DistanceToTargetAxis < 4f)
							{
								this.SoundPlayer.PlaySound(this.HowlSoundArray[0]);
								this.PlayAnimForced(Constants.AnimationStates.AerialAttack, 0.03f);
								this.IsAttacking = true;
								this.FFM.ChangeSpeedMultiplier(0.5f, 0.2f);
								attackCycleCount++;
								if (attackCycleCount == 2)
								{
									changedAttackMode = true;
									attackMode = KingKykris.KingKykrisAttackModeType.Flamethrower;
								}
							}
							break;
						}
					}
				}
			}
			yield return null;
		}
		// Reached only after death. It makes sure no flame or charge-up outlives the boss.
		this.FlamethrowerChargeUp.Stop();
		this.Flamethrower.ActivateFlame(false, true);
		yield break;
	}

	private IEnumerator RoutineFireAlongsideFlamethrower()
	{
		Collider[] ignoreColliderArray = new Collider[]
		{
			this.HitColliders[0].Collider
		};
		float[][] shotOffsetArray = new float[][]
		{
			new float[]
			{
				-20f,
				20f
			},
			new float[]
			{
				0f,
				30f,
				-30f
			},
			new float[]
			{
				-15f,
				15f,
				-45f,
				45f
			}
		};
		float shotInterval = 0.35f;
		// The timer starts above 0.35, so the first volley fires on the first update. Three
		// volleys of 2, 3 and 4 orbs fire 0.35 seconds apart. The sequence stops early on
		// interrupt or death.
		float shotTimer = 1f;
		int volleyCount = 0;
		while (this.IsAlive && volleyCount < shotOffsetArray.Length && !this.IsInterrupted)
		{
			if (Stage.CanUpdate)
			{
				shotTimer += Time.deltaTime;
				if (shotTimer >= shotInterval)
				{
					shotTimer = 0f;
					Vector3 a = Calculations.GetDirBetween2Vectors(this.InCocoonTurret.transform.position, this.RunnerStage.Player.Position3D);
					Vector3 flattenedZPosition = this.RunnerStage.GetFlattenedZPosition(this.InCocoonTurret.transform.position, this.PersonalForward);
					Vector3 forward = this.RunnerStage.GetFlattenedZDir(a, this.PersonalForward);
					for (int i = 0; i < shotOffsetArray[volleyCount].Length; i++)
					{
						// Each orb is the aim direction to the player, rotated about
						// PersonalForward by its offset in degrees.
						this.RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, flattenedZPosition, Quaternion.AngleAxis(shotOffsetArray[volleyCount][i], this.PersonalForward) * forward, this.PersonalForward, this.InCocoonTurret, AttackerType.Enemy, 8f, false, ignoreColliderArray, 1f);
					}
					volleyCount++;
				}
			}
			yield return null;
		}
		yield break;
	}

	public override void UpdateNonFixed()
	{
		if (this.CanLookAtPlayer)
		{
			if (!this.TurnModule.IsTurning)
			{
				// The pitch points at the target within ±55 degrees. The sign flips with facing so
				// the nose tilts the right way on either side.
				Vector2 vector = this.EnemyControl.DirToTargetAxisPositionWithAngleLimit(this.AxisPosition, this.PitchAngleLimit, -this.PitchAngleLimit);
				if (this.FacingDir == 1)
				{
					this.PitchAngleTarget = 90f - Calculations.GetAngle(vector);
				}
				else
				{
					this.PitchAngleTarget = 90f + Calculations.GetAngle(vector);
				}
			}
		}
		else if (this.ActionMode == KingKykris.KykrisActionMode.MainBattle)
		{
			// When not looking at the player in MainBattle, for example after death, the pitch
			// levels to 0.
			this.PitchAngleTarget = 0f;
		}
		base.UpdateNonFixed();
	}

	public override void UpdateFixed()
	{
		base.UpdateFixed();
		if (this.FixedUpdateFunction != null)
		{
			this.FixedUpdateFunction();
		}
		if (this.ActionMode != KingKykris.KykrisActionMode.MainBattle)
		{
			// Outside MainBattle, the body is placed at FlightPos plus the circular-motion offset.
			this.Position3D = this.FlightPos + this.CircularMotionModule.UpdateCircularMotion(this.PersonalUp, this.PersonalRight);
			this.RB.MovePosition(this.Position3D);
		}
	}

	public void FireCocoonShot()
	{
		base.StartCoroutine(this.RoutineFireCocoonShot());
	}

	private IEnumerator RoutineFireCocoonShot()
	{
		this.InCocoonChargeUp.Play();
		float timer = 0f;
		int state = 0;
		float[] shotOffsetArray = null;
		// The fan has 2 shots on Easy, 3 on Normal and 5 on Hard, at speed 5.
		switch (this.RunnerStage.CurrentGameData.DifficultyLevel)
		{
		case DifficultyType.Easy:
			shotOffsetArray = new float[]
			{
				20f,
				-20f
			};
			break;
		case DifficultyType.Normal:
			shotOffsetArray = new float[]
			{
				0f,
				35f,
				-35f
			};
			break;
		case DifficultyType.Hard:
			shotOffsetArray = new float[]
			{
				0f,
				25f,
				-25f,
				50f,
				-50f
			};
			break;
		}
		Collider[] ignoreColliderArray = new Collider[]
		{
			this.Cocoon.HitColliders[0].Collider
		};
		// The charge lasts 0.9 seconds, then a 0.5 second tail follows. The coroutine ends early
		// if the cocoon dies.
		while (this.Cocoon.IsAlive && state < 2)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				switch (state)
				{
				case 0:
					if (timer >= 0.9f)
					{
						this.InCocoonChargeUp.Stop();
						this.SoundPlayer.PlaySound(this.InCocoonShotSound);
						Vector3 a = Calculations.GetDirBetween2Vectors(this.InCocoonTurret.transform.position, this.RunnerStage.Player.Position3D);
						Vector3 flattenedZPosition = this.RunnerStage.GetFlattenedZPosition(this.InCocoonTurret.transform.position, this.PersonalForward);
						Vector3 forward = this.RunnerStage.GetFlattenedZDir(a, this.PersonalForward);
						for (int i = 0; i < shotOffsetArray.Length; i++)
						{
							this.RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, flattenedZPosition, Quaternion.AngleAxis(shotOffsetArray[i], this.PersonalForward) * forward, this.PersonalForward, this.InCocoonTurret, AttackerType.Enemy, 5f, false, ignoreColliderArray, 1f);
						}
						timer = 0f;
						state++;
					}
					break;
				case 1:
					if (timer >= 0.5f)
					{
						timer = 0f;
						state++;
					}
					break;
				}
			}
			yield return null;
		}
		// If the cocoon died before firing, the charge-up effect would otherwise keep playing.
		if (state == 0)
		{
			this.InCocoonChargeUp.Stop();
		}
		yield break;
	}

	public override void AE_SlashStart(int i)
	{
		// Animation slash events are ignored while dead or interrupted.
		if (this.IsAlive && !this.IsInterrupted)
		{
			foreach (MeleeWeapon meleeWeapon in this.ClawArray)
			{
				meleeWeapon.Slash(MeleeAttackType.Normal, 1f, 1f, true);
			}
		}
	}

	public override void AE_SlashFinish(int i)
	{
		if (this.IsAlive && !this.IsInterrupted)
		{
			foreach (MeleeWeapon meleeWeapon in this.ClawArray)
			{
				meleeWeapon.StopSlash();
			}
		}
	}

	public override void AE_AttackFinished(int i)
	{
		this.IsAttacking = false;
		// Restores the swipe-mode speed of 1.5 after the attack's slowdown to 0.5.
		this.FFM.ChangeSpeedMultiplier(1.5f, 0.25f);
	}

	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		base.NonLethalDamageTaken(damageData);
		if (this.ActionMode == KingKykris.KykrisActionMode.MainBattle)
		{
			// Only applies in MainBattle. A SuperPowerful hit interrupts at once, while Powerful
			// hits interrupt on the third. For example, Powerful, Powerful, SuperPowerful
			// interrupts and resets the count to 0.
			if (damageData.ImpactLevel == ImpactLevelType.SuperPowerful)
			{
				this.Interrupted();
				this.InterruptCounter = 0;
				return;
			}
			if (damageData.ImpactLevel == ImpactLevelType.Powerful)
			{
				this.InterruptCounter++;
				if (this.InterruptCounter == 3)
				{
					this.Interrupted();
					this.InterruptCounter = 0;
				}
			}
		}
	}

	public override void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength)
	{
		foreach (MeleeWeapon meleeWeapon in this.ClawArray)
		{
			meleeWeapon.ClashInternal();
		}
		// Knocks the boss back at 6 units, opposite its facing.
		this.FFM.ForceVelocity(this.PersonalRight * -(float)this.FacingDir * 6f, 0.15f, 0.6f);
	}

	public override MeleeWeapon GetMeleeWeaponForSwordLock
	{
		get
		{
			// Returns the first claw, so ClawArray needs at least one entry.
			return this.ClawArray[0];
		}
	}

	private void Interrupted()
	{
		// Clears an active swipe and stops the flame. IsInterrupted stays true until
		// AE_AnimationFinished after the pain animation.
		this.IsInterrupted = true;
		this.IsAttacking = false;
		this.FlamethrowerChargeUp.Stop();
		this.Flamethrower.ActivateFlame(false, true);
		this.SoundPlayer.PlaySound(this.HowlSoundArray[1]);
		foreach (MeleeWeapon meleeWeapon in this.ClawArray)
		{
			meleeWeapon.StopSlash();
		}
		this.FFM.ChangeSpeedMultiplier(1f, 0.2f);
		this.PlayAnimForced(Constants.AnimationStates.Enemy.Pain, 0.05f);
	}

	public override void Freeze(bool freeze)
	{
		// Freezes only the free-flight module; base.Freeze is not called.
		this.FFM.Freeze(freeze);
	}

	public override void AE_AnimationFinished(int i)
	{
		this.IsInterrupted = false;
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		this.PlayAnim(Constants.AnimationStates.Enemy.PainLoop, 0.03f);
		foreach (MeleeWeapon meleeWeapon in this.ClawArray)
		{
			meleeWeapon.CancelSlash();
		}
		// Stops the look-at pitch, slows the boss to a stop over 0.6 seconds and advances the
		// route while the death coroutine runs.
		this.CanLookAtPlayer = false;
		this.RunnerStage.AutoMoveToNextNode(3f, null);
		this.FFM.ChangeSpeedMultiplier(0f, 0.6f);
		base.StartCoroutine(this.RoutineDeath());
	}

	private IEnumerator RoutineDeath()
	{
		// After 3.4 seconds the boss flashes; 0.5 seconds later it hides, drops an orb and
		// explodes.
		yield return new WaitForSeconds(3.4f);
		this.MeshFX.DamageFlash(0);
		yield return new WaitForSeconds(0.5f);
		this.RunnerStage.Player.RemoveFacingTarget(false);
		this.MeshFX.IsVisible = false;
		this.DeathLoopPTFX.Stop(0.3f);
		this.EnableWingFlap(false);
		this.RunnerStage.SpawnPooledItem(PooledItemType.VigorOrb, null, this.CentralPoint, Quaternion.identity, Vector2.zero, FindScreenType.Off, false, ItemMovementType.Static, 0);
		this.Explode();
		this.RunnerStage.ActivateXylasRage(false);
		this.RunnerStage.BossExplode(this.CentralPoint);
		// The weapon drops only if it is not owned yet. BossItemCollected is expected to change
		// the floating state that the loop below waits on.
		if (!this.RunnerStage.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.WrathOfKykris].Owned)
		{
			this.BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
			this.RunnerStage.SpawnWeaponItem(AuxiliaryType.WrathOfKykris, this.CentralPoint, Vector3.zero, 0f, WeaponDropMovementMode.FloatTowardsPlayer, new FunctionBool(this.BossItemCollected));
		}
		this.RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_KYKRIS);
		yield return new WaitForSeconds(1f);
		while (this.BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
		{
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		// After collection and another second, the player turns to face 1 and the route speeds up.
		this.RunnerStage.Player.AutoTurn(1);
		this.RunnerStage.MainRouteTraveller.SpeedUp(1.5f);
		yield break;
	}
}
