using System.Collections;
using UnityEngine;

// -------------------------------------------------------------------------------------
// CutsceneStage.cs
//
// Handles the Cutscene Sequence.
// -------------------------------------------------------------------------------------

public class CutsceneStage : Stage
{
	#region Enums
	[System.Serializable]
	private enum CutsceneTestType
	{
		Off = 0,
		SecondScene = 1,
		DockScene = 2,
		InsideMech = 3,
	}
	#endregion

	#region Exposed Variables
	[SerializeField] private CutsceneTestType TestType = CutsceneTestType.Off;

	[SerializeField] private MusicData IntroMusic = null;
	[SerializeField] private Camera MainCamera = null;
	[SerializeField] private GameObject ShipCockpitHolder = null;
	[SerializeField] private GameObject TherionWalk = null;
	[SerializeField] private Transform TherionWalkTarget = null;
	[SerializeField] private GameObject FirstSceneObjectsHolder = null;
	[SerializeField] private GameObject SecondSceneObjectsHolder = null;
	[SerializeField] private Camera[] FirstSceneCameraTarget = null;
	[SerializeField] private Camera SecondSceneCameraTarget = null;
	[SerializeField] private Camera[] ThirdSceneCameraTarget = null;
	[SerializeField] private Camera[] InsideMechSceneCameraTarget = null;
	[SerializeField] private GameObject ShipDockingBayHolder = null;
	[SerializeField] private GameObject InsideMechHolder = null;
	[SerializeField] private TextTrigger[] TextTriggerArray = null;
	[SerializeField] private Animator MechAnimator = null;
	[SerializeField] private Therion Therion = null;
	[SerializeField] private PooledPTFX BathorynAwakenPTFX = null;
	[SerializeField] private MechBeamUp BeamUp = null;
	[SerializeField] private SoundData CockpitAmbienceSound = null;
	[SerializeField] private SoundData DockAmbienceSound = null;
	[SerializeField] private SoundData InsideMechAmbienceSound = null;
	[SerializeField] private SoundData InsideMechPowerOnSound = null;
	[SerializeField] private FlickeringLight[] InsideMechLights = null;
	#endregion

	#region Properties
	private int CutsceneState { get; set; }
	private bool CanSkipScene { get; set; }
	private bool IsFadingOut { get; set; }
	private SoundLooper CockpitAmbienceLooper { get; set; }
	private SoundLooper DockAmbienceLooper { get; set; }
	private SoundLooper InsideMechAmbienceLooper { get; set; }
	#endregion

	#region Frame Update
	///<summary>
	///Called when the script instance is being loaded.
	///</summary>
	protected override void Awake()
	{
		// Runs first so the base stage is set up before the loopers, music and input routine below
		// use it.
		base.Awake();

		// All three loopers are created up front so each scene only fades them in or out and never
		// has to build one mid-cutscene.
		CockpitAmbienceLooper = CreateSoundLooper(CockpitAmbienceSound, transform);
		DockAmbienceLooper = CreateSoundLooper(DockAmbienceSound, transform);
		InsideMechAmbienceLooper = CreateSoundLooper(InsideMechAmbienceSound, transform);

		SoundPlayer.MusicController.PlayMusic(IntroMusic);

		// The skip routine starts before the first scene, but skipping stays blocked until the
		// opening fade-in calls FirstFadeInFinished.
		StartCoroutine(RoutineUpdateInput());
		ActivateFirstScene();
	}

	#region Utility Methods
	///<summary>
	///Sets the main camera to the transform of the target camera.
	///</summary>
	private void SetMainCameraToTargetCamera(Camera targetCamera)
	{
		MainCamera.transform.position = targetCamera.transform.position;
		MainCamera.transform.rotation = targetCamera.transform.rotation;
		MainCamera.fieldOfView = targetCamera.fieldOfView;
	}
	#endregion

	#region Main Methods
	///<summary>
	///Routine that checks input for skipping the cutscene.
	///</summary>
	private IEnumerator RoutineUpdateInput()
	{
		// Exits once a skip has begun, so pause can only start one final fade-out.
		while (!IsFadingOut)
		{
			// Check if we are pausing.
			if (CanUpdate && InputManager.PauseWasPressed && CanSkipScene)
			{
				// Update the time scale.
				Time.timeScale = 0f;

				// Fade Out Audio.
				CockpitAmbienceLooper.FadeOut(0.7f);
				// Only the cockpit and dock loopers are faded here. A skip during the inside-mech
				// scene leaves that looper as it is.
				DockAmbienceLooper.FadeOut(0.7f);

				// Start the final fade out.
				StartFinalFadeOut(0.65f);

				// Make sure we can no longer skip.
				CanSkipScene = false;

				// Flag.
				IsFadingOut = true;
			}

			yield return null;
		}
	}

