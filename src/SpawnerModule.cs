/*
 * Spawns enemies on a stage for an owner and tracks the live ones, with an optional cap on how
 * many are active at once and an optional total budget. Initiate has to run before spawning,
 * because it stores the stage and creates the tracking list. Each spawned character's unregister
 * callback is pointed at EnemyRemoved, which drops it from the list. Once the budget is spent and
 * nothing remains, EnemyRemoved invokes the all-defeated callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnerModule:MonoBehaviour
{
	RunnerStage RunnerStage{get;set;}
	public List<Entity>SpawnedEnemies{get;set;}
	bool HasActiveSpawnLimit{get;set;}
	public int ActiveSpawnLimit{get;set;}
	bool HasOverallSpawnLimit{get;set;}
	int OverallSpawnsRemaining{get;set;}
	public int ActiveEnemyTotal{get{return SpawnedEnemies.Count;}}
	public Function AllEnemiesDefeatedFunction{get;set;}
	public void Initiate(RunnerStage runnerStage)
	{
		RunnerStage=runnerStage;

		SpawnedEnemies=new List<Entity>();
	}
	public EnemyControl SpawnEnemy(GameObject enemyObj,Vector3 spawnPoint,bool forceSpawnToBeAllowed=false,bool spawnedEnemyGivesBloodMetal=true)
	{
		// forceSpawnToBeAllowed skips both the budget and the active-cap checks. For example, with
		// a cap of 7 and 7 enemies tracked, an unforced call returns null.
		if((!HasOverallSpawnLimit||HasOverallSpawnLimit&&OverallSpawnsRemaining>0)||forceSpawnToBeAllowed)
		{
			if((!HasActiveSpawnLimit||ActiveEnemyTotal<ActiveSpawnLimit)||forceSpawnToBeAllowed)
			{
				var enemy=RunnerStage.SpawnEnemy(enemyObj,null,true).GetComponent<EnemyControl>();

				enemy.Character.EntityUnregisteredFunction=EnemyRemoved;
				if(!spawnedEnemyGivesBloodMetal){enemy.Character.BloodMetalValueCurrent=0;}

				SpawnedEnemies.Add(enemy.Character);

				if(HasOverallSpawnLimit)
				{
					OverallSpawnsRemaining--;
				}

				return enemy;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}
	public EnemyControl SpawnEnemy(PooledEnemyType pooledEnemyType,Vector3 spawnPoint,bool forceSpawnToBeAllowed=false,bool spawnedEnemyGivesBloodMetal=true)
	{
		if((!HasOverallSpawnLimit||HasOverallSpawnLimit&&OverallSpawnsRemaining>0)||forceSpawnToBeAllowed)
		{
			if((!HasActiveSpawnLimit||ActiveEnemyTotal<ActiveSpawnLimit)||forceSpawnToBeAllowed)
			{
				// Unlike the GameObject overload, a pool that yields null is returned as-is,
				// without being tracked or counted against the budget.
				var enemy=RunnerStage.EnemyPoolDictionary[pooledEnemyType].PullEnemy(true);

				if(enemy!=null)
				{
					enemy.Character.EntityUnregisteredFunction=EnemyRemoved;
					if(!spawnedEnemyGivesBloodMetal){enemy.Character.BloodMetalValueCurrent=0;}

					SpawnedEnemies.Add(enemy.Character);

					if(HasOverallSpawnLimit)
					{
						OverallSpawnsRemaining--;
					}
				}

				return enemy;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}
	}
	public void SetActiveSpawnLimit(int activateSpawnLimit)
	{
		HasActiveSpawnLimit=true;
		ActiveSpawnLimit=activateSpawnLimit;
	}
	public void SetOverallSpawnLimit(int overallSpawnLimit,Function allEnemiesDefeatedFunction)
	{
		HasOverallSpawnLimit=true;
		OverallSpawnsRemaining=overallSpawnLimit;
		AllEnemiesDefeatedFunction=allEnemiesDefeatedFunction;
	}
	public void EnemyRemoved(Entity entity)
	{
		SpawnedEnemies.Remove(entity);

		// The callback fires only on the removal that empties the list after the budget has
		// reached zero.
		if(HasOverallSpawnLimit&&OverallSpawnsRemaining==0&&SpawnedEnemies.Count==0&&AllEnemiesDefeatedFunction!=null)
		{
			AllEnemiesDefeatedFunction();
		}
	}
	public void KillAllEnemies()
	{
		if(SpawnedEnemies!=null&&SpawnedEnemies.Count>0)
		{
			// Iterates over a copy, so removals from SpawnedEnemies during the loop do not disturb
			// the enumeration.
			foreach(Character spawnedEnemy in new List<Entity>(SpawnedEnemies))
			{
				spawnedEnemy.Kill(new DamageData());
			}
		}
	}
}
