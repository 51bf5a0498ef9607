/*
 * Runs an encounter that spawns every stone golem at its token up front, then releases the golems
 * one at a time while the number active stays under a cap set by difficulty. Each golem's
 * unregister callback frees a slot and raises the cap after the second defeat. The same callback
 * fires the finished trigger once every token's golem is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TycridGolemBattle : MonoBehaviour
{
	[SerializeField] private List<EnemyToken> GolemTokenList;

	[SerializeField] private EventTrigger FinishedTrigger;

	private RunnerStage RunnerStage { get; set; }

	private int EnemiesActive { get; set; }

	private int EnemiesRemaining { get; set; }

	private int EnemiesDefeated { get; set; }

	private List<StoneGolem> GolemList { get; set; }

	private int SpawnLimit { get; set; }

	public void Go(RunnerStage runnerStage)
	{
		RunnerStage = runnerStage;

		StartCoroutine(RoutineGolems());
	}

	private IEnumerator RoutineGolems()
	{
		EnemiesActive = 0;
		EnemiesRemaining = GolemTokenList.Count;

		GolemList = new List<StoneGolem>();

		foreach (EnemyToken enemyToken in GolemTokenList)
		{
			EnemyControl e = RunnerStage.SpawnEnemy(PooledEnemyType.StoneGolem, enemyToken).GetComponent<EnemyControl>();
			e.Character.EntityUnregisteredFunction = GolemUnregistered;
			e.Activate(true, SpawnType.Special);
			GolemList.Add(e.GetComponent<StoneGolem>());
		}
		// Gives all golems 2.5 s before the first release.
		yield return new WaitForSeconds(2.5f);

		int state = 0;
		float spawnInterval = 0.4f;
		float timer = spawnInterval;

		int enemiesSpawnedSoFar = 0;

		// The cap starts at 1 on Easy and at 2 otherwise.
		SpawnLimit = RunnerStage.CurrentGameData.DifficultyLevel == DifficultyType.Easy ? 1 : 2;

		while (GolemList.Count > 0)
		{
			timer += Time.deltaTime;

			// State 0 keeps at least 0.4 s between releases. State 1 waits for a free slot, then
			// releases the first remaining golem in list order and returns to state 0.
			switch (state)
			{
				case 0:
				{
					if (timer >= spawnInterval)
					{
						timer = 0;
						state++;
					}
					break;
				}

				case 1:
				{
					if (EnemiesActive < SpawnLimit)
					{
						GolemList[0].GolemTakeOff();
						GolemList.RemoveAt(0);
						EnemiesActive++;
						enemiesSpawnedSoFar++;
						timer = 0;
						state = 0;
					}
					break;
				}
			}

			yield return null;
		}
	}

	private void GolemUnregistered(Entity golem)
	{
		// Each unregistered golem frees one active slot and counts toward both the remaining and
		// the defeated totals.
		EnemiesActive--;
		EnemiesRemaining--;
		EnemiesDefeated++;

		switch (RunnerStage.CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy:
				// After the second defeat, the cap rises to 2, 3 or 4 depending on difficulty.
				if (EnemiesDefeated == 2)
				{
					SpawnLimit = 2;
				}
				break;
			
			case DifficultyType.Normal:
				if (EnemiesDefeated == 2)
					SpawnLimit = 3;
				break;
			
			case DifficultyType.Hard:
				if (EnemiesDefeated == 2)
					SpawnLimit = 4;
				break;
		}

		if (EnemiesRemaining == 0)
		{
			FinishedTrigger.Trigger(RunnerStage);
		}
	}
}
