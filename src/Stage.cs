/*
 * Base behaviour for a stage scene that wires the scene to a persistent Persistence object and
 * owns scene changes and global time control. Awake resets global time, physics and audio state,
 * finds or creates Persistence, and hands this stage to each persistent manager through NewStage
 * before building the UI. Update watches for screen resizes and sets the static CanUpdate flag.
 * Every scene change goes through JumpToScene: a black fade runs, then FadeOutFinished loads the
 * scene after a short real-time wait. Time-scale changes and freeze-frames share
 * RecordedTimeScale, whose setter also updates sound pitch.
 */
using UnityEngine;
using System.Collections;

// a class that all stage scripts inherit from
// holds and provides access to common scripts and assets for stage levels

public class Stage : MonoBehaviour {

    // statics -----------------------------------------------------------------

    public static bool CanUpdate;

    /// <summary>
    /// These are static, so they keep their values across scene loads; Awake does not reset them.
    /// </summary>
    public static bool IsDebug = false;
    public static bool HasExtraDebugFeatures = false;
    public static bool InvulnerabilityOn = false;
    public static bool UnlimitedEnergyOn = false;
    public static bool UnlimitedBoostOn = false;
    public static bool CanSpawnEnemies = true;
    public static bool UseEditorFog = false;
    public static bool FindAllRoutesOnStartUp = true;
    public static bool CanDestroyCheckpoints = false;
    public static bool HUDOn = true;
    public static bool ManualTurnOn = false;

    public StageType StageType;

    public AspectManager[] AspectManagerArray;

    [HideInInspector]
    public MoodManager MoodManager;

    public static bool IsPaused;

    private Persistence _Persistence = null;

    /// <summary>
    /// Raised by RoutineRescale at the end of the frame in which Update sees a new screen size.
    /// </summary>
    public event Function RescaleCamera;

    public virtual SceneType SceneType {
        get { return SceneType.Stage; }
    }

    public ReleaseModeData ReleaseModeData { get { return Persistence.ReleaseModeData; } }

    public bool IsZeroGravityStage { get; set; }

    public CamBase CamBase { get; set; }

    /// <summary>
    /// Lazily resolves Persistence: the cached component first, then an existing object named
    /// "Persistence", and otherwise a new prefab instance. Every property that forwards to
    /// Persistence therefore creates it on first use.
    /// </summary>
    public Persistence Persistence {

        get {

            if (_Persistence != null) {
                return _Persistence;
            }

            GameObject persistenceObj = GameObject.Find("Persistence");

            if (persistenceObj != null) {
                _Persistence = persistenceObj.GetComponent<Persistence>();
                return _Persistence;
            }

            persistenceObj = GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Persistence"), null);

            _Persistence = persistenceObj.GetComponent<Persistence>();

            return _Persistence;
        }
    }

    public XMLReader XMLReader { get { return Persistence.XMLReader; } }

    public AchievementManager AchievementManager { get { return Persistence.AchievementManager; } }

    public PlayerHUD PlayerHUD{ get; set;}

    public PlayerHUDTherion PlayerHUDTherion{ get; set;}

    public Canvas StageCanvas { get; set; }

    public UISystem UISystem;

    public ReferenceHolder ReferenceHolder { get { return Persistence.ReferenceHolder; } }

    public GoreManager GoreManager { get { return Persistence.GoreManager; } }

    public GameSaver GameSaver { get { return Persistence.GameSaver; } }

    public SoundPlayer SoundPlayer{ get; set;}

    public PlayerInputManager InputManager { get; set; }

    public AxisDictionary AxisDictionary{ get { return Persistence.AxisDictionary; } }

    public YieldInstruction YieldFixedUpdate { get; set; }
    public YieldInstruction YieldLateUpdate { get; set; }

    public CurrentGameData CurrentGameData { get { return Persistence.CurrentGameData; } }

    public Vector3 StandardScale { get; set; }

    public bool IsCountingTime { get; set; }

