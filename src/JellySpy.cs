/*
 * Runs a hidden enemy that sits at its token, turns toward the player while within sight range,
 * and flees along a spline once hit. Its states go Hidden, then Panic on the first non-lethal hit,
 * then Flee after a 0.8 s coroutine. UpdateFixed acts on the current state every physics step and
 * always applies Rotation to the rigidbody. While hidden, the HP setter never lets HP fall below
 * 1. Death adds a kill toward an achievement, slows the spline movement to a stop, and plays a
 * timed sequence before exploding and destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellySpy : Character
{
	#region Properties

	private enum JellySpyActivityType
	{
		Hidden,
		Panic,
		Flee
	}

	/// <summary>
	/// The clamp floor depends on IsHidden. For example, with HPMax 10, setting -5 while hidden
	/// gives 1, and after the reveal it gives 0.
	/// </summary>
	public override int HP 
	{
		get 
		{ 
			return _HP; 
		} 
		set 
		{ 
			if (IsHidden)
			{
				_HP = Mathf.Clamp(value, 1, HPMax);
			}
			else
			{
				_HP = Mathf.Clamp(value, 0, HPMax);
			}
		} 
	}

	[SerializeField]
	private PooledPTFX PreDeathPTFX;

	[SerializeField]
	private Material HiddenMaterial;

	[SerializeField]
	private PooledPTFX AppearPTFX;

	[SerializeField]
	private EnemySplineMovementModule SplineMovementModule;

	/// <summary>
	/// Initiate never sets this, so it starts at the enum's first value, Hidden.
	/// </summary>
	private JellySpyActivityType ActivityType { get; set; }
	private bool IsHidden { get; set; }
	private Quaternion RotTarget { get; set; }
	private float DistanceCheckCounter { get; set; }
	private bool CanSeePlayer { get; set; }

	private const float RotAngleLimit = 55f;
	private const float EndMoveSpeed = 12f;
	private const float DistanceCheckInterval = 0.3f;
	private const float CanSeeDistance = 19f;
	#endregion

	#region Initiate

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		this.PersonalForward = this.MainRouteForward;
		this.PersonalUp = this.MainRouteUp;
		// Starting at the interval makes the first Hidden update check distance immediately, not
		// 0.3 s later.
		this.DistanceCheckCounter = DistanceCheckInterval;

		// Interpolation is off while the pose is set directly and back on afterwards, so the snap
		// to the token pose is not interpolated.
		this.RB.interpolation = RigidbodyInterpolation.None;
		// The spy starts facing against the route's forward direction; Hidden turning is measured
		// from this same facing.
		this.RotTarget = Quaternion.LookRotation(-this.PersonalForward);
		this.Rotation = this.RotTarget;
		this.transform.rotation = this.Rotation;
		this.transform.position = this.EnemyToken.transform.position;
		this.Position3D = this.EnemyToken.transform.position;
		this.RB.interpolation = RigidbodyInterpolation.Interpolate;

		this.Animator.SetFloat("AnimSpeed", 0.4f);
		this.IsHidden = true;
		// The hidden look lasts until the first non-lethal hit restores the base material.
		this.MeshFX.MeshList[0].Renderer.material = this.HiddenMaterial;

		// The spline is set up here but is only advanced in the Flee state.
		this.SplineMovementModule.SetupSplineMovement(this, this.EnemyToken.SplinePath, 2f, 0f, 0f, false, null, false);
		SplineMovementModule.SplineMover.EndOfPathFunction = ReachedEndOfPath;
	}

	#endregion

	#region Update

	public override void UpdateFixed()
	{
		base.UpdateFixed();

		switch (this.ActivityType)
		{
			case JellySpyActivityType.Hidden:
				// The distance test runs every 0.3 s; CanSeePlayer keeps its last result in
				// between.
				this.DistanceCheckCounter += Time.deltaTime;
				if (this.DistanceCheckCounter >= DistanceCheckInterval)
				{
					this.DistanceCheckCounter = 0f;
					CheckDistanceToPlayer();
				}
				if (this.CanSeePlayer)
				{
					Vector3 forward = -this.PersonalForward;
					Vector3 towardsPlayer = Calculations.GetDirBetween2Vectors(this.Position3D, this.RunnerStage.Player.CentralPoint);
					// Turning is capped at 55 degrees from the starting facing. For example, a
					// player 90 degrees off yields a facing 55 degrees off, reached gradually by
					// the Slerp at 2 × deltaTime.
					forward = Vector3.RotateTowards(forward, towardsPlayer, RotAngleLimit * Mathf.Deg2Rad, float.MaxValue);
					this.RotTarget = Quaternion.LookRotation(forward);
					this.Rotation = Quaternion.Slerp(this.Rotation, this.RotTarget, Time.deltaTime * 2f);
				}
				break;
			case JellySpyActivityType.Panic:
				// Panic only keeps easing toward the last RotTarget, faster than in Hidden.
				this.Rotation = Quaternion.Slerp(this.Rotation, this.RotTarget, Time.deltaTime * 5f);
				break;
			case JellySpyActivityType.Flee:

				// Alive, the speed climbs toward 12 at 5 units per second. After death this ramp
				// is skipped so RoutineSlowDown alone sets the speed, while the module still moves
				// the body.
				if (IsAlive)
				{
					SplineMovementModule.Speed = Mathf.MoveTowards(SplineMovementModule.Speed, EndMoveSpeed, Time.deltaTime * 5f);
				}
				SplineMovementModule.UpdateFixed();
				break;
		}
		this.RB.MoveRotation(this.Rotation);
	}

	private void CheckDistanceToPlayer()
	{
		// Strictly closer than 19 units counts as seen.
		if (Vector3.Distance(this.Position3D, this.RunnerStage.Player.CentralPoint) < CanSeeDistance)
		{
			this.CanSeePlayer = true;
		}
		else
		{
			this.CanSeePlayer = false;
		}
	}

	private IEnumerator RoutinePanic()
	{
		float timer = 0f;
		float duration = 0.8f;
		// The timer advances only while Stage.CanUpdate is true, and death cancels the switch to
		// Flee.
		while (timer < duration && IsAlive)
		{
			if (Stage.CanUpdate)
			{
				timer += Time.deltaTime;
			}
			yield return null;
		}
		if (IsAlive)
		{
			this.ActivityType = JellySpyActivityType.Flee;
			Animator.SetFloat("AnimSpeed", 1f);
		}
	}

	#endregion

	#region Damage

	protected override void NonLethalDamageTaken(DamageData damageData)
	{
		// The reveal happens only on the first non-lethal hit; later hits go straight to the base
		// handler.
		if (IsHidden)
		{
			IsHidden = false;
			AppearPTFX.Go(this.RunnerStage, true);
			// Lock-on is enabled for the first hit collider only after the reveal.
			this.HitColliders[0].LockOnLevel = LockOnLevel.On;
			this.MeshFX.MeshList[0].Renderer.material = this.MeshFX.MeshList[0].BaseMaterial;
			Animator.SetFloat("AnimSpeed", 1.5f);
			this.ActivityType = JellySpyActivityType.Panic;
			StartCoroutine(RoutinePanic());
		}
		base.NonLethalDamageTaken(damageData);
	}

	#endregion

	#region Death

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);
		// The kill count is raised before the check below. The equality test unlocks the
		// achievement only on the kill that reaches the total.
		this.CurrentGameData.JellySpyKills = this.CurrentGameData.JellySpyKills + 1;
		this.SoundPlayer.PlaySound(this.DeathSound, this.CentralPoint);

		StartCoroutine(RoutineSlowDown());
		StartCoroutine(RoutineDeath());

		if (this.CurrentGameData.JellySpyKills == Constants.Achievements.SpyFleaTotal)
		{
			this.RunnerStage.AchievementManager.UnlockAchievement(AchievementType.KILL_ALL_SPY_FLEAS);
		}
	}

	private IEnumerator RoutineSlowDown()
	{
		float timer = 0f;
		float slowDownDuration = 1.1f;

		// Speed is capped at 7.5, then lowered linearly to 0 over 1.1 s. For example, 12 becomes
		// 7.5, then 3.75 after 0.55 s.
		if (SplineMovementModule.Speed > 7.5f)
		{
			SplineMovementModule.Speed = 7.5f;
		}

		float startSpeed = SplineMovementModule.Speed;
		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				// The timer is normalised to 0..1, so dividing deltaTime by 1.1 stretches it over
				// 1.1 s.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / slowDownDuration);
				SplineMovementModule.Speed = Mathf.Lerp(startSpeed, 0f, timer);
			}
			yield return null;
		}
	}

	public override void ChangedRouteRemoval()
	{
		// A route-change removal is ignored after death, so the death sequence can finish.
		if (this.IsAlive)
		{
			base.ChangedRouteRemoval();
		}
	}

	private void ReachedEndOfPath()
	{
		// Only a living spy is removed here; a dead one is destroyed by RoutineDeath.
		if (IsAlive)
		{
			this.RemoveInstantly();
		}
	}

	/// <summary>
	/// WaitForSeconds ignores Stage.CanUpdate, so the sequence runs on game time: 0.6 s of
	/// particles, then flash and shake, another 0.6 s, explode, spawn the pooled item, hide, and
	/// destroy 2 s later.
	/// </summary>
	private IEnumerator RoutineDeath()
	{
		this.PreDeathPTFX.Go(this.RunnerStage, true);
		this.Animator.SetFloat("AnimSpeed", 2f);

		yield return new WaitForSeconds(0.6f);

		this.MeshFX.DamageFlash(0);
		this.MeshFX.Shaker.Shake(0.12f, 0.6f, null);

		yield return new WaitForSeconds(0.6f);

		this.MeshFX.StopDamageFlash();
		this.PreDeathPTFX.Stop(0.2f);

		this.Explode();

		this.RunnerStage.SpawnPooledItem(PooledItemType.BloodOfValfaris, null, this.CentralPoint, Quaternion.identity, Vector2.zero, FindScreenType.On, false, ItemMovementType.Static, 0);

		this.IsVisible = false;

		Destroy(base.gameObject, 2f);
	}


	#endregion
}
