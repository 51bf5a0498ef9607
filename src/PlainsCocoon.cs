/*
 * An enemy spawner that, while in view, fires rings of swarm-ball projectiles outward around the
 * route's forward axis, and each ball is given a staggered hatch countdown. Initiate runs the base
 * setup, re-applies the token pose and caps the module's active spawns at seven. SetInActiveView
 * starts the firing coroutine, which ends once the cocoon dies or leaves active view. Death swaps
 * in the destroyed mesh and plays the death particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlainsCocoon:EnemySpawner
{
	[SerializeField]SoundData LaunchSwarmSound;
	[SerializeField]ParticleSystem SwarmPTFX;
	[SerializeField]MeshFilter MeshFilter;
	[SerializeField]Mesh DestroyedMesh;
	[SerializeField]ParticleSystem DeathPTFX;

	const int SwarmTotal=7;

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		transform.position=EnemyToken.transform.position;
		transform.rotation=EnemyToken.transform.rotation;

		Spawner.SetActiveSpawnLimit(SwarmTotal);
	}
	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		if(inView)
		{
			StartCoroutine(RoutineFire());
		}
	}
	protected override void InActiveViewForFirstTime()
	{
		SwarmPTFX.Play();
	}

	IEnumerator RoutineFire()
	{
		float fireTime=4.5f;
		// The timer starts 1.5 s short of the 4.5 s interval, so the first volley comes after 1.5
		// s of hit view instead of a full 4.5 s.
		float timer=fireTime-1.5f;

		Vector3[] dirArray=null;

		// Each difficulty rotates the cocoon's up vector about the route forward axis into a
		// symmetric fan: 4 directions on Easy, 5 on Normal, 7 on Hard.
		switch(CurrentGameData.DifficultyLevel)
		{
			case DifficultyType.Easy:
				dirArray=new Vector3[]{	Quaternion.AngleAxis(-20,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(20,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-60,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(60,MainRouteForward)*transform.up};
				break;
			case DifficultyType.Normal:
				dirArray=new Vector3[]{	Quaternion.AngleAxis(0,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(35,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-35,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(70,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-70,MainRouteForward)*transform.up};
				break;
			case DifficultyType.Hard:
				dirArray=new Vector3[]{	Quaternion.AngleAxis(0,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(30,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-30,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(60,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-60,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(90,MainRouteForward)*transform.up,
										Quaternion.AngleAxis(-90,MainRouteForward)*transform.up};
				break;
		}

		float spawnDistanceOffset=0.4f;
		// Passed to every projectile as the colliders to ignore, holding the cocoon's first hit
		// collider.
		Collider[] ignoreColliderArray=new Collider[]{HitColliders[0].Collider};

		while(IsAlive&&InActiveView)
		{
			if(Stage.CanUpdate)
			{
				if(InHitView)
				{
					timer+=Time.deltaTime;
				}

				// The timer only advances while in hit view and the stage can update, and a volley
				// also waits until the module's SpawnedEnemies list is empty.
				if(timer>=fireTime&&Spawner.SpawnedEnemies.Count==0)
				{
					SoundPlayer.PlaySound(LaunchSwarmSound,CentralPoint);

					timer=0;

					for(int a=0;a<dirArray.Length;a++)
					{
						Projectile enemyProjectile=RunnerStage.FirePooledProjectile(PooledProjectileType.SwarmBall,TurretPoint+dirArray[a]*spawnDistanceOffset,dirArray[a],MainRouteForward,Turret.transform,AttackerType.Enemy,ProjectileSpeed,false,ignoreColliderArray);

						if(enemyProjectile!=null)
						{
							// Hatch delays are staggered by 0.11 s per ball, so ball 0 hatches
							// after 2 s and ball 6 after 2.66 s.
							enemyProjectile.GetComponent<SwarmBall>().StartHatchCountDown(2+(a*0.11f),EnemyToken.Barricade);
						}
					}
				}
			}

			yield return null;
		}
	}
	public override void UnregisterEnemy()
	{
		base.UnregisterEnemy();

		SwarmPTFX.Stop();
	}
	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		Explode();
		MeshFilter.mesh=DestroyedMesh;
		DeathPTFX.Play();
	}
}
