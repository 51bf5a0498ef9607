/*
 * Flies the ship that carries Tiberius through its boss entrances and attack phases, driven by
 * event methods. Each entrance places the ship far to the side of the route, starts the jets and
 * the engine loop, and begins a fixed-step coroutine that eases the ship toward a hover point
 * while adding circular bobbing. ET_StartBattle then flies the ship off in the earlier phases or
 * has Tiberius take off in the final one, and triggers that phase's enemy waves. IntroCamState is
 * shared between the intro camera and the fly-away coroutines and decides when the cinematic shot
 * ends. Camera remote control lasts until Tiberius dies, and then the ship destroys itself.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using Rewired;

public class TiberiusShip : MonoBehaviour {

	// Components
	#region
	[SerializeField]
	private Rigidbody RB;
	[SerializeField]
	private Tiberius Tiberius;
	[SerializeField]
	private ParticleSystem[] JetPTFXArray;
	#endregion

	// Spawners
	#region
	[SerializeField]
	private StraightLineGroupSpawner StraightLineGroupSpawner;
	[SerializeField]
	private CircularMotionModule CircularMotionModule;
	[SerializeField]
	public Transform TiberiusEdgeStandPointTrans;
	[SerializeField]
	public Transform TiberiusCentralStandPointTrans;

	[SerializeField]
	private EnemyGroup[] AttackSquadArray;

	[SerializeField]
	private EnemySpawnTrigger[] FirstWaveTriggerArray;
	[SerializeField]
	private EnemySpawnTriggerSingular TiamatTrigger;
	[SerializeField]
	private StraightLineGroupSpawner TiamatEarlyDefeatLineSpawner;
	[SerializeField]
	private EnemySpawnTrigger[] SecondWaveTriggerArray;
	[SerializeField]
	private SplineMover SplineMover;

	/// <summary>
	/// Set when phase 1 starts and cleared by ET_StopEarlyTiamatDefeatShips. RoutineTiamatUpdate
	/// checks it after its 2.3 s wait, so a stop that arrives during that wait still prevents the
	/// spawn.
	/// </summary>
	private bool CanSpawnEarlyDefeatShips { get; set; }


	private RunnerStage RunnerStage {
		get { return Tiberius.RunnerStage; }
	}
	#endregion

	// Movement and Controls
	#region

	private Vector3 PersonalUp { get; set; }
	private Vector3 PersonalRight { get; set; }
	private Vector3 PersonalForward { get; set; }
	/// <summary>
	/// Position in route axis space, passed to GetPosition3D. RoutineMovement eases it toward
	/// AxisOffsetTarget, so moving the ship means changing the target, as FlyAway does.
	/// </summary>
	private Vector3 AxisOffset { get; set; }
	private Vector3 AxisOffsetTarget { get; set; }
	/// <summary>
	/// 1 while the intro shot holds, 2 once RoutineFlyAway starts the hand-back countdown, and 3
	/// ends RoutineIntroCamera's loop.
	/// </summary>
	public int IntroCamState { get; set; }
	/// <summary>
	/// 0 for the first entrance, 1 for the second and 2 for the final one; ET_StartBattle branches
	/// on it.
	/// </summary>
	public int AttackPhase { get; set; }
	/// <summary>
	/// Guards StartMovement so the movement and camera coroutines start only once, even when
	/// several entrances fire.
	/// </summary>
	private bool IsFlying { get; set; }
	private bool IsSpawningClawFighters { get; set; }
	private const int FinalAttackPhase = 2;

	#endregion

	[SerializeField]
	private SoundData EngineSound;
	private SplineMoverData MoverData {
		get { return SplineMover.MoverData; }
	}
	[SerializeField]
	private Light Light;

	private bool IsMovingAlongPath { get; set; }
	private SoundLooper EngineSoundLoop { get; set; }
	private bool HasSetupSound { get; set; }

	/// <summary>
	/// First entrance, which leaves AttackPhase at its default of 0. Camera mode 0 also waits for
	/// the intro text and the player-movement trigger before the shot can end.
	/// </summary>
	public void ET_BattleEntrance() {
		transform.rotation = Quaternion.Euler(0, 270, 0);
		Tiberius.ET_EnterBattle();
		Tiberius.IntroTextTriggerArray[0].Trigger(RunnerStage);
		Tiberius.IntroPlayerMovementTrigger.Trigger(RunnerStage);
		RunnerStage.SoundPlayer.MusicController.FadeOutMusic(4.5f);
		StartEntrance();
		StartMovement();
		StartCoroutine(RoutineIntroCamera(0));
	}

	public void ET_SecondEntrance() {
		transform.rotation = Quaternion.Euler(0, 270, 0);
		StartEntrance();
		StartMovement();
		StartCoroutine(RoutineIntroCamera(1));
		AttackPhase = 1;
		Tiberius.IntroTextTriggerArray[1].Trigger(RunnerStage);
	}

	public void ET_FinalEntrance() {
		FinalEntrancePrivate();
		Tiberius.IntroTextTriggerArray[2].Trigger(RunnerStage);
	}

	/// <summary>
	/// Same as the final entrance without intro text; the attack starts by itself 3 s later.
	/// </summary>
	public void ET_FinalEntranceAlt() {
		FinalEntrancePrivate();
		StartCoroutine(RoutineStartAttackAfterAltEntrance());
	}

	/// <summary>
	/// Sets AttackPhase to 2, which equals FinalAttackPhase, so ET_StartBattle makes Tiberius take
	/// off instead of flying the ship away.
	/// </summary>
	private void FinalEntrancePrivate() {
		RunnerStage.RemoveVGuardChampion();
		transform.rotation = Quaternion.Euler(0, 270, 0);
		StartEntrance();
		StartMovement();
		StartCoroutine(RoutineIntroCamera(1));
		StartCoroutine(RoutineEntranceSound());
		AttackPhase = 2;
		RunnerStage.SoundPlayer.MusicController.FadeOutMusic(4);
	}

	private IEnumerator RoutineEntranceSound() {
		yield return new WaitForSeconds(1.4f);
		Tiberius.PlayEntranceSound();
	}

	private IEnumerator RoutineStartAttackAfterAltEntrance() {
		yield return new WaitForSeconds(3);
		ET_StartBattle();
	}

	private void StartEntrance() {

		// The looper is created once, so repeated entrances reuse the same engine loop.
		if (!HasSetupSound) {
			HasSetupSound = true;
			EngineSoundLoop = RunnerStage.CreateSoundLooper(EngineSound, transform, true, false, false);
		}
		ActivateJets(true);
		EngineSoundLoop.FadeIn(2f);
		// Starts at offset (20, -1, 0), and RoutineMovement glides the ship to (5.5, 1, 0).
		// Interpolation is switched off around the teleport so the rigidbody does not visibly
		// sweep from its old position.
		AxisOffset = new Vector3(20, -1, 0);
		AxisOffsetTarget = new Vector3(5.5f, 1, 0);
		RB.interpolation = RigidbodyInterpolation.None;
		transform.position = RunnerStage.GetPosition3D(AxisOffset);
		Tiberius.ActivateTerrainBodyCollider(true);
		RB.interpolation = RigidbodyInterpolation.Interpolate;
	}

	private void SetupDirections() {
		PersonalUp = RunnerStage.MainRouteData.UpDir;
		PersonalForward = RunnerStage.MainRouteData.ForwardDir;
		PersonalRight = RunnerStage.MainRouteData.RightDir;
	}

	private void StartMovement() {
		if (!IsFlying) {
			SetupDirections();
			ActivateJets(true);
			IsFlying = true;
			StartCoroutine(RoutineCameraControl());
			StartCoroutine(RoutineMovement());
		}
	}

	private void ActivateJets(bool com) {
		Light.enabled = com;
		foreach (var jet in JetPTFXArray) {
			if (com) {
				jet.Play();
			}
			else {
				jet.Stop();
			}
		}
	}

	/// <summary>
	/// Runs on fixed steps until the object is destroyed. SmoothDamp uses a 2.5 s smoothing time.
	/// The first step also teleports the transform so the circular-motion offset does not cause an
	/// interpolated jump.
	/// </summary>
	private IEnumerator RoutineMovement() {
		Vector3 velRef = Vector3.zero;
		CircularMotionModule.EnableCircularMotion(1, 1);
		bool firstTime = true;
		while (true) {
			if (Stage.CanUpdate) {
				AxisOffset = Vector3.SmoothDamp(AxisOffset, AxisOffsetTarget, ref velRef, 2.5f);
				Vector3 position = RunnerStage.GetPosition3D(AxisOffset) +
					 CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
				if (firstTime) {
					RB.interpolation = RigidbodyInterpolation.None;
					transform.position = position;
					RB.interpolation = RigidbodyInterpolation.Interpolate;
					firstTime = false;
				}
				RB.MovePosition(position);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Retargets the offset to (25, 1, 0) so RoutineMovement carries the ship off. The engine fades
	/// from 1 s over 3 s, and the jets and terrain collider switch off at 3 s.
	/// </summary>
	public void FlyAway() {
		AxisOffsetTarget = new Vector3(25, 1, 0);
		StartCoroutine(RoutineFlyAwayDeactivateFXDelay());
	}

	private IEnumerator RoutineFlyAwayDeactivateFXDelay() {
		yield return new WaitForSeconds(1);
		EngineSoundLoop.FadeOut(3);
		yield return new WaitForSeconds(1 + 1);
		ActivateJets(false);
		Tiberius.ActivateTerrainBodyCollider(false);
	}

	public void ET_StartBattle() {
		// For phases below 2 the ship leaves. Phase 2 has no case in the switch, so no waves are
		// triggered from here.
		if (AttackPhase < FinalAttackPhase) {
			StartCoroutine(RoutineFlyAway(AttackPhase));
		}
		else {
			Tiberius.ET_TakeOff();
		}

		switch (AttackPhase) {
			case 0: {
				RunnerStage.SoundPlayer.MusicController.PlayMiniBossMusic();
				foreach (var spawner in FirstWaveTriggerArray) {
					spawner.Trigger(RunnerStage);
				}
				break;
			}
			case 1: {
				TiamatTrigger.Trigger(RunnerStage);
				CanSpawnEarlyDefeatShips = true;
				StartCoroutine(RoutineTiamatUpdate(TiamatTrigger.EnemyControl));
				foreach (var spawner in SecondWaveTriggerArray) {
					spawner.Trigger(RunnerStage);
				}
				break;
			}
		}
	}


	/// <summary>
	/// Polls each frame until the ship dies or is destroyed. The early-defeat line spawns only if
	/// the ship still exists and is not leaving, which separates a kill from a retreat.
	/// </summary>
	private IEnumerator RoutineTiamatUpdate(EnemyControl tiamatEnemyControl) {
		var tiamatShip = tiamatEnemyControl.GetComponent<TiamatShip>();
		while (tiamatShip != null && tiamatShip.IsAlive) {
			yield return null;
		}
		if (tiamatShip != null && !tiamatShip.IsLeaving) {
			yield return new WaitForSeconds(2.3f);
			if (CanSpawnEarlyDefeatShips) {
				TiamatEarlyDefeatLineSpawner.Go(RunnerStage, PersonalRight, PersonalUp, PersonalForward);
			}
		}
	}

	public void ET_StopEarlyTiamatDefeatShips() {
		CanSpawnEarlyDefeatShips = false;
		if (TiamatEarlyDefeatLineSpawner.IsSpawning) {
			TiamatEarlyDefeatLineSpawner.Stop();
			TiamatEarlyDefeatLineSpawner.FlyAway();
		}
	}

	/// <summary>
	/// Commands, waits 0.5 s, flies away, waits 0.5 s more and then hands back the camera. Player
	/// control is re-enabled only after phase 0. Setting IntroCamState to 2 starts
	/// RoutineIntroCamera's countdown.
	/// </summary>
	private IEnumerator RoutineFlyAway(int attackPhase) {
		Tiberius.CommandFromTopOfShip();
		yield return new WaitForSeconds(0.5f);
		FlyAway();
		yield return new WaitForSeconds(0.5f);

		if (attackPhase == 0) {
			RunnerStage.PlayerControl.SetPlayerControl(true);
		}

		IntroCamState = 2;
		RunnerStage.CamStage.ShiftWeightToCinematicCam(false, 2.5f);
		RunnerStage.MainRouteTraveller.SpeedUp(2);

	}

	/// <summary>
	/// Directions are refreshed first because this can run before any entrance has set them.
	/// </summary>
	public void ET_SpawnClawFighters() {
		SetupDirections();
		IsSpawningClawFighters = true;
		StraightLineGroupSpawner.Go(RunnerStage, PersonalRight, PersonalUp, PersonalForward);
		StartCoroutine(RoutineSpawnClawFighters());
	}

	/// <summary>
	/// Keeps the spawner running until RoutineClawFightersFlyAway clears the flag.
	/// </summary>
	private IEnumerator RoutineSpawnClawFighters() {
		while (IsSpawningClawFighters) {
			yield return null;
		}
		StraightLineGroupSpawner.Stop();
	}

	public void ET_StopSpawningClawFighters() {
		StartCoroutine(RoutineClawFightersFlyAway());
	}

	/// <summary>
	/// Waits 2 s before clearing the flag, which lets RoutineSpawnClawFighters stop the spawner,
	/// then sends the fighters away.
	/// </summary>
	private IEnumerator RoutineClawFightersFlyAway() {
		yield return new WaitForSeconds(2);
		IsSpawningClawFighters = false;
		StraightLineGroupSpawner.FlyAway();
	}

	/// <summary>
	/// The view is the route rotation yawed 45° and pitched down 18°. Each step it frames a point 2
	/// units above the route position. The 3 s timer counts down only in state 2. MoveTowards lands
	/// exactly on 0, so the Approximately check succeeds. Mode 0 also requires both intro triggers
	/// to have finished.
	/// </summary>
	private IEnumerator RoutineIntroCamera(int i) {
		CamStage camStage = RunnerStage.CamStage;
		camStage.ShiftWeightToCinematicCam(true, 2.7f);
		IntroCamState = 1;

		CamMotionModule cineCamModule = camStage.CinematicModule;
		Quaternion camRot = camStage.CamRouteData.ViewRotation * Quaternion.AngleAxis(45, Vector3.up) *
			Quaternion.AngleAxis(-18, Vector3.right);
		cineCamModule.ForceFOV(50);
		cineCamModule.ForceRotationAndTarget(camRot);
		cineCamModule.ForceDepth(10);
		float timer = 3;
		while (IntroCamState < 3) {
			if (Stage.CanUpdate) {
				cineCamModule.ForcePosition(
					cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position + Vector3.up * 2));
				if (IntroCamState == 2) {
					timer = Mathf.MoveTowards(timer, 0, Time.deltaTime);
					if (i == 0) {
						if (Mathf.Approximately(timer, 0) && Tiberius.IntroTextTriggerArray[i].IsCompletelyFinished &&
						    Tiberius.IntroPlayerMovementTrigger.IsCompletelyFinished) {
							IntroCamState = 3;
						}
					}
					else {
						if (Mathf.Approximately(timer, 0)) {
							IntroCamState = 3;
						}
					}
				}
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Copies the camera speed into the remote route speed each fixed step while Tiberius lives.
	/// Afterwards it releases remote control and destroys the ship, which also ends
	/// RoutineMovement.
	/// </summary>
	private IEnumerator RoutineCameraControl() {
		RunnerStage.ChangeToRemoteControl(true, 1.5f);
		while (Tiberius.IsAlive) {
			if (Stage.CanUpdate) {
				RunnerStage.RemoteControlCamRouteSpeed = RunnerStage.CamSpeed;
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
		RunnerStage.ChangeToRemoteControl(false, 0);
		Destroy(gameObject);
	}

	/// <summary>
	/// The path comes from the message's Object2. The ship teleports to the path's first node, with
	/// interpolation off for the move, before spline movement begins. Tiberius is attached at the
	/// central stand point.
	/// </summary>
	public void ET_MoveAlongSpline(EventMessage eventMessage) {
		ActivateJets(true);
		RB.interpolation = RigidbodyInterpolation.Interpolate;
		IsMovingAlongPath = true;
		EnemySplinePath path = eventMessage.Object2.GetComponent<EnemySplinePath>();
		SplineMover.SetPath(path, RunnerStage);
		SplineMover.EndOfPathFunction = ReachedEndOfPath;
		CircularMotionModule.EnableCircularMotion(2, 0);
		Tiberius.ConnectToShip(TiberiusCentralStandPointTrans);

		RB.interpolation = RigidbodyInterpolation.None;
		transform.position = path.Nodes[0].Position;
		RB.interpolation = RigidbodyInterpolation.Interpolate;

		StartCoroutine(RoutineMoveAlongSpline());
	}

	/// <summary>
	/// Distance grows at 10 units/s times the mover's multiplier, and UpdateMovement's return value
	/// replaces it. The loop ends when ReachedEndOfPath clears IsMovingAlongPath.
	/// </summary>
	private IEnumerator RoutineMoveAlongSpline() {
		float speed = 10;
		float distanceAlongPath = 0;
		while (IsMovingAlongPath) {
			if (Stage.CanUpdate) {
				distanceAlongPath += speed * MoverData.SpeedMultiplier * Time.deltaTime;
				distanceAlongPath = SplineMover.UpdateMovement(distanceAlongPath, true);
				RB.MovePosition(
					MoverData.Position + CircularMotionModule.UpdateCircularMotion(Vector3.up, transform.right));
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}

	/// <summary>
	/// Runs as the spline mover's end callback. It deactivates Tiberius's enemy control, then parks
	/// the ship at y = -1000 instead of destroying it.
	/// </summary>
	private void ReachedEndOfPath() {
		IsMovingAlongPath = false;
		Tiberius.EnemyControl.Activate(false, SpawnType.Instant);
		ActivateJets(false);
		CircularMotionModule.EnableCircularMotion(0, 0);
		transform.position = new Vector3(0, -1000, 0);
		RB.interpolation = RigidbodyInterpolation.None;
		if (EngineSoundLoop != null) {
			EngineSoundLoop.FadeOut(2);
		}
	}

	/// <summary>
	/// A positive Time turns the ship over that many seconds; otherwise it snaps to Object2's
	/// rotation.
	/// </summary>
	public void ET_Turn(EventMessage eventMessage) {
		if (eventMessage.Time > 0) {
			StartCoroutine(RoutineTurn(eventMessage.Object2.transform.rotation, eventMessage.Time));
		}
		else {
			RB.MoveRotation(eventMessage.Object2.transform.rotation);
		}
	}

	/// <summary>
	/// The timer goes from 0 to 1 at deltaTime/duration per step; for example, a duration of 2
	/// takes about 2 s. A sine ease-in-out shapes a slerp from the rotation captured at the start.
	/// </summary>
	private IEnumerator RoutineTurn(Quaternion targetRotation, float duration) {
		float timer = 0;
		Quaternion startRot = transform.rotation;
		while (timer < 1) {
			if (Stage.CanUpdate) {
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float easeVal = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				Quaternion rotation = Quaternion.Slerp(startRot, targetRotation, easeVal);
				RB.MoveRotation(rotation);
			}
			yield return RunnerStage.YieldFixedUpdate;
		}
	}
}
