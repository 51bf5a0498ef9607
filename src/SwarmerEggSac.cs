/*
 * A spawner enemy that keeps orbiting swarmers around itself while in view. Entering view while
 * alive spawns SpawnLimit swarmers at once. A coroutine then adds one swarmer after every 1.5 s of
 * update time during which the module tracks fewer than the limit. Each swarmer's orbit radius,
 * height, start angle, tilt and direction are stepped per spawn so the group spreads out, and
 * death shows the destroyed mesh, exploding parts and drips and stops the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwarmerEggSac:EnemySpawner
{
	[SerializeField]int SpawnLimit=5;
	[SerializeField]MeshRenderer DestroyedMeshRenderer;
	[SerializeField]ParticleSystem DeadDripsPTFX;
	[SerializeField]Transform ExplodingPartsHolder;

	const float SwarmerAxisAngleLimit=35;
	const float SwarmerAxisAngleInterval=20;
	const float SwarmerOrbitDistance=1.5f;
	const float SpawnInterval=1.5f;

	float SwarmerAxisAngle{get;set;}
	float SwarmerAngle{get;set;}
	int SwarmerOrbitDir{get;set;}
	float SwarmerOffsetY{get;set;}

	Collider[]IgnoreColliderArray{get;set;}

	float SpawnCounter{get;set;}

	protected override bool CheckIfInViewAfterDeath{get{return true;}}

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		SwarmerOrbitDir=1;

		IgnoreColliderArray=new Collider[]{HitColliders[0].Collider};
	}
	protected override void InActiveViewForFirstTime()
	{
		ActiveViewSize*=1.5f;

		UpdateTrueActiveViewSize(ActiveViewSize);
	}
	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		if(inView)
		{
			if(IsAlive)
			{
				for(int a=0; a<SpawnLimit; a++)
				{
					SpawnSwarmer();
				}

				StartCoroutine(RoutineSpawn());
			}
		}
	}
	IEnumerator RoutineSpawn()
	{
		while(IsAlive&&InActiveView)
		{
			if(Stage.CanUpdate)
			{
				if(Spawner.SpawnedEnemies.Count<SpawnLimit)
				{
					SpawnCounter+=Time.deltaTime;

					if(SpawnCounter>=SpawnInterval)
					{
						SpawnCounter=0;

						SpawnSwarmer();
					}
				}
			}

			yield return null;
		}
	}

	void SpawnSwarmer()
	{
		var swarmerControl=Spawner.SpawnEnemy(PooledEnemyType.Swarmer,CentralPoint,false,EnemyToken.SpawnedEnemyGivesBloodMetal);

		if(swarmerControl!=null)
		{
			var swarmer=swarmerControl.GetComponent<Swarmer>();

			// Heights cycle through 0.4, -0.8, -0.4 and 0 over four spawns.
			SwarmerOffsetY+=0.4f;
			if(SwarmerOffsetY>=0.8f)
			{
				SwarmerOffsetY-=1.6f;
			}

			SwarmerAxisAngle+=SwarmerAxisAngleInterval;

			// The tilt steps by 20° and wraps by 70° past 35°, giving 20, -30, -10, 10, 30, -20, 0
			// and then repeating.
			if(SwarmerAxisAngle>=SwarmerAxisAngleLimit)
			{
				SwarmerAxisAngle-=70;
			}

			swarmer.ConnectToEggSac(this,SwarmerOrbitDistance*Random.Range(0.9f,1.1f),transform.up*SwarmerOffsetY,SwarmerAngle,SwarmerAxisAngle,SwarmerOrbitDir,EnemyToken.Barricade,IgnoreColliderArray);

			// Start angles advance by 120°, so consecutive swarmers begin at 0, 120 and 240
			// degrees, and the orbit direction alternates with each spawn.
			SwarmerAngle+=120;
			if(SwarmerAngle>=360)
			{
				SwarmerAngle-=360;
			}

			SwarmerOrbitDir=-SwarmerOrbitDir;
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		Explode();

		ExplodingPartsHolder.gameObject.SetActive(true);

		ExplodingPartManager.Explode(RunnerStage,GorePoint,damageData,false);

		MeshFX.IsVisible=false;

		DestroyedMeshRenderer.gameObject.SetActive(true);
		DeadDripsPTFX.Play();
		Animator.enabled=false;
	}
}
