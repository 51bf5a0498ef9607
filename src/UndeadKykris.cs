/*
 * Undead Kykris boss, summoned through SpawnedByZharn, which plays out its fight as a chain of
 * coroutines. RoutineRiseAndSpin lifts it from underground to the battle centre while it spins.
 * RoutineAttack then moves it to one side and spawns two swarmers and a toxic cloud, and hands
 * over to RoutineDropDown. That routine falls under gravity, slams the ground, fires spit volleys,
 * rises and restarts RoutineAttack on the other side. UpdateFixed moves the rigidbody each physics
 * step to FlightPos plus the circular-motion offset, and MovementType decides whether FlightPos is
 * smoothed toward TargetFlightPos or set by a coroutine. Deaths in the air and on the ground
 * follow separate paths that both end in RoutineDeathBase.
 */
using UnityEngine;
using System.Collections;

public class UndeadKykris : KykrisBase 
{
	[SerializeField] private GameObject ToxicCloudObj;
	[SerializeField] private MovementBarricade SwarmerBarricade;
	[SerializeField] private SurfaceCollider TerrainColliderSurface;
	[SerializeField] private SoundData GasCloudSound;
	[SerializeField] private PooledPTFX GroundSlamPTFX;
	[SerializeField] private SoundData FallSound;
	[SerializeField] private ParticleSystem BloodDripPTFX;
	[SerializeField] private Transform UndergroundSpawnPointTrans;
	[SerializeField] private EventTrigger DeathTrigger;

	/// <summary>
	/// Velocity state that SmoothDamp keeps in UpdateFixed between steps.
	/// </summary>
	private Vector3 FlightVelRef;
	private UndeadKykrisMovementType MovementType { get; set; }

	[System.Serializable]
	private enum UndeadKykrisMovementType
	{
		Intro,
		AlwaysMoveToTarget,
		Gravity
	}

	/// <summary>
	/// Either 1 or -1, a multiple of PersonalRight that picks the side to hover on; it flips after
	/// every drop.
	/// </summary>
	private int TargetScreenSide { get; set; }
	private Vector3 BattleCentre { get; set; }
	private Vector3 TargetFlightPos { get; set; }
	private float FlightDuration { get; set; }
	private Vector3 FlightVelocity { get; set; }
	private SoundLooper FallSoundLoop { get; set; }
	private ToxicCloud ToxicCloud { get; set; }

	private bool IsGrounded { get; set; }

	public void SpawnedByZharn (Vector3 battleCentre, bool instantSpawn)
	{
		BattleCentre = battleCentre;
        // Interpolation is off while the body is placed at the underground point and posed, and
        // turned back on after the pose is set.
        RB.interpolation = RigidbodyInterpolation.None;
		Vector3 spawnPos = UndergroundSpawnPointTrans.transform.position;
        FlightPos = spawnPos;
		TargetFlightPos = spawnPos;
		Position3D = spawnPos;
		transform.position = spawnPos;
		BloodDripPTFX.Play ();

		FlightDuration = 0.9f;
		EnemyControl.Activate (true, SpawnType.Instant);

		ForcePitchAngle (0);
		PlayAnim (Constants.AnimationStates.Fall, 0);
		FoldWings (true, true);
		TurnAngle = 0;
		DisplayAngle ();
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        // These pools are removed again in RoutineDeathBase.
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.KykrisSpit, false);
		RunnerStage.ObjectPool.AddEnemyPool (PooledEnemyType.PlainsSwarm, false);
        SetupSwarmModule(5);
		
