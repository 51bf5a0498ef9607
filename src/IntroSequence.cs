/*
 * Drives a stage's opening cutscene. Go halts the route and turns off player control, parks the
 * player far above the scene, places the ship at its first move point, and starts the cutscene
 * with the cinematic camera. The CT_ methods, which take cutscene messages, do the later steps:
 * bring the ship in at light speed, open its hatch, drop the player to an entry target and launch
 * them. The launch returns to the gameplay camera over 1.5 seconds, and two seconds later it stops
 * the ship effects and shows the stage name.
 */
using System.Collections;
using UnityEngine;

public class IntroSequence : CutsceneSequence {
	[SerializeField]
	private Wolfship Wolfship = default;
	[SerializeField]
	private MegashipIntro MegashipIntro = default;
	[SerializeField]
	private Cutscene Cutscene = default;
	[SerializeField]
	private GameObject PlayerEntryTargetObj = default;
	[SerializeField]
	private Transform[] WolfshipMovePointArray = default;
	[SerializeField]
	private PooledPTFX LightspeedAppearPTFX = default;
	[SerializeField]
	private TextTrigger IntroTextTrigger = default;

	public override void Go(RunnerStage runnerStage) {
		base.Go(runnerStage);

		MegashipIntro.Initiate(runnerStage);

		RunnerStage.SoundPlayer.MusicController.PlayMusic(RunnerStage.AreaCurrent.Music);

		Wolfship.Initiate(RunnerStage);
		Wolfship.SetPosition(WolfshipMovePointArray[0].transform.position);

		MainRouteTraveller.StopInstantly();

		PlayerControl.SetPlayerControl(false);
		PlayerControl.AutoMovementMode = AutoMovmentMode.FreeMovement;

		Player.PlayerFX.SetEngineMode(EngineMode.Off);
		// Keeps the player at y 1000, out of the scene, until CT_DropDownPlayer moves them to the
		// ship's spawn point.
		Player.SetPosition3D(new Vector3(0f, 1000f, 0f));

		Cutscene.Trigger(runnerStage);

		CamStage.ShiftWeightToCinematicCam(true);
	}

	public void CT_MoveWolfship(CutsceneMessage csMsg) {
		// Needs at least two move points: index 0 is the slow-down point and index 1 the end
		// point. The message's OtherObject is passed on as the camera point.
		StartCoroutine(RoutineLightSpeed(
			LightspeedAppearPTFX.transform.position,
			WolfshipMovePointArray[0].transform.position,
			WolfshipMovePointArray[1].transform.position,
			csMsg.OtherObject));
	}

	private IEnumerator RoutineLightSpeed(Vector3 appearPoint, Vector3 slowDownPoint, Vector3 endPoint, GameObject cameraPointObj) {
		IntroTextTrigger.Trigger(RunnerStage);
		RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(30f, 8f, 0.2f, 0.3f, 0.7f, BloomColourType.White, null));
		LightspeedAppearPTFX.Go(RunnerStage, true);
		// The ship starts its light-speed entry 0.15 seconds after the flash, text and particles
		// fire.
		yield return new WaitForSeconds(0.15f);

		MegashipIntro.WolfshipAppeared(Wolfship);
		Wolfship.LightSpeedIn(appearPoint, slowDownPoint, endPoint, cameraPointObj, MegashipIntro);
	}

	public void CT_OpenHatch(CutsceneMessage csMsg) {
		Wolfship.OpenHatch();
	}

	public void CT_DropDownPlayer(CutsceneMessage csMsg) {
		Player.SetPosition3D(Wolfship.PlayerSpawnPoint.transform.position);

		PlayerControl.MoveToDestination(new PlayerMoveToDestinationData(PlayerEntryTargetObj, Vector2.zero, MovementEventSpeedType.Normal, MovementEventAxisType.All, null, false), false);
	}

	public void CT_LaunchPlayer(CutsceneMessage csMsg) {
		RunnerStage.ShakeCamera(0.15f, 0.3f);

		CamStage.ShiftWeightToCinematicCam(false, 1.5f);

		PlayerControl.PlayerAutoMovement.StopMoveTo();
		Player.PlayerControl.FlightMode = FlightMode.Cutscene;

		SoundPlayer.PlaySound(Player.WeaponManager.BoostAction.BoostSound);
		RunnerStage.MainRouteTraveller.SpeedUp(1f);

		StartCoroutine(RoutineFinish());
	}

	private IEnumerator RoutineFinish() {
		yield return new WaitForSeconds(2f);
		Wolfship.StopFX();
		RunnerStage.ET_ShowStageName();
	}
}
