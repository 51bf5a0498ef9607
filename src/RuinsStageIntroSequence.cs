/*
 * Opens the ruins stage with the player flying through a storm. Go starts a camera shake tagged
 * with SCREEN_SHAKE_ID, forces the player's base pitch to 45, sets an atmosphere-entry engine
 * mode, and attaches a storm particle effect to the player. ET_Finish stops that shake by its ID,
 * then eases the pitch back to 0 over 1.7 seconds and switches the engine to normal speed halfway
 * through.
 */
using System.Collections;
using UnityEngine;

public class RuinsStageIntroSequence : CutsceneSequence {
	private const string SCREEN_SHAKE_ID = "RuinsShake";

	[SerializeField]
	private ParticleSystem FlyThroughStormPTFX = default;

	public override void Go(RunnerStage runnerStage) {
		base.Go(runnerStage);

		RunnerStage.ShakeCamera(new ShakeInstruction(0.13f, 0, false, true, SCREEN_SHAKE_ID));

		Player.ForceBasePitch(45f);
		Player.PlayerFX.SetEngineMode(EngineMode.EnteringAtmosphere);

		FlyThroughStormPTFX.transform.SetParent(Player.transform);
		FlyThroughStormPTFX.transform.localPosition = new Vector3(0f, 0f, 0.1f);
		FlyThroughStormPTFX.transform.localEulerAngles = new Vector3(0, 180f, 0f);

		FlyThroughStormPTFX.Play();
	}

	public void ET_Finish() {
		RunnerStage.StopCameraShake(SCREEN_SHAKE_ID);
		StartCoroutine(RoutineRotatePlayerPitch());
	}

	private IEnumerator RoutineRotatePlayerPitch() {
		float duration = 1.7f;
		float timer = 0;
		float startAxis = Player.BasePitchAxis;
		bool engineModeChanged = false;

		FlyThroughStormPTFX.Stop();

		while (timer < 1f) {
			if (Stage.CanUpdate) {
				// The timer goes from 0 to 1 over 1.7 seconds, counting only updates where
				// Stage.CanUpdate holds, so a pause freezes the rotation instead of ending it.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				float val = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				Player.BasePitchAxis = Mathf.Lerp(startAxis, 0, val);
				Player.InputDir = Vector2.right;

				if (!engineModeChanged && timer > 0.5f) {
					engineModeChanged = true;
					Player.PlayerFX.SetEngineMode(EngineMode.NormalSpeed);
				}
			}

			yield return RunnerStage.YieldFixedUpdate;
		}
	}
}