    private const string ROUTINE_FREEZE_FRAME = "RoutineFreezeFrame";
    private const string ROUTINE_CHANGE_TIMESCALE = "RoutineChangeTimeScale";

    [HideInInspector]
    public TherionBattleManager TherionBattleManager;

    /// <summary>
    /// The setter forwards to SoundPlayer only when the value changes, so SoundPlayer must already
    /// be assigned by the first change.
    /// </summary>
    protected float RecordedTimeScale {
        get { return _RecordedTimeScale; }
        set {

            if (value != _RecordedTimeScale) {
                 _RecordedTimeScale = value;
                SoundPlayer.UpdateTimeScalePitch(value);
            }
        }
    }
    private float _RecordedTimeScale;

    /// <summary>
    /// True while a freeze-frame runs; RoutineChangeTimeScale pauses its progress until it clears.
    /// </summary>
    private bool IsFreezeFramed { get; set; }

    /// <summary>
    /// Last seen screen size. Both start at zero, so the first Update always starts a rescale.
    /// </summary>
    private int ScreenSizeX { get; set;}
    private int ScreenSizeY { get; set; }

    public Vector2 CanvasScale { get; set; }

    public Vector3 CameraVelocity { get; set; }

    public GameObject PTFXHolder { get; set; }

    public virtual Vector3 MainRouteForward { get; set; }

    protected virtual void Awake() {

        IsPaused = false;
        // Time.timeScale is global and survives scene loads, so a freeze or slow motion left by
        // the previous scene would otherwise carry over.
        TimeScale = 1.0f;

        Time.fixedDeltaTime = Constants.FixedDeltaTimeBase;
        // The backing field is written directly because the setter would call SoundPlayer, which
        // is not assigned until later in Awake.
        _RecordedTimeScale = 1.0f;
        StandardScale = new Vector3(1, 1, 1);

        // Aspect managers are initiated before Persistence.Initiate runs.
        if (AspectManagerArray != null) {
            foreach (AspectManager aspectManager in AspectManagerArray) {
                aspectManager.Initiate(this);
            }
        }

        Persistence.Initiate();

        PTFXHolder = new GameObject("PTFX");

        Physics.gravity = new Vector3(0, -15.0f, 0);

        // CamBase stays null when there is no main camera; the shake methods need it to be set.
        Camera camera = Camera.main;
        if (camera != null) {
            CamBase = camera.gameObject.GetComponent<CamBase>();
        }

        // Created once and reused. RoutineRescale waits on YieldLateUpdate.
        YieldFixedUpdate = new WaitForFixedUpdate();
        YieldLateUpdate = new WaitForEndOfFrame();

        StageCanvas = Instantiate(ReferenceHolder.StageCanvasObj).GetComponent<Canvas>();

        // Each persistent manager is given this stage through NewStage, since those managers
        // outlive the scene.
        GameSaver.NewStage(this);

        AchievementManager.NewStage(this);

        Persistence.RenderTextureManager.NewStage(this);

        SoundPlayer = Persistence.SoundPlayer;
        SoundPlayer.NewStage(this);

        // AudioListener.pause is global, so it is cleared here so that a pause left by the
        // previous scene does not carry over.
        AudioListener.pause = false;

        InputManager = Persistence.InputManager;
        InputManager.NewStage(this);

        SetupUISystem();
    }

    /// <summary>
    /// Uses a UISystem assigned in the Inspector if there is one, otherwise instantiates one;
    /// Initiate runs in both cases.
    /// </summary>
    protected virtual void SetupUISystem() {

        if (UISystem == null) {
            UISystem = Instantiate(ReferenceHolder.UISystemObj, Vector3.zero, Quaternion.identity).GetComponent<UISystem>();
        }

        UISystem.Initiate(this);
    }

    protected virtual void Update() {

        if (Screen.width != ScreenSizeX || Screen.height != ScreenSizeY) {

            StartCoroutine(RoutineRescale());

            ScreenSizeX = Screen.width;
            ScreenSizeY = Screen.height;

            Persistence.UpdateMousePointerVisibility();
        }

        // CanUpdate is true only when unpaused and timeScale is above 0. A freeze-frame with time
        // scale 0 turns it false until the freeze ends.
        if (IsPaused == false && Time.timeScale > 0) {
            CanUpdate = true;
            return;
        }

        CanUpdate = false;
    }