	///<summary>
	///Activates the first cutscene.
	///</summary>
	private void ActivateFirstScene()
	{
		// Create the Fader.
		UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, 1f, true, FirstFadeInFinished, null, 0, 0.1f));

		// Set the main camera to the starting point.
		SetMainCameraToTargetCamera(FirstSceneCameraTarget[0]);

		// Fade In The Audio.
		CockpitAmbienceLooper.FadeIn(0.5f);

		// Hide/Show relevant objects.
		ShipDockingBayHolder.gameObject.SetActive(false);
		ShipCockpitHolder.gameObject.SetActive(true);
		FirstSceneObjectsHolder.gameObject.SetActive(true);
		SecondSceneObjectsHolder.gameObject.SetActive(false);
		InsideMechHolder.gameObject.SetActive(false);

		// Play the coroutines.
		StartCoroutine(RoutineUpdateFirstSceneCamera());
		StartCoroutine(RoutineFirstScene());
	}

	///<summary>
	///Callback for the first fade in function.
	///</summary>
	private void FirstFadeInFinished(Fader fader)
	{
		// Skipping is allowed only after the opening fade-in, so a pause press during the first
		// black frames does nothing.
		CanSkipScene = true;
	}

	///<summary>
	///Movement routine for the first scene camera.
	///</summary>
	private IEnumerator RoutineUpdateFirstSceneCamera()
	{
		// The camera ping-pongs between the two targets. dir flips at each end, so one full sweep
		// out and back takes 2 × duration = 40 seconds.
		int dir = 1;
		float timer = 0f;
		float duration = 20f;
		float easedTimer;

		// Stops when ActivateSecondScene sets CutsceneState to 1, so this routine must not be
		// restarted after that.
		while (CutsceneState == 0)
		{
			if (dir == 1)
			{
				// Dividing by duration turns timer into a 0 to 1 fraction. At 60 fps each step is
				// about 0.0167 / 20 ≈ 0.00083.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				// MoveTowards clamps at the target, so the value lands on 1 exactly and
				// Approximately is enough to flip direction.
				if (Mathf.Approximately(timer, 1f))
					dir = -1;
			}

			else
			{
				timer = Mathf.MoveTowards(timer, 0f, Time.deltaTime / duration);

				if (Mathf.Approximately(timer, 0f))
					dir = 1;
			}

			// Move and Rotate.
			easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
			// Only position and rotation are blended here. The field of view stays at the one set
			// from FirstSceneCameraTarget[0].
			MainCamera.transform.position = Vector3.Lerp(FirstSceneCameraTarget[0].transform.position, FirstSceneCameraTarget[1].transform.position, easedTimer);
			MainCamera.transform.rotation = Quaternion.Slerp(FirstSceneCameraTarget[0].transform.rotation, FirstSceneCameraTarget[1].transform.rotation, easedTimer);

			yield return null;
		}
	}

	///<summary>
	///Movement routine for the first scene.
	///</summary>
	private IEnumerator RoutineFirstScene()
	{
		// Play Text.
		TextTriggerArray[0].Trigger(this);

		while (!TextTriggerArray[0].IsCompletelyFinished)
			yield return null;

		// Fade Transition.
		UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 1f, true, FirstScreenFadedOut, null, 0, 0f));
	}

	///<summary>
	///Callback for when the first scene is faded out.
	///</summary>
	private void FirstScreenFadedOut(Fader fader)
	{
		// Trigger the second scene.
		ActivateSecondScene(fader);
	}

	///<summary>
	///Activates the second cutscene.
	///</summary>
	private void ActivateSecondScene(Fader fader)
	{
		// Fade In The Audio.
		CockpitAmbienceLooper.FadeIn(0.5f);

		// These two values are shared by the reused and the new fader, so both paths fade in the
		// same way.
		float fadeDuration = 1.0f;
		float fadeDelay = 0.1f;

		// Update routine state.
		CutsceneState = 1;

		// If we have a fader ref, just reuse it.
		if (fader != null)
		{
			// The fader passed to the callback has just finished fading to black, so it is faded
			// back in instead of stacking a second one.
			fader.Fade(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}
		// Otherwise create a new one.
		else
		{
			UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}

		// Set the main camera to the starting point.
		SetMainCameraToTargetCamera(SecondSceneCameraTarget);

		// Hide/Show relevant objects.
		ShipDockingBayHolder.gameObject.SetActive(false);
		ShipCockpitHolder.gameObject.SetActive(true);
		FirstSceneObjectsHolder.gameObject.SetActive(false);
		SecondSceneObjectsHolder.gameObject.SetActive(true);
		InsideMechHolder.gameObject.SetActive(false);

		// Play the coroutines.
		StartCoroutine(RoutineSecondScene());
		// Runs only while CutsceneState is 1 and stops when the third scene changes the state.
		StartCoroutine(RoutineTherionWalk());
	}

	///<summary>
	///Movement routine for Therion.
	///</summary>
	private IEnumerator RoutineTherionWalk()
	{
		// Setup the target position.
		Vector3 targetPoint = new Vector3(TherionWalkTarget.transform.position.x, TherionWalk.transform.position.y, TherionWalkTarget.transform.position.z);
		// Units per second. The target keeps the walker's own height, so the walk stays flat and
		// never climbs or sinks.
		float walkSpeed = 18f;

		// Setup movement.
		Vector3 dir = targetPoint - TherionWalk.transform.position;
		// LookRotation is called once, before the walk. It assumes the walker does not start at
		// the target, since a zero direction has no facing.
		TherionWalk.transform.rotation = Quaternion.LookRotation(dir);

		while (CutsceneState == 1)
		{
			// Move.
			TherionWalk.transform.position = Vector3.MoveTowards(TherionWalk.transform.position, targetPoint, Time.deltaTime * walkSpeed);
			yield return null;
		}
	}

	///<summary>
	///Movement routine for the second scene.
	///</summary>
	private IEnumerator RoutineSecondScene()
	{
		// Play Text.
		TextTriggerArray[1].Trigger(this);

		while (!TextTriggerArray[1].IsCompletelyFinished)
			yield return null;

		// Fade Transition.
		UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 2f, true, SecondScreenFadedOut, null, 0, 0f));
	}

	///<summary>
	///Callback for when the second scene is faded out.
	///</summary>
	private void SecondScreenFadedOut(Fader fader)
	{
		// Trigger the third scene.
		ActivateThirdScene(fader);
	}

	///<summary>
	///Activates the third cutscene.
	///</summary>
	private void ActivateThirdScene(Fader fader)
	{
		// Fade Sounds.
		CockpitAmbienceLooper.FadeOut(0.5f);
		DockAmbienceLooper.FadeIn(0.5f);

		// These fade values match the second scene, so the cut into the dock looks the same.
		float fadeDuration = 1.0f;
		float fadeDelay = 0.1f;

		// Update routine state.
		CutsceneState = 2;

		// If we have a fader ref, just reuse it.
		if (fader != null)
		{
			fader.Fade(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}
		// Otherwise create a new one.
		else
		{
			UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}

		// Hide/Show relevant objects.
		ShipDockingBayHolder.gameObject.SetActive(true);
		ShipCockpitHolder.gameObject.SetActive(false);
		FirstSceneObjectsHolder.gameObject.SetActive(false);
		SecondSceneObjectsHolder.gameObject.SetActive(false);
		InsideMechHolder.gameObject.SetActive(false);

		// Set animation param to zero.
		MechAnimator.SetFloat("AnimSpeed", 0f);

		// Set the main camera to the starting point.
		SetMainCameraToTargetCamera(ThirdSceneCameraTarget[0]);

		// Play coroutines.
		StartCoroutine(RoutineThirdScene());
		// This camera move is timed on its own and runs in parallel with the text. Its 4 seconds
		// are not tied to the 4-second minimum in RoutineThirdScene.
		StartCoroutine(RoutineThirdSceneCamera());
	}

	///<summary>
	///Movement routine for the third scene camera.
	///</summary>
	private IEnumerator RoutineThirdSceneCamera()
	{
		float timer = 0f;
		float duration = 4f;
		float easedTimer;

		while (timer < 1f)
		{
			// Update.
			if (CanUpdate)
			{
				// With a duration of 4, the move takes about 4 seconds of game time while updates
				// are allowed. It pauses whenever CanUpdate is false.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				// Move and Rotate.
				easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				MainCamera.transform.position = Vector3.Lerp(ThirdSceneCameraTarget[0].transform.position, ThirdSceneCameraTarget[1].transform.position, easedTimer);
				MainCamera.transform.rotation = Quaternion.Slerp(ThirdSceneCameraTarget[0].transform.rotation, ThirdSceneCameraTarget[1].transform.rotation, easedTimer);
				MainCamera.fieldOfView = Mathf.Lerp(ThirdSceneCameraTarget[0].fieldOfView, ThirdSceneCameraTarget[1].fieldOfView, easedTimer);
			}

			// End Frame.
			yield return null;
		}
	}

	///<summary>
	///Movement routine for the third scene.
	///</summary>
	private IEnumerator RoutineThirdScene()
	{
		// Play Text.
		TextTriggerArray[2].Trigger(this);

		// Time delay.
		float timer = 0f;

		// Waits for both the text to finish and at least 4 seconds to pass, whichever is later.
		while (!TextTriggerArray[2].IsCompletelyFinished || timer < 4f)
		{
			timer += Time.deltaTime;

			yield return null;
		}

		// Play the awakening particle effects.
		BathorynAwakenPTFX.Go(this, true);

		// Wait for 1.8 seconds.
		yield return new WaitForSeconds(1.8f);

		// Activate the beam up.
		BeamUp.Initiate(this);

		// Welp, time to show off the dissolve shader.
		BeamUp.BeamUp(Therion.transform.position, StartTherionDissolve, BeamUpFinished);
	}

	///<summary>
	///Function called when the dissolve should start.
	///</summary>
	private void StartTherionDissolve()
	{
		// The dissolve lasts 2 seconds. Therion is destroyed only once it completes, so it is
		// never removed while still visible.
		Therion.MeshFX.Dissolver.Dissolve(true, 2f, DissolveFinished);
	}

	///<summary> 
	///Function called when the dissolve has finished.
	///</summary>
	private void DissolveFinished()
	{
		// Delete Those Components.
		Destroy(Therion.gameObject);
	}

	///<summary>
	///Movement routine for the speed up animation.
	///</summary>
	private IEnumerator RoutineSpeedUpAnimation()
	{
		float timer = 0f;
		float duration = 1.2f;

		// Ease in.
		while (timer < 1f)
		{
			if (CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				// The animator speed ramps from 0 to 1 over 1.2 seconds, starting from the zero
				// set in ActivateThirdScene.
				MechAnimator.SetFloat("AnimSpeed", timer);
			}

			yield return null;
		}
	}

	///<summary>
	///Callback for when the beam up has finished.
	///</summary>
	private void BeamUpFinished()
	{
		// Both routines start only after the beam up finishes, so the mech starts moving while the
		// dock text plays.
		StartCoroutine(RoutineDockText());
		StartCoroutine(RoutineSpeedUpAnimation());
	}

	///<summary>
	///Dock text routine.
	///</summary>
	private IEnumerator RoutineDockText()
	{
		// Play Text.
		TextTriggerArray[3].Trigger(this);

		while (!TextTriggerArray[3].IsCompletelyFinished)
			yield return null;

		// Wait a little bit.
		yield return new WaitForSeconds(0.5f);

		// Fade out the dock noise.
		DockAmbienceLooper.FadeOut(1f);

		// Trigger the fourth cutscene.
		UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 1f, true, ThirdScreenFadedOut, null, 0, 0f));
	}

	///<summary>
	///Callback for when the third scene is faded out.
	///</summary>
	private void ThirdScreenFadedOut(Fader fader)
	{
		// Trigger the fourth scene.
		ActivateInsideMechScene(fader);
	}

	///<summary>
	///Activates the inside mech cutscene.
	///</summary>
	private void ActivateInsideMechScene(Fader fader)
	{
		// Fade in.
		InsideMechAmbienceLooper.FadeIn(0.5f);

		// Stop the flicker and Ramp up the lights.
		InsideMechLights[0].Initiate();
		// Exactly two lights are expected, at indices 0 and 1.
		InsideMechLights[1].Initiate();

		float fadeDuration = 1.0f;
		float fadeDelay = 0.1f;

		// Update routine state.
		CutsceneState = 5;

		// If we have a fader ref, just reuse it.
		if (fader != null)
		{
			// Again, the reused fader is only present when reached from the fade-out callback.
			fader.Fade(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}
		// Otherwise create a new one.
		else
		{
			UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, fadeDuration, true, null, null, 0, fadeDelay));
		}

		// Hide/Show relevant objects.
		ShipDockingBayHolder.gameObject.SetActive(false);
		ShipCockpitHolder.gameObject.SetActive(false);
		FirstSceneObjectsHolder.gameObject.SetActive(false);
		SecondSceneObjectsHolder.gameObject.SetActive(false);
		InsideMechHolder.gameObject.SetActive(true);

		// Set the main camera to the starting point.
		SetMainCameraToTargetCamera(InsideMechSceneCameraTarget[0]);

		// Play the routine.
		StartCoroutine(RoutineInsideMechScene());
		StartCoroutine(RoutineInsideMechSceneCamera());
	}

	///<summary>
	///Movement routine for the fourth scene.
	///</summary>
	private IEnumerator RoutineInsideMechScene()
	{
		// Play Text.
		TextTriggerArray[4].Trigger(this);

		// Add a pause.
		yield return new WaitForSeconds(1.2f);

		// Play sound.
		SoundPlayer.PlaySound(InsideMechPowerOnSound);

		// Fade in the main light.
		float fadeDuration = 1.8f;
		// The power-on sound plays, then both lights fade in over 1.8 seconds, 1.2 seconds after
		// the text begins.
		InsideMechLights[0].FadeInLight(fadeDuration);
		InsideMechLights[1].FadeInLight(fadeDuration);

		// Wait until the text has finished.
		while (!TextTriggerArray[4].IsCompletelyFinished)
			yield return null;

		// Fade out the inside mech noise.
		InsideMechAmbienceLooper.FadeOut(1.35f);

		// Start the final fade out.
		StartFinalFadeOut(1.35f);
	}

	///<summary>
	///Movement routine for the fourth scene camera.
	///</summary>
	private IEnumerator RoutineInsideMechSceneCamera()
	{
		float timer = 0f;
		float duration = 5f;
		float easedTimer;

		while (timer < 1f)
		{
			// Update.
			if (CanUpdate)
			{
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				// Move and Rotate.
				easedTimer = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
				MainCamera.transform.position = Vector3.Lerp(InsideMechSceneCameraTarget[0].transform.position, InsideMechSceneCameraTarget[1].transform.position, easedTimer);
				MainCamera.transform.rotation = Quaternion.Slerp(InsideMechSceneCameraTarget[0].transform.rotation, InsideMechSceneCameraTarget[1].transform.rotation, easedTimer);
				MainCamera.fieldOfView = Mathf.Lerp(InsideMechSceneCameraTarget[0].fieldOfView, InsideMechSceneCameraTarget[1].fieldOfView, easedTimer);
			}

			// End Frame.
			yield return null;
		}
	}

	///<summary>
	///Creates the fader for when the final image is faded out.
	///</summary>
	private void StartFinalFadeOut(float fadeDuration)
	{
		// Zero means the first playthrough, which goes to the tutorial prompt. Any other value
		// starts new game plus directly.
		if (CurrentGameData.NewGameCurrent == 0)
			UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, fadeDuration, false, FinalFadeOutFinished, null, 0, 0f));

		else
			UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, fadeDuration, false, FinalFadeOutFinishedSkipTutorialMenu, null, 0, 0f));
	}

	///<summary>
	///Callback for when the final image is faded out.
	///</summary>
	private void FinalFadeOutFinishedSkipTutorialMenu(Fader fader)
	{
		// Called only when NewGameCurrent is not zero, so the tutorial prompt is never opened.
		StartNewGamePlus(FadeSpeedType.Fast);
	}

	///<summary>
	///Callback for when the final image is faded out.
	///</summary>
	private void FinalFadeOutFinished(Fader fader)
	{
		// Checked again because this callback may run after the game data has changed since the
		// fade began.
		if (CurrentGameData.NewGameCurrent == 0)
			StartCoroutine(RoutineMenuWait());
	}

	///<summary>
	///Routine to open the prologue dialog box.
	///</summary>
	private IEnumerator RoutineMenuWait()
	{
		// Wait.
		yield return new WaitForSecondsRealtime(0.4f);

		// Open the dialog box.
		UISystem.MenuDictionary[MenuType.StartTutorial].GetComponent<MenuStartTutorial>().IsAtTheEndOfCutscene = true;
		// The flag is set before the menu opens so the menu knows it was reached from the end of
		// the cutscene.
		UISystem.OpenMenu(MenuType.StartTutorial);
	}
	#endregion
	#endregion
}
