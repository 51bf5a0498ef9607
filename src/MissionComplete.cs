/*
 * Plays the end-of-mission sequence: Awake creates a black fader, picks music from the
 * mission-complete type and shows one of three staged scenes, chosen by difficulty and one-hit
 * mode. The chosen scene's camera lends its pose and field of view to the shared camera, then
 * RoutineGo runs. After one second, a completed game on Hard first plays a closing text and polls
 * a flag that TextFinished clears, then opens the mission-complete menu. A demo completion goes
 * straight to the thanks-for-playing menu.
 */
using UnityEngine;
using VolumetricFogAndMist;

public class MissionComplete : Stage
{
    #region Inspector Fields  ==================================================
    [SerializeField] private MusicData DemoCompleteMusic;
    [SerializeField] private MusicData GameCompleteMusic;
    [SerializeField] private bool TestSavingData;
    [SerializeField] private TextTrigger HardModeCompleteText;
    [SerializeField] private TextTrigger OneHitModeCompleteText;

    [SerializeField] private GameObject DockSceneHolder;
    [SerializeField] private Camera DockSceneCam;
    [SerializeField] private Color DockSceneAmbientColour;

    [SerializeField] private GameObject CathedralSceneHolder;
    [SerializeField] private Camera CathedralSceneCam;
    [SerializeField] private Color CathedralSceneAmbientColour;

    [SerializeField] private GameObject OneHitModeSceneHolder;
    [SerializeField] private Camera OneHitModeSceneCam;
    [SerializeField] private Color OneHitModeAmbientColour;
    #endregion ==============================================================END


    #region Main  ==============================================================
    public override SceneType SceneType { get { return SceneType.Other; } }
    /// <summary>
    /// Set by RoutineGo before a text is triggered and cleared only by TextFinished; the coroutine
    /// polls it each frame.
    /// </summary>
    private bool IsWaitingForTextToFinish{ get; set; }
    #endregion ==============================================================END


    #region Functions ==========================================================
    protected override void Awake()
    {
        base.Awake();

        UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, 1f, true));

        //set music depending on type
        switch(UISystem.Stage.CurrentGameData.MissionCompleteType)
        {
            case MissionCompleteSceneType.GameComplete: SoundPlayer.MusicController.PlayMusic(GameCompleteMusic); break;
            case MissionCompleteSceneType.DemoComplete: SoundPlayer.MusicController.PlayMusic(DemoCompleteMusic); break;
        }

        //Do scene
        var copyCam = (Camera)null;

        // Every non-Hard run gets the dock scene, even in one-hit mode; the one-hit scene is
        // reached only on Hard.
        if(CurrentGameData.DifficultyLevel != DifficultyType.Hard)
        {
            //Dock scene
            copyCam = DockSceneCam;
            DockSceneHolder.SetActive(true);
            CathedralSceneHolder.SetActive(false);
            OneHitModeSceneHolder.SetActive(false);
            RenderSettings.fog = false;
            RenderSettings.ambientLight = DockSceneAmbientColour;

            // Volumetric fog on the camera is enabled only for the dock scene, while Unity's
            // built-in fog is turned on only for the one-hit scene.
            CamBase.GetComponent<VolumetricFog>().enabled = true;
        }
        else
        {
            CamBase.GetComponent<VolumetricFog>().enabled = false;

            if(!CurrentGameData.IsOneHitMode)
            {
                //Cathedral scene
                copyCam = CathedralSceneCam;
                DockSceneHolder.SetActive(false);
                CathedralSceneHolder.SetActive(true);
                OneHitModeSceneHolder.SetActive(false);
                RenderSettings.fog = false;
                RenderSettings.ambientLight = CathedralSceneAmbientColour;
            }
            else
            {
                //One hit mode scene
                copyCam = OneHitModeSceneCam;
                DockSceneHolder.SetActive(false);
                CathedralSceneHolder.SetActive(false);
                OneHitModeSceneHolder.SetActive(true);
                RenderSettings.ambientLight = OneHitModeAmbientColour;
                RenderSettings.fog = true;
            }
        }

        //Set camera to cutscene
        var realCam = CamBase.Cam;
        realCam.transform.position = copyCam.transform.position;
        realCam.transform.rotation = copyCam.transform.rotation;
        realCam.fieldOfView = copyCam.fieldOfView;

        StartCoroutine(RoutineGo());
    }


    private System.Collections.IEnumerator RoutineGo()
    {
        yield return new WaitForSeconds(1.0f);

        switch(UISystem.Stage.CurrentGameData.MissionCompleteType)
        {
            case MissionCompleteSceneType.GameComplete:
                // The save slot is copied into the static menu stats before any menu opens, so it
                // matches this run's game data.
                MenuStatsBase.SaveSlot = CurrentGameData.SaveSlot;

                if(CurrentGameData.DifficultyLevel == DifficultyType.Hard)
                {
                    // The flag is raised before Trigger, so a callback that fires during Trigger
                    // is not overwritten afterwards.
                    IsWaitingForTextToFinish = true;
                    if(!CurrentGameData.IsOneHitMode)
                    {
                        // FinishedFunction is set before Trigger so the finish callback is in
                        // place when the text starts.
                        HardModeCompleteText.FinishedFunction = TextFinished;
                        HardModeCompleteText.Trigger(this);
                    }
                    else
                    {
                        OneHitModeCompleteText.FinishedFunction = TextFinished;
                        OneHitModeCompleteText.Trigger(this);
                    }

                    while(IsWaitingForTextToFinish)
                        yield return null;
                }
                // Non-Hard completions skip the text and wait and reach this menu after the
                // one-second delay.
                UISystem.OpenMenu(MenuType.MissionComplete, false);
                break;

            case MissionCompleteSceneType.DemoComplete:
                UISystem.OpenMenu(MenuType.ThanksForPlaying, false);
                break;
        }
    }

    private void TextFinished()
    {
        // Clearing the flag ends the polling loop in RoutineGo, which then opens the menu on its
        // next frame.
        IsWaitingForTextToFinish = false;
    }
    #endregion ==============================================================END
}
