/*
 * Drives a boss that enters as a bug cloud, flies to a point above the battle centre, casts a
 * lightning sphere, and then loops a bug-summoning attack from alternating sides. FinishAction and
 * StartAction form the cycle: each finished action picks the next one and its destination.
 * ContinueActivityAfterReappearing then starts that action's effect once the boss has reformed.
 * Animation event 2 launches a timed state machine that spawns a ring of undead bugs around the
 * player, has random bugs fire, then freezes the ring and dives the bugs. The two pools added on
 * spawn are removed some time after death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UndeadTycrid : TycridBase
{
	[SerializeField] private EnemyPool UndeadBugPool;

	/// <summary>
	/// Six units above the centre passed in on spawn; the side positions are offsets from this
	/// point.
	/// </summary>
	private Vector3 BattleCentre { get; set; }

	private List<PlainsUndeadGrunt> UndeadBugList { get; set; }

	public float BugAngle { get; set; }

	private float BugAngularSpeed { get; set; }
	/// <summary>
	/// Degrees per second the bug ring turns before it is slowed.
	/// </summary>
	private const float BugAngularSpeedBase = 110.0f;

	private float BugCentreFollowTime { get; set; }
	/// <summary>
	/// Rate factor for how fast BugCentre chases the player.
	/// </summary>
	private const float BugCentreFollowTimeBase = 6.0f;

	public Vector3 BugCentre { get; set; }
	private Vector3 BugVel;

	/// <summary>
	/// Cached once and shared by every strike's delay.
	/// </summary>
	private YieldInstruction FlyingLightningTargetYield { get; set; }

	public void SpawnedByZharn(Vector3 spawnPoint, Vector3 battleCentre)
	{
		EnemyControl.Activate(true, SpawnType.Instant);
		RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.PincerLightningStrike, true);
		RunnerStage.ObjectPool.InitiateEnemyPool(UndeadBugPool, RunnerStage, false);

		ActivityStatus = TycridActivityType.Entry;

		BattleCentre = battleCentre + Vector3.up * 6.0f;

		IsBugCloud = true;

		transform.position = spawnPoint;
		FlightPos = spawnPoint;
		Animator.enabled = true;
		IsVisible = true;

		UndeadBugList = new List<PlainsUndeadGrunt>();
		FlyingLightningTargetYield = new WaitForSeconds(0.5f);

		StartCoroutine(RoutineWingFlap());
		StartMovementUpdate();

		AddBossBar(BossType.UndeadTycrid);
		MorphIntoBugs(false, TycridAfterMorphMovementType.None, true);

		FlyToDestination(BattleCentre, 2.0f);

		StartCoroutine(RoutineAddFacingTargetDelay());
	}

	private IEnumerator RoutineAddFacingTargetDelay()
	{
		yield return new WaitForSeconds(0.4f);
		if (RunnerStage.Player.IsAlive)
		{
			RunnerStage.Player.AddFacingTarget(this, 0.5f);
		}
	}

	private void FlyToDestination(Vector3 targetPos, float duration)
	{
		StartCoroutine(RoutineFlyToDestination(targetPos, duration));
	}

	private IEnumerator RoutineFlyToDestination(Vector3 targetPos, float duration)
	{
		float timer = 0;
		Vector3 startPos = FlightPos;
		while (timer < 1.0f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
				float easeTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

				FlightPos = Vector3.Lerp(startPos, targetPos, easeTimer);
			}
			// Steps on fixed updates, so the eased path advances at the physics rate.
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	protected override void FinishAction()
	{
		switch (ActivityStatus)
		{
			case TycridActivityType.CastLightningSphere:
				RunnerStage.Player.RemoveFacingTarget();
				// ActivitySide is set opposite to the player's side along the axis, and the same
				// value is passed to the player's AutoTurn.
				if (RunnerStage.Player.AxisPosition.x > AxisPosition.x)
				{
					ActivitySide = -1;
					RunnerStage.Player.AutoTurn(-1);
				}
				else
				{
					ActivitySide = 1;
					RunnerStage.Player.AutoTurn(1);
				}
				StartAction(TycridActivityType.SummonUndeadBugs);
				break;

			case TycridActivityType.SummonUndeadBugs:
				// Each repeat swaps to the other side of BattleCentre.
				ActivitySide = -ActivitySide;
				StartAction(TycridActivityType.SummonUndeadBugs);
				break;
		}
	}

	protected override void StartAction(TycridActivityType activityType)
	{
		TycridActivityType prevActivityStatus = ActivityStatus;

		ActivityStatus = activityType;
		ActivitySubState = 0;

		switch (activityType)
		{
			case TycridActivityType.SummonUndeadBugs:
			{
				float moveTime = 1.0f;

				// Repeated summons move in half the time and fire flying lightning during the
				// move.
				if (prevActivityStatus == TycridActivityType.SummonUndeadBugs)
				{
					moveTime = 0.5f;
					StartCoroutine(RoutineFlyingLightning());
				}

				// Targets a point 6.5 units to the chosen side of BattleCentre.
				MoveToDestination(BattleCentre + (PersonalRight * ActivitySide * 6.5f), Vector3.zero, 0, moveTime, true, true);
				break;
			}
		}
	}

	protected override void ContinueActivityAfterReappearing()
	{
		switch (ActivityStatus)
		{
			case TycridActivityType.Entry:
				StartCoroutine(RoutineEntryLightningDelay());
				break;
			
			case TycridActivityType.SummonUndeadBugs:
				PlaySummonGolemsAnimation();
				break;
		}
	}

	private IEnumerator RoutineEntryLightningDelay()
	{
		yield return new WaitForSeconds(0.5f);
		if (IsAlive)
		{
			ActivityStatus = TycridActivityType.CastLightningSphere;
			CastLightning();
		}
	}

	private IEnumerator RoutineSummonUndeadBugs()
	{
		// Starting at 1 makes the first bug spawn on the first frame.
		float timer =  1.0f;

		float spawnInterval = 0.08f;
		int spawnTotal = 9;

		float angleSpacing = 360f / spawnTotal;

		int state = 0;

		// Starting above every interval makes the first shot immediate.
		float shotTimer = 10;
		float shotInterval = 0;
		switch (DifficultyLevel)
		{
			case DifficultyType.Easy:
				shotInterval = 0.8f;
				break;
			case DifficultyType.Normal:
				shotInterval = 0.6f;
				break;
			case DifficultyType.Hard:
				shotInterval = 0.45f;
				break;
		}

		BugAngularSpeed = BugAngularSpeedBase;
		BugCentreFollowTime = BugCentreFollowTimeBase;

		// The states are: 0 spawns bugs, 1 waits 2.5 s, 2 fires for up to 5 s, 3 slows the ring, 4
		// dives, and 5 waits 2.7 s and then finishes.
		while (IsAlive && state < 6)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				switch(state)
				{
					case 0:
					{
						if (timer >= spawnInterval)
						{
							EnemyControl enemyControl = UndeadBugPool.PullEnemy(false);
							if (enemyControl != null)
							{
								enemyControl.GoPooled();
								PlainsUndeadGrunt undeadGrunt = enemyControl.GetComponent<PlainsUndeadGrunt>();
								undeadGrunt.EntityUnregisteredFunction = UndeadBugKilled;

								if (UndeadBugList.Count == 0)
								{
									// The ring's centre starts on the player when the first bug
									// joins.
									BugCentre = RunnerStage.Player.Position3D;
								}

								UndeadBugList.Add(undeadGrunt);
								// Angles count down with the remaining total: 9 × 40 = 360, then
								// 320, down to 40, giving nine evenly spaced slots.
								undeadGrunt.SetupUndeadBug((spawnTotal) * angleSpacing, this);
							}

							timer = 0;
							// Counts down even when the pool returns nothing, so fewer than nine
							// bugs can appear.
							if (--spawnTotal == 0)
							{
								state++;
							}
						}
						break;
					}

					case 1:
					{
						if (timer >= 2.5f)
						{
							timer = 0;
							state++;
						}
						break;
					}

					case 2:
					{
						if (timer >= 5.0f)
						{
							timer = 0;
							state++;
						}
						else
						{
							shotTimer += Time.deltaTime;
							if (shotTimer >= shotInterval)
							{
								shotTimer = 0;
								if (UndeadBugList.Count > 0)
								{
									int randomIndex = Random.Range(0, UndeadBugList.Count);
									UndeadBugList[randomIndex].Fire();
								}
								else
								{
									// With no bugs left, the firing phase ends at once.
									timer = 0;
									state++;
								}
							}
						}
						break;
					}

					case 3:
					{
						if (timer >= 0.4f)
						{
							timer = 0;
							if (UndeadBugList.Count > 0)
							{
								StartCoroutine(RoutineSlowDownBugs());
								PlaySummonSpikesAnimation();
								state++;
							}
							else
							{
								// Skips the dive state when no bugs remain.
								state += 2;
							}
						}
						break;
					}

					case 4:
					{
						if (timer >= 0.6f)
						{
							if (UndeadBugList.Count > 0)
							{
								foreach (PlainsUndeadGrunt item in UndeadBugList)
								{
									item.Dive();
								}
							}
							timer = 0;
							state++;
						}
						break;
					}

					case 5:
					{
						if(timer >= 2.7f)
						{
							state++;
							timer = 0;
							FinishAction();
						}

						break;
					}
				}
			}

			yield return null;
		}
	}

	private IEnumerator RoutineSlowDownBugs()
	{
		float timer = 0;
		float duration = 0.8f;

		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
				// Both values fall linearly to 0 over 0.8 s, so the ring stops turning and its
				// centre stops following the player.
				BugAngularSpeed = Mathf.Lerp(BugAngularSpeedBase, 0, timer);
				BugCentreFollowTime = Mathf.Lerp(BugCentreFollowTimeBase, 0, timer);
			}
			yield return null;
		}
	}

	public override void UpdatePosition(float velocityMultiplier = 1)
	{
		base.UpdatePosition(velocityMultiplier);

		if (UndeadBugList.Count > 0)
		{
			// Lerping by deltaTime × follow time eases the centre toward the player; at a factor
			// of 6 and 60 fps, each frame closes about 10% of the gap.
			BugCentre = Vector3.Lerp(BugCentre, RunnerStage.Player.Position3D, Time.deltaTime * BugCentreFollowTime);

			BugAngle += Time.deltaTime * BugAngularSpeed;

			// Keeps the angle within 0–360.
			if (BugAngle >= 360)
				BugAngle -= 360;
		}
	}

	private IEnumerator RoutineFlyingLightning()
	{
		float moveTimeMin = 0.1f;
		float moveTimeMax = 0.75f;

		// Reset here; strikes fire only while the timer is between 0.1 and 0.75.
		MovementTimer = 0;

		while (MovementTimer < moveTimeMin)
		{
			yield return null;
		}

		float lightningInterval = 0;
		switch (DifficultyLevel)
		{
			case DifficultyType.Easy:
				lightningInterval = 0.3f;
				break;
			case DifficultyType.Normal:
				lightningInterval = 0.21f;
				break;
			case DifficultyType.Hard:
				lightningInterval = 0.17f;
				break;
		}

		// Above every interval, so the first strike is immediate.
		float lightningTimer = 10;
		float lightningAngle = Random.Range(0f, 360f);

		while (MovementTimer >= moveTimeMin && MovementTimer < moveTimeMax)
		{
			if (Stage.CanUpdate)
			{
				lightningTimer += Time.deltaTime;

				if (lightningTimer >= lightningInterval)
				{
					lightningTimer = 0;

					LightningStrike lightningStrike = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.PincerLightningStrike].PullLightningStrike();
					if (lightningStrike != null)
					{
						Vector3 lightningStrikeOrigin = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);

						// Each strike's direction is up rotated about PersonalForward. The angle
						// then advances by a random 90–150 degrees, so successive strikes spread
						// around the circle.
						Vector3 lightningDir = Quaternion.AngleAxis(lightningAngle, PersonalForward) * Vector3.up;
						lightningStrike.SetupSplines(lightningStrikeOrigin, lightningDir, PersonalForward, true);
						lightningStrike.FireTargetingLightning(true);

						// Each strike shows its targeting first and hits 0.5 s later.
						StartCoroutine(RoutineFireIndividualLightning(lightningStrike));

						lightningAngle += Random.Range(90f, 150f);
						if (lightningAngle >= 360)
							lightningAngle -= 360;
					}
					else print("not enough lightning!!");
				}
			}
			yield return null;
		}
	}

	private IEnumerator RoutineFireIndividualLightning(LightningStrike lightningStrike)
	{
		yield return FlyingLightningTargetYield;
		lightningStrike.FireStrikeLightning(true, false, 0);
	}

	public override void AE_AttackHit(int i)
	{
		if (IsAlive)
		{
			switch (i)
			{
				case 2:
					StartCoroutine(RoutineSummonUndeadBugs());
					break;
			}
		}
	}

	private void UndeadBugKilled(Entity bugEntity)
	{
		PlainsUndeadGrunt undeadGrunt = bugEntity.GetComponent<PlainsUndeadGrunt>();
		if (UndeadBugList.Contains(undeadGrunt))
		{
			UndeadBugList.Remove(undeadGrunt);
		}
	}

	private IEnumerator RoutineDestroyAllBugs()
	{
		float destroyInterval = 0.1f;
		float timer = 1.0f;

		// The loop ends only as bugs leave the list through UndeadBugKilled.
		while (UndeadBugList.Count > 0)
		{
			if(Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if(timer >= destroyInterval)
				{
					timer = 0;
					// Kills the front bug every 0.1 s; the first dies at once because the timer
					// starts at 1.
					UndeadBugList[0].Kill(new DamageData());
				}
			}
			yield return null;
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		if (UndeadBugList.Count > 0)
		{
			StartCoroutine(RoutineDestroyAllBugs());
		}

		PlayAnimForced(Constants.AnimationStates.Enemy.PainLoop, 0.25f);
		SoundPlayer.PlaySound(VocalSoundArray[7]);

		StartCoroutine(RoutineDeath());
	}

	private IEnumerator RoutineDeath()
	{
		// The explosion comes 2.5 s after death, and the pools are removed 7 s after that.
		yield return new WaitForSeconds(2.5f);
		ET_Explode();
		yield return new WaitForSeconds(7.0f);
		RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.PincerLightningStrike);
		UndeadBugPool.Remove();
	}

	public override void Explode(Vector3 explodePoint)
	{
		base.Explode(explodePoint);
		// Leaves a power-up at the central point before firing the death trigger.
		RunnerStage.SpawnPooledItem(PooledItemType.PowerUp, null, CentralPoint, MainRouteData.Rotation, Vector3.zero, FindScreenType.Off, false, ItemMovementType.Static, 0);

		DeathTrigger.Trigger(RunnerStage);
	}
}
