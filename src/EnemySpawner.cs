/*
 * Base for enemies that own a SpawnerModule: Initiate snaps to the token's pose, places the route
 * traveller, copies the token's spawning flag, then prepares the module before running the base
 * Initiate.
 */
using UnityEngine;

public class EnemySpawner:Character
{
	[SerializeField]protected GameObject EnemyObj;
	[SerializeField]protected PooledEnemyReference EnemyPool;
	[SerializeField]protected SpawnerModule Spawner;

	protected bool SpawningOn{get;set;}

	public override void Initiate(RunnerStage runnerStage)
	{
		transform.position=EnemyToken.transform.position;
		transform.rotation=EnemyToken.transform.rotation;

		EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);
		EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);

		SpawningOn=EnemyToken.SpawningOn;

		Spawner.Initiate(runnerStage);
		base.Initiate(runnerStage);
	}
	public override void EnableActions(bool com)
	{
		SpawningOn=com;
	}
}
