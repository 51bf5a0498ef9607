/*
 * A bug that orbits an UndeadTycrid. Its position lies on a circle around the tycrid's BugCentre,
 * at the tycrid's BugAngle plus the bug's own offset. SetupUndeadBug must come first: it binds the
 * owner, snaps the bug to the outer distance and eases it inward. Each fixed step, UpdateFixed
 * then recomputes the pose from the owner and moves the rigidbody there. Outside code triggers
 * Fire and Dive. Dive pulls the bug outward, then drives it inward through the centre while
 * spinning until it is removed.
 */
using System.Collections;
using UnityEngine;

public class PlainsUndeadGrunt : Character {

    [SerializeField]
    private ParticleSystem ChargeUpPTFX = default;

    [SerializeField]
    private DamageCollider DamageCollider = default;
    [SerializeField]
    private ParticleSystem DeathPTFX = default;
    [SerializeField]
    private SoundData[] DeathSoundArray = default;
	[SerializeField]
	private SoundData DiveSound = default;
	[SerializeField]
	private SoundData FireSound = default;

	private float AngleOffset { get; set; }

	/// <summary>
	/// Orbit radius after the fly-in, and the outer radius used both at setup and at the top of the
	/// dive windup.
	/// </summary>
	private const float DistanceBase = 4.6f;
	private const float DistanceReversed = 7.6f;

	private UndeadTycrid UndeadTycrid { get; set; }

	private Vector3 BugCentre { get; set; }
	private float Distance { get; set; }
	private float OrbitAngle { get; set; }
	private float SpinAngle { get; set; }
	private float OrbitFacingAngle { get; set; }

	public override void Initiate(RunnerStage runnerStage) {
		base.Initiate(runnerStage);

		DamageCollider.ImpactFunction = ImpactedSomething;
	}

	public void SetupUndeadBug(float angleOffset, UndeadTycrid undeadTycrid) {
		Distance = DistanceReversed;
		SpinAngle = 0;
		OrbitFacingAngle = 0;

		UndeadTycrid = undeadTycrid;

		AngleOffset = angleOffset;

		PersonalForward = undeadTycrid.PersonalForward;
		PersonalUp = undeadTycrid.PersonalUp;

		// Interpolation is off while the transform is snapped to the first computed pose, so the
		// jump is not smoothed.
		RB.interpolation = RigidbodyInterpolation.None;
		
		UpdatePosition();
		transform.position = Position3D;
		transform.rotation = Rotation;

		RB.interpolation = RigidbodyInterpolation.Interpolate;

		StartCoroutine(RoutineFlyIn());
	}

	public override void UpdateFixed() {
		base.UpdateFixed();
		UpdatePosition();

		RB.MovePosition(Position3D);
		RB.MoveRotation(Rotation);
	}

	/// <summary>
	/// For example, a BugAngle of 350 plus an offset of 30 gives 380, which wraps to 20. Only
	/// values of 360 or more are wrapped. The bug faces the centre with -PersonalForward as up and
	/// is rolled by its spin plus its orbit angle.
	/// </summary>
	public override void UpdatePosition(float velocityMultiplier = 1) {
		BugCentre = UndeadTycrid.BugCentre;

		OrbitAngle = UndeadTycrid.BugAngle + AngleOffset;

		while (OrbitAngle >= 360) {
			OrbitAngle -= 360;
		}

		OrbitFacingAngle = OrbitAngle;

		Vector3 offsetDir = Quaternion.AngleAxis(OrbitAngle, PersonalForward) * PersonalUp;

		Position3D = BugCentre + (offsetDir * Distance);
		Rotation = Quaternion.LookRotation((-offsetDir), -PersonalForward) * Quaternion.AngleAxis(SpinAngle + OrbitFacingAngle, Vector3.forward);
	}

	/// <summary>
	/// Eases the radius from 7.6 down to 4.6 over 0.8 seconds.
	/// </summary>
	private IEnumerator RoutineFlyIn() {
		float timer = 0;
		float duration = 0.8f;

		float distanceStart = Distance;

		while (timer < 1 && IsAlive) {
			if (Stage.CanUpdate) {
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				float timeval = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

				Distance = Mathf.Lerp(distanceStart, DistanceBase, timeval);
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	public void Fire() {
		StartCoroutine(RoutineFire());
	}

	/// <summary>
	/// Fires a plasma orb straight along the bug's facing 0.4 seconds after the charge effect
	/// starts.
	/// </summary>
	private IEnumerator RoutineFire() {
		ChargeUpPTFX.Play();
		yield return new WaitForSeconds(0.4f);

		if(IsAlive) {
			Vector3 firePos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
			SoundPlayer.PlaySound(FireSound);

			RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb, firePos, Rotation * Vector3.forward, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, true);
		}
	}

	public void Dive() {
		StartCoroutine(RoutineDive());
	}

	/// <summary>
	/// State 0 widens the orbit from 4.6 to 7.6 over 0.65 seconds. State 1 accelerates inward at 10
	/// units per second squared up to 12, with spin at 40 degrees per unit of speed, which is 480
	/// degrees per second at top speed. Going past zero flips the bug to the opposite side of the
	/// centre, and it is removed at -25.
	/// </summary>
	private IEnumerator RoutineDive() {
		int state = 0;
		float timer = 0;
		float reverseDuration = 0.65f;

		float acc = 10;

		float topSpeed = 12;

		float speed = 0;

		float spinSpeed = 0;

		while (IsAlive) {
			if(Stage.CanUpdate) {
				SpinAngle += (spinSpeed * Time.deltaTime);

				if(SpinAngle >= 360) {
					SpinAngle -= 360;
				}

				switch (state) {
					case 0:
						timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / reverseDuration);
						float timeval = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

						Distance = Mathf.Lerp(DistanceBase, DistanceReversed, timeval);

						if (Mathf.Approximately(timer, 1)) {
							SoundPlayer.PlaySound(DiveSound);
							state++;
						}
						break;
					case 1:
						speed = Mathf.MoveTowards(speed, topSpeed, Time.deltaTime * acc);
						spinSpeed = speed * 40;

						Distance -= (speed * Time.deltaTime);

						if(Distance <= -25) {
							RemoveInstantly();
						}
						break;
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Any impact reported by the damage collider kills the bug.
	/// </summary>
	private void ImpactedSomething(DamageData damageData) {
        Kill(damageData);
    }

    protected override void UnregisterPooled() {
        base.UnregisterPooled();

        IsVisible = false;
    }

    protected override void RunDeathAction(DamageData damageData) {
        base.RunDeathAction(damageData);
        SoundPlayer.PlaySound(DeathSound);

        Explode();
        DeathPTFX.Play();

        // Half of the time, a random extra death sound also plays at the bug's position.
        if (Random.value > 0.5f) {
            SoundPlayer.PlaySound(DeathSoundArray[Random.Range(0, DeathSoundArray.Length)], Position3D);
        }
    }
}
