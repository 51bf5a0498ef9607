/*
 * A flying enemy whose attack runs three charge-and-fire cycles from a turret body part. The aim
 * coroutine sets a target angle, and UpdateNonFixed eases the turret toward it each frame with
 * SmoothDampAngle. If the turret is destroyed, its target is set back to 0. After the cycles, a
 * second coroutine waits 0.6 s, levels the turret and reports the activity finished. Matching the
 * player's velocity is overridden to do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyWolfship : FlyingEnemy {
	private const float AimAngleLimitUpper = 35f;
	private const float AimAngleLimitLower = 0f;
	private float TurretAngleRef;
	/// <summary>
	/// The turret is always the first entry in BodyPartList.
	/// </summary>
	private BodyPart TurretBodyPart {
		get {
			return BodyPartList[0];
		}
	}
	public override float FormationSpacingX {
		get {
			return 2f;
		}
	}
	public override float FormationSpacingY {
		get {
			return 1.1f;
		}
	}
	protected override float CircularMotionSpeed {
		get {
			return 90f;
		}
	}
	protected override float CircularMotionRadius {
		get {
			return 0.4f;
		}
	}
	protected override float CircularMotionElipseY {
		get {
			return 0.6f;
		}
	}
	private Vector2 TurretAimOffset { get; set; }
	private float TurretAngle { get; set; }
	private float TurretAngleTarget { get; set; }
	private LaserBeam LaserBeam { get; set; }
	public override void Initiate(RunnerStage runnerStage) {
		TurretAimOffset = new Vector2(-0.78f, 0.5f);
		base.Initiate(runnerStage);
	}
	public override void UpdateNonFixed() {
		base.UpdateNonFixed();
		TurretAngle = Mathf.SmoothDampAngle(TurretAngle, TurretAngleTarget, ref TurretAngleRef, 0.3f);
		TurretBodyPart.transform.localEulerAngles = new Vector3(TurretAngle, 0f, 0f);
	}
	protected override void AttemptToMatchPlayerVelocity() {
	}
	protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData) {
		base.StartCoroutine(RoutineAimAtPlayer());
	}
	private IEnumerator RoutineAimAtPlayer() {
		float shotDelay = 0.7f;
		float shotChargeTime = 0.55f;
		float shotDuration = 0.6f;
		float shotTimer = shotDelay;
		int shotCount = 3;
		int state = 0;
		while (shotCount > 0 && IsAlive) {
			if (global::Stage.CanUpdate) {
				// The offset is mirrored by FacingDir: facing 1 gives (-0.78, 0.5), and facing -1
				// gives (0.78, 0.5).
				Vector3 vector = TurretAimOffset;
				vector.x *= FacingDir;
				Vector2 vector2;
				if (TurretBodyPart.IsAlive) {
					// The turret only tracks during the delay and charge states, then holds its
					// angle while firing and resting.
					if (state < 2) {
						vector2 = EnemyControl.DirToTargetWithAngleLimit2D(Position + vector, 35f, 0f);
						TurretAngleTarget = 270f - Calculations.GetAngle(vector2);
					}
				} else {
					TurretAngleTarget = 0f;
				}
				shotTimer += Time.deltaTime;
				// The states are: a 0.7 s delay then charge start, a 0.55 s charge, a 0.6 s shot
				// then laser stop, and a 0.35 s rest. The timer starts at shotDelay, so the first
				// delay passes at once: the cycles take 1.5 + 2.2 + 2.2 = 5.9 s.
				switch (state) {
				case 0:
					if (shotTimer >= shotDelay) {
						if (TurretBodyPart.IsAlive) {
							TurretBodyPart.EnableChargeUp(true);
						}
						shotTimer = 0f;
						state++;
					}
					break;
				case 1:
					if (shotTimer >= shotChargeTime) {
						if (TurretBodyPart.IsAlive) {
							TurretBodyPart.EnableChargeUp(false);
						}
						shotTimer = 0f;
						state++;
					}
					break;
				case 2:
					if (shotTimer >= shotDuration) {
						if (TurretBodyPart.IsAlive && LaserBeam != null) {
							LaserBeam.Stop();
						}
						shotTimer = 0f;
						state++;
					}
					break;
				case 3:
					if (shotTimer >= 0.35f) {
						shotCount--;
						shotTimer = 0f;
						state = 0;
					}
					break;
				}
			}
			yield return null;
		}
		base.StartCoroutine(RoutineFiringFinish());
	}
	private IEnumerator RoutineFiringFinish() {
		yield return new WaitForSeconds(0.6f);
		if (IsAlive) {
			TurretAngleTarget = 0f;
			ActivityFinished();
		}
	}
	public override void BodyPartDestroyed(BodyPart bodyPart) {
		base.BodyPartDestroyed(bodyPart);
		// The bool cast uses Unity's check that the object still exists.
		if ((bool)LaserBeam) {
			LaserBeam.StopAndDisconnect();
		}
	}
	protected override void RunDeathAction(DamageData damageData) {
		base.RunDeathAction(damageData);
		RunnerStage.ShakeCamera(0.125f, 0.2f);
		MeshFX.Shaker.Shake(0.2f, 0.5f);
	}
	public override void Explode(Vector3 explodePoint) {
		base.Explode(explodePoint);
		// The turret part is removed whenever the ship explodes.
		TurretBodyPart.Remove();
		RunnerStage.ShakeCamera(0.15f, 0.25f, base.transform.position);
	}
}
