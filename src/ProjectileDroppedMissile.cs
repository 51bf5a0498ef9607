/*
 * Drops a missile along a given direction and then fires it forward under physics. Launch makes
 * the body kinematic, records the launch speed as TopSpeed and sets up off-screen destruction.
 * SetupDroppedMissile then starts one coroutine that eases the missile from its current position
 * to the drop end point. If it is still alive at the end, the coroutine switches to non-kinematic
 * physics and accelerates along Dir up to TopSpeed. ReflectProjectile stops that coroutine and
 * hands the missile straight to physics with the reflected velocity.
 */
using UnityEngine;
using System.Collections;

public class ProjectileDroppedMissile : ProjectilePhysics
{
	private struct DropMissileData
	{
		public Vector3 DropDir;
		public float DropDistance;
		
		public DropMissileData(Vector3 dropDir, float dropDistance)
		{
			DropDir = dropDir;
			DropDistance = dropDistance;
		}
	}
	
	[SerializeField]
	private float DropSpeedMin = 0.5f;

	[SerializeField]
	private float DropSpeedMax = 0.5f;

	[SerializeField]
	private float Acc = 1f;

	[SerializeField]
	private SoundData ThrustForwardSound;
				
	/// <summary>
	/// The coroutine is started by this name so StopCoroutine with the same string can stop it in
	/// ReflectProjectile.
	/// </summary>
	private const string ROUTINE_DROP = "RoutineDrop";
	
	
	public override ProjectileCategoryType ProjectileCategory { get { return ProjectileCategoryType.DroppedMissile; } }
	
	
	private float TopSpeed { get; set; }
	
			
	protected override void RunLaunchEvents(float speed)
	{
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		// While kinematic, only MovePosition in the drop phase moves the body; gravity and forces
		// do not act.
		RB.isKinematic = true;
		
		TopSpeed = speed;
		
		RunDestroyOffScreenEvents();
	}
	
	
	public override void SetupDroppedMissile(Vector3 dropDir, float dropDistance)
	{
		PlayPTFX(false);
		StartCoroutine(ROUTINE_DROP, new DropMissileData(dropDir, dropDistance));
	}
	
	private IEnumerator RoutineDrop(DropMissileData dropMissileData)
	{
		float timer = 0f;
		Vector3 startPoint = transform.position;
		
		// Both bounds default to 0.5, so the drop speed only varies if they are changed in the
		// inspector.
		float dropSpeed = Random.Range(DropSpeedMin, DropSpeedMax);
		
		Vector3 endPoint = startPoint + (dropMissileData.DropDir * dropMissileData.DropDistance);
		// For example, a drop distance of 2 at a drop speed of 0.5 gives a 4 second drop.
		float dropDuration = dropMissileData.DropDistance / dropSpeed;
		
		while (IsAlive && timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				// The timer runs from 0 to 1. MoveTowards stops it exactly at 1, so the last step
				// lands on endPoint, and it does not advance while the stage cannot update.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / dropDuration);
				
				float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
				RB.MovePosition( Vector3.Lerp(startPoint, endPoint, easeValue) );
			}
			
			yield return RunnerStage.YieldFixedUpdate;
		}
		
		
		if (IsAlive)
		{
			float speed = 0f;
		
			PlayPTFX(true);
			// The missile stays kinematic until here, so physics only takes over after the drop
			// finishes.
			RB.isKinematic = false;
			RB.collisionDetectionMode = CollisionDetectionMode.Continuous;
			
			
			if (ThrustForwardSound != null)
			{
				SoundPlayer.PlaySound(ThrustForwardSound, CentralPoint);
			}
			
			
			while (IsAlive)
			{
				// Velocity is rewritten only while speed is below TopSpeed. For example, with Acc
				// 1 and TopSpeed 5 it takes 5 seconds of updating time to reach full speed.
				if (Stage.CanUpdate && speed < TopSpeed)
				{
					speed = Mathf.MoveTowards(speed, TopSpeed, Time.deltaTime * Acc);
					RB.velocity = Dir * speed;
				}
				
				yield return RunnerStage.YieldFixedUpdate;
			}
		}
	}

	public override void ReflectProjectile (Entity parent, Vector3 reflectDir, float reflectSpeed)
	{
		// A single coroutine covers both the drop and the thrust phase, so stopping it prevents
		// either phase from overwriting the reflected velocity.
		StopCoroutine(ROUTINE_DROP);
		IsAlive = true;

		base.ReflectProjectile (parent, reflectDir, reflectSpeed);
		// Reflection can happen during the kinematic drop, so physics mode is restored here before
		// the velocity is set.
		RB.isKinematic = false;
		RB.collisionDetectionMode = CollisionDetectionMode.Continuous;
		RB.velocity = reflectDir * reflectSpeed;
		RB.transform.rotation = Quaternion.LookRotation(reflectDir);
	}
}
