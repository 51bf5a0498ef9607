/*
 * Lobs a projectile along an arc to a target position and explodes it on arrival. Launch only
 * makes the body kinematic and stores the speed; FireParabolic faces the flattened direction and
 * starts the arc coroutine by name. Reflection stops the arc and starts a new one.
 */
using UnityEngine;
using System.Collections;

public class ProjectileParabolic : ProjectilePhysics
{
	[SerializeField]
	private float Height = 3f;
	
	/// <summary>
	/// The coroutine is started by this name so StopCoroutine with the same string can stop it.
	/// </summary>
	private string ROUTINE_PARABOLIC = "RoutineParabolic";
	
	
	public override ProjectileCategoryType ProjectileCategory { get { return ProjectileCategoryType.Parabolic; } }
	
	
	private float Speed { get; set; }
			
			
	protected override void RunLaunchEvents (float speed)
	{
		RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		RB.isKinematic = true;
		
		Speed = speed;
	}
	
	public override void FireParabolic(Vector3 targetPos)
	{
		if (IsAlive)
		{
			Vector3 dir = Calculations.GetFlattenedDirBetween2Vectors(Position3D, targetPos);
			
			transform.rotation = Quaternion.LookRotation(dir);
			
			StartCoroutine(ROUTINE_PARABOLIC, targetPos);
		}
	}
	
	private IEnumerator RoutineParabolic(Vector3 targetPos)
	{
		float timer = 0f;
		
		float dist = Vector3.Distance(StartPoint, targetPos);
		// For example, a distance of 10 at speed 5 gives a 2 second flight.
		float duration = dist / Speed;
		
		while (timer < 1f && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				
				Vector3 lerpPoint = Vector3.Lerp(StartPoint, targetPos, timer);
				// The height is a straight line between the start and end heights plus Height
				// times (1 - u²), where u = |0.5 - t| / 0.5. That adds nothing at the ends and the
				// full Height at the midpoint; with Height 3 at t = 0.25, u is 0.5 and 2.25 is
				// added.
				float arcHeight = StartPoint.y + (targetPos.y - StartPoint.y) * timer + Height * (1f - Mathf.Abs(0.5f - timer) / 0.5f * (Mathf.Abs(0.5f - timer) / 0.5f));
				
				RB.MovePosition(new Vector3(lerpPoint.x, arcHeight, lerpPoint.z));
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
		
		
		// Arriving alive always ends in an explosion and a kill.
		if (IsAlive)
		{
			ExplodeProjectile(false);
			Kill(new DamageData());
		}
	}

	public override void ReflectProjectile (Entity parent, Vector3 reflectDir, float reflectSpeed)
	{
		// The running arc is stopped by name before a new arc is started.
		StopCoroutine(ROUTINE_PARABOLIC);
		IsAlive = true;

		base.ReflectProjectile (parent, reflectDir, reflectSpeed);
		FireParabolic (reflectDir);
	}
}
