/*
 * Shared base for the flying Kykris bosses, driving their body orientation, wing motion, swarm
 * spawning and death effects. Spawn fills the collider ignore list and aligns the body to the main
 * route. UpdateNonFixed then eases the pitch toward PitchAngleTarget each frame and writes pitch
 * and turn onto the swivel transform. Wing flapping and folding run as coroutines that pause while
 * the stage cannot update. Subclasses must call SetupSwarmModule before SpawnSwarmer, and death
 * clears every enemy the swarm module spawned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class KykrisBase : Character 
{
	[SerializeField] protected EnemyWing[] Wings;
	[SerializeField] private SpawnerModule SwarmSpawnModule;
	[SerializeField] private Collider TerrainBodyCollider;
	[SerializeField] protected Transform SwarmSpawnPointTrans;
	[SerializeField] protected PooledPTFX DeathLoopPTFX;
	[SerializeField] protected SoundData ChallengeSound;
	[SerializeField] protected SoundData[] HowlSoundArray;
	[SerializeField] private Transform ExplosionCentreTrans;
	[SerializeField] protected ChargeUpFX FlamethrowerChargeUp;
	[SerializeField] protected CircularMotionModule CircularMotionModule;

	private bool IsFlappingWings { get; set; }
	protected float TurnAngle { get; set; }
	private float PitchAngle { get; set; }
	protected float PitchAngleTarget { get; set; }
	private float PitchAngleVel;
	protected float PitchAngleTime { get; set; }
	private const float TurnAngleBase = -90f;
	protected const float PitchAngleTimeBase = 0.45f;
	protected override bool AddsToKillCount { get { return true; } }
	protected Collider[] ColliderIgnoreArray { get; set; }
	public override Vector3 PersonalRight { get; set; }
	protected Vector3 FlightPos { get; set; }

	public override void Spawn (SpawnType spawnType)
	{
		base.Spawn (spawnType);
		PitchAngleTime = PitchAngleTimeBase;
		// Handed to each spawned swarmer and toxic cloud together with the boss's first hit
		// collider and its terrain body; needs HitColliders to have at least one entry.
		ColliderIgnoreArray = new Collider[] { HitColliders[0].Collider, TerrainBodyCollider };
		FlamethrowerChargeUp.BaseInitiate (RunnerStage);
		// Turn is stored as an offset from -90, so TurnModuleUpdate(30) gives a display turn of
		// -60.
		TurnAngle = TurnAngleBase;
		PersonalUp = MainRouteUp;
		PersonalRight = MainRouteRight;
		PersonalForward = MainRouteForward;
		MeshFX.IsVisible = true;
	}


	/// <summary>
	/// Initiates the spawner for this stage and caps how many of its enemies may be active at once.
	/// </summary>
	protected void SetupSwarmModule (int activeSpawnLimit)
	{
		SwarmSpawnModule.Initiate (RunnerStage);
		SwarmSpawnModule.SetActiveSpawnLimit (activeSpawnLimit);
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		// SmoothDampAngle takes the shortest way around 360 degrees, keeps its speed in
		// PitchAngleVel between frames, and uses PitchAngleTime as the approximate time to reach
		// the target.
		PitchAngle = Mathf.SmoothDampAngle (PitchAngle, PitchAngleTarget, ref PitchAngleVel, PitchAngleTime);
		DisplayAngle ();
	}

	protected void DisplayAngle ()
	{
		SwivelTrans.transform.localEulerAngles = new Vector3 (PitchAngle, TurnAngle, 0);
	}

	/// <summary>
	/// Setting both the target and the current value skips the smoothing, so the pitch snaps to the
	/// new angle.
	/// </summary>
	protected void ForcePitchAngle(float pitchAngle)
	{
		PitchAngleTarget = pitchAngle;
		PitchAngle = PitchAngleTarget;
	}
		

	protected void SpawnSwarmer (MovementBarricade swarmerBarricade, Vector3 swarmSpawnPoint, Vector3 swarmSpawnDir)
	{
		EnemyControl newSwarmer = SwarmSpawnModule.SpawnEnemy (PooledEnemyType.PlainsSwarm, swarmSpawnPoint, false, false);
		// A null return means the spawner produced no enemy, and the setup is skipped.
		if (newSwarmer != null)
			newSwarmer.GetComponent<PlainsSwarm> ().SetupSwarm (swarmSpawnPoint, swarmSpawnDir, swarmerBarricade, ColliderIgnoreArray);
	}

	public override void TurnModuleUpdate (float turnAngle)
	{
		TurnAngle = TurnAngleBase + turnAngle;
	}


	/// <summary>
	/// Only a change starts anything, so repeated calls with true cannot start a second flap loop;
	/// calling with false lets the running loop end at its next check.
	/// </summary>
	protected void EnableWingFlap(bool com)
	{
		if (IsFlappingWings != com)
		{
			IsFlappingWings = com;
			if (IsFlappingWings)
				StartCoroutine (RoutineFlapWings ());
		}
	}


	/// <summary>
	/// flapTime moves back and forth between 0 and 1, taking 0.225 s each way, so a full flap lasts
	/// 0.45 s; the sine-eased value goes to each wing with 0 as the second argument.
	/// </summary>
	private IEnumerator RoutineFlapWings ()
	{
		float flapTime = 0;
		float flapDuration = 0.225f;
		int flapDir = 1;
		while (IsFlappingWings)
		{
			if (Stage.CanUpdate)
			{
				if (flapDir == 1)
				{
					flapTime = Mathf.MoveTowards (flapTime, 1, Time.deltaTime / flapDuration);
					if (Mathf.Approximately (flapTime, 1))
						flapDir = -1;
				}
				else
				{
					flapTime = Mathf.MoveTowards (flapTime, 0, Time.deltaTime / flapDuration);
					if (Mathf.Approximately (flapTime, 0))
						flapDir = 1;
				}

				float flapAngle = Calculations.GetEaseValue (flapTime, EaseType.EaseInOutSine);
				foreach (EnemyWing wing in Wings)
					wing.UpdateWingAngle (flapAngle, 0);
			}
			yield return null;
		}
	}

	/// <summary>
	/// An instant call with fold false changes nothing; only the timed path also unfolds.
	/// </summary>
	public void FoldWings (bool fold, bool isInstant = false)
	{
		if (isInstant)
		{
			if (fold)
			{
				foreach (EnemyWing wing in Wings)
					wing.UpdateWingAngle (0, 1);	
			}
		}
		else
			StartCoroutine (RoutineFoldWings (fold));
	}

	/// <summary>
	/// Over 1.2 s, FlySpeed runs 1 to 0 when folding and 0 to 1 when unfolding, and each wing's
	/// second argument is the eased 1 - FlySpeed. Folding therefore ends at 1 and unfolding at 0;
	/// halfway, both give an eased 0.5.
	/// </summary>
	private IEnumerator RoutineFoldWings (bool fold)
	{
		float timer = 0;
		float duration = 1.2f;
		while (timer < 1)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards (timer, 1, Time.deltaTime / duration);
				float flightSpeed = timer;
				if (fold)
					flightSpeed = 1 - timer;
				Animator.SetFloat ("FlySpeed", flightSpeed);
				float newAngle = Calculations.GetEaseValue (1 - flightSpeed, EaseType.EaseInOutQuad);
				foreach (EnemyWing wing in Wings)
					wing.UpdateWingAngle (0, newAngle);
			}
			yield return null;
		}
	}

	public override void EnableAllColliders (bool com)
	{
		base.EnableAllColliders (com);
		TerrainBodyCollider.gameObject.SetActive (com);
	}

	protected override void RunDeathAction (DamageData damageData)
	{
		base.RunDeathAction (damageData);
		DeathLoopPTFX.Go (RunnerStage, true);
		SoundPlayer.PlaySound (DeathSound);
		// Removes every enemy this module spawned, so swarmers do not outlive the boss.
		SwarmSpawnModule.KillAllEnemies ();
	}

	public override void Explode ()
	{
		TerrainBodyCollider.gameObject.SetActive (false);
		ExplodingPartManager.Explode (RunnerStage, ExplosionCentreTrans.transform.position, new DamageData (), false);
		ExplodingPTFXManager.Explode (false, false);
		base.Explode ();
	}
}
