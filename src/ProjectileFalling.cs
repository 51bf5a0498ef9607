/*
 * Adds a constant vertical acceleration to a normally launched projectile on every updating fixed
 * step, for as long as it lives. It can optionally keep the terrain collider off for
 * EnableTerrainColliderTime seconds after launch. Both coroutines start only if the projectile is
 * still alive after the base launch.
 */
using UnityEngine;
using System.Collections;

public class ProjectileFalling : ProjectilePhysics
{
	[SerializeField]
	private float CounterGravitySpeed;

	[SerializeField]
	private bool EnableTerrainColliderAfterTime;
	
	[SerializeField]
	private float EnableTerrainColliderTime;
	
	
	protected override void RunLaunchEvents (float speed)
	{
		base.RunLaunchEvents(speed);
	
		if (IsAlive)
		{
			StartCoroutine(RoutineFall());
			
			if (EnableTerrainColliderAfterTime)
			{
				// The terrain collider is switched off first, so the projectile ignores terrain
				// until the delay routine turns it back on.
				TerrainCollider.gameObject.SetActive(false);
				StartCoroutine(RoutineEnableTerrainCollider());
			}
		}
	}
	
	
	private IEnumerator RoutineFall()
	{
		// ForceMode.Acceleration ignores mass. A positive CounterGravitySpeed pushes upward
		// against gravity.
		Vector3 counterGravVel = new Vector3(0f, CounterGravitySpeed, 0f);

		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				RB.AddForce(counterGravVel, ForceMode.Acceleration);
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
	
	
	private IEnumerator RoutineEnableTerrainCollider()
	{
		float timer = 0f;
		
		while (IsAlive && timer < EnableTerrainColliderTime)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}
			
			// This delay counts per rendered frame, unlike the fall routine, which steps on fixed
			// updates.
			yield return null;
		}
		
		
		if (IsAlive)
		{
			// If the projectile dies before the delay ends, the collider is left off.
			TerrainCollider.gameObject.SetActive(true);
		}
	}
}