    private IEnumerator RoutineRescale() {

        yield return YieldLateUpdate;

        if (RescaleCamera != null) {
            RescaleCamera();
        }
    }

    /// <summary>
    /// On a CanvasScaler, matchWidthOrHeight 0 matches width and 1 matches height, so isWide makes
    /// both canvases scale by height. The Unity bool checks skip any canvas that is missing.
    /// </summary>
    public void SetCanvasRatio(bool isWide, Vector2 canvasSize) {

        CanvasScale = canvasSize;

        float wideIfIsWide = 0;

        if (isWide == true) {
            wideIfIsWide = 1;
        }

        if (UISystem) {
            UISystem.Canvas.GetComponent<UnityEngine.UI.CanvasScaler>().matchWidthOrHeight = wideIfIsWide;
        }

        if (StageCanvas) {
            StageCanvas.GetComponent<UnityEngine.UI.CanvasScaler>().matchWidthOrHeight = wideIfIsWide;
        }
    }

    /// <summary>
    /// Maps the current stage to the scene that follows it; for example, Ruins goes to 7. Tutorial
    /// resets game data and goes to the first stage. ThroneRoom goes to 14 with a very slow fade
    /// and keeps the music playing. Any other stage type goes to scene 1.
    /// </summary>
    public void GoToNextScene() {

        int sceneNumber = 1;
        InvulnerabilityOn = false;
        bool hasCompletedIfStage = false;
        FadeSpeedType fadeSpeed = FadeSpeedType.Slow;
        bool fadeOutSounds = true;
        bool fadeOutMusic = true;

        switch (StageType) {
                
            case StageType.Tutorial:

                InvulnerabilityOn = false;
                CurrentGameData.ResetValuesForNewGame();
                hasCompletedIfStage = true;
                sceneNumber = GetFirstStage();
                break;

            case StageType.Space:

                hasCompletedIfStage = true;
                sceneNumber = 6;
                break;

            case StageType.Ruins:

                hasCompletedIfStage = true;
                sceneNumber = 7;
                break;

            case StageType.Plains:

                hasCompletedIfStage = true;
                sceneNumber = 8;
                break;

            case StageType.Ocean:

                hasCompletedIfStage = true;
                sceneNumber = 9;
                break;

            case StageType.OuterCity:

                hasCompletedIfStage = true;
                sceneNumber = 10;
                break;

            case StageType.Wall:

                hasCompletedIfStage = true;
                sceneNumber = 11;
                break;

            case StageType.Fortress:

                hasCompletedIfStage = true;
                sceneNumber = 12;
                break;

            case StageType.Cathedral:

                hasCompletedIfStage = true;
                sceneNumber = 13;
                break;

            case StageType.ThroneRoom:

                sceneNumber = 14;
                fadeSpeed = FadeSpeedType.VerySlow;
                fadeOutMusic = false;
                break;
        }

        // In a limited release, finishing the last allowed stage goes to scene 1 instead of the
        // next stage. For example, with StageLimitMax 3, that is the stage whose GetStageNumber is
        // 3. In demo mode it goes to scene 2 with DemoComplete.
        if (hasCompletedIfStage && ReleaseModeData.StageLimitMax > 0) {

            if (Constants.Scenes.GetStageNumber(StageType) == ReleaseModeData.StageLimitMax) {
                hasCompletedIfStage = false;
                sceneNumber = 1;

                if (ReleaseModeData.IsDemo) {

                    CurrentGameData.MissionCompleteType = MissionCompleteSceneType.DemoComplete;
                    sceneNumber = 2;
                }
            }
        }

        // Applies only when SceneType is Stage; subclasses that override SceneType skip this, and
        // stages need PlayerHUD set.
        if (SceneType == SceneType.Stage) {
            CurrentGameData.StageStartType = StageStartType.EnteringNewStage;
            PlayerHUD.HideHUD();
        }

        JumpToScene(sceneNumber, fadeSpeed, fadeOutSounds, fadeOutMusic);
    }

