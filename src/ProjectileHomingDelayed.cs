/*
 * Delays homing with a hang phase. Launch adds drag, hides the mesh, plays launch-only particles
 * and can leave only the damage collider active. After a random hang duration, a coroutine clears
 * the drag, restores colliders and visuals, switches to homing-only particles and runs the basic
 * homing launch. Enemy aiming prefers SpecialTarget when one is set.
 */
using UnityEngine;
using System.Collections;

public class ProjectileHomingDelayed : ProjectileHoming
{
	[SerializeField]
	private float LaunchDrag = 0.75f;
	
	[SerializeField]
	private float HangDurationMin = 1.5f;
	
	[SerializeField]
	private float HangDurationMax = 1.5f;
	
	[SerializeField]
	private ParticleSystem[] LaunchOnlyPTFX;
	
	[SerializeField]
	private ParticleSystem[] HomingOnlyPTFX;
	
	[SerializeField]
	private bool IsInvulnerableDuringLaunch = true;

	protected override void HomingProjectileGo (float speed)
	{
		RB.drag = LaunchDrag;
		MeshFX.IsVisible = false;
		
		
		foreach (ParticleSystem ptfx in LaunchOnlyPTFX)
		{
			ptfx.Play();
		}
		

		if (IsInvulnerableDuringLaunch)
		{
			// Every collider is disabled and then the damage collider is re-enabled, so during the
			// hang only the damage collider is active.
			EnableAllColliders(false);
			DamageCollider.gameObject.SetActive(true);
		}
		

		StartCoroutine(RoutineLaunch());
	}
	
	private IEnumerator RoutineLaunch()
	{
		float timer = 0f;
		float hangDuration = Random.Range(HangDurationMin, HangDurationMax);
		
		while (IsAlive && timer < hangDuration)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}
			
			// The hang is counted in fixed steps and pauses while the stage cannot update.
			yield return RunnerStage.YieldFixedUpdate;
		}
		
		
		if (IsAlive)
		{
			RB.drag = 0f;
			

			if (IsInvulnerableDuringLaunch)
			{
				EnableAllColliders(true);
			}
			

			foreach (ParticleSystem ptfx in LaunchOnlyPTFX)
			{
				ptfx.Stop();
			}
			
			foreach (ParticleSystem ptfx in HomingOnlyPTFX)
			{
				ptfx.Play();
			}

			MeshFX.IsVisible = true;
			// The basic launch resets the velocity to forward times SpeedStart, which replaces the
			// slowed hang velocity.
			RunBasicHomingProjectileLaunch();
		}
	}
	
	protected override bool GetDirToTarget(out Vector3 dirToTarget)
	{
		if (SpecialTarget == null)
		{
			return RunnerStage.Player.PlayerControl.GetProjectileHomingDirToMech(Position3D, out dirToTarget);
		}
		else
		{
			dirToTarget = Calculations.GetDirBetween2Vectors(Position3D, SpecialTarget.CentralPoint);
			return true;
		}
	}
	
	public override void UnregisterEnemy()
	{
		// Drag and particles are reset here so a pooled reuse starts clean.
		RB.drag = 0f;
		
		foreach (ParticleSystem ptfx in LaunchOnlyPTFX)
		{
			ptfx.Stop();
		}
		
		foreach (ParticleSystem ptfx in HomingOnlyPTFX)
		{
			ptfx.Stop();
		}

		base.UnregisterEnemy ();
	}
}
