/*
 * A swarm that lives as a timed cloud. After setup, a lifespan coroutine stops direction updates
 * at 4 s, and at 9 s marks the cloud dead, unregisters it and destroys the object 2 s later. Its
 * particle effect scales with growth, its damage collider toggles with the other colliders, and
 * unregistering stops the effect.
 */
using UnityEngine;
using System.Collections;

public class ToxicCloud : SwarmBase
{
	[SerializeField]
	private DamageCollider DamageCollider = null;

	protected override float GrowthDuration { get { return 1.4f; } }
	
	public override void Initiate(RunnerStage runnerStage)
    {
		RB.interpolation = RigidbodyInterpolation.None;
		RB.isKinematic = true;
        base.Initiate(runnerStage);
    }

	public override void SetupSwarm(Vector3 spawnPos, Vector3 spawnDir, MovementBarricade barricade, Collider[] ignoreColliderArray)
	{
		base.SetupSwarm(spawnPos, spawnDir, barricade, ignoreColliderArray);
		if (IsAlive)
		{
			// The lifespan starts only if the swarm is still alive after base setup.
			StartCoroutine(RoutineLifespan());
		}
	}

	private IEnumerator RoutineLifespan()
	{
		int state = 0;
		float timer = 0f;
		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
				if (state == 0)
				{
					if (timer >= 4f)
					{
						CanUpdateDir = false;
						state = 1;
					}
				}
				if (timer >= 9f)
				{
					IsAlive = false;
					UnregisterEnemy();
					Destroy(gameObject, 2f);
				}
			}
			yield return null;
		}
	}

	protected override void UpdateScale(float progress, Vector3 scaleV3)
    {
		base.UpdateScale(progress, scaleV3);
		SwarmPTFX.transform.localScale = scaleV3;
	}
	
	public override void EnableAllColliders(bool com)
    {
		base.EnableAllColliders(com);
		// The damage collider is switched through its GameObject, alongside the base colliders.
		DamageCollider.gameObject.SetActive(com);
	}

	public override void UnregisterEnemy ()
	{
		base.UnregisterEnemy ();
		SwarmPTFX.Stop();
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
	}

}
