/*
 * Drives one homing missile fired by a DragonMech boss. SetupMissile must run before Launch, since
 * it stores the DragonMech and creates the on-screen lock-on marker that the flight routine and
 * death handling use. Launch places the missile at the turret and starts RoutineLaunch, a
 * fixed-step coroutine with two phases. In the first phase the missile climbs, turning toward
 * straight up. In the second it picks a point near the player, shows the marker there and dives at
 * it. RunDeathAction hides the missile and picks the explosion effect by whether the missile
 * killed itself on arrival.
 */
using System.Collections;
using UnityEngine;

public class DragonMechMissile : Character
{
	private TargetMarker LockOnMarker { get; set; }
	private DragonMech DragonMech { get; set; }

	/// <summary>
	/// The same instance is reused: Launch sets IsAlive and HP again on every launch.
	/// </summary>
	protected override bool UnregisterOnDeath { get { return false; } }

	/// <summary>
	/// Points the missile's forward at world up; the climb phase slerps toward this rotation.
	/// </summary>
	private Quaternion UpwardsRot { get; set; }

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		JetLight.Initiate();

		UpwardsRot = Quaternion.LookRotation(Vector3.up, Vector3.forward);

		IsVisible = false;
	}

	public void SetupMissile(DragonMech dragonMech)
	{
		DragonMech = dragonMech;

		LockOnMarker = RunnerStage.UISystem.CreateUIElement(LockOnMarkerObj, RunnerStage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<TargetMarker>();

		PersonalUp = dragonMech.PersonalUp;
		PersonalForward = dragonMech.PersonalForward;

		EnableAllColliders(false);

		ExplodePTFX.Initiate(null, RunnerStage);
	}

	public void Launch(Transform turret, float lockOnWaitTime, float playerAngleOffset, float playerDistance)
	{
		IsAlive = true;
		HP = HPMax;

		EnableAllColliders(false);

		// Interpolation is turned off during the teleport to the turret so the rigidbody does not
		// blend from its old position, then turned back on below.
		RB.interpolation = RigidbodyInterpolation.None;

		Position3D = turret.transform.position;
		transform.position = turret.transform.position;

		Rotation = Quaternion.LookRotation(turret.transform.forward, Vector3.forward);
		transform.rotation = Rotation;

		JetPTFX.Play();
		JetLight.FadeInLight(0.1f);

		IsVisible = true;

		RB.interpolation = RigidbodyInterpolation.Interpolate;

		LaunchPTFX.Go(RunnerStage, true);

		// Unparents the explosion so the world position set for it on death is not moved by the
		// missile.
		ExplodePTFX.transform.SetParent(null);

		StartCoroutine(RoutineLaunch(lockOnWaitTime, playerAngleOffset, playerDistance));
	}

	private IEnumerator RoutineLaunch(float lockOnWaitTime, float playerAngleOffset, float playerDistance)
	{
		float speed = 17f;

		float timer = 0f;

		int state = 0;

		Vector3 targetPoint = Vector3.zero;

		while (IsAlive)
		{
			if (Stage.CanUpdate)
			{
				switch (state)
				{
					case 0:
						// A factor of deltaTime per step gives an eased turn that slows as it
						// nears vertical.
						Rotation = Quaternion.Slerp(Rotation, UpwardsRot, Time.deltaTime * 1f);

						Vector3 dir = Rotation * Vector3.forward;

						Position3D = Position3D + dir * speed * Time.deltaTime;

						RB.MovePosition(Position3D);
						RB.MoveRotation(Rotation);

						timer += Time.deltaTime;

						if (timer >= lockOnWaitTime)
						{
							// Example: with playerDistance 4 and playerAngleOffset 90,
							// PersonalUp*4 is rotated 90 degrees about PersonalForward, giving a
							// point 4 units to the player's side.
							targetPoint = RunnerStage.Player.CentralPoint + Quaternion.AngleAxis(playerAngleOffset, PersonalForward) * (PersonalUp * playerDistance);

							LockOnMarker.SetPosition(RunnerStage.UISystem.WorldToCanvasPoint(targetPoint));
							LockOnMarker.Appear();

							// Snaps the height to 27 above the battle centre before aiming, so
							// every dive starts from the same altitude.
							Position3D = new Vector3(Position3D.x, DragonMech.BattleCentre.y + 27f, Position3D.z);

							dir = targetPoint - Position3D;

							Rotation = Quaternion.LookRotation(dir, Vector3.forward);

							// Colliders stay off while climbing and are enabled only for the dive.
							EnableAllColliders(true);

							RB.MoveRotation(Rotation);

							state++;
							timer = 0f;
						}
						break;

					case 1:

						LockOnMarker.SetPosition(RunnerStage.UISystem.WorldToCanvasPoint(targetPoint));

						Position3D = Vector3.MoveTowards(Position3D, targetPoint, Time.deltaTime * 24f);
						RB.MovePosition(Position3D);

						// Exact equality works because MoveTowards returns the target itself once
						// it is within one step.
						if (Position3D == targetPoint)
						{
							DamageData damageData = new DamageData();
							// Making the missile its own damage parent tells RunDeathAction that
							// it arrived rather than being shot down. State 2 matches no case, so
							// it stops moving.
							damageData.Parent = this;

							Kill(damageData);

							timer = 0f;
							state++;
						}
						break;
				}
			}

			// Steps on fixed updates to match the rigidbody MovePosition calls.
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	protected override void RunDeathAction(DamageData damageData)
	{
		base.RunDeathAction(damageData);

		JetPTFX.Stop();
		JetLight.FadeOutLight(0.1f);

		IsVisible = false;

		LockOnMarker.Hide();

		RB.interpolation = RigidbodyInterpolation.None;

		EnableAllColliders(false);

		// Self death == missile reached its target point
		if (damageData.Parent == this)
		{
			ExplodePTFX.transform.position = Position3D;
			ExplodePTFX.Go(RunnerStage, true);
		}
		else
		{
			// Killed by something else: plays a sound and spawns a pooled explosion at
			// CentralPoint instead.
			SoundPlayer.PlaySound(ExplodeSound);
			RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
		}
	}

	// Components ==================================================
	[SerializeField] private ParticleSystem JetPTFX;
	[SerializeField] private LightControl JetLight;

	[SerializeField] private GameObject LockOnMarkerObj;

	[SerializeField] private PooledPTFX LaunchPTFX;
	[SerializeField] private PooledPTFX ExplodePTFX;
}