    public void StartNewGame(int slot, DifficultyType difficulty, FadeSpeedType fadeSpeedType) {

        CurrentGameData.SaveSlot = slot;
        CurrentGameData.DifficultyLevel = difficulty;
        CurrentGameData.StageStartType = StageStartType.EnteringNewStage;
        CurrentGameData.ResetValuesForNewGame();

        int sceneNumber = GetFirstStage();
        JumpToScene(sceneNumber, fadeSpeedType, true, true);
    }

    /// <summary>
    /// Loads the slot's save, then raises difficulty by one step; Hard stays Hard but turns on
    /// one-hit mode. Music keeps playing into the Intro scene.
    /// </summary>
    public void SetupForNewGamePlus(int slot, bool increaseDifficulty) {

        CurrentGameData.SaveSlot = slot;
        CurrentGameData.StageStartType = StageStartType.EnteringNewStage;

        GameSaver.LoadGame(SaveType.Game);

        if (increaseDifficulty) {

            switch (CurrentGameData.DifficultyLevel) {

                case DifficultyType.Easy:
                    CurrentGameData.DifficultyLevel = DifficultyType.Normal;
                    break;

                case DifficultyType.Normal:
                    CurrentGameData.DifficultyLevel = DifficultyType.Hard;
                    break;

                case DifficultyType.Hard:
                    CurrentGameData.DifficultyLevel = DifficultyType.Hard;
                    CurrentGameData.IsOneHitMode = true;
                    break;
            }
        }

        CurrentGameData.ResetValuesForNewGamePlus();
        // This count is what unlocks the new-game-plus achievement in RunGameCompletionEvent.
        CurrentGameData.NewGameCurrent++;

        JumpToScene(Constants.Scenes.Intro, FadeSpeedType.Normal, true, false);
    }

    public void StartNewGamePlus(FadeSpeedType fadeSpeedType) {

        int sceneNumber = GetFirstStage();

        JumpToScene(sceneNumber, fadeSpeedType, true, true);
    }

    /// <summary>
    /// The default is FirstStageOffset. Stage2Only forces Ruins and CanChooseFromLimitedSelection
    /// uses InitialDemoLevel, and both grant that stage's weapons. Every other mode returns the
    /// offset without adding weapons.
    /// </summary>
    private int GetFirstStage() {

        int sceneNumber = Constants.Scenes.FirstStageOffset;
        LimitedStageType limitedStageMode = ReleaseModeData.LimitedStageMode;

        if (limitedStageMode == LimitedStageType.Stage2Only) {
         
            sceneNumber = Constants.Scenes.GetStageSceneNumber(StageType.Ruins);
            CurrentGameData.AddWeaponsForStage(StageType.Ruins);
            return sceneNumber;
        }

        if (limitedStageMode == LimitedStageType.CanChooseFromLimitedSelection) {

            sceneNumber = Constants.Scenes.GetStageSceneNumber(CurrentGameData.InitialDemoLevel);
            CurrentGameData.AddWeaponsForStage(CurrentGameData.InitialDemoLevel);
        }

        return sceneNumber;
    }

    public void StartNewGameFromTutorial(int slot, DifficultyType difficulty) {

        CurrentGameData.SaveSlot = slot;
        CurrentGameData.DifficultyLevel = difficulty;
        CurrentGameData.ResetValuesForNewGame();

        JumpToScene(Constants.Scenes.Tutorial, FadeSpeedType.Normal, true, false);
    }

    public void ContinueGame(int slot) {

        CurrentGameData.SaveSlot = slot;
        CurrentGameData.StageStartType = StageStartType.RestartFromCheckpoint;
        GameSaver.LoadGame(SaveType.Game);
        StageType stageType = CurrentGameData.StageType;

        // A save with no stage type falls back to Space, so continuing always loads some stage.
        if (stageType == StageType.None) {
            stageType = StageType.Space;
            print("failed to find stage type in data");
        }

        JumpToScene(Constants.Scenes.GetStageSceneNumber(stageType), FadeSpeedType.Normal);
    }

