/*
 * Runs a boss that rises from hiding and then loops a fixed attack cycle until it dies. Spawn
 * wires the body colliders, spawns the tendril enemies and readies the swarmer projectile pool. Go
 * then starts RoutineAwaken, which slides the body into place and starts the base class's wriggle
 * and aim loops. After the intro, RoutineFireSwarmers and RoutineFireBeam start each other in turn
 * while IsAlive holds. On death the tendrils snap back and explode, live swarmers are detonated,
 * and Finish releases the pool and destroys the object after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipBurster : ShipBursterBase
{
	[SerializeField] private EnemyToken[] TendrilTokenArray;
	[SerializeField] private GameObject ChargeUpObj;
	[SerializeField] private PooledPTFX SmashPTFX;
	[SerializeField] private PooledPTFX EmergePTFX;
	[SerializeField] private GameObject JellyBeamObj;
	[SerializeField] private DamageCollider[] BodyDamageColliderArray;

	/// <summary>
	/// Distance along -transform.forward where the body starts, so the move back to BasePosition in
	/// RoutineAwaken reads as emerging.
	/// </summary>
	private const float HiddenDistance = 6.5f;

	private List<CoiledTentacle> TendrilList { get; set; }
	private ChargeUpFX ChargeUp { get; set; }

	protected override float DeathBendAngle { get { return 135f; } }

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
	}

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);

		// When any body collider's impact fires, HitPlayer runs and every tendril reacts.
		foreach (DamageCollider dcol in BodyDamageColliderArray)
		{
			dcol.ImpactFunction = HitPlayer;
		}

		// Each token spawns its tendril enemy, and its CoiledTentacle is kept in token order; that
		// order sets the stagger for emerging, attacking and exploding.
		TendrilList = new List<CoiledTentacle>();
		foreach (EnemyToken token in TendrilTokenArray)
		{
			RunnerStage.SpawnEnemy(token.SpawnObj, token, false);
			TendrilList.Add(token.EnemyControl.GetComponent<CoiledTentacle>());
		}

		// RoutineFinish removes this pool, so the two calls must stay paired.
		RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.HomingSwarmer, true);

		SmashPTFX.Go(RunnerStage, true);
	}

	protected override void SetInitialPosition()
	{
		// Interpolation is off while the body is teleported, so the Rigidbody doesn't blend from
		// its old position; it is turned back on for the smooth moves later.
		RB.interpolation = RigidbodyInterpolation.None;

		Position3D = BasePosition - transform.forward * HiddenDistance;
		transform.position = Position3D;

		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}

	public override void Go()
	{
		ChargeUp = RunnerStage.CreateChargeUp(ChargeUpObj, Turret.transform, Vector3.zero);

		// CanUpdate must be true before the wriggle and reach loops start, because both run only
		// while it holds.
		CanUpdate = true;
		StartCoroutine(RoutineAwaken());
	}

	private IEnumerator RoutineAwaken()
	{
		yield return new WaitForSeconds(1f);

		// Intro timeline: a 1 s wait, then a 2 s eased slide to BasePosition while tendrils emerge
		// 0.3 s apart and the jaws open, then the wriggle settles and the jaws close before
		// colliders, boss bar and tendril attacks switch on.
		EmergePTFX.Go(RunnerStage, true);

		IsVisible = true;
		StartCoroutine(RoutineMove(BasePosition, 2f, EaseType.EaseOutSine));
		StartCoroutine(RoutineWriggle());

		foreach (CoiledTentacle tendril in TendrilList)
		{
			tendril.Emerge();
			yield return new WaitForSeconds(0.3f);
		}

		OpenJaws(0.8f);
		SoundPlayer.PlaySound(VocalSoundArray[VOCAL_SLOT_EMERGE]);

		yield return new WaitForSeconds(1f);

		ChangeToStandardWriggle(1.25f);

		yield return new WaitForSeconds(1f);

		OpenJaws(0f);
		EnableAllColliders(true);
		AddBossBar(BossType.ShipBurster, false);
		RunnerStage.ActivateXylasRage(true);

		foreach (CoiledTentacle tendril in TendrilList)
		{
			tendril.ShipBursterGo();
			yield return new WaitForSeconds(0.3f);
		}

		// RoutineReach starts only now, so aim tracking begins once the boss can be hit;
		// RoutineFireSwarmers opens the attack cycle.
		StartCoroutine(RoutineReach());
		StartCoroutine(RoutineFireSwarmers());
	}

	private IEnumerator RoutineMove(Vector3 targetPos, float duration, EaseType easeType)
	{
		float timer = 0f;
		Vector3 startPos = Position3D;
		while (timer < 1f)
		{
			// Each fixed step moves the body through RB.MovePosition; paused frames don't advance
			// the timer, so the move resumes instead of jumping ahead.
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float timerEased = Calculations.GetEaseValue(timer, easeType);

				Position3D = Vector3.Lerp(startPos, targetPos, timerEased);
				RB.MovePosition(Position3D);
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private IEnumerator RoutineFireBeam()
	{
		float timer = 0f;
		float chargeDuration = 0f;
		float fireDuration = 1.8f;
		float waitDuration = 0f;

		// Difficulty sets the delay and the charge time; e.g. Hard waits 3 s, charges for 0.9 s,
		// then fires for 1.8 s.
		switch (CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy:
				chargeDuration = 1.3f;
				waitDuration = 4;
				break;

			case DifficultyType.Normal:
				chargeDuration = 1.1f;
				waitDuration = 3.5f;
				break;

			case DifficultyType.Hard:
				chargeDuration = 0.9f;
				waitDuration = 3f;
				break;
		}

		yield return new WaitForSeconds(waitDuration);

		// IsAlive is checked after every wait, so a death partway through doesn't start new poses
		// or attacks.
		if (IsAlive)
		{
			SoundPlayer.PlaySound(VocalSoundArray[VOCAL_SLOT_FIRE_BEAM]);

			ChangeWriggle(0f, 0.2f, chargeDuration);
			ChargeUp.Play();
			OpenJaws(0.85f);
		}

		while (timer < 1f && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / chargeDuration);
			}

			yield return null;
		}

		ChargeUp.Stop();
		timer = 0f;

		LaserBeam jellyBeam = null;
		if (IsAlive)
		{
			jellyBeam = RunnerStage.FireLaserBeam(JellyBeamObj, Turret, AttackerType.Enemy, true);
			// The longer smoothing time slows the aim while the beam is on, so the beam sweeps
			// after the target instead of snapping to it.
			RotDuration = RotDurationFiring;
		}

		while (timer < 1f && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / fireDuration);
			}

			yield return null;
		}

		timer = 0f;

		// jellyBeam stays null if death came before firing, so only a beam that was fired gets
		// stopped.
		if (jellyBeam)
			jellyBeam.Stop();

		if (IsAlive)
		{
			OpenJaws(0f);
		}

		yield return new WaitForSeconds(0.5f);

		if (IsAlive)
		{
			ChangeToStandardWriggle(0.6f);
		}

		yield return new WaitForSeconds(0.5f);

		if (IsAlive)
		{
			RotDuration = RotDurationDefault;
			// This closes the cycle: swarmers start a beam 1.5 s after firing begins, and the beam
			// restarts the swarmers.
			StartCoroutine(RoutineFireSwarmers());
		}

		ChargeUp.Stop();
	}

	private IEnumerator RoutineFireSwarmers()
	{
		// A 2.5 s pause, then a 1 s side bend to 30 degrees, acts as a wind-up before the jaws
		// open.
		yield return new WaitForSeconds(2.5f);

		float sideBendDur = 1f;
		if (IsAlive)
		{
			SideBendDuration = sideBendDur;
			SideBendAngleTarget = 30f;
		}

		yield return new WaitForSeconds(sideBendDur);

		if (IsAlive)
		{
			SideBendDuration = 0.45f;
			SideBendAngleTarget = 0f;
			OpenJaws(0.85f);
		}
		// Firing runs in its own coroutine so the 1.5 s wait below overlaps it; 8 shots at 0.15 s
		// apart take 1.2 s and end before the jaws close.
		StartCoroutine(RoutineFireSwarmersGo());

		yield return new WaitForSeconds(1.5f);

		if (IsAlive)
		{
			OpenJaws(0f);
			ChangeToStandardWriggle(0.6f);
			StartCoroutine(RoutineFireBeam());
		}
	}

	private IEnumerator RoutineFireSwarmersGo()
	{
		SoundPlayer.PlaySound(VocalSoundArray[VOCAL_SLOT_FIRE_WORMS]);
		YieldInstruction spawnInterval = new WaitForSeconds(0.15f);
		// Per-shot angle offsets around MainRouteForward, indexed by shot number; Easy uses only
		// the first 6.
		float[] dirAngleOffset = new float[] { 15f, -30f, 0f, 30f, -8f, 7f, -20f, 5f };
		int spermTotal = 8;
		if (CurrentGameData.DifficultyLevel == DifficultyType.Easy)
		{
			spermTotal = 6;
		}

		for (int i = 0; i < spermTotal; i++)
		{
			if (IsAlive)
			{
				Vector3 currentTurretFireDir = Quaternion.AngleAxis(dirAngleOffset[i], MainRouteForward) * TurretDir;
				Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.HomingSwarmer, TurretPoint, currentTurretFireDir, MainRouteForward, Turret.transform, AttackerType.Enemy, 1f, true, 1f);

				if (projectile)
				{
					// The callback drops the projectile from ProjectileList once it unregisters,
					// so the list holds only live swarmers when RunDeathAction runs.
					projectile.EntityUnregisteredFunction = HomingSpermDied;
					ProjectileList.Add(projectile);
				}
			}

			yield return spawnInterval;
		}
	}

	private void HomingSpermDied(Entity entity)
	{
		if (ProjectileList.Contains(entity))
		{
			ProjectileList.Remove(entity);
		}
	}

	protected override void SpawnItem()
	{
		// The weapon drops only if Electroburst isn't owned. Setting ItemIsFloating makes the base
		// RoutineDeath wait for pickup before Finish; if the weapon is owned, the state is left as
		// it was.
		if (!RunnerStage.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.Electroburst].Owned)
		{
			BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
			RunnerStage.SpawnWeaponItem(AuxiliaryType.Electroburst, HeadBone.transform.position, -HeadBone.transform.right, 5f, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
		}
	}

	private void HitPlayer(DamageData damageData)
	{
		foreach (CoiledTentacle tendril in TendrilList)
		{
			tendril.ShipBursterHitPlayer();
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		foreach (CoiledTentacle tendril in TendrilList)
		{
			tendril.SnapBack();
		}

		if (ProjectileList.Count > 0)
		{
			// A copy is iterated because exploding a projectile may run HomingSpermDied, which
			// removes it from ProjectileList.
			foreach (Entity projectile in new List<Entity>(ProjectileList))
			{
				projectile.RemoveInstantlyAndExplode();
			}
		}

		StartCoroutine(RoutineDestroyTendrils());
	}

	private IEnumerator RoutineDestroyTendrils()
	{
		// One second after death, the tendrils retract and explode in list order, 0.25 s apart.
		yield return new WaitForSeconds(1f);

		foreach (CoiledTentacle tendril in TendrilList)
		{
			tendril.RetractAndExplode();
			yield return new WaitForSeconds(0.25f);
		}
	}

	protected override void Finish()
	{
		RunnerStage.MainRouteTraveller.SpeedUp(1.3f);

		StartCoroutine(RoutineFinish());
	}

	private IEnumerator RoutineFinish()
	{
		// Ten seconds after the route speeds up, setting CanUpdate to false ends the wriggle and
		// reach loops; then the pool is released and the boss destroyed.
		yield return new WaitForSeconds(10f);

		CanUpdate = false;
		RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.HomingSwarmer);
		Destroy(gameObject);
	}
}
