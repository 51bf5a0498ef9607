/*
 * Runs one boss mech: it flies in along a spline, lands, and then plugs its own attacks into the
 * shared activity cycle of its base class. ET_EnterBattle sets up the projectile pools, the ground
 * heights and the homing-missile landing point, then starts the path travel.
 * ReachedEndOfSplinePath lowers the mech to a start point, and RoutineStartAttackDelay then either
 * starts the AI or plays the intro trigger. The overrides add a three-way spread shot, a homing
 * shot at the end of each round on Hard, and a landing followed by a missile barrage after melee
 * or a lost sword lock. Every projectile fired is tracked in ProjectileList so death can remove
 * the ones still alive, and this list is only created in ET_EnterBattle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Anvin : AnvinAndZharn
{
	[SerializeField]
	private PooledPTFX LandPTFX;

	[SerializeField]
	private Transform MissileBayTrans;

	[SerializeField]
	private EnemySplinePath EntryPath;

	[SerializeField]
	private Transform GroundLevelTransform;

	[SerializeField]
	private Transform LaunchHomingMissileDestinationTrans;

	[SerializeField]
	private SoundData ShotSound;

	[SerializeField]
	private EventTrigger IntroTrigger;

	private Vector3 LaunchHomingMissileAxisPoint { get; set; }

	private float GroundY { get; set; }

	private float GroundYWithOffset { get; set; }

	private Vector2 StartAxisPosition { get; set; }

	/// <summary>
	/// The horizontal limits sit 1 unit inside the barricade bounds, so a barricade from 0 to 20
	/// gives a range of 1 to 19.
	/// </summary>
	protected override float LeftMovementLimit
	{
		get
		{
			return Barricade.BoundaryXLower + 1f;
		}
	}

	protected override float RightMovementLimit
	{
		get
		{
			return Barricade.BoundaryXUpper - 1f;
		}
	}

	/// <summary>
	/// Both vertical limits are offsets from GroundYWithOffset, so they only mean anything after
	/// ET_EnterBattle has set that value.
	/// </summary>
	protected override float UpperMovementLimit
	{
		get
		{
			return GroundYWithOffset + 2f;
		}
	}

	protected override float LowerMovementLimit
	{
		get
		{
			return GroundYWithOffset + 3.75f;
		}
	}

	protected override int VolleysPerRoundMax
	{
		get
		{
			return 3;
		}
	}

	protected override float AimAngleLimitUpper
	{
		get
		{
			return 55f;
		}
	}

	protected override float AimAngleLimitLower
	{
		get
		{
			return -55f;
		}
	}

	private List<Entity> ProjectileList { get; set; }

	protected override int AttackCountMax
	{
		get
		{
			return 6;
		}
	}

	protected override int SwordLockClashTotal
	{
		get
		{
			return 9;
		}
	}

	protected override float MeleeIdealAttackDistance
	{
		get
		{
			return 2.2f;
		}
	}

	private bool HasAlreadySeenIntro { get; set; }

	private float[] ShotAngleArray { get; set; }

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);
		// Degrees of rotation about PersonalForward for each shot in a volley: one straight shot
		// and two at 22 degrees to either side.
		ShotAngleArray = new float[] { 0f, -22f, 22f };
	}

	public override void ET_EnterBattle()
	{
		base.ET_EnterBattle();
		// The missile pool is registered here because the barrage pulls AnvinHomingMissile from
		// the pool. The green homing pool below is added only on Hard, which matches the only case
		// where FireFinalShotOfVolley fires one.
		RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.AnvinHomingMissile, true);
		ProjectileList = new List<Entity>();
		// Detaching the landing effect leaves it as a root object, so it stays wherever Landed
		// puts it instead of following the mech.
		LandPTFX.transform.SetParent(null);
		ActivateBackBooster(true);
		FacingDir = -1;
		PlayAnim(Constants.AnimationStates.Fly, 0f);
		ForceAnimationDir(Vector2.right);
		GroundY = GroundLevelTransform.transform.position.y;
		// Worked example: GroundY 2 with CollisionLower 0.5 gives 1.5. The movement limits, the
		// missile landing point and the start point all build on these two heights.
		GroundYWithOffset = GroundY - CollisionLower;
		// The x value is the destination transform projected onto PersonalRight, which turns a
		// world position into a route-axis coordinate. The y value is just above
		// GroundYWithOffset, and RoutineHomingMissileLanding lands on this point.
		LaunchHomingMissileAxisPoint = new Vector3(Vector3.Dot(PersonalRight, LaunchHomingMissileDestinationTrans.transform.position), GroundYWithOffset + 0.15f);
		TravelAlongPath(EntryPath, 25f, true);
		if (DifficultyLevel == DifficultyType.Hard)
		{
			RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.GreenHomingPlasma, false);
		}
	}

	protected override void ReachedEndOfSplinePath()
	{
		base.ReachedEndOfSplinePath();
		JetSoundLoop.FadeOut(0.15f);
		SoundPlayer.PlaySound(VocalSoundArray[0]);
		RestoreAnimationState(0.35f);
		SetMovementType(MechMovementType.Landing);
		StartCoroutine(RoutineRotateToFacePlayer());
		// Keeps the current x and sets y 4.5 above the ground. MoveTo calls ReachedStartPoint on
		// arrival, which waits 0.2s before starting the fight.
		StartAxisPosition = new Vector2(base.AxisPosition.x, GroundY + 4.5f);
		MoveTo(StartAxisPosition, 7f, null, ReachedStartPoint);
		RunnerStage.AutoMoveToNextNode(2f, null);
	}

	private void ReachedStartPoint()
	{
		StartCoroutine(RoutineStartAttackDelay());
	}

	public void ET_AlreadySeenIntro()
	{
		HasAlreadySeenIntro = true;
	}

	private IEnumerator RoutineStartAttackDelay()
	{
		yield return new WaitForSeconds(0.2f);
		// This flag is only set by the ET_AlreadySeenIntro event, and when set it skips the intro
		// trigger and starts the AI at once.
		if (HasAlreadySeenIntro)
		{
			ET_StartAI();
		}
		else
		{
			IntroTrigger.Trigger(RunnerStage);
		}
	}

	public void EntrySlowDown()
	{
		PlayAnim(Constants.AnimationStates.Mech.SlowDown, 0.8f);
	}

	private IEnumerator RoutineRotateToFacePlayer()
	{
		// The timer runs from 0 to 1 and grows by deltaTime/duration each step, so the turn lasts
		// about 0.8s of unpaused time. Steps where Stage.CanUpdate is false freeze it.
		float timer = 0f;
		float duration = 0.8f;
		Quaternion rotStart = Rotation;
		Quaternion rotTarget = MainRouteData.RotationLeft;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float t = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				Rotation = Quaternion.Slerp(rotStart, rotTarget, t);
				RB.MoveRotation(Rotation);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private void Landed()
	{
		// Uses the mech's x and z but GroundY for height, so the effect appears on the ground
		// under the mech.
		LandPTFX.transform.position = new Vector3(FlightPos.x, GroundY, FlightPos.z);
		LandPTFX.Go(RunnerStage, true);
	}

	public override void ET_StartAI()
	{
		base.ET_StartAI();
		SoundPlayer.MusicController.PlayBossMusic();
		Player.AddFacingTarget(this, 0.5f);
		AddBossBar(BossType.Anvin, false);
		RunnerStage.ActivateXylasRage(true);
		RunActivity(AnvinZharnActivityType.SwordAttack);
	}

	protected override void FireProjectile(Vector3 shotPos, Vector3 baseShotDir)
	{
		SoundPlayer.PlaySound(ShotSound);
		// Each call fires three shots, one per angle, by rotating the aim direction about
		// PersonalForward. Only shots that came back alive are tracked, and their unregister
		// callback takes them out of ProjectileList again.
		for (int i = 0; i < ShotAngleArray.Length; i++)
		{
			Vector3 shotDir = Quaternion.AngleAxis(ShotAngleArray[i], PersonalForward) * baseShotDir;
			Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.GreenPlasmaShot, shotPos, shotDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, false, 1f);
			if (projectile != null && projectile.IsAlive)
			{
				projectile.EntityUnregisteredFunction = ProjectileDestroyed;
				ProjectileList.Add(projectile);
			}
		}
	}

	protected override void FireFinalShotOfVolley(Vector3 shotPos, Vector3 shotDir)
	{
		if (DifficultyLevel == DifficultyType.Hard)
		{
			// The homing plasma is launched with speed 0. It needs the Hard-only pool added in
			// ET_EnterBattle.
			Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.GreenHomingPlasma, shotPos, shotDir, PersonalForward, Turret, AttackerType.Enemy, 0f, false, 1f);
			if (projectile != null && projectile.IsAlive)
			{
				projectile.EntityUnregisteredFunction = ProjectileDestroyed;
				ProjectileList.Add(projectile);
			}
		}
	}

	protected override void StartHomingMissileLanding()
	{
		StartCoroutine(RoutineHomingMissileLanding());
	}

	private IEnumerator RoutineHomingMissileLanding()
	{
		// Approach phase: the wanted speed is the distance times 8, capped at 8. So a distance of
		// 3 gives 24, clamped to 8, while 0.5 gives 4, and the mech slows near the target. The
		// velocity turns toward the wanted value by at most 8 units/s per second.
		float velDistanceMult = 8f;
		float velMax = 8f;
		float acc = 8f;
		bool hasLanded = false;
		bool isLanding = false;
		bool startedLandAnimation = false;
		// The approach aims 4 units above the landing point. Once within 1 unit of it, the routine
		// switches to the vertical drop.
		Vector3 targetPos = LaunchHomingMissileAxisPoint + Vector3.up * 4f;
		TurnModule.Turn(-1, 0.5f, 0f, false, false);
		while (IsAlive && !hasLanded)
		{
			if (Stage.CanUpdate)
			{
				if (!isLanding)
				{
					float dist = Vector3.Distance(base.AxisPosition, targetPos);
					float speed = Mathf.Clamp(dist * velDistanceMult, 0f, velMax);
					Vector3 dir = Calculations.GetDirBetween2Vectors(base.AxisPosition, targetPos);
					Velocity = Vector3.MoveTowards(Velocity, dir * speed, Time.deltaTime * acc);
					Vector3 moveDir = Velocity.normalized;
					AnimationDirTarget = new Vector2(moveDir.x * (float)FacingDir, moveDir.y);
					if (dist < 1f)
					{
						isLanding = true;
					}
				}
				else
				{
					// Drop phase: x speed eases to 0 at 7 per second and y speed heads toward a 6
					// units/s fall. The land animation starts only once, when the mech is within 2
					// units above the point.
					AnimationDirTarget = Vector3.down;
					Vector3 vel = Velocity;
					vel.x = Mathf.MoveTowards(vel.x, 0f, 7f * Time.deltaTime);
					vel.y = Mathf.MoveTowards(vel.y, -6f, 6f * Time.deltaTime);
					Velocity = vel;
					if (!startedLandAnimation && Mathf.Abs(base.AxisPosition.y - LaunchHomingMissileAxisPoint.y) < 2f)
					{
						startedLandAnimation = true;
						SetMovementType(MechMovementType.None);
						PlayAnim(Constants.AnimationStates.Land, 0.15f);
					}
					// If the mech overshoots, it is snapped to the landing height and stopped. The
					// zeroed velocity makes the move step below leave it there.
					if (base.AxisPosition.y <= LaunchHomingMissileAxisPoint.y)
					{
						base.AxisPosition = new Vector2(base.AxisPosition.x, LaunchHomingMissileAxisPoint.y);
						Velocity = Vector3.zero;
						hasLanded = true;
					}
				}
				// Every tick moves the axis position by the velocity, rebuilds the 3D position
				// from it, updates the collisions and moves the rigidbody.
				base.AxisPosition += Velocity * Time.deltaTime;
				FlightPos = GetPosition3DFromAxisPosition;
				Position3D = FlightPos;
				UpdatePosition3DFromCircularMotion();
				UpdateCollisions();
				RB.MovePosition(Position3D);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		Velocity = Vector3.zero;
		// The loop also exits on death, so the barrage only starts if the mech is still alive
		// after a 0.5s pause.
		yield return new WaitForSeconds(0.5f);
		if (IsAlive)
		{
			StartCoroutine(RoutineLaunchMissiles());
		}
	}

	private IEnumerator RoutineLaunchMissiles()
	{
		YieldInstruction yieldInterval = new WaitForSeconds(0.1f);
		float angleUpper = 65f;
		float angleInterval = -17.5f;
		float missileLaunceDistance = 0.1f;
		Vector3 launchPos = FlightPos + Vector3.up * 0.5f;
		SoundPlayer.PlaySound(VocalSoundArray[3]);
		// Pair counts are 4, 5 and 6 for Easy, Normal and Hard. Any other value leaves 0, so no
		// missiles are fired but the routine still returns to firing.
		int missileBarrageTotal = 0;
		switch (DifficultyLevel)
		{
		case DifficultyType.Easy:
			missileBarrageTotal = 4;
			break;
		case DifficultyType.Normal:
			missileBarrageTotal = 5;
			break;
		case DifficultyType.Hard:
			missileBarrageTotal = 6;
			break;
		}
		for (int i = 0; i < missileBarrageTotal; i++)
		{
			int dirInverter = 1;
			// The row angle falls by 17.5 degrees per pair: 65, 47.5, 30, 12.5, -5, -22.5. Each
			// pair fires 0.1s apart per missile, so Hard launches 12 missiles over 1.2s.
			float angle = angleUpper + (float)i * angleInterval;
			for (int ii = 0; ii < 2; ii++)
			{
				if (IsAlive)
				{
					// When dirInverter is -1, both the base direction (-PersonalRight) and the
					// angle are flipped, which mirrors the first missile to the other side.
					Vector3 shotDir = Quaternion.AngleAxis(angle * (float)dirInverter, PersonalForward) * (PersonalRight * dirInverter);
					Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.AnvinHomingMissile, launchPos + shotDir * missileLaunceDistance, shotDir, PersonalForward, MissileBayTrans, AttackerType.Enemy, 1f, true, 1f);
					if (projectile != null && projectile.IsAlive)
					{
						projectile.EntityUnregisteredFunction = ProjectileDestroyed;
						ProjectileList.Add(projectile);
					}
					dirInverter = -dirInverter;
				}
				yield return yieldInterval;
			}
		}
		// After a 1.25s pause the cycle moves on to Firing, whose end returns to SwordAttack
		// through the base RunActivityAfterFiring.
		yield return new WaitForSeconds(1.25f);
		if (IsAlive)
		{
			RestoreAnimationState(0.25f);
			RunActivity(AnvinZharnActivityType.Firing);
		}
	}

	protected override void RunNextActionAfterMeleeAttack()
	{
		// A melee round that runs out of attacks leads to the homing-missile landing.
		RunActivity(AnvinZharnActivityType.HomingMissiles);
	}

	protected override void RecoverFromSwordLockLoss()
	{
		base.RecoverFromSwordLockLoss();
		RunActivity(AnvinZharnActivityType.HomingMissiles);
	}

	private void ProjectileDestroyed(Entity missile)
	{
		// The check keeps repeated callbacks harmless. List.Remove takes out only the first match.
		if (ProjectileList.Contains(missile))
		{
			ProjectileList.Remove(missile);
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		if (ProjectileList.Count > 0)
		{
			// The loop runs over a copy, so the list stays safe to enumerate even if
			// RemoveInstantly triggers ProjectileDestroyed and changes ProjectileList.
			foreach (Entity item in new List<Entity>(ProjectileList))
			{
				if (item != null && item.IsAlive)
				{
					item.RemoveInstantly();
				}
			}
		}
		SetMovementType(MechMovementType.Landing);
		// The death point has the same route x as the missile landing point and sits 4 above the
		// ground. The mech turns halfway there and starts the death speech on arrival.
		Vector3 deathPoint = new Vector3(Vector3.Dot(PersonalRight, LaunchHomingMissileDestinationTrans.transform.position), GroundY + 4f);
		MoveTo(deathPoint, 7f, ReachedHalfwayToDeathPoint, ReachedDeathPoint);
	}

	public override void Explode(Vector3 explodePoint)
	{
		base.Explode(explodePoint);
		RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_ANVIN);
	}

	private void ReachedHalfwayToDeathPoint()
	{
		TurnModule.Turn(-1, 0.35f, 0f, false, false);
	}

	private void ReachedDeathPoint()
	{
		DeathSpeechTrigger.Trigger(RunnerStage);
	}

	protected override void DropWeapon()
	{
		// If the player does not yet own the plasma sword, it drops as a floating pickup and the
		// mech's sword is removed. Otherwise the sword just explodes.
		if (!RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.PlasmaSword].Owned)
		{
			BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
			RunnerStage.SpawnWeaponItem(MeleeType.PlasmaSword, Sword.CentralPointTrans.transform.position, -Sword.transform.right, 2f, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
			Sword.Remove();
			return;
		}
		Sword.Explode(RunnerStage, CentralPoint, default(DamageData));
	}
}