    /// <summary>
    /// Marks the menu busy and starts a black fade from 0 to 1, with FadeOutFinished as the
    /// callback carrying the target index.
    /// </summary>
    public void JumpToScene(int sceneIndex, FadeSpeedType fadeSpeed = FadeSpeedType.Normal, bool fadeOutSounds = true, bool fadeOutMusic = true) {
        
        float fadeDuration = GetFadeDurationFromType(fadeSpeed);

        UISystem.MenuBusy = true;

        UISystem.CreateFader(new FaderData(FaderColour.Black, 0, 1, fadeDuration, CanUpdate, null, FadeOutFinished, sceneIndex));

        // Sounds fade 0.1 seconds faster than the picture, with a 0.1 floor. Normal gives 0.55 -
        // 0.1 = 0.45, and Fast gives 0.2.
        float soundFadeDuration = Mathf.Clamp((fadeDuration - 0.1f), 0.1f, Mathf.Infinity);

        if (fadeOutSounds) {
            FadeOutSounds(soundFadeDuration);
        }

        if (fadeOutMusic) {
            SoundPlayer.MusicController.FadeOutMusic(soundFadeDuration);
        }
    }

    private void FadeOutSounds(float soundFadeDuration) {
        SoundPlayer.FadeOutAllLoopingSounds(soundFadeDuration);
    }

    public void FadeOutFinished(int sceneIndex) {

        StartCoroutine(RoutineJumpToSceneDelay(sceneIndex));
    }

    private IEnumerator RoutineJumpToSceneDelay(int sceneIndex) {

        // The real-time wait still passes when timeScale is 0. A negative index quits the
        // application instead of loading a scene.
        yield return new WaitForSecondsRealtime(0.06f);

        if (sceneIndex >= 0) {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneIndex);
        }

