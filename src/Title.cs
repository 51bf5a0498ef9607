/*
 * Runs the title screen. On wake it fades in from black, starts the title music, hides the title
 * sprite and version label, fills the label from the release mode and app version, then starts two
 * coroutines. RoutineCameraFly eases the main camera from the start point to its scene pose, while
 * RoutineGo fades in the sprite and label and then opens the title menu. Awake also resets per-run
 * game data, may apply a platform language when none has been chosen yet, and saves overall
 * progress when the save slots report new equipment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Title : Stage
{

    //PUBLIC

    public UIImage TitleSprite;
    public RectTransform MenuPositionTag;
    /// <summary>
    /// Holds the last requested visibility so EnableTitleSprite can ignore repeat requests; it
    /// starts false to match the hidden sprite.
    /// </summary>
    private bool TitleSpriteIsVisible { get; set; }

    //PRIVATE

    [SerializeField]
    private Camera MainCamera;
    [SerializeField]
    private Camera StartCameraPoint;

    [SerializeField]
    private UIText VersionText;

    [SerializeField]
    private MusicData TitleMusic;

    public override SceneType SceneType => SceneType.Title;


    protected override void Awake()
    {
        base.Awake();

        UISystem.CreateFader(new FaderData(FaderColour.Black, 1.0f, 0.0f, 0.75f, true));

        SoundPlayer.MusicController.PlayMusic(TitleMusic);

        TitleSpriteIsVisible = false;
        TitleSprite.Initiate(UISystem);
        TitleSprite.IsVisible = false;

        VersionText.Initiate(UISystem);
        VersionText.IsVisible = false;

        // Stays null for any release mode not listed below, which leaves the label without a
        // prefix.
        string releaseText = null;

        switch(Persistence.ReleaseMode)
        {
            case ReleaseModeType.Debug:
                releaseText = "Debug";
                break;
            case ReleaseModeType.DemoQuaroRix:
                releaseText = "Demo";
                break;
            case ReleaseModeType.Steam:
                releaseText = "Steam";
                break;
            case ReleaseModeType.SteamDebug:
                releaseText = "Steam Debug";
                break;
            case ReleaseModeType.SteamDemo:
                releaseText = "Steam Demo";
                break;
            case ReleaseModeType.IndieLand:
                releaseText = "IndieLand 2022";
                break;
            case ReleaseModeType.DevGAMM:
                releaseText = "DevGAMM";
                break;
            case ReleaseModeType.GOG:
                releaseText = "GOG";
                break;
            case ReleaseModeType.GOGDebug:
                releaseText = "GOG Debug";
                break;
            case ReleaseModeType.Beta:
                releaseText = "Beta";
                break;
        }

        // A listed mode gives its name, two spaces, then "v." and Application.version; otherwise
        // the label is only "v." and the version.
        if(releaseText != null)
            VersionText.TextMesh.text = releaseText + "  v." + Application.version;
        else
            VersionText.TextMesh.text = "v." + Application.version;

        StartCoroutine(RoutineGo());

        StartCoroutine(RoutineCameraFly());

        CurrentGameData.ResetValuesForTitle();

        // English is the fallback, and a language is set only when detection gives something else.
        // A Steam client that is not initialized, or an unlisted game format, therefore leaves the
        // language unchanged.
        LanguageType language = LanguageType.English;

        if (CurrentGameData.HasChosenLanguage == false && ReleaseModeData.CanChangeLanguage)
        {
            switch (ReleaseModeData.GameFormat)
            {
                case GameFormatType.Steam:

                    if (SteamManager.Initialized)
                    {
                        string steamLanguage = Steamworks.SteamApps.GetCurrentGameLanguage();
                        language = XMLReader.GetLanguageFromSteam(steamLanguage);
                    }

                    break;

                case GameFormatType.GOG:

                    language = Persistence.AchievementManager.GetLanguageTypeFromGoG;

                    break;
            }

            if (language != LanguageType.English)
                XMLReader.SetLanguage(language);
        }

        // Equipment found across all save slots is merged, and overall progress is written only
        // when that merge reports something new.
        if(GameSaver.PullOverallEquipmentFoundFromAllSaveSlots())
        {
            print("new equipment found in save slots");
            GameSaver.SaveGame(SaveType.OverallProgress);
        }
    }

    IEnumerator RoutineCameraFly()
    {
        // Captures the pose set up in the scene as the end of the flight, then snaps to the start
        // camera's pose so the flight begins there.
        Vector3 targetPos = MainCamera.transform.position;
        Quaternion targetRot = MainCamera.transform.rotation;
        float targetFieldOfView = MainCamera.fieldOfView;

        MainCamera.transform.position = StartCameraPoint.transform.position;
        MainCamera.transform.rotation = StartCameraPoint.transform.rotation;
        MainCamera.fieldOfView = StartCameraPoint.fieldOfView;

        float duration = 3.5f;
        float timer = 0.0f;

        while (timer < 1.0f)
        {
            // MoveTowards clamps timer at exactly 1, which ends the loop. At 60 fps each step adds
            // about 0.0048, so the flight takes about 210 frames. EaseOutSine slows the motion
            // near the end.
            timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);

            float easedValue = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

            MainCamera.transform.position = Vector3.Lerp(StartCameraPoint.transform.position, targetPos, easedValue);
            MainCamera.transform.rotation = Quaternion.Slerp(StartCameraPoint.transform.rotation, targetRot, easedValue);
            MainCamera.fieldOfView = Mathf.Lerp(StartCameraPoint.fieldOfView, targetFieldOfView, easedValue);

            yield return null;
        }
    }

    IEnumerator RoutineGo()
    {
        yield return new WaitForSeconds(.7f);
        EnableTitleSprite(true, .45f);
        VersionText.FadeIn(.45f);
        // The menu opens 1.05 seconds in, while the 0.45-second sprite and label fades are still
        // running.
        yield return new WaitForSeconds(.35f);

        UISystem.OpenMenu(MenuType.Title);
    }

    public void EnableTitleSprite(bool com, float fadeDuration = 0.22f)
    {
        // Fades only on a real change, so repeated calls with the same value do not restart a
        // fade.
        if(com != TitleSpriteIsVisible)
        {
            if (com)
                TitleSprite.FadeIn(fadeDuration);
            else
                TitleSprite.Fade(0.0f, fadeDuration);

            TitleSpriteIsVisible = com;
        }
    }
}