        StartCoroutine(RoutineRiseAndSpin(instantSpawn));
	}

	/// <summary>
	/// Runs over 3.5 s. The turn eases out from -1400 to 0, about 3.9 spins, and the position eases
	/// from the underground start to BattleCentre. MovementType is still Intro, so UpdateFixed uses
	/// FlightPos as set here. An instant spawn starts at 0.95, which leaves about 0.175 s of
	/// motion.
	/// </summary>
	private IEnumerator RoutineRiseAndSpin (bool instantSpawn)
	{
		Vector3 startPos = FlightPos;
		TargetFlightPos = BattleCentre;
		FlightDuration = 2;
		float startTurnAngle = -1400;

		float duration = 3.5f;
		float timer = 0;

        int state = 0;

        MeshFX.Shaker.Shake(0.23f, 1.2f);

		if (instantSpawn)
			timer = 0.95f;

		while (timer < 1 && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards (timer, 1, Time.deltaTime / duration);

				float flightTimer = Calculations.GetEaseValue (timer, EaseType.EaseOutSine);
				float posTimer = Calculations.GetEaseValue (timer, EaseType.EaseOutQuad);

				TurnAngle = Mathf.Lerp (startTurnAngle, 0, flightTimer);
				FlightPos = Vector3.Lerp (startPos, TargetFlightPos, posTimer);

                // One step per frame. Even an instant spawn, which starts past both thresholds,
                // reaches them on consecutive frames: at 0.5 it adds the facing target and
                // circular motion, at 0.825 it starts flying.
                switch (state)
                {
                    case 0:
                        if (timer >= 0.5f)
                        {
                            RunnerStage.Player.AddFacingTarget(this, 1);
                            CircularMotionModule.EnableCircularMotion(1, 1);
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= 0.825f)
                        {
                            PlayAnim(Constants.AnimationStates.Fly, 0.4f);
                            FoldWings(false);
                            EnableWingFlap(true);
                            state++;
                        }
                        break;
                }
			}
			yield return null;
		}
		if (IsAlive)
        {
            FlightDuration = 0.9f;
            RunnerStage.SoundPlayer.PlaySound(ChallengeSound);

            EnableAllColliders(true);
            FallSoundLoop = RunnerStage.CreateSoundLooper(FallSound, transform, true, true, false);
            AddBossBar(BossType.UndeadKykris, false);

            // The boss can die during this wait, so it is alive-checked again afterwards.
            yield return new WaitForSeconds(0.5f);
            if (IsAlive)
            {
                MovementType = UndeadKykrisMovementType.AlwaysMoveToTarget;
                PitchAngleTarget = 0;
                // Picks the side away from the target: if the target's x is greater than the
                // boss's own, the side is -1.
                TargetScreenSide = 1;
                if (EnemyControl.TargetAxisPosition.x > AxisPosition.x)
                    TargetScreenSide = -1;

                // FacingDir 0 makes RoutineAttack use the 0.8 turn call rather than the 1.1 one.
                FacingDir = 0;
                StartCoroutine(RoutineAttack());
            }
            else
                RunFlyingDeathEvents();
        }
        else
            RunFlyingDeathEvents();
	}


	/// <summary>
	/// Flies to a point 6 units to the chosen side and 4 up from the centre. After 1.8 s it spawns
	/// three things 0.3 s apart, and 2.2 s later it starts the drop.
	/// </summary>
	private IEnumerator RoutineAttack ()
	{
        int state = 0;
		float timer = 0;

		if (FacingDir == 0)
			TurnModule.Turn (-TargetScreenSide, 0.8f, 0, true, false);
		else
			TurnModule.Turn (-TargetScreenSide, 1.1f, 0, false, false);

		TargetFlightPos = BattleCentre + (PersonalRight * 6 * TargetScreenSide) + (PersonalUp * 4);

		int spawnCount = 0;
		while (IsAlive && state < 3)
		{
			if (Stage.CanUpdate)
			{
                timer += Time.deltaTime;
				switch (state)
				{
					case 0: 
						if (timer >= 1.8f)
						{
							// Setting the timer far past 0.3 makes the first spawn fire on the
							// next frame instead of after a further wait.
							timer = 100;
							state++;
						}
						break;
					case 1: 
						if (timer >= 0.3f)
						{
							Vector3 swarmAngle = Vector3.zero;
							Vector3 swarmSpawnPoint = Vector3.zero;
							switch (spawnCount)
							{
								// With side 1, the two swarmers leave along -PersonalRight turned
								// +45 and -45 degrees about PersonalForward, starting 2.2 units
								// out from the flattened spawn point.
								case 0: swarmAngle = Quaternion.AngleAxis (45, PersonalForward) * (PersonalRight * -TargetScreenSide); break;
								case 1: swarmAngle = Quaternion.AngleAxis (-45, PersonalForward) * (PersonalRight * -TargetScreenSide);  break;
								case 2: RunnerStage.GetFlattenedZDir (TurretDir, PersonalForward); break;

							}
							if (spawnCount < 2)
							{
								swarmSpawnPoint = RunnerStage.GetFlattenedZPosition (SwarmSpawnPointTrans.transform.position, PersonalForward) + (swarmAngle * 2.2f);
								SpawnSwarmer (SwarmerBarricade, swarmSpawnPoint, swarmAngle);
							}
							else
							{
								// Any earlier cloud is killed so only one exists;
								// ToxicCloudDestroyed clears the reference when the cloud
								// unregisters.
								EnemyControl newCloud = RunnerStage.SpawnEnemy (ToxicCloudObj, null, false);
								if (ToxicCloud != null)
									ToxicCloud.Kill(new DamageData());
								ToxicCloud = newCloud.GetComponent<ToxicCloud> ();
								SoundPlayer.PlaySound (GasCloudSound);
								swarmSpawnPoint = RunnerStage.GetFlattenedZPosition (TurretPoint, PersonalForward);
								swarmAngle = RunnerStage.GetFlattenedZDir (TurretDir, PersonalForward);
								ToxicCloud.EntityUnregisteredFunction = ToxicCloudDestroyed;
								ToxicCloud.SetupSwarm (swarmSpawnPoint, swarmAngle, null, ColliderIgnoreArray);
							}
						
							timer = 0;
							spawnCount++;
							if (spawnCount == 3)
								state++;
						}
						break;
					case 2: 
						if (timer >= 2.2f)
						{
							CircularMotionModule.EnableCircularMotion (0, 0.5f);
							// In Gravity mode UpdateFixed stops smoothing, so RoutineDropDown
							// moves FlightPos directly.
							MovementType = UndeadKykrisMovementType.Gravity;
							StartCoroutine (RoutineDropDown ());
							timer = 0;
							state++;
						}
						break;
				}
			}
			yield return null;
		}
		if (!IsAlive)
			RunFlyingDeathEvents ();
	}


	public override void UpdateFixed ()
	{
		base.UpdateFixed ();
		// Intro and Gravity leave FlightPos untouched here; only AlwaysMoveToTarget eases it
		// toward TargetFlightPos over about FlightDuration.
		switch (MovementType)
		{
			case UndeadKykrisMovementType.AlwaysMoveToTarget:
				FlightPos = Vector3.SmoothDamp (FlightPos, TargetFlightPos, ref FlightVelRef, FlightDuration);
				break;
			case UndeadKykrisMovementType.Gravity:
				break;
		}
		Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion (PersonalUp, PersonalRight);
		RB.MovePosition (Position3D);
	}

	private IEnumerator RoutineDropDown ()
	{
		int state = 0;
		// Lifts up and away from the current side: 3 units/s sideways and 4.5 up, about 5.4
		// units/s in all.
		Vector3 targetVel = (PersonalRight * -TargetScreenSide * 3) + (PersonalUp * 4.5f);
		Velocity = Vector3.zero;
		float rayCastLength = 1;
		float grav = 10;
		float velTerminal = -16;
		float timer = 0;
		float undergroundSlowDownSpeed = 7;
		float anglePitchOffset = 20;
		PitchAngleTime = 0.6f;
		PitchAngleTarget = anglePitchOffset;

		SoundPlayer.PlaySound (HowlSoundArray [0], CentralPoint);
        bool startedDying = false;
		// The loop yields on fixed updates and ends at state 5; state 10 also ends it after a
		// death in the air.
		while (state < 5)
		{
			if (Stage.CanUpdate)
			{
				switch (state)
				{
					case 0: 
						// MoveTowards lands exactly on the target, so the equality check works; at
						// 5 units/s² this takes about 1.08 s.
						Velocity = Vector3.MoveTowards (Velocity, targetVel, Time.deltaTime * 5);
						FlightPos += Velocity * Time.deltaTime;
						if (Velocity == targetVel)
						{
							state++;
							PlayAnim (Constants.AnimationStates.Fall, 1.5f);
							FallSoundLoop.FadeIn (0.6f);
							TerrainColliderSurface.CanCrush = true;
							FoldWings (true, false);
							EnableWingFlap (false);
						}
                        else if(!IsAlive)
                        {
                            state = 10;
                            RunFlyingDeathEvents();
                        }
						break;
					case 1:
						float ySpeed = Velocity.y;
						// Gravity of 10 units/s² pulls the vertical speed toward -16 while the
						// sideways speed is kept.
						ySpeed = Mathf.MoveTowards (ySpeed, velTerminal, Time.deltaTime * grav);
						if (ySpeed < 0)
						{
							PitchAngleTime = 0.2f;
							// The nose follows the fall: at -4 units/s the pitch is -32, and at
							// -16 it would be -188, clamped to -180.
							PitchAngleTarget = Mathf.Clamp (ySpeed * 13 + anglePitchOffset, -180, 0);
						}
						Velocity = new Vector3 (Velocity.x, ySpeed, Velocity.z);
						FlightPos += Velocity * Time.deltaTime;
						RaycastHit hit;
						// A hit within 1 unit below counts as landing. The body is held 1 unit
						// above the hit point, and 22% of its speed carries on into the slow-down.
						if (Physics.Raycast (FlightPos, -Vector3.up, out hit, rayCastLength, ReferenceHolder.LayerMaskBasicTerrain))
						{
							IsGrounded = true;
							FallSoundLoop.FadeOut (0.25f);
							Velocity = Velocity * 0.22f;
							MeshFX.Shaker.Shake (0.23f, 0.6f);
							PlayAnim (Constants.AnimationStates.Land, 0.2f);
							FlightPos = new Vector3 (FlightPos.x, hit.point.y + rayCastLength, FlightPos.z);
							GroundSlamPTFX.transform.position = new Vector3 (FlightPos.x, hit.point.y - 0.5f, FlightPos.z);
							GroundSlamPTFX.Go (RunnerStage, true);
							if (IsAlive)
							{
								SpawnSwarmer (SwarmerBarricade, RunnerStage.GetFlattenedZPosition (SwarmSpawnPointTrans.transform.position, PersonalForward), Vector3.up);
								StartCoroutine (RoutineLaunchGroundSpit ());
							}
							state++;
						}
						break;
					case 2:
						Velocity = Vector3.MoveTowards (Velocity, Vector3.zero, Time.deltaTime * undergroundSlowDownSpeed);
						FlightPos += Velocity * Time.deltaTime;
						timer += Time.deltaTime;
                        // The flag makes the grounded death start only once, however many steps
                        // run after death.
                        if (!IsAlive && !startedDying)
                        {
                            startedDying = true;
                            RunGroundedDeathEvents();
                        }
                        // It stays down while frozen or dead; otherwise it leaves after 1.1 s on
                        // the ground.
                        if (timer >= 1.1f && BurnHandler.BurnState != BurnStateType.Frozen && IsAlive)
						{
							EnableWingFlap (true);
							FoldWings (false);
							IsGrounded = false;
							
							timer = 0;
							state++;
						}
						break;
					case 3: 
						Velocity = Vector3.MoveTowards (Velocity, Vector3.zero, Time.deltaTime * undergroundSlowDownSpeed);
						FlightPos += Velocity * Time.deltaTime;
						timer += Time.deltaTime;
						if (timer >= 0.7f)
						{
							MovementType = UndeadKykrisMovementType.AlwaysMoveToTarget;
							// Back in AlwaysMoveToTarget mode it eases 5 units straight up.
							TargetFlightPos = FlightPos + (Vector3.up * 5);
							PitchAngleTime = 1;
							PitchAngleTarget = 0;
							SoundPlayer.PlaySound (HowlSoundArray [1], CentralPoint);
							PlayAnim (Constants.AnimationStates.Fly, 0.3f);
							TerrainColliderSurface.CanCrush = false;
							timer = 0;
							state++;
						}
						break;
					case 4:
						timer += Time.deltaTime;
						if (timer >= 1.8f)
						{
							// Switches to the opposite side for the next attack round.
							TargetScreenSide *= -1;
							StartCoroutine (RoutineAttack ());
							timer = 0;
							state++;
						}
                        else if(!IsAlive)
                        {
                            state = 10;
                            RunFlyingDeathEvents();
                        }
						break;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
		
	/// <summary>
	/// Fires 4 volleys 0.17 s apart, 3 spits each, and plays sound only on a volley's first spit.
	/// The angle moves up by 25 to 55 degrees after each spit and drops by 90 on reaching 45, so it
	/// stays in [-45, 45): for example 30 + 40 = 70, which becomes -20.
	/// </summary>
	private IEnumerator RoutineLaunchGroundSpit ()
	{
		int spitsPerVolley = 3;
		int volleyTotal = 4;

		float timer = 0;
		float interval = 0.17f;

		float angleLimit = 45;
		float angle = Random.Range (-angleLimit, angleLimit);
		float angleRange = angleLimit * 2;

		float shotVelMin = 6;
		float shotVelMax = 11;

		while (IsAlive && volleyTotal > 0)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if (timer >= interval)
				{
					timer = 0;

					Vector3 spawnPos = RunnerStage.GetFlattenedZPosition (CentralPoint, PersonalForward);
					bool useSound = true;
					for (int i = 0; i < spitsPerVolley; i++)
					{
						if (i > 0)
							useSound = false;

						// The direction is world up turned about PersonalForward by the current
						// angle; speed is a random 6 to 11.
						Vector3 vel = Quaternion.AngleAxis (angle, PersonalForward) * Vector3.up;
						float shotVelocity = Random.Range (shotVelMin, shotVelMax);
						Vector3 spitPos = spawnPos + (vel * 0.5f);

						RunnerStage.FirePooledProjectile (PooledProjectileType.KykrisSpit, spitPos, vel, PersonalForward, CentralPointTrans, AttackerType.Enemy, shotVelocity, useSound, 1f);
						angle += Random.Range (25f, 55f);
						if (angle >= angleLimit)
							angle -= angleRange;
					}
					volleyTotal--;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// The dying boss drifts to 2 units off the centre on its current side, with slower 1.6 s
	/// smoothing, writhing while it orbits.
	/// </summary>
	private void RunFlyingDeathEvents()
	{
		PitchAngleTarget = 0;
		TargetFlightPos = BattleCentre + (PersonalRight * TargetScreenSide * 2);
		FlightDuration = 1.6f;
		MovementType = UndeadKykrisMovementType.AlwaysMoveToTarget;
		PlayAnim (Constants.AnimationStates.Enemy.PainLoop, 0.3f);
		CircularMotionModule.EnableCircularMotion (1, 1);
		StartCoroutine (RoutineDeathBase ());
        
    }

	private void RunGroundedDeathEvents()
	{
        StartCoroutine(RoutineGroundedDeath());
	}

    private IEnumerator RoutineGroundedDeath()
    {
        // Waits until IsGrounded, which is set when the drop's raycast finds the ground.
        while(!IsGrounded)
            yield return null;

        StartCoroutine(RoutineDeathBase());
    }

	private void ToxicCloudDestroyed (Entity toxicCloud)
	{
		ToxicCloud = null;
	}

	protected override void RunDeathAction (DamageData damageData)
	{
		base.RunDeathAction (damageData);
		// The toxic cloud dies with the boss.
		if (ToxicCloud != null)
			ToxicCloud.Kill (new DamageData ());
	}

	/// <summary>
	/// Waits 3 s, flashes for 0.5 s, then hides the boss, explodes it and fires the death trigger;
	/// the spit pool is removed 3 s after that.
	/// </summary>
	private IEnumerator RoutineDeathBase ()
	{
		
		yield return new WaitForSeconds (3);
		MeshFX.DamageFlash (0);
		yield return new WaitForSeconds (0.5f);
		BloodDripPTFX.Stop ();
		RunnerStage.ObjectPool.RemoveEnemyPool (PooledEnemyType.PlainsSwarm);
		EnableWingFlap (false);
		MeshFX.StopDamageFlash ();
		MeshFX.IsVisible = false;
		DeathLoopPTFX.Stop (0.3f);
		Explode ();
		RunnerStage.Player.RemoveFacingTarget (false);
		RunnerStage.BossExplode (CentralPoint);
		DeathTrigger.Trigger (RunnerStage);
		yield return new WaitForSeconds (3);
		RunnerStage.ObjectPool.RemoveProjectilePool (PooledProjectileType.KykrisSpit);
	}   
}
