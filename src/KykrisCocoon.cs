/*
 * Mini-boss cocoon that holds KingKykris and releases soldiers until it is destroyed. Spawn hooks
 * a death callback onto each soldier behind the spawn triggers and activates the king. ET_StartAI
 * starts two loops: one fires the queued triggers one at a time while fewer soldiers are alive
 * than the cap, the other makes the king shoot at ShotInterval. Each soldier death lowers the live
 * count, shortens the interval and raises the damage multiplier. When the cocoon dies it shakes,
 * then hides itself and lets the king emerge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KykrisCocoon : Character 
{
	[SerializeField] private KingKykris KingKykris;
	[SerializeField] private List<EnemySpawnTrigger> SoldierSpawnTriggerList;
	[SerializeField] private PooledPTFX CocoonExplosionPTFX;

	private int MaximumActiveSoldiers { get; set; }
	private int CurrentActiveSoldiers { get; set; }
	private List<PlainsSoldier> SoldierList { get; set; }
	private float ShotInterval { get; set; }

	public override void Initiate (RunnerStage runnerStage)
	{
		base.Initiate (runnerStage);
		// The hit collider is Terrain until ET_StartAI, then DestructibleTerrainEnemy, Terrain
		// again on death and Default once the king emerges.
		HitColliders [0].Collider.gameObject.layer = Constants.Layers.Terrain;
	}
	public override void Spawn (SpawnType spawnType)
	{
		MaximumActiveSoldiers = 2;
		if (CurrentGameData.DifficultyLevel == DifficultyType.Easy)
			MaximumActiveSoldiers = 1;

		SoldierList = new List<PlainsSoldier> ();
		foreach (EnemySpawnTrigger spawnTrigger in SoldierSpawnTriggerList)
		{
			PlainsSoldier soldier = spawnTrigger.SingularEnemyToken.EnemyControl.GetComponent<PlainsSoldier> ();
			soldier.EntityDeathFunction = SoldierKilled;
			SoldierList.Add (soldier); 
		}

		MeshFX.IsVisible = true;
		KingKykris.EnemyControl.Activate (true, SpawnType.Instant);
	}

	public void ET_StartAI()
	{
		StartCoroutine (RoutineGo ());
		HitColliders [0].Collider.gameObject.layer = Constants.Layers.DestructibleTerrainEnemy;
		SoundPlayer.MusicController.PlayMiniBossMusic ();
		AddBossBar (BossType.KykrisCocoon, false);

		StartCoroutine (RoutineFire ());  

	}

	private IEnumerator RoutineFire ()
	{
		float timer = 0;
		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				// ShotInterval stays 0 until the first soldier dies, so the king holds fire until
				// then.
				if (ShotInterval > 0)
				{
					timer += Time.deltaTime;
					if (timer >= ShotInterval)
					{
						KingKykris.FireCocoonShot ();
						timer = 0;
					}
				}
			}
			yield return null;
		}
	}
		
	private IEnumerator RoutineGo ()
	{
		float timer = 0;
		float spawnNextEnemyMinimumDuration = 1.2f;
		// Each trigger is used once and removed from the front, so the loop ends when the list is
		// empty.
		while (IsAlive && SoldierSpawnTriggerList.Count > 0)
		{
			if (Stage.CanUpdate)
			{
				// The timer runs only while under the cap. On Easy, with a cap of 1, the next
				// soldier appears 1.2 s after the previous one dies.
				if (CurrentActiveSoldiers < MaximumActiveSoldiers)
				{
					timer += Time.deltaTime;
					if (timer >= spawnNextEnemyMinimumDuration)
					{
						SoldierSpawnTriggerList [0].Trigger (RunnerStage);
						SoldierSpawnTriggerList.RemoveAt (0);
						CurrentActiveSoldiers++;
						timer = 0;
					}
				}
			}
			yield return null;
		}
	}

	private void SoldierKilled (Entity soldier)
	{
		CurrentActiveSoldiers--;
		if (IsAlive)
		{
			// The case is picked by the live count after the decrement. For example, with a cap of
			// 2, one death out of two gives count 1 and a shot every 3.0 s.
			switch (CurrentActiveSoldiers)
			{
				case 3: ShotInterval = 4.0f; break;
				case 2: ShotInterval = 3.5f; break;
				case 1: ShotInterval = 3.0f; break;
				case 0: ShotInterval = 2.0f; break;
			}
			// The damage multiplier grows by 0.1 per soldier killed.
			HitColliders [0].DamageMultiplier += 0.1f;
		}
	}

	protected override void RunDeathAction (DamageData damageData)
	{
		base.RunDeathAction (damageData);
		HitColliders [0].gameObject.layer = Constants.Layers.Terrain;
		foreach (PlainsSoldier soldier in SoldierList)
		{
			if (soldier != null)
				soldier.KykrisCocoonDefeated = true;
		}
		float shakeTime = 1.5f;
		// The same shake time drives the king's shake and the wait before the cocoon bursts, so
		// the two finish together.
		KingKykris.StartCocoonShake (shakeTime);
		StartCoroutine (RoutineEmergeShake (shakeTime));
	}

	private IEnumerator RoutineEmergeShake (float shakeTime)
	{
		MeshFX.Shaker.Shake (0.15f, shakeTime);
		KingKykris.FoldWings (false);
		yield return new WaitForSeconds (shakeTime);
		MeshFX.IsVisible = false;
		CocoonExplosionPTFX.Go (RunnerStage, true);
		HitColliders [0].gameObject.layer = Constants.Layers.Default;
		KingKykris.EmergeFromCocoon ();
	}
}
