/*
 * Feeds spiders onto a spline path in waves that cycle through SpawnWaveArray by WaveSlot. A wave
 * with SpawnTotal zero is a gap of GapSize path units; otherwise it spawns that many spiders 1.7
 * to 2 units apart. On route entry the generator can prewarm by placing spiders along the whole
 * path at once. Timed spawning turns path distances into waits through MoveSpeed. Leaving the
 * route removes every tracked spider. SpawnSpider chooses a champion or pooled spider, makes every
 * LeaperInterval-th spawn a leaper, and tracks each spider until its unregister callback drops it.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Collections;

public class SpiderGenerator : RouteDependant
{
	private bool CanMakeEntranceSound
	{
		get;
		set;
	}

	private List<Entity> SpiderList
	{
		get;
		set;
	}

	[SerializeField]
	private SplinePath SplinePath;

	[SerializeField]
	private SoundData EntranceSound;

	[SerializeField]
	private float MoveSpeed = 2f;

	[SerializeField]
	private int LeaperInterval = 3;

	[SerializeField]
	private bool PreWarm;

	[SerializeField]
	private int SpawnTotal;

	[SerializeField]
	private bool ActivateOnRouteEntry = true;

	[SerializeField]
	private SpiderGeneratorSpawnWave[] SpawnWaveArray;

	[SerializeField]
	private bool CanDropBloodMetal = true;

	[SerializeField]
	private bool CanSpawnChampion = true;

	private const float SpiderClusterBaseSpacingMin = 1.7f;
	private const float SpiderClusterBaseSpacingMax = 2f;

	private int LeaperCount
	{
		get;
		set;
	}

	private int SpawnCount
	{
		get;
		set;
	}

	private int EnemyTotalCount
	{
		get;
		set;
	}

	private int WaveSlot
	{
		get;
		set;
	}

	private bool IsActive
	{
		get;
		set;
	}

	private bool HasAlreadyBecomeActive
	{
		get;
		set;
	}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		CanMakeEntranceSound = true;

		SpiderList = new List<Entity>();
	}

	public void Activate(bool com)
	{
		// Acts only on a change of state; turning on starts timed spawning only if the stage
		// allows enemies.
		if (IsActive != com)
		{
			IsActive = com;

			if (com)
			{
				if (Stage.CanSpawnEnemies)
				{
					StartCoroutine(RoutineGenerateSpiders());
				}
			}
		}
	}

	protected override void BecameInActiveRoute(bool inActiveRoute, bool isInstant)
	{
		if (inActiveRoute)
		{
			if (ActivateOnRouteEntry)
			{
				// HasAlreadyBecomeActive limits route-entry activation to once for this generator.
				if (!IsActive && !HasAlreadyBecomeActive)
				{
					IsActive = true;

					HasAlreadyBecomeActive = true;

					if (Stage.CanSpawnEnemies)
					{
						if (PreWarm)
						{
							float distanceAlongPath = 0f;

							// Spacing is added only between spiders in a wave, so the next wave
							// starts at the last spider's distance. A wave of 3 lands near 0, 1.85
							// and 3.7.
							while (distanceAlongPath < SplinePath.PathLength)
							{
								SpiderGeneratorSpawnWave waveData = SpawnWaveArray[WaveSlot];

								if (waveData.SpawnTotal == 0)
								{
									distanceAlongPath += waveData.GapSize;
								}
								else
								{
									for (int i = 0; i < waveData.SpawnTotal; i++)
									{
										SpawnSpider(distanceAlongPath, true);

										// spacing between clusters
										if (i < waveData.SpawnTotal - 1)
										{
											distanceAlongPath += Random.Range(1.7f, 2f);
										}
									}
								}

								WaveSlot++;

								if (WaveSlot == SpawnWaveArray.Length)
								{
									WaveSlot = 0;
								}
							}
						}

						// Timed spawning after entry runs only when SpawnTotal is not negative and
						// the path does not loop.
						bool infinite = SpawnTotal < 0;

						if (!infinite && !SplinePath.Loop)
						{
							StartCoroutine(RoutineGenerateSpiders());
						}
					}
				}
			}
		}
		else
		{
			if (SpiderList.Count > 0)
			{
				// Iterates a copy so SpiderRemoved can edit SpiderList during removal without
				// disturbing the loop.
				List<Entity> spiderList = new List<Entity>(SpiderList);
				foreach (Entity spider in spiderList)
				{
					spider.RemoveInstantly();
				}
			}

			IsActive = false;
		}
	}

	private IEnumerator RoutineGenerateSpiders()
	{
		while (IsInActiveRoute && IsActive)
		{
			SpiderGeneratorSpawnWave waveData = SpawnWaveArray[WaveSlot];

			if (waveData.SpawnTotal == 0)
			{
				// A gap becomes travel time: a gap of 4 at speed 2 waits 2 seconds.
				float gapSpacing = waveData.GapSize / MoveSpeed;
				yield return new WaitForSeconds(gapSpacing);
			}
			else
			{
				int spawnTotal = waveData.SpawnTotal;

				while(spawnTotal > 0)
				{
					if (IsActive)
					{
						SpawnSpider(0f, false);
					}

					spawnTotal--;

					if (spawnTotal > 0)
					{
						// spacing between clusters
						float spacing = Random.Range(1.7f, 2f);
						float clusterSpacing = spacing / MoveSpeed;
						yield return new WaitForSeconds(clusterSpacing);
					}
				}
			}

			WaveSlot++;
			if (WaveSlot == SpawnWaveArray.Length)
			{
				WaveSlot = 0;
			}
		}

		IsActive = false;
	}

	private void SpawnSpider(float distanceAlongPath, bool isPrewarmed)
	{
		// A SpawnTotal of zero sets no cap; otherwise spawning stops once SpawnCount reaches it.
		if (SpawnTotal == 0 || SpawnCount < SpawnTotal)
		{
			bool didSpawnChampion = false;

			EnemyControl spider = null;

			if (CanSpawnChampion)
			{
				if (RunnerStage.ChampionSpawnIsReady)
				{
					// dont spawn at start of stage
					if (!isPrewarmed || SplinePath.Loop)
					{
						didSpawnChampion = true;

						spider = RunnerStage.SpawnChampion(ChampionType.Spider, null, Vector3.zero, 0);
					}
				}
			}

			if (!didSpawnChampion)
			{
				spider = RunnerStage.SpawnEnemy(PooledEnemyType.Spider);
			}


			if (spider)
			{
				bool isLeaper = false;

				// Only successful spawns count, so with an interval of 3 the 3rd, 6th, and so on
				// are leapers.
				LeaperCount++;
				if (LeaperCount == LeaperInterval)
				{
					LeaperCount = 0;
					isLeaper = true;
				}

				Spider spiderController = spider.GetComponent<Spider>();

				if (!didSpawnChampion)
				{
					if (!CanDropBloodMetal)
					{
						spiderController.BloodMetalValueCurrent = 0;
					}
				}

				// The callback lets the spider remove itself from SpiderList when it unregisters.
				spiderController.EntityUnregisteredFunction = SpiderRemoved;
				spiderController.SpiderSetup(this, SplinePath, transform, MoveSpeed, isLeaper, distanceAlongPath);

				SpiderList.Add(spiderController);
			}
			else
			{
				print("not enough spiders in the pool!");
			}

			// track count for all-time spawned flag
			SpawnCount++;
		}
	}

	public void SpiderCameIntoView()
	{
		if (CanMakeEntranceSound)
		{
			SoundPlayer.PlaySound(EntranceSound);

			CanMakeEntranceSound = false;

			StartCoroutine(RoutineRestoreSound());
		}
	}

	private IEnumerator RoutineRestoreSound()
	{
		// The entrance sound can play again after a random 2.5 to 3.85 second cooldown.
		float counter = Random.Range(2.5f, 3.85f);

		yield return new WaitForSeconds(counter);

		CanMakeEntranceSound = true;
	}

	private void SpiderRemoved(Entity spider)
	{
		if (SpiderList.Contains(spider))
		{
			SpiderList.Remove(spider);
		}
	}


	[System.Serializable]
	private struct SpiderGeneratorSpawnWave
	{
		public int SpawnTotal;
		public float GapSize;
	}
}
