/*
 * A swarm enemy that slows the player while overlapping them, grows in on instant spawn, flips its
 * particle renderer as it turns, and plays burnt or normal death particles depending on the damage
 * type. HasAddedToUnifiedSound keeps the shared swarm sound count balanced: it is incremented once
 * on restore while alive and decremented once on unregister. The pool hooks park the rigidbody as
 * kinematic with interpolation off, and reset its velocity and scale.
 */
using UnityEngine;


public class PlainsSwarm : SwarmBase
{
	[SerializeField]
	private ParticleSystem DeathPTFX;
	
	[SerializeField]
	private ParticleSystem DeathBurntPTFX;


	
	private bool HasAddedToUnifiedSound
	{
		get;
		set;
	}
	
	
	public override void InitiatePooled(RunnerStage runnerStage)
	{
		base.InitiatePooled(runnerStage);
		
		ShowSwarm(false);
		RB.interpolation = RigidbodyInterpolation.None;
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
	}
	
	public override void SetupSwarm(Vector3 spawnPos, Vector3 spawnDir, MovementBarricade barricade, Collider[] ignoreColliderArray)
	{
		base.SetupSwarm(spawnPos, spawnDir, barricade, ignoreColliderArray);
	}
	
	public override void RestoreFromPool()
	{
		base.RestoreFromPool();
		
		// The flag prevents a second increment when the swarm is restored without being
		// unregistered in between.
		if (HasAddedToUnifiedSound == false)
		{
			if (IsAlive)
			{
				SoundPlayer.AddOneToUnifiedSound(UnifiedSoundEnemyType.PlainsSwarm);
				HasAddedToUnifiedSound = true;
			}
		}

		SetConstraintsFromRightDir(MainRouteRight);
	}

	public override void Spawn(SpawnType spawnType)
	{
		base.Spawn(spawnType);
		
		switch(spawnType)
		{
			case SpawnType.Instant:
				Grow();
				break;
			default:
				break;
		}
	}
	
	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		
		// When it is not facing its target and not already turning, it turns toward -FacingDir,
		// passing 0.4 to the turn.
		if (EnemyControl.IsFacingTarget == false)
		{
			if (TurnModule.IsTurning == false)
			{
				TurnModule.Turn(-FacingDir, 0.4f);
			}
		}
	}
	
	protected override void UpdateScale(float progress, Vector3 scaleV3)
	{
		base.UpdateScale(progress, scaleV3);
		
		// The death particles are scaled along with the swarm so they match its current size.
		SwarmPTFX.transform.localScale = scaleV3;
		DeathPTFX.transform.localScale = scaleV3;
		DeathBurntPTFX.transform.localScale = scaleV3;
	}
	
	public override void TurnModuleUpdate(float turnAngle)
	{
		// A turnAngle of 0 gives a flip of 1 on x, and 1 gives 0.
		SwarmPTFX.GetComponent<ParticleSystemRenderer>().flip = new Vector3(1f - turnAngle, 0, 0);
	}

	private void OnTriggerStay(Collider other)
    {
		if (IsAlive && other.gameObject.layer == Constants.Layers.PlayerBody)
		{
			// The slow is reapplied on each trigger-stay step while the swarm is alive and
			// touching the player body.
			RunnerStage.Player.SetTemporarySpeedMultiplier(0.2f, 0.1f);
		}
    }

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		
		RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
		
		SoundPlayer.PlaySound(DeathSound, transform.position);
		SoundPlayer.PlaySound(ExplodeSound, transform.position);
		
		// Fire damage plays the burnt particles; every other damage type plays the normal ones.
		if (damageData.DamageType == DamageType.Fire)
		{
			DeathBurntPTFX.Play();
		}
		else
		{
			DeathPTFX.Play();
		}
	}

	public override void UnregisterEnemy()
	{
		base.UnregisterEnemy();
		
		ShowSwarm(false);
		
		if (HasAddedToUnifiedSound)
		{
			SoundPlayer.RemoveOneFromUnifiedSound(UnifiedSoundEnemyType.PlainsSwarm);
			HasAddedToUnifiedSound = false;
		}
	}
	
	protected override void UnregisterPooled()
	{
		base.UnregisterPooled();
		
		RB.interpolation = RigidbodyInterpolation.None;
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
		RB.velocity = Vector3.zero;
		transform.localScale = new Vector3(1f, 1f, 1f);
	}
}
