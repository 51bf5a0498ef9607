/*
 * A fixed launcher, placed at its token, fires a missile cluster whenever the shared universal
 * timer wraps while the stage is within 14 route units either side of it. On death it hides, plays
 * its explosion effects and destroys itself after a delay.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TunnelLauncher : Character
{
	private const float InViewRadiusX = 14;
	
	[SerializeField] private Collider[] IgnoreColliderArray = null;
	
	[SerializeField] private ParticleSystem ExplodePTFX = null;
	[SerializeField] private Transform ExplodeCentralPoint = null;
	[SerializeField] private SoundData FireSound = null;
	
	private UniversalTimer FireTimer {get {return EnemyToken.UniversalTimer;}}
	private float ShotCounter {get;set;}

	private bool HasEnteredView {get;set;} 
	
	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);
		
		transform.position = EnemyToken.transform.position;
		transform.rotation = EnemyToken.transform.rotation;
	}

	public override void UpdateNonFixed()
	{
		base.UpdateNonFixed();
		
		// Signed route distance, so the launcher is active from 14 units before it to 14 units
		// past it.
		var d = RunnerStage.DistanceAlongRoute - EnemyToken.DistanceAlongRoute;
		if(d < InViewRadiusX && d > -InViewRadiusX)
		{
			if(!HasEnteredView)
			{
				// Seeding just below the current reading keeps the first in-view frame from
				// counting as a wrap.
				ShotCounter = FireTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset) - 0.1f;
				HasEnteredView = true;
			}
		
			var c = FireTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset);
			// A shot fires only when this frame's reading is lower than the previous one, which
			// means the timer restarted.
			if(c < ShotCounter)
			{
				RunnerStage.FirePooledProjectile(PooledProjectileType.VGuardMissileCluster, TurretPoint, TurretDir, EnemyToken.transform.forward, Turret, AttackerType.Enemy, 0, false, IgnoreColliderArray);
				SoundPlayer.PlaySound(FireSound, TurretPoint);
			}
			
			// Updated every in-view frame, so the comparison is always with the previous frame.
			ShotCounter = c;
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		
		EnemyControl.Activate(false, SpawnType.Instant);
		Explode();
		
		IsVisible = false;
		ExplodePTFX.Play();
		
		ExplodingPartManager.Explode(RunnerStage, ExplodeCentralPoint.transform.position, damageData);
		// The 4s delay leaves time for the explosion particles while the launcher is already
		// hidden.
		Destroy(gameObject, 4f);
	}
}
