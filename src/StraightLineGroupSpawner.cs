/*
 * Streams flying enemies in a straight-line formation that starts off to the side of the main
 * route position. Go records the stage and the right, up and forward axes, then starts a coroutine
 * that spawns one enemy per tick. The coroutine cycles fixed height, speed and delay patterns and
 * marks every few spawns as able to fire. Each enemy gets an offset start position, a movement
 * direction and LineMovementData, and stays tracked until it unregisters. FlyAway sends the
 * tracked enemies circling upward one by one, and spawning ends on Stop or, when UseSpawnTotal is
 * set, after SpawnTotal spawns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bundles the per-enemy line motion passed to SetLinearMovement: start and target speeds already
/// scaled by that enemy's speed multiplier, acceleration, and travel-distance extension.
/// </summary>
public struct LineMovementData
{
	public StraightLineGroupSpawnType SpawnType;
	public float StartSpeed;
	public float TargetSpeed;
	public float Acc;
	public Vector2 TravelDistanceExtension;

	public LineMovementData(StraightLineGroupSpawnType spawnType,float startSpeed,float targetSpeed,float acc,Vector2 travelDistanceExtension)
	{
		SpawnType=spawnType;
		StartSpeed=startSpeed;
		TargetSpeed=targetSpeed;
		Acc=acc;
		TravelDistanceExtension=travelDistanceExtension;
	}
}
public class StraightLineGroupSpawner:MonoBehaviour
{
	public PooledEnemyReference PooledEnemyRef;
	public GameObject EnemyObj;

	public StraightLineGroupSpawnType SpawnType;

	public float StartSpeed=1;
	public float Acc=3;
	public float EnemySpeed=9;
	public float SpeedMultiplierMin=0.85f;
	public float SpeedMultiplierMax=1.15f;

	public float SpawnRadius=5;
	public float SpawnIntervalTime=0.125f;

	public Vector2 SpawnPosOffset;

	public Vector2 MoveDir=new Vector2(-1,0);
	public Vector2 SpawnAxis=new Vector2(0,1);
	public Vector2 SpawnScreenSide=new Vector2(1,0);
	public Vector2 DistanceTravelExtension;

	public bool UseSpawnTotal;
	public int SpawnTotal=10;

	public bool DropsBloodMetal=true;
	public bool CanFire=true;
	public int FireStep=1;

	public bool Splashes;
	public float SplashHeight;

	//DIFFUCLTY

	public bool UsesDifferentDifficultySettings;

	public int FireStepEasy;
	public float SpawnIntervalTimeEasy;

	public int FireStepHard;
	public float SpawnIntervalTimeHard;

	int SpawnCount{get;set;}
	bool FireStepHasBeenSet{get;set;}

	RunnerStage RunnerStage{get;set;}

	Vector3 Right{get;set;}
	Vector3 Up{get;set;}
	Vector3 Forward{get;set;}

	List<Entity>EnemyList{get;set;}

	public bool IsSpawning{get;set;}

	Vector3 RoutePosition{get;set;}

	bool PositionIsFrozen{get;set;}

	bool HasMadeEnemyCalculations{get;set;}
	Vector3 SpawnOffsetV3{get;set;}
	Vector3 SpawnDir{get;set;}

	public void Go(RunnerStage runnerStage,Vector3 right,Vector3 up,Vector3 forward)
	{
		if(!IsSpawning)
		{
			// On Easy, FireStep rises by one only once per spawner, so repeated Go calls do not
			// keep thinning out the shooters.
			if(!FireStepHasBeenSet&&runnerStage.CurrentGameData.DifficultyLevel==DifficultyType.Easy)
			{
				FireStepHasBeenSet=true;

				FireStep++;
			}

			// The list survives across Go calls, so enemies from earlier runs stay tracked.
			if(EnemyList==null)
			{
				EnemyList=new List<Entity>();
			}

			RunnerStage=runnerStage;
			 Right=right;
			Up=up;
			Forward=forward;

			IsSpawning=true;
			StartCoroutine(RoutineSpawn());
		}
	}
	public void Stop()
	{
		IsSpawning=false;
	}
	public void ET_FreezePosition()
	{
		PositionIsFrozen=true;
		CanFire=false;
	}
	IEnumerator RoutineSpawn()
	{
		int heightSlot=0;
		float[]heightArray=new float[]{0.2f,-0.40f,1,-0.80f,0.65f,-1,0,-0.60f,0.5f};

		int speedSlot=0;
		float[]speedArray=new float[]{1,SpeedMultiplierMin,SpeedMultiplierMax};

		//spawnIntervalTime's value can change...
		float t=SpawnIntervalTime;

		// With UsesDifferentDifficultySettings, Easy and Hard replace both the interval and the
		// fire step, while Normal keeps the base values; on Easy this overrides the bump made in
		// Go.
		int fireStepFinal=FireStep;

		if(UsesDifferentDifficultySettings)
		{
			switch(RunnerStage.CurrentGameData.DifficultyLevel)
			{
				case DifficultyType.Easy:
					t=SpawnIntervalTimeEasy;
					fireStepFinal=FireStepEasy;
					break;
				case DifficultyType.Hard:
					t=SpawnIntervalTimeHard;
					fireStepFinal=FireStepHard;
					break;
			}
		}

		// Three base intervals are followed by a double one, so with t=0.125 spawns come at 0,
		// 0.125, 0.25, 0.375 and then 0.625 s.
		float[]delayTimeArray=new float[]{t,t,t,t*2};
		int delayTimeSlot=0;

		int fireStep=0;

		while(IsSpawning)
		{
			bool fireTime=false;
			if(CanFire)
			{
				if(fireStep==0)
				{
					fireTime=true;
				}
			}

			// The nine heights and three speeds repeat together every nine spawns. With
			// SpawnRadius 5, the first three enemies sit at 1, -2 and 5 along the spawn axis.
			SpawnEnemy(heightArray[heightSlot]*SpawnRadius,speedArray[speedSlot],fireTime);

			//Height Slots
			heightSlot++;
			if(heightSlot==heightArray.Length)
			{
				heightSlot=0;
			}

			//Speed Slots
			speedSlot++;
			if(speedSlot==speedArray.Length)
			{
				speedSlot=0;
			}

			//Fire Step
			if(CanFire)
			{
				// fireStep counts from 0 to fireStepFinal and only 0 fires, so a final step of 1
				// lets every second enemy fire. A final step of 0 or less keeps fireStep at 0, so
				// every enemy fires while CanFire holds.
				if(fireStepFinal>0)
				{
					fireStep++;
					if(fireStep==fireStepFinal+1)
					{
						fireStep=0;
					}
				}
			}

			yield return new WaitForSeconds(delayTimeArray[delayTimeSlot]);

			delayTimeSlot++;
			if(delayTimeSlot==delayTimeArray.Length)
			{
				delayTimeSlot=0;
			}
		}
	}

	public void SetSpawnSide(Vector2 newSpawnSide)
	{
		SpawnScreenSide=newSpawnSide;

		HasMadeEnemyCalculations=false;
	}

	void SpawnEnemy(float spawnHeight,float speedMultiplier,bool canFire)
	{
		//One Enemy
		EnemyControl enemyControl=null;
		if(PooledEnemyRef!=null)
		{
			enemyControl=RunnerStage.SpawnEnemy(PooledEnemyRef.EnemyType,null,false);
		}
		else
		{
			enemyControl=RunnerStage.SpawnEnemy(EnemyObj,null,false);
		}

		// Once the position is frozen, later spawns reuse the last recorded route position instead
		// of following the route.
		if(!PositionIsFrozen)
		{
			RoutePosition=RunnerStage.MainRouteData.Position;
		}

		if(enemyControl!=null)
		{
			var flyingEnemy=enemyControl.GetComponent<FlyingEnemy>();
			flyingEnemy.EntityUnregisteredFunction=EnemyUnregistered;

			if(!DropsBloodMetal)
			{
				flyingEnemy.BloodMetalValueCurrent=0;
			}

			// The offset and direction are computed from the first enemy spawned, using its
			// ActiveViewSize.x, and SetSpawnSide clears the flag so they are recomputed. For
			// example, side (1,0), view width 1 and no offset place spawns 10.5 along Right.
			if(!HasMadeEnemyCalculations)
			{
				HasMadeEnemyCalculations=true;

				SpawnOffsetV3=Right*(SpawnScreenSide.x*(9.5f+flyingEnemy.ActiveViewSize.x)+SpawnPosOffset.x)+Up*(SpawnScreenSide.y*7.5f+SpawnPosOffset.y);

				SpawnDir=MoveDir.x*Right+MoveDir.y*Up;
			}

			LineMovementData lineMovementData=new LineMovementData(SpawnType,StartSpeed*speedMultiplier,EnemySpeed*speedMultiplier,Acc,DistanceTravelExtension);

			// The height shifts the spawn along SpawnAxis in the right/up plane, and the default
			// (0,1) stacks enemies vertically.
			Vector3 spawnPosMod=SpawnAxis.x*Right*spawnHeight+SpawnAxis.y*Up*spawnHeight;

			Vector3 spawnPosition=RoutePosition+SpawnOffsetV3+spawnPosMod;

			flyingEnemy.SetLinearMovement(spawnPosition,SpawnDir,lineMovementData,Up,Right,Forward,false,canFire,Splashes,SplashHeight);

			EnemyList.Add(flyingEnemy);
		}

		if(UseSpawnTotal)
		{
			SpawnCount++;

			if(SpawnCount==SpawnTotal)
			{
				// The count resets, so a later Go starts a fresh run of SpawnTotal.
				SpawnCount=0;

				IsSpawning=false;
			}
		}
	}
	void EnemyUnregistered(Entity enemy)
	{
		if(EnemyList.Contains(enemy))
		{
			EnemyList.Remove(enemy);
		}
	}
	public bool EnemiesStillAlive
	{
		get
		{
			if(EnemyList.Count>0)
			{
				return true;
			}

			return false;
		}
	}
	public void FlyAway()
	{
		StartCoroutine(RoutineFlyAway());
	}

	IEnumerator RoutineFlyAway()
	{
		// Works on a copy because enemies may unregister from EnemyList during the 0.11 s waits
		// between them.
		List<Entity>EnemyListLocal=new List<Entity>(EnemyList);

		var time=new WaitForSeconds(0.11f);

		// The angle scales with the world x component of SpawnDir, so a direction of (-1,0,0)
		// gives -70.
		float targetAngle=70*SpawnDir.x;

		foreach(var enemy in EnemyListLocal)
		{
			if(enemy!=null)
			{
				enemy.GetComponent<FlyingEnemy>().CircleUpwards(targetAngle,1.5f);
			}

			yield return time;
		}
	}
}