        else {
            Application.Quit();
        }
    }

    private float GetFadeDurationFromType(FadeSpeedType fadeSpeed) {

        switch (fadeSpeed) {

            case FadeSpeedType.Fast:
                return 0.3f;

            case FadeSpeedType.Slow:
                return 0.85f;

            case FadeSpeedType.VerySlow:
                return 2.25f;

            case FadeSpeedType.SuperSlow:
                return 3.15f;
        }

        // Normal and any unlisted speed use 0.55 seconds.
        return 0.55f;
    }

    public void ShakeCamera(float magnitude, float duration, string shakeId = null) {

        CamBase.Shaker.Shake(magnitude, duration, shakeId);
    }

    public void ShakeCamera(ShakeInstruction shakeInstruction) {

        ShakeCamera(shakeInstruction.Magnitude, shakeInstruction.Duration, shakeInstruction.ShakeID);
    }

    public void ShakeCamera(ShakeInstruction shakeInstruction, Vector3 origin) {

        if (shakeInstruction.UseCameraDistance) {
            ShakeCamera(shakeInstruction.Magnitude, shakeInstruction.Duration, origin, shakeInstruction.ShakeID);
        }

        else {
            ShakeCamera(shakeInstruction.Magnitude, shakeInstruction.Duration, shakeInstruction.ShakeID);
        }
    }

    /// <summary>
    /// Scales the shake by the same distance factor used for sound volume. When that factor is 0 or
    /// less, no shake starts.
    /// </summary>
    public void ShakeCamera(float magnitude, float duration, Vector3 origin, string shakeId = null) {

        float volumeMultiplier = SoundPlayer.GetVolumeDistanceMultiplier(origin);

        if (volumeMultiplier > 0) {
            CamBase.Shaker.Shake((magnitude * volumeMultiplier), duration, shakeId);
        }
    }

    public void StopCameraShake(string shakeId = null) {

        CamBase.Shaker.StopShake(shakeId);
    }

    /// <summary>
    /// The loop object is parented at the parent's origin and named after the sound, or "?" when
    /// soundData is null. The parent must not be null.
    /// </summary>
    public SoundLooper CreateSoundLooper(SoundData soundData, Transform parent, bool useDistanceVolume = false, bool useReverb = true, bool isUI = false) {

        string objectName = "?";

        if (soundData != null) {
            objectName = soundData.gameObject.name;
        }

        var soundLooper = Instantiate(ReferenceHolder.SoundLooperObj, parent.transform).GetComponent<SoundLooper>();
        soundLooper.transform.localPosition = Vector3.zero;
        soundLooper.gameObject.name = "Sound Loop: " + objectName;
        soundLooper.Initiate(soundData, SoundPlayer, useDistanceVolume, useReverb, isUI);

        return soundLooper;
    }

    public void CreateFlashFade(FaderColour colour, float startAlpha, float duration) {

        // The fader runs from startAlpha down to 0, giving a flash that fades out.
        UISystem.CreateFader(new FaderData(colour, startAlpha, 0, duration));
    }

    public void ApplyHitStop(HitStopData hitStopData) {

        // A positive delay takes the delayed path, while zero or a negative delay freezes at once.
        if (hitStopData.Delay > 0f) {
            FreezeFrameDelayed(hitStopData.Duration, hitStopData.Delay, hitStopData.TimeScale);
            return;
        }

        FreezeFrame(hitStopData.Duration, hitStopData.TimeScale);
    }

    /// <summary>
    /// With a positive duration, the change is a lerp coroutine that restarts from the current
    /// recorded scale. The string overloads are paired, because StopCoroutine by name stops only
    /// coroutines that were started by name.
    /// </summary>
    public void SetTimeScale(float newTimeScale, float duration = 0) {

        if (duration > 0) {

            StopCoroutine(ROUTINE_CHANGE_TIMESCALE);
            StartCoroutine(ROUTINE_CHANGE_TIMESCALE, new TimeScaleChangeData(newTimeScale, duration));
            return;
        }

        RecordedTimeScale = newTimeScale;
        TimeScale = newTimeScale;
        // fixedDeltaTime scales with timeScale, so the number of physics steps per real second
        // stays the same. For example, a scale of 0.5 halves the base step.
        Time.fixedDeltaTime = Constants.FixedDeltaTimeBase * newTimeScale;
    }

    protected float TimeScale {
        get { return Time.timeScale;}
        set { Time.timeScale = value; }
    }

    private struct TimeScaleChangeData {

        public float TimeScale;
        public float ChangeDuration;

        public TimeScaleChangeData(float timeScale, float changeDuration) {

            TimeScale = timeScale;
            ChangeDuration = changeDuration;
        }
    }

    /// <summary>
    /// Lerps from the recorded scale to the target over ChangeDuration unscaled seconds, so slowing
    /// time does not slow the transition itself. For example, going from 1 to 0.5 over 2 seconds
    /// gives a timer of 0.5 and a scale of 0.75 after one second. Progress stops while paused or
    /// freeze-framed.
    /// </summary>
    private IEnumerator RoutineChangeTimeScale(TimeScaleChangeData timeData) {

        float timer = 0;
        float oldTimeScale = RecordedTimeScale;

        while (timer < 1) {

            if (IsPaused == false && IsFreezeFramed == false) {

                timer = Mathf.MoveTowards(timer, 1, Time.unscaledDeltaTime / timeData.ChangeDuration);
                float newScale = Mathf.Lerp(oldTimeScale, timeData.TimeScale, timer);
                TimeScale = newScale;
                RecordedTimeScale = newScale;
                Time.fixedDeltaTime = Constants.FixedDeltaTimeBase * newScale;
            }

            yield return null;
        }
    }

    public void FreezeFrameDelayed(float duration, float delayTime, float timeScale) {

        StartCoroutine(RoutineFreezeFrameDelay(duration, delayTime, timeScale));
    }

    /// <summary>
    /// The delay counts scaled deltaTime and only while unpaused with a positive scale, so slow
    /// motion stretches it.
    /// </summary>
    private IEnumerator RoutineFreezeFrameDelay(float duration, float delayTime, float timeScale) {

        float counter = 0;
        bool freezeDelayActive = true;

        while (freezeDelayActive) {

            if (IsPaused == false && TimeScale > 0) {

                counter += Time.deltaTime;

                if (counter >= delayTime) {

                    freezeDelayActive = false;
                    FreezeFrame(duration, timeScale);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// The scale to restore is recorded only when no freeze is already running, so chained freezes
    /// restore the pre-freeze scale rather than a freeze scale. While paused, the scale to restore
    /// becomes 1. fixedDeltaTime is left unchanged during the freeze.
    /// </summary>
    public void FreezeFrame(float duration, float timeScale) {

        if (IsFreezeFramed == false) {
            RecordedTimeScale = Time.timeScale;
        }

        if (IsPaused == true) {
            RecordedTimeScale = 1;
        }

        IsFreezeFramed = true;

        TimeScale = timeScale;

        // Restarting by name resets the duration count, so a new freeze extends rather than
        // stacks.
        StopCoroutine(ROUTINE_FREEZE_FRAME);
        StartCoroutine(ROUTINE_FREEZE_FRAME, duration);
    }

    /// <summary>
    /// Counts unscaled seconds while unpaused. At the end it clears the flag first and restores the
    /// recorded scale through SetTimeScale's instant path, which also resets fixedDeltaTime.
    /// </summary>
    private IEnumerator RoutineFreezeFrame(float duration) {

        float frameCount = 0;

        while (IsFreezeFramed) {

            if (IsPaused == false) {

                frameCount += Time.unscaledDeltaTime;

                if (frameCount >= duration) {

                    IsFreezeFramed = false;
                    SetTimeScale(RecordedTimeScale, 0);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// UnlockProgress goes from 0 to 1, and a Hard finish raises it to at least 5. For example, a
    /// first Hard clear goes 0 to 1 to 5. Overall progress is saved only when it changed, before
    /// the completion stats save.
    /// </summary>
    public void RunGameCompletionEvent() {

        bool request = false;

        if (CurrentGameData.UnlockProgress == 0) {

            CurrentGameData.UnlockProgress = 1;
            request = true;
        }
        
        if (CurrentGameData.DifficultyLevel == DifficultyType.Hard && CurrentGameData.UnlockProgress < 5) {

            CurrentGameData.UnlockProgress = 5;
            request = true;
        }

        if (request) {

            CurrentGameData.UpdateUnlockProgress();
            GameSaver.SaveGame(SaveType.OverallProgress);
        }
        
        IsCountingTime = false;
        CurrentGameData.StageType = StageType.Finished;
        GameSaver.SaveGame(SaveType.CompletionStats);

        AchievementManager.UnlockAchievement(AchievementType.DEFEATED_VROLL);

        if (CurrentGameData.DifficultyLevel == DifficultyType.Hard) {

            AchievementManager.UnlockAchievement(AchievementType.DEFEATED_VROLL_HARD);

            if (CurrentGameData.IsOneHitMode) {
                AchievementManager.UnlockAchievement(AchievementType.DEFEATED_VROLL_TRUE_METAL);
            }
        }

        // The time and death-count achievements need a difficulty other than Easy.
        if (CurrentGameData.DifficultyLevel != DifficultyType.Easy) {

            if (CurrentGameData.TimeSeconds < Constants.Achievements.FastCompletionTimeSeconds) {
                AchievementManager.UnlockAchievement(AchievementType.FAST_COMPLETION);
            }

            if (CurrentGameData.DeathCount <= Constants.Achievements.LowDeathCompletionLimit) {
                AchievementManager.UnlockAchievement(AchievementType.LOW_DEATH_COMPLETION);
            }
        }

        // NewGameCurrent rises in SetupForNewGamePlus, so any completion after it unlocks this
        // achievement.
        if (CurrentGameData.NewGameCurrent > 0) {
            AchievementManager.UnlockAchievement(AchievementType.FINISH_NEW_GAME_PLUS);
        }
    }
}
