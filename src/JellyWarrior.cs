/*
 * A character enemy whose body spins around its forward axis while its tentacles fire sparks at
 * the player; it dies when its last active tentacle is gone. Initiate prepares the tentacles and
 * free flight, and Go places the body at its EnemyToken, running immediately when not pooled or
 * from RestoreFromPool otherwise. Spawn enters by instant start, fly-in or spline path, and each
 * route ends in StartBasicMovement, which runs RoutineFly to steer and RoutineUpdateAI to pick
 * tentacles to fire. On death the remaining tentacles are killed and RoutineDeath fires a ring of
 * projectiles, then explodes and either returns the object to the pool or destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyWarrior : Character
{
	[SerializeField]
	private FreeFlightModule FFM;
	
	[SerializeField]
	private EnemySplineMovementModule SplineMovementModule;
	
	[SerializeField]
	private ParticleSystem InnerPTFX;
	
	[SerializeField]
	private PooledPTFX PreExplodePTFX;

	[SerializeField]
	private List<JellyWarriorTentacle> TentacleList;
	
	[SerializeField]
	private bool IsChampion = false;



	private List<JellyWarriorTentacle> ActiveTentacleList
	{
		get;
		set;
	}
	
	public override Vector3 PersonalRight
	{
		get;
		set;
	}
	
	private float RotationAngle
	{
		get;
		set;
	}
	
	private float DestinationTimer
	{
		get;
		set;
	}
	
	/// <summary>
	/// RoutineDeath unregisters the enemy and returns it to the pool itself after its delays.
	/// </summary>
	protected override bool AutoReturnToPool
	{
		get
		{
			return false;
		}
	}
	
	protected override bool UnregisterOnDeath
	{
		get
		{
			return false;
		}
	}
		
	
	private bool CanSeePlayer
	{
		get;
		set;
	}
	
	private bool IsSplinePathSpawning
	{
		get;
		set;
	}
	

		
	public override void InitiatePooled(RunnerStage runnerStage)
	{
		base.InitiatePooled(runnerStage);
		
	}
	
	public override void Initiate(RunnerStage runnerStage)
	{
		FFM.SetTargetMode(FreeFlightTargetMode.Player);
		FFM.EnableTerrainCollider(false);
		
		// Go fills this list; TentacleDestroyed and RemoveInstantly empty it.
		ActiveTentacleList = new List<JellyWarriorTentacle>();
		
		foreach (JellyWarriorTentacle jellyWarriorTentacle in TentacleList)
		{
			// Each tentacle is nudged 0.5 units along its own up axis before it is initiated.
			jellyWarriorTentacle.transform.position += (jellyWarriorTentacle.transform.up * 0.5f);
			jellyWarriorTentacle.Initiate(runnerStage);
		}
		
		base.Initiate(runnerStage);
		
		IsVisible = false;
		
		// Pooled instances wait for RestoreFromPool to call Go.
		if (IsPooled == false)
		{
			Go();
		}
	}
	
	public override void RestoreFromPool()
	{
		base.RestoreFromPool();

		Go();
	}
	
	private void Go()
	{
		// Interpolation is off while the body jumps to the token and is turned back on at the end,
		// so the jump is not smoothed from the old position.
		RB.interpolation = RigidbodyInterpolation.None;
		EnableAllColliders(true);

		transform.position = EnemyToken.transform.position;
		
		PersonalForward = EnemyToken.transform.forward;
		PersonalRight = EnemyToken.transform.right;
		PersonalUp = EnemyToken.transform.up;

		// Starts the spin at a random angle; UpdateFixed advances it from here.
		RotationAngle = UnityEngine.Random.Range(0f, 360f);
		Rotation = Quaternion.AngleAxis(RotationAngle, PersonalForward) * EnemyToken.transform.rotation;
		transform.rotation = Rotation;
		
		// Revives every tentacle and hooks its unregister callback so the body can track its
		// losses.
		foreach (JellyWarriorTentacle jw in TentacleList)
		{
			jw.RestoreFromPool();
			jw.EntityUnregisteredFunction = TentacleDestroyed;
			ActiveTentacleList.Add(jw);
		}
		
		// The body stays hidden unless its controller is active.
		IsVisible = EnemyControl.IsActive;
		
		FFM.ResetForPooledEnemy();
		FFM.Initiate(null, null, EnemyToken.Barricade);

		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}

	public override void Spawn(SpawnType spawnType)
	{
		IsVisible = true;

		// The entry mode is read from EnemyToken.SpawnType.
		switch(EnemyToken.SpawnType)
		{
			case SpawnType.Instant:
				StartBasicMovement();
				break;
			case SpawnType.FlyIn:
				StartCoroutine(RoutineFlyInToStartPoint());
				break;
			case SpawnType.SplinePath:
				ConnectToSplinePath(EnemyToken.SplinePath);
				break;
		}
	}

	private void StartBasicMovement()
	{
		FFM.EnableTerrainCollider(true);
		FFM.EnableFreeFlight(true);
		StartCoroutine(RoutineUpdateAI());
		StartCoroutine(RoutineFly());
	}
	
	/// <summary>
	/// The flight takes distance / SpecialF seconds; for example, 12 units at 4 takes 3s. The body
	/// is moved with MovePosition on fixed steps and starts basic movement only if it is still
	/// alive on arrival.
	/// </summary>
	private IEnumerator RoutineFlyInToStartPoint()
	{
		float timer = 0f;
		Vector3 startPoint = EnemyToken.transform.position;
		Vector3 endPoint = EnemyToken.FlyInDestination.transform.position;
		
		float speed = EnemyToken.SpecialF;
		float distance = Vector3.Distance(startPoint, endPoint);
		float duration = (distance / speed);
		
		while (IsAlive && timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float easedProgress = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
				RB.MovePosition(Vector3.Lerp(startPoint, endPoint, easedProgress));
			}
			yield return RunnerStage.YieldFixedUpdate;
		}

		if (IsAlive)
		{
			StartBasicMovement();
		}
	}

	private IEnumerator RoutineFly()
	{
		float destinationInterval = 0.75f;
		// The timer starts at the interval, so the first sight check runs on the first updating
		// frame.
		DestinationTimer = destinationInterval;
		
		CanSeePlayer = true;
		
		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				DestinationTimer += Time.deltaTime;
				if (DestinationTimer >= destinationInterval)
				{
					bool couldSeePlayer = EnemyControl.HasLineOfSightToTarget(CentralPoint, 19f);
					// The flight target mode changes only when visibility flips.
					if (CanSeePlayer != couldSeePlayer)
					{
						CanSeePlayer = couldSeePlayer;
						if (CanSeePlayer)
						{
							FFM.SetTargetMode(FreeFlightTargetMode.Player);
						}
						else
						{
							FFM.SetTargetMode(FreeFlightTargetMode.World3D);
							
							// After losing sight, the body heads for the resting destination if
							// the token has both a fly-in and a resting destination. Otherwise it
							// targets a point up to 0.3 units along PersonalUp from its current
							// position.
							if (EnemyToken.FlyInDestination && EnemyToken.RestingDestination)
							{
								FFM.TargetAxisOffset = EnemyToken.RestingDestination.transform.position;
							}
							else
							{
								FFM.TargetAxisOffset = (transform.position + PersonalUp * UnityEngine.Random.Range(0.3f, -0.3f));
							}
						}
					}

					// While the player is visible, a new offset is rolled at each interval: x is
					// 5–10, scaled by 0.2 outside hit view, plus CamSpeed, and y is ±4.5. For
					// example, a roll of 8 out of view at CamSpeed 3 gives x = 4.6.
					if (CanSeePlayer)
					{
						float offsetMultiplier = 1f;
						if (InHitView == false)
						{
							offsetMultiplier = 0.2f;
						}
						
						float x = (UnityEngine.Random.Range(5f, 10f) * offsetMultiplier) + RunnerStage.CamSpeed;
						float y = (UnityEngine.Random.Range(-4.5f, 4.5f));
						FFM.TargetAxisOffset = new Vector3(x, y);
					}

					DestinationTimer = 0f;
				}
			}
			yield return null;
		}
	}
	
	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		
		foreach (JellyWarriorTentacle jw in TentacleList)
		{
			jw.UpdateNonFixed();
		}
	}
	
	public override void UpdateFixed()
	{
		// Spins at 40° per second, wrapping at 360, and is applied through MoveRotation relative
		// to the token's rotation.
		RotationAngle += Time.deltaTime * 40f;
		if (RotationAngle >= 360f)
		{
			RotationAngle -= 360f;
		}
		Rotation = Quaternion.AngleAxis(-RotationAngle, PersonalForward) * EnemyToken.transform.rotation;
		RB.MoveRotation(Rotation);
		
		if (FixedUpdateFunction != null)
		{
			FixedUpdateFunction();
		}
	}
	
	private IEnumerator RoutineUpdateAI()
	{
		float timer = 0f;

		float shotIntervalMin = 0;
		float shotIntervalMax = 0;

		switch (DifficultyLevel)
		{
			case DifficultyType.Easy:
				shotIntervalMin = 1.7f;
				shotIntervalMax = 2.1f;
				break;
			case DifficultyType.Normal:
				shotIntervalMin = 1.25f;
				shotIntervalMax = 1.65f;
				break;
			case DifficultyType.Hard:
				shotIntervalMin = 1f;
				shotIntervalMax = 1.35f;
				break;
		}
	
		// The champion's 0.2s reduction applies only to this first interval, because later
		// intervals are rolled again without it.
		float shotInterval = UnityEngine.Random.Range(shotIntervalMin, shotIntervalMax);

		if (IsChampion)
		{
			shotInterval -= 0.2f;
		}
		
		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if (timer >= shotInterval)
				{
					if (CanSeePlayer)
					{
						// Holds the smallest angle found so far: the chosen tentacle is the
						// non-firing one whose up axis points most nearly at the player.
						float largestAngle = Mathf.Infinity;
						Vector3 vectorToPlayer = (RunnerStage.Player.CentralPoint - transform.position);
						JellyWarriorTentacle chosenTentacle = null;
						
						foreach (JellyWarriorTentacle jw in ActiveTentacleList)
						{
							if (jw.IsFiring == false)
							{
								float angle = Vector3.Angle(vectorToPlayer, jw.transform.up);
								if (angle < largestAngle)
								{
									largestAngle = angle;
									chosenTentacle = jw;
								}
							}
						}
						
						// If every tentacle is firing, nothing launches, but the timer still
						// resets.
						if (chosenTentacle != null)
						{
							chosenTentacle.LaunchSpark();
						}
					}

					shotInterval = UnityEngine.Random.Range(shotIntervalMin, shotIntervalMax);
					timer = 0f;
				}
			}
			yield return null;
		}
	}
	
	private void ConnectToSplinePath(EnemySplinePath splinePath)
	{
		IsSplinePathSpawning = true;
		SplineMovementModule.SetupSplineMovement(this, splinePath, EnemyToken.SpecialF, 0f, 0f, false, null);
		// When the path ends, ReachedEndOfPath stops the loop below and switches to free movement.
		SplineMovementModule.SplineMover.EndOfPathFunction = ReachedEndOfPath;

		StartCoroutine(RoutineUpdateSplineMovement());
	}

	private IEnumerator RoutineUpdateSplineMovement()
	{
		// Steps the spline module once per fixed update while the flag stays set.
		while (IsAlive && IsSplinePathSpawning)
		{
			SplineMovementModule.UpdateFixed();
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	private void ReachedEndOfPath()
	{
		if (IsAlive)
		{
			IsSplinePathSpawning = false;
			StartBasicMovement();
		}
	}

	protected override void SetInHitView(bool inView)
	{
		base.SetInHitView(inView);
		
		foreach (JellyWarriorTentacle jw in TentacleList)
		{
			// Only living tentacles get the new view state.
			if (jw.IsAlive)
			{
				jw.InHitView = inView;
			}
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		// Iterates over a copy so the list can change while the tentacles are killed.
		foreach (JellyWarriorTentacle jw in new List<JellyWarriorTentacle>(ActiveTentacleList))
		{
			jw.Kill(damageData);
		}

		EnableAllColliders(false);
		
		base.RunDeathAction(damageData);
		StartCoroutine(RoutineDeath());
	}
	
	public override void Freeze(bool freeze)
	{
		FFM.Freeze(freeze);
	}
	
	/// <summary>
	/// Shakes and flashes for 1.15s, then fires a ring from a random starting angle. The ring has 6
	/// shots, or 8 for a champion, minus 2 on Easy; for example, a champion on Easy fires 6 shots
	/// 60° apart, each spawned 0.6 units out from the flattened centre.
	/// </summary>
	private IEnumerator RoutineDeath()
	{
		float preExplodeDuration = 1.15f;
		
		InnerPTFX.Stop();
		MeshFX.DamageFlash();
		
		MeshFX.Shaker.Shake(0.1f, preExplodeDuration);
		
		PreExplodePTFX.Go(RunnerStage);
		
		yield return new WaitForSeconds(preExplodeDuration);

		MeshFX.StopDamageFlash();
		
		PreExplodePTFX.Stop(0.2f);
				
		float angle = UnityEngine.Random.Range(0f, 360f);

		int shotTotal = 6;

		if (IsChampion)
		{
			shotTotal = 8;
		}

		if (DifficultyLevel == DifficultyType.Easy)
		{
			shotTotal -= 2;
		}
		
		float angleInterval = 360f / shotTotal;
		Vector3 flattenedPos = RunnerStage.GetFlattenedZPosition(CentralPoint, PersonalForward);
		
		for (int i = 0; i < shotTotal; i++)
		{
			Vector3 shotDir = (Quaternion.AngleAxis(angle, PersonalForward) * Vector3.up);
			Vector3 spawnPos = (flattenedPos + shotDir * 0.6f);
			RunnerStage.FirePooledProjectile(PooledProjectileType.JellySpitShot, spawnPos, shotDir, PersonalForward, CentralPointTrans, AttackerType.Enemy, ProjectileSpeed);
			angle += angleInterval;
		}
		
		if (IsChampion)
		{
			RunnerStage.ChampionDefeated(CentralPoint);
		}
		
		UnregisterEnemy();
		Explode();
		
		// Pooled instances wait 0.5s before returning to the pool.
		if (IsPooled)
		{
			yield return new WaitForSeconds(0.5f);
			EnemyControl.ReturnToPool();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	private void TentacleDestroyed(Entity tentacleEntity)
	{
		JellyWarriorTentacle jellyWarriorTentacle = tentacleEntity.GetComponent<JellyWarriorTentacle>();

		if (ActiveTentacleList.Contains(jellyWarriorTentacle))
		{
			ActiveTentacleList.Remove(jellyWarriorTentacle);
		}
		
		// Losing the last tentacle kills the living body with default damage data.
		if (ActiveTentacleList.Count == 0 && IsAlive)
		{
			Kill(new DamageData());
		}
	}
	
	public override void RemoveInstantly()
	{
		foreach (JellyWarriorTentacle jellyWarriorTentacle in ActiveTentacleList)
		{
			// Callbacks are cleared first so that removing the tentacles cannot reach
			// TentacleDestroyed.
			jellyWarriorTentacle.EntityUnregisteredFunction = null;
			jellyWarriorTentacle.RemoveInstantly();
		}
		
		ActiveTentacleList.Clear();
		
		base.RemoveInstantly();
	}
	
	public override void UnregisterEnemy()
	{
		base.UnregisterEnemy();
		
		// Stops sight tracking, free flight, terrain collision and any spline loop, and hides the
		// body.
		CanSeePlayer = false;
		FFM.EnableFreeFlight(false);
		FFM.EnableTerrainCollider(false);
		IsVisible = false;
		IsSplinePathSpawning = false;
	}
	
	protected override void SetVisibility(bool isVisible)
	{
		base.SetVisibility(isVisible);
		
		if (isVisible)
		{
			InnerPTFX.Play();
		}
		else
		{
			InnerPTFX.Stop();
		}
		
		// Guards against calls made before Initiate has created the list.
		if (ActiveTentacleList != null)
		{
			foreach (JellyWarriorTentacle jellyWarriorTentacle in ActiveTentacleList)
			{
				jellyWarriorTentacle.IsVisible = isVisible;
			}
		}
	}
}
