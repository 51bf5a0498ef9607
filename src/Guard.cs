/*
 * A guard patrols back and forth along its group's line, then aims at the player and fires short
 * bursts, moving through three coroutines in a cycle. GroupSetup places it and starts
 * RoutinePatrol. Once the player is in range and in line of sight, patrol ends and
 * RoutineUpdateAim sweeps a sixteen-direction aim index toward the player. RoutineFireVolley then
 * shoots along that index and restarts patrol. Touching the player body, giblets or a shield kills
 * the guard, and death clears the shared GuardData flag so the group skips this slot later.
 */
using UnityEngine;
using System.Collections;

public class Guard : Character
{
	[SerializeField] private SoundData[] ScreamSoundArray = null;
	/// <summary>
	/// Degrees between adjacent aim indices (360 / 16), so index 4 is 90°.
	/// </summary>
	private const float SixteenDirAngleInterval = 22.5f;
	
	private Player Player {get{return RunnerStage.Player;}}
	private GuardGroup GuardGroup {get;set;}
	private GuardData GuardData {get;set;}
	private AxisData AxisData {get;set;}

	private Vector3 RightDir {get;set;}

	private float SurfaceOrientation {get;set;}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		
		// AxisData is assigned only here and is needed for aiming, so Initiate has to run before
		// the guard first aims.
		AxisData = runnerStage.AxisDictionary.AxisDataDictionary[AxisConstraintType.Sixteen_Directions];
	}
	
	public void GroupSetup(GuardGroup guardGroup, GuardData guardData, Vector3 pos)
	{
		GuardGroup = guardGroup;
		GuardData = guardData;
		// The group's yaw: aiming rotates the player direction by its negative into the group's
		// frame, and firing rotates the shot back by it.
		SurfaceOrientation = guardGroup.transform.localEulerAngles.y;

		if(UnityEngine.Random.value > 0.5f)
		{
			SetFacingDir(-1);
		}
		
		Position3D = pos;
		transform.position = pos;
		transform.rotation = guardGroup.transform.rotation;
		
		// RightDir is the patrol axis, and FacingDir (1 or -1) picks which way along it the guard
		// walks.
		RightDir = guardGroup.transform.right;
		
		StartCoroutine(RoutinePatrol());
	}

	/// <summary>
	/// Facing is shown by mirroring the swivel transform on X rather than rotating it.
	/// </summary>
	public override void SetFacingDir(int dir)
	{
		FacingDir = dir;
		if(FacingDir == 1)
		{
			SwivelTrans.transform.localScale = new UnityEngine.Vector3(1,1,1);
		}
		else
		{
			SwivelTrans.transform.localScale = new UnityEngine.Vector3(-1,1,1);
		}
	}
	
	public override void ForceFacingDir(int dir)
	{
		SetFacingDir(dir);
	}
	
	private IEnumerator RoutinePatrol()
	{
		float patrolCounter = 0;
		// The first phase lasts only 0–1s, so guards that spawn together change phase at different
		// moments.
		float patrolDuration = Random.Range(0f, 1f);
		
		float detectionCounter = 0;
		float detectionDuration = 0.3f;
		
		// Detection is disabled until this 0.7–1.4s grace time passes. After that it is checked
		// every detectionDuration seconds instead of every frame.
		float minimumTime = Random.Range(0.7f, 1.4f);
		float minimumTimeCounter = 0;
		
		float walkSpeed = 0.75f;
		bool isMoving = false;
		bool startedAiming = false;
		var detectionRange = 7.5f;

		if(Random.value >= 0.5f)
		{
			isMoving = true;
			PlayAnim(Constants.AnimationStates.Walk, 0);	
		}
		else
		{
			PlayAnim(Constants.AnimationStates.Idle, 0);
		}
		
		// The loop ends when aiming starts. The aim coroutine then controls the guard until the
		// volley restarts patrol.
		while(IsAlive && !startedAiming)
		{
			if(Stage.CanUpdate)
			{
				patrolCounter += Time.deltaTime;
				if(patrolCounter >= patrolDuration)
				{
					patrolCounter = 0;
					
					// Walking lasts 1–2.5s and idling 0.6–1.2s. At the start of each walk there is
					// a 50% chance to turn around.
					if(isMoving)
					{
						isMoving = false;
						PlayAnim(Constants.AnimationStates.Idle,0);
						patrolDuration = Random.Range(0.6f,1.2f);
					}
					else
					{
						if(Random.value >= 0.5f) SetFacingDir(-FacingDir);	
						isMoving = true;
						PlayAnim(Constants.AnimationStates.Walk,0);
						patrolDuration = Random.Range(1f, 2.5f);
					}
				}
				
				if(isMoving == true) 
				{
					// At 60 fps a step is 0.75 / 60 = 0.0125 units along RightDir.
					Position3D = Position3D + RightDir * FacingDir * walkSpeed * Time.deltaTime;
					if(FacingDir == 1)
					{
						// A dot product of zero or less means the upper boundary has been reached
						// or passed along RightDir, so the guard turns. It can overshoot by at
						// most the step just taken. The lower check mirrors this using -RightDir.
						if(Vector3.Dot(RightDir, GuardGroup.BoundaryUpper - Position3D) <= 0)
						{
							SetFacingDir(-1);
						}
					}
					else
					{
						if(Vector3.Dot(-RightDir, GuardGroup.BoundaryLower - Position3D) <= 0)
						{
							SetFacingDir(1);
						}
					}
					RB.MovePosition(Position3D);
				}
				
				minimumTimeCounter += Time.deltaTime;
				if(minimumTimeCounter > minimumTime)
				{
					detectionCounter += Time.deltaTime;
					if(detectionCounter >= detectionDuration)
					{
						detectionCounter = 0;

						// Both tests must pass: distance from CentralPoint under 7.5 and line of
						// sight within the same range.
						if(Vector3.Distance(CentralPoint, RunnerStage.Player.Position3D) < detectionRange && EnemyControl.HasLineOfSightToTarget(CentralPoint, detectionRange))
						{
							startedAiming = true;
							StartCoroutine(RoutineUpdateAim());
						}
					}
				}
			}
			yield return null;
		}
	}

	private IEnumerator RoutineUpdateAim()
	{
		float time = 0.5f;
		int shotDir = 0;
		int shotDirTarget	= 0;
		float shotDirF = 0;
		
		// 0.5 is the animation time for index 0, the guard's starting aim.
		Animator.SetFloat("AimTime", time);
		PlayAnim(Constants.AnimationStates.Aim,0);

		float aimSpeed = 35f;

		float aimAtPlayerDuration = 0.15f;
		// Starting the counter at its duration makes the first frame retarget at once.
		float aimAtPlayerCounter = aimAtPlayerDuration;
		
		float counter = 0;
		float counterTarget = Random.Range(0.7f, 1.5f);

		bool isAiming = true;
		
		while(IsAlive & isAiming)
		{
			if (Stage.CanUpdate)
			{
				aimAtPlayerCounter += Time.deltaTime;
				if (aimAtPlayerCounter >= aimAtPlayerDuration)
				{
					aimAtPlayerCounter = 0;
					// Undoing the group's yaw expresses the player direction in the frame AxisData
					// quantizes, which yields a target index.
					var angleFix = Quaternion.AngleAxis(-SurfaceOrientation, Vector3.up);
					Vector3 targetAimDir = angleFix * Calculations.GetDirBetween2Vectors(CentralPoint, Player.Position3D);
					shotDirTarget = AxisData.GetAimingInputDirFromDir(targetAimDir);
					// The sign shows whether the player is ahead of or behind the guard along
					// RightDir. The guard flips to face that side.
					var flingDotProduct = Vector3.Dot(RightDir, Player.Position3D - Position3D);
					if (FacingDir == 1)
					{
						if (flingDotProduct < 0)
						{
							SetFacingDir(-1);
						}
					}
					else
					{
						if (flingDotProduct > 0)
						{
							SetFacingDir(1);
						}
					}
				}

				// The float index sweeps at 35 indices per second, so 0 to 4 takes about 0.11s.
				// Rounding means the animator is updated only when the whole index changes.
				shotDirF = Mathf.MoveTowards(shotDirF, shotDirTarget, Time.deltaTime * aimSpeed);

				var shotDirInt = Mathf.RoundToInt(shotDirF);
				
				if(shotDir != shotDirInt)
				{
					shotDir = shotDirInt;
					time = GetAnimationTimeFromShotDir(shotDir);
					Animator.SetFloat("AimTime", time);
				}
			
				counter += Time.deltaTime;
				// After 0.7–1.5s the volley fires at the last rounded index. The player is not
				// tracked during the volley.
				if (counter >= counterTarget)
				{
					isAiming = false;
					StartCoroutine(RoutineFireVolley(shotDir));
				}

			}

			yield return null;

		}
	}
	

	private IEnumerator RoutineFireVolley(int shotDir)
	{
		var volleyCount = 3;
		var yieldVolleyInterval = new WaitForSeconds(0.06f);
		var yieldShotCD = new WaitForSeconds(0.125f);

		// The index becomes a 2D direction in the XY plane, mirrored by facing and rotated back
		// into the world by the group's yaw. Index 4 gives 90°, so (0,1) points straight up
		// whichever way the guard faces.
		var shotDirV3 = Quaternion.AngleAxis(SurfaceOrientation, Vector3.up) * (Vector3)GetAimDirFromInt(shotDir);
		

		while(volleyCount > 0 && IsAlive)
		{
			// Each of the three shots waits 0.06s, fires, then holds 0.125s, so a volley takes
			// about 0.555s, followed by a 0.25s pause.
			yield return yieldVolleyInterval;

			PlayAnim(Constants.AnimationStates.Fire, 0);
	 		RunnerStage.FirePooledProjectile(PooledProjectileType.GuardShot, TurretPoint, shotDirV3, -transform.forward, Turret, AttackerType.Enemy, ProjectileSpeed, true);
			
			volleyCount--;
			
			yield return yieldShotCD;
			PlayAnim(Constants.AnimationStates.Aim, 0);
			
		}

		yield return new WaitForSeconds(0.25f);
		
		// A dead guard does not restart patrol, which ends the cycle.
		if(IsAlive)
		{
			StartCoroutine(RoutinePatrol());
		}
	}

	private float GetAnimationTimeFromShotDir(int shotDir)
	{
		// Maps the aim index to normalized animation time. For example, -4 gives 0, 0 gives 0.5
		// and 4 gives 1.
		return (shotDir + 4f)/8f;
	}
	
	private Vector2 GetAimDirFromInt(int dirInt)
	{
		var baseDir = Vector2.right;

		var d = Quaternion.AngleAxis(dirInt * SixteenDirAngleInterval, Vector3.forward) * baseDir;
		// X is mirrored so the same index points forward on either side. Index 0 while facing -1
		// gives (-1,0).
		d.x *= FacingDir;
		return d;
	}

	protected override void OnTriggerEnter(Collider col)
	{
		Collided(col.gameObject);
	}
	
	private void OnCollisionEnter(Collision col)
	{
		// Only the first contact is used, and an empty contact list is ignored.
		if (col.contacts.Length == 0) return;
		Collided(col.contacts[0].otherCollider.gameObject);
	}

	private void Collided(GameObject collisionObj)
	{
		// Contact on any of these layers kills the guard outright, without going through damage.
		if(collisionObj.layer == Constants.Layers.PlayerBody || collisionObj.layer == Constants.Layers.Giblet || collisionObj.layer == Constants.Layers.Shield)
		{
			Kill();
		}
	}

	protected override DamageData DamageTaken(DamageData damageData)
	{
		return damageData;
	}
	
	protected override void RunDeathAction(DamageData damageData)
	{
		// Clearing the slot flag means the group's next activation does not spawn this guard
		// again.
		GuardData.IsAlive = false;
		
		base.RunDeathAction(damageData);
		
		// A scream plays 60% of the time. The int Random.Range excludes its upper bound, so the
		// index stays within the array.
		if(Random.value > 0.4f)
		{
			var randomSound = Random.Range(0, ScreamSoundArray.Length);
			SoundPlayer.PlaySound(ScreamSoundArray[randomSound], CentralPoint);
		}
		
		// Only fire explosions use the blown-up animation and part scatter. Every other death uses
		// Explode.
		if(damageData.DamageType == DamageType.Fire && damageData.AttackType == AttackType.Explosion)
		{
			PlayAnim(Constants.AnimationStates.BlownUp,0);
			ExplodingPartManager.Explode(RunnerStage, CentralPoint, damageData);
		}
		else
		{
			Explode();
		}
		
		Destroy(gameObject);
	}

	public override void Explode(Vector3 explodePoint)
	{
		base.Explode(explodePoint);
		SoundPlayer.PlaySound(CommonSounds.GoreExplodeLightSounds[Random.Range(0, CommonSounds.GoreExplodeLightSounds.Length)], CentralPoint);
	}
}
