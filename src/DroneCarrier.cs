/*
 * A flying enemy that carries pooled drones at fixed hold points, fires either one ranged shot or
 * a two-missile volley, and drops its drones shortly after each attack starts. When the flyer is
 * set up, one drone per hold point is pulled from the stage pool and attached. Each attack then
 * starts a coroutine that waits, opens the door and releases drones from the front of the carried
 * list, up to two per attack. When the carrier is unregistered, any drones still carried are
 * removed instantly if it is alive, or killed otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneCarrier : FlyingEnemyAngledAttacker {
	[SerializeField]
	private Transform HeadTrans;
	[SerializeField]
	private Transform[] DroneHoldPointArray;
	/// <summary>
	/// Drones still attached, in the order they were pulled; releases always take index 0, so the
	/// first hold point empties first.
	/// </summary>
	[SerializeField]
	private List<Entity> CarriedDroneList { get; set; }
	public override float FormationSpacingX {
		get {
			return 3.5f;
		}
	}
	public override float StaggeredFormationSpacingX {
		get {
			return 2.8f;
		}
	}
	public override float FormationSpacingY {
		get {
			return 2.5f;
		}
	}
	protected override float AttackDelayTime {
		get {
			return 0.5f;
		}
	}
	protected override float AfterAttackTime {
		get {
			return 2.25f;
		}
	}
	protected override bool RotateBodyToFacePlayer {
		get {
			return false;
		}
	}
	protected override int VolleyTotal {
		get {
			return 1;
		}
	}
	protected override float AimAngleLimit {
		get {
			return 25f;
		}
	}
	[SerializeField]
	private SoundData ReleaseDronesSound;
	[SerializeField]
	private SoundData EngineSound;
	public override void Initiate(RunnerStage runnerStage) {
		base.Initiate(runnerStage);
	}
	public override void InitiateFlyer(RunnerStage runnerStage, FlyingEnemySpawnData spawnData, EnemySpawnTrigger enemySpawnTrigger) {
		base.InitiateFlyer(runnerStage, spawnData, enemySpawnTrigger);
		SetupCarriedDrones();
	}
	/// <summary>
	/// The list is rebuilt from scratch on every flyer setup. If the pool returns null, that hold
	/// point stays empty, so the list can be shorter than DroneHoldPointArray.
	/// </summary>
	private void SetupCarriedDrones() {
		CarriedDroneList = new List<Entity>();
		for (int i = 0; i < DroneHoldPointArray.Length; i++) {
			EnemyControl enemyControl = RunnerStage.EnemyPoolDictionary[PooledEnemyType.CarriedDrone].PullEnemy(false, null);
			if (enemyControl != null) {
				CarriedDrone component = enemyControl.GetComponent<CarriedDrone>();
				// The hold point's local z and y become the drone's 2D offset, z first as the
				// horizontal value.
				component.SetAsCarried(this, FacingDir, i, new Vector2(DroneHoldPointArray[i].localPosition.z, DroneHoldPointArray[i].localPosition.y), PersonalUp, PersonalRight, PersonalForward);
				CarriedDroneList.Add(component);
			}
		}
	}
	protected override void UpdateAttackAngle(float aimAngle) {
		// The aim is shown only by pitching the head about its local x axis.
		HeadTrans.transform.localEulerAngles = new Vector3(aimAngle, 0f, 0f);
	}
	protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData) {
		base.RunAttackAction(attackType, previousActivityData);
		// The release coroutine runs for every attack, whichever attack type then fires.
		base.StartCoroutine(RoutineReleaseDronesDelay());
	}
	protected override void FireShot(FlyingEnemyAttackType attackType, int shotCount) {
		switch (attackType) {
		case FlyingEnemyAttackType.Ranged:
			RunnerStage.FirePooledProjectile(PooledProjectileType.DroneCarrierShot, TurretPoint, TurretDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed, true, 1f);
			break;
		case FlyingEnemyAttackType.RangedAlternate:
			base.StartCoroutine(RoutineFireMissiles());
			break;
		}
	}
	/// <summary>
	/// Fires at most two missiles 0.3 s apart and stops early if the carrier dies. Each is aimed
	/// along PersonalRight times FacingDir, turned by a random -4 to 4 degrees about
	/// PersonalForward.
	/// </summary>
	private IEnumerator RoutineFireMissiles() {
		int volleySize = 2;
		while (IsAlive && volleySize > 0) {
			Vector3 direction = Quaternion.AngleAxis(UnityEngine.Random.Range(-4f, 4f), PersonalForward) * (PersonalRight * (float)FacingDir);
			Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.JetBikeMissile, Turret.transform.position, direction, PersonalForward, Turret, AttackerType.Enemy, 0f, true, 1f);
			if (projectile != null) {
				ProjectileHoming component = projectile.GetComponent<ProjectileHoming>();
				// Both homing rotation speeds are zeroed, and the movement speeds are set to 25
				// and 6.
				component.SetRotationSpeeds(0f, 0f);
				component.SetMovementSpeeds(25f, 6f);
			}
			volleySize--;
			yield return new WaitForSeconds(0.3f);
		}
	}
	/// <summary>
	/// Waits 2.5 s, releases one drone, releases a second 0.225 s later, then returns to idle after
	/// another 1 s.
	/// </summary>
	private IEnumerator RoutineReleaseDronesDelay() {
		yield return new WaitForSeconds(2.5f);
		// The sound and door animation play only if a drone remains. ReleaseDrone does nothing on
		// an empty list, so the timings below still run.
		if (CarriedDroneList.Count > 0) {
			SoundPlayer.PlaySound(ReleaseDronesSound, CentralPoint);
			PlayAnim(Constants.AnimationStates.Door.Open, 0f);
		}
		ReleaseDrone();
		float counter = 0f;
		int state = 0;
		while (IsAlive && state < 2) {
			// The counter only advances while the stage can update, so pauses stretch these
			// delays.
			if (global::Stage.CanUpdate) {
				counter += Time.deltaTime;
				switch (state) {
				case 0:
					if (counter >= 0.225f) {
						ReleaseDrone();
						counter = 0f;
						state++;
					}
					break;
				case 1:
					if (counter >= 1f) {
						PlayAnim(Constants.AnimationStates.Idle, 0.35f);
						counter = 0f;
						state++;
					}
					break;
				}
			}
			yield return null;
		}
	}
	private void ReleaseDrone() {
		if (CarriedDroneList.Count > 0) {
			CarriedDroneList[0].GetComponent<CarriedDrone>().ReleaseDrone();
			CarriedDroneList.RemoveAt(0);
		}
	}
	private void DroneDestroyed(Entity drone) {
		if (CarriedDroneList.Contains(drone)) {
			CarriedDroneList.Remove(drone);
		}
	}
	/// <summary>
	/// A copy is iterated so that any change to CarriedDroneList during these calls cannot break
	/// the enumeration.
	/// </summary>
	public override void UnregisterEnemy() {
		base.UnregisterEnemy();
		if (CarriedDroneList.Count > 0) {
			foreach (Entity item in new List<Entity>(CarriedDroneList)) {
				if (IsAlive) {
					item.RemoveInstantly();
				} else {
					item.Kill(default(DamageData));
				}
			}
		}
	}
	protected override void RunDeathAction(DamageData damageData) {
		// The animator is disabled before the parts explode.
		Animator.enabled = false;
		ExplodingPartManager.Explode(RunnerStage, CentralPoint, damageData, false);
		base.RunDeathAction(damageData);
	}
}
