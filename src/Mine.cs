/*
 * Controls a mine that circles around a base position once in view. It may fire a ring of eight
 * plasma orbs on a shared timer, and it kills itself when its damage collider impacts something. A
 * placed mine takes its pose from the token. A mine dropped from a megaship either drifts from a
 * given speed or eases out to a target point, and is removed on leaving view.
 * RoutineCircularMotion writes BasePosition plus the circular offset to the rigidbody each fixed
 * step, so the drop and erupt logic only moves BasePosition. Death while frozen hands off to the
 * frozen fall module instead of exploding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mine : Character
{
#region Properties

	private enum MineDropType
	{
		NotDropped, 
		DroppedFromMegaship, 
		EruptFromMegaship
	}

	[SerializeField]
	private SoundData ShotSound;

	[SerializeField]
	private CircularMotionModule CircularMotionModule;

	[SerializeField]
	private PooledPTFX ExplosionPTFX;

	[SerializeField]
	private DamageCollider DamageCollider;

	[SerializeField]
	private ParticleSystem ChargeUpPTFX;

	[SerializeField]
	private FrozenFallModule FrozenFallModule;

	private Vector3 BasePosition { get; set; }
	private MineDropType DropType { get; set; }
	private Vector3 FallSpeed { get; set; }
	private float DriftSpeed { get; set; }
	private bool CanFire { get; set; }
    public override Vector3 PersonalRight { get; set; }
	private bool CanDestroyWhenOutOfView { get; set; }

	private const float ShotSpeed = 4.5f;

#endregion

#region Initiate

	public override void Initiate(RunnerStage runnerStage)
	{
		base.Initiate(runnerStage);

		this.DamageCollider.ImpactFunction = ImpactedTarget;

		this.ExplosionPTFX.Initiate(null, runnerStage);

		if (this.EnemyToken != null)
		{
			this.BasePosition = this.EnemyToken.transform.position;
			this.transform.position = this.BasePosition;
			this.transform.rotation = this.EnemyToken.transform.rotation;
			// Only tokens flagged as patrolling give a firing mine.
			this.CanFire = this.EnemyToken.Patrols;

			// On Ocean stages, non-firing mines get half HP, using integer division so 5 becomes
			// 2, and a bounce-back collider hardness.
			if (!this.CanFire && runnerStage.StageType == StageType.Ocean)
			{
				this.HP = this.HP / 2;
				this.HitColliders[0].HardnessType = ColliderHardnessType.SlashBounceBack;
			}
		}

		// Easy overrides the token, so no mine fires on Easy.
		if (this.CurrentGameData.DifficultyLevel == DifficultyType.Easy)
		{
			this.CanFire = false;
		}

		this.CircularMotionModule.Dir = this.RunnerStage.GetEnemyCircularMotionDir;
		// A random start angle keeps mines from circling in step.
		this.CircularMotionModule.SetAngle(Random.Range(0f, 360f));

		this.PersonalUp = this.MainRouteUp;
		this.PersonalRight = this.MainRouteRight;
		this.PersonalForward = this.MainRouteForward;
	}

	public void DropFromMegaship(Vector3 pos, Vector3 speed, float driftSpeed)
	{
		this.BasePosition = pos;
		this.transform.position = this.BasePosition;
		this.transform.rotation = this.RunnerStage.MainRouteData.Rotation;
		// Only this overload uses FallSpeed and DriftSpeed; RoutineCircularMotion applies them
		// each fixed step.
		this.DropType = MineDropType.DroppedFromMegaship;
		// Dropped mines are removed as soon as they leave the active view.
		this.CanDestroyWhenOutOfView = true;
		this.FallSpeed = speed;
		this.DriftSpeed = driftSpeed;
	}

	public void DropFromMegaship(Vector3 pos, Vector3 targetPos)
	{
		this.BasePosition = pos;
		this.transform.position = this.BasePosition;
		this.transform.rotation = this.RunnerStage.MainRouteData.Rotation;
		this.CanDestroyWhenOutOfView = true;
		DropType = MineDropType.EruptFromMegaship;
		// The eruption starts at once, even before the mine is in view, and moves only
		// BasePosition.
		StartCoroutine(RoutineEruptToPoint(targetPos));
	}

#endregion

#region Freeze

	public override void Freeze(bool freeze)
	{
		base.Freeze(freeze);

		if (freeze)
		{
			this.HP = 0;
		}
	}

#endregion

#region Control

	protected override void SetInActiveView(bool inView)
	{
		base.SetInActiveView(inView);

		if (inView)
		{
			// Dropped and erupting mines pass 2.5 instead of 0 as the second argument.
			switch (this.DropType)
			{
				case MineDropType.NotDropped:
					this.CircularMotionModule.EnableCircularMotion(1f, 0f);
					break;
				case MineDropType.DroppedFromMegaship:
				case MineDropType.EruptFromMegaship:
					this.CircularMotionModule.EnableCircularMotion(1f, 2.5f);
					break;
				default:
					break;
			}
			StartCoroutine(RoutineCircularMotion());
			if (this.CanFire)
			{
				this.StartCoroutine(RoutineAimUniversalTimer());
			}
			return;
		}
		else if (this.CanDestroyWhenOutOfView)
		{
			this.RemoveInstantly();
		}		
	}

	private IEnumerator RoutineAimUniversalTimer()
	{
		// Starting 0.1 below the current reading stops a shot on the first frame. A shot fires
		// only when the shared timer reads lower than last frame, as when it wraps, for example
		// from 2.9 to 0.05.
		float counter = this.EnemyToken.UniversalTimer.GetCounterFromOffset(this.EnemyToken.UniversalTimerOffset) - 0.1f;
        bool hasLineOfSight = false;
        float losCount = 1f;
		while (this.IsAlive && this.InActiveView)
		{
			if (Stage.CanUpdate)
			{
				float current = this.EnemyToken.UniversalTimer.GetCounterFromOffset(this.EnemyToken.UniversalTimerOffset);

                // losCount starts at 1, so line of sight is checked on the first frame and then
                // every 0.2 s. A wrap without line of sight skips that volley.
                losCount += Time.deltaTime;
                if (losCount >= 0.2f)
                {
                    losCount = 0f;
                    hasLineOfSight = this.EnemyControl.HasLineOfSightToTarget(this.CentralPoint, float.PositiveInfinity);
                }

				if (current < counter && hasLineOfSight)
				{
					this.StartCoroutine(this.RoutineChargeUpAndFire());
				}
				counter = current;
			}
			yield return null;
		}
		yield break;
	}

	private IEnumerator RoutineEruptToPoint(Vector3 targetPos)
	{
		float eruptSpeed = 5f;
		float eruptDist = Vector3.Distance(this.BasePosition, targetPos);
		// Duration is distance divided by 5, so 10 units take 2 s; with zero distance, the first
		// updated step finishes.
		float duration = eruptDist / eruptSpeed;
		Vector3 startPos = this.BasePosition;
		float timer = 0f;
		while (this.IsAlive && timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float x = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
				this.BasePosition = Vector3.Lerp(startPos, targetPos, x);
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		yield break;
	}

	private IEnumerator RoutineChargeUpAndFire()
	{
		this.ChargeUpPTFX.Play();
		yield return new WaitForSeconds(0.6f);
		// State is checked again after the 0.6 s charge, since the mine may have died or left
		// view.
		if (this.IsAlive && this.InActiveView)
		{
			int shotCount = 8;
			float angleDiff = 360f / shotCount;
			Vector3 cross = this.RunnerStage.GetFlattenedZDir(Vector3.up, this.PersonalForward);
			this.SoundPlayer.PlaySound(this.ShotSound, this.CentralPoint);
			for (int i = 0; i < shotCount; i++)
			{
				// Each shot rotates the flattened direction 45 degrees further around
				// PersonalForward, spreading eight orbs evenly in a ring.
				Vector3 fireDir = Quaternion.AngleAxis(angleDiff * i, this.PersonalForward) * cross;
				this.RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, this.RunnerStage.GetFlattenedZPosition(this.CentralPoint, this.PersonalForward), fireDir, this.PersonalForward, this.CentralPointTrans, AttackerType.Enemy, ShotSpeed, true, 1f);
			}
		}
		yield break;
	}

	private IEnumerator RoutineCircularMotion()
	{
		while (this.IsAlive && this.InActiveView)
		{
			if (Stage.CanUpdate)
			{
				if (DropType == MineDropType.DroppedFromMegaship)
				{
					// FallSpeed.y moves the base along PersonalUp and FallSpeed.x plus drift moves
					// it along PersonalRight. FallSpeed then decays toward zero at 1.8 units per
					// second per second while the drift stays constant.
					this.BasePosition += (this.PersonalUp * FallSpeed.y + this.PersonalRight * (FallSpeed.x + DriftSpeed)) * Time.deltaTime;
					this.FallSpeed = Vector3.MoveTowards(this.FallSpeed, Vector2.zero, 0.03f * 60f * Time.deltaTime);
				}
				
				this.Position3D = this.BasePosition + this.CircularMotionModule.UpdateCircularMotion(this.PersonalUp, this.PersonalRight);
				this.RB.MovePosition(this.Position3D);
			}
			yield return this.RunnerStage.YieldFixedUpdate;
		}
		yield break;
	}

#endregion

#region Death

	protected override void RunDeathAction(DamageData damageData)
	{
		bool frozenExplosion = false;
		// The burn state and removal flag change before the base death action. This keeps a
		// frozen, falling mine from being removed when it leaves view.
		if (this.BurnHandler.BurnState == BurnStateType.Frozen)
		{
			this.CanDestroyWhenOutOfView = false;
			this.BurnHandler.BurnState = BurnStateType.FrozenFall;
			frozenExplosion = true;
		}

		base.RunDeathAction(damageData);

		if (!frozenExplosion)
		{
			// The effect is unparented before Destroy so it survives the mine's object.
			this.ExplosionPTFX.transform.SetParent(null);
			this.ExplosionPTFX.Go(this.RunnerStage, true);
			Destroy(this.gameObject);
		}
		else
		{
			this.EnemyControl.Activate(false, SpawnType.Instant);
			this.FrozenFallModule.Go(this.BurnHandler.BurnOrFreezeTriggerDamageData);
		}
	}

    public override void FrozenExplosion()
    {
        this.BurnHandler.BurnState = BurnStateType.Off;
        Destroy(this.gameObject);
    }

	/// <summary>
	/// Any impact kills the mine with a default DamageData, not the impact's data.
	/// </summary>
	private void ImpactedTarget(DamageData damageData)
	{
		this.Kill(default(DamageData));
	}

#endregion
}
