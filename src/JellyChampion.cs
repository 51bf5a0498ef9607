/*
 * A floating enemy that grows in with a pulsing scale, fires rings of eight projectiles on a timer
 * set by difficulty once it first enters active view, is pushed back by non-lethal hits, and on
 * death can split into seven pooled jellies arranged in a circle. Initiate stores the route axes
 * and the wait objects that RoutineFire reuses on every cycle. NonLethalDamageTaken adds knockback
 * to Velocity, and UpdatePosition decays that knockback each frame. RunDeathAction stops the
 * charge effect, spawns the splits, explodes, reports a champion defeat when flagged, and destroys
 * the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class JellyChampion : FloatingEnemy
{
	[SerializeField]
	private GameObject ChargeUpObj;

	[SerializeField]
	private SoundData AppearSound;

	[SerializeField]
	private bool CanFire = true;

	[SerializeField]
	private bool CanSplit = true;

	[SerializeField]
	private bool IsChampion = true;

	[SerializeField]
	private ChargeUpFX ChargeUp;

	
	private YieldInstruction ShotInterval
	{
		get;
		set;
	}
	
	private YieldInstruction ChargeTimeInterval
	{
		get;
		set;
	}
	
	private Vector3 ForwardDir
	{
		get;
		set;
	}
	
	private Vector3 UpDir
	{
		get;
		set;
	}
	
	
	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		
		if (ChargeUp != null)
		{
			ChargeUp.BaseInitiate(RunnerStage);
		}
		// The axes are captured once, so every ring built in RoutineFire uses the same
		// orientation.
		ForwardDir = MainRouteForward;
		UpDir = MainRouteUp;
		// The shot wait is 2.5s on Easy, 2s on Normal and 1.8s on Hard. Each wait object is
		// created once here and yielded repeatedly.
		switch (runnerStage.CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy:
				ShotInterval = new WaitForSeconds(2.5f);
				break;
			case DifficultyType.Normal:
				ShotInterval = new WaitForSeconds(2f);
				break;
			case DifficultyType.Hard:
				ShotInterval = new WaitForSeconds(1.8f);
				break;
		}
		ChargeTimeInterval = new WaitForSeconds(0.7f);
		
		StartCoroutine(RoutineGrow());
	}
	
	/// <summary>
	/// Scales from 0.1 up to 1 over 0.9s of updating time with ease-out, with a pulse of up to 0.1
	/// added on top that rises and falls 0.1s each way. The loop ends only when the pulse returns
	/// to zero after the timer has reached 1, so no pulse is added on the last frame.
	/// </summary>
	private IEnumerator RoutineGrow()
	{
		float startScale = 0.1f;
		float endScale = 1f;
		float growDuration = 0.9f;
		
		transform.localScale = new Vector3(startScale, startScale, startScale);
		
		SoundPlayer.PlaySound(AppearSound);
		
		float timer = 0f;
		float vibrateScale = 0f;
		float vibrateScaleDuration = 0.1f;
		bool vibrateScaleRising = true;
		float vibrateScaleMultiplier = 0.1f;
		
		bool finishedGrowing = false;
		while (!finishedGrowing)
		{
			// While the stage cannot update, the coroutine keeps yielding but its timers stand
			// still, so growth pauses.
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / growDuration);
				float easedProgress = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

				if (vibrateScaleRising)
				{
					vibrateScale = Mathf.MoveTowards(vibrateScale, 1f, Time.deltaTime / vibrateScaleDuration);
					if (Mathf.Approximately(vibrateScale, 1f))
					{
						vibrateScaleRising = false;
					}
				}
				else
				{
					vibrateScale = Mathf.MoveTowards(vibrateScale, 0f, Time.deltaTime / vibrateScaleDuration);
					if (Mathf.Approximately(vibrateScale, 0f))
					{
						vibrateScaleRising = true;
						if (Mathf.Approximately(timer, 1f))
						{
							finishedGrowing = true;
						}
					}
				}
				
				float scale = Mathf.Lerp(startScale, endScale, easedProgress) + (vibrateScale * vibrateScaleMultiplier);

				transform.localScale = new Vector3(scale, scale, scale);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Knockback shrinks toward zero at 5 units per second each second; for example, a speed of 2.5
	/// fades out in 0.5s. BasePosition integrates it, and the circular offset is layered on before
	/// the base update runs.
	/// </summary>
	public override void UpdatePosition(float velocityMultiplier = 1f)
	{
		if (Velocity != Vector3.zero)
		{
			Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, Time.deltaTime * 5f);
		}
		
		BasePosition += Velocity * Time.deltaTime;
		
		Position3D = BasePosition + CircularPositionOffset;

		base.UpdatePosition(velocityMultiplier);
	}
	
	/// <summary>
	/// Each cycle waits ShotInterval, plays the charge effect, waits 0.7s, then fires. IsAlive and
	/// InActiveView are checked again after each wait, so no ring fires if the enemy dies or leaves
	/// view partway through a cycle.
	/// </summary>
	private IEnumerator RoutineFire()
	{
		int shotTotal = 8;
		float angleInterval = 360f / shotTotal;
		// Successive rings alternate between offsets of 0° and 22.5°, so each ring's shots fall
		// between those of the previous ring.
		float[] intervalOffsetArray = new float[]
		{
			0f,
			(angleInterval * 0.5f)
		};
		int intervalSlot = 0;

		while (IsAlive && InActiveView)
		{
			yield return ShotInterval;

			if (IsAlive && InActiveView)
			{
				ChargeUp.Play();

				yield return ChargeTimeInterval;

				if (IsAlive && InActiveView)
				{
					ChargeUp.Stop();

					for (int i = 0; i < shotTotal; i++)
					{
						// UpDir is rotated around ForwardDir. For example, shot 3 of an offset
						// ring points at 3*45+22.5 = 157.5°.
						Vector3 shotDir = (Quaternion.AngleAxis(i * angleInterval + intervalOffsetArray[intervalSlot], ForwardDir) * UpDir);

						bool isPartner = false;
						// Only the first shot of each ring is marked as the partner.
						if (i == 0)
						{
							isPartner = true;
						}

						RunnerStage.FirePooledProjectile(PooledProjectileType.JellySpitShot, TurretPoint, shotDir, ForwardDir, Turret, AttackerType.Enemy, ProjectileSpeed, isPartner, 1f);
					}

					intervalSlot++;
					if (intervalSlot == 2)
					{
						intervalSlot = 0;
					}
				}
			}
		}
		// Stopping here covers an exit during the charge wait, which would otherwise leave the
		// effect playing.
		ChargeUp.Stop();
	}
	
	protected override void InActiveViewForFirstTime()
	{
		if (CanFire)
		{
			StartCoroutine(RoutineFire());
		}
	}

	public void SetAsBoostSlashTutorialEnemy()
	{
		// Raises the first hit collider's defence to 3 and sets HP to 100.
		HitColliders[0].DefenceLevel = 3;
		HP = 100;
	}

	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		base.NonLethalDamageTaken(damageData);

		// An impact level of 0 adds no knockback.
		int impactLevel = (int)damageData.ImpactLevel;

		if (impactLevel > 0)
		{
			damageData = SetDamageDirections(damageData);

			// Melee hits push 2.5 per impact level, and other attack types push 0.7. For example,
			// a ranged hit at impact 2 adds 1.4 × HitDir3D.
			float forceMultiplier = 2.5f;
			if (damageData.AttackType != AttackType.Melee)
			{
				forceMultiplier = 0.7f;
			}

			Velocity += (damageData.HitDir3D * forceMultiplier * impactLevel);
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		if (ChargeUp != null)
		{
			ChargeUp.Stop();
		}
		
		if (CanSplit)
		{
			
			// Holds one multiplier per split, indexed by i, so its length matches splitTotal.
			float[] forceMultiplierArray = new float[]
			{
				1f,
				1.15f,
				0.8f,
				1.3f,
				0.9f,
				1.2f,
				0.75f
			};
			
			int splitTotal = 7;
			// The splits sit about 51.4° apart around PlanarForward, each placed 1.3 units from
			// the centre.
			float splitAngleInterval = 360f / splitTotal;
			float splitDistance = 1.3f;
			
			PooledEnemyType pooledEnemyType = PooledEnemyType.Jelly;
			// Ocean stages split into StormJelly instead of Jelly.
			if (Stage.StageType == StageType.Ocean)
			{
				pooledEnemyType = PooledEnemyType.StormJelly;
			}

			for (int i = 0; i < splitTotal; i++)
			{
				Vector3 dir = Quaternion.AngleAxis(i * splitAngleInterval, PlanarForward) * Vector3.up;
				Vector3 pos = Position3D + dir * splitDistance;

				EnemyControl pooledEnemy = RunnerStage.EnemyPoolDictionary[pooledEnemyType].PullEnemy(false);

				// If the pool returns no enemy, that split is skipped.
				if (pooledEnemy != null)
				{
					Jelly jelly = pooledEnemy.GetComponent<Jelly>();
					jelly.SetAsSplitJelly(pos, dir, forceMultiplierArray[i]);
				}
			}
		}

		Explode();
		
		if (IsChampion)
		{
			RunnerStage.ChampionDefeated(CentralPoint);
		}
		
		// The object is destroyed here rather than returned to a pool.
		Destroy(gameObject);
	}
}
