using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The part of Stage.Awake and of the scene that the stage's menus read: the stage canvas, the
/// Persistence's managers, the camera, the player and HUD that RunnerStage.SpawnPlayer makes, the
/// scene's secret areas and checkpoints, the stage's game data, and the UI system made from the
/// host's prefab.
/// </summary>
public sealed partial class StageFixture {
    public UISystem AddUISystem() {
        RunnerStage.CamBase = Child(RunnerStage.gameObject, "Main Camera").AddComponent<CamBase>();
        RunnerStage.PlayerHUD = Child(RunnerStage.gameObject, "Player HUD").AddComponent<PlayerHUD>();
        RunnerStage.Player = Child(RunnerStage.gameObject, "Player").AddComponent<Player>();
        // A timed text box reads the player's control.
        RunnerStage.Player.PlayerControl = RunnerStage.Player.gameObject.AddComponent<PlayerControl>();
        RunnerStage.SecretAreaArray = new AreaTriggerBase[0];
        RunnerStage.LandingPadTokenArray = new LandingPadToken[0];
        RunnerStage.PausingIsAllowed = true;
        AwakeStage();
        return RunnerStage.UISystem;
    }

    /// <summary>
    /// What Stage.Awake sets, and RunnerStage.Awake first: the stage canvas, the Persistence's
    /// managers joined, the UI system, and the game data's start of the stage.
    /// </summary>
    private void AwakeStage() {
        RunnerStage.StageCanvas = Object.Instantiate(RunnerStage.ReferenceHolder.StageCanvasObj).GetComponent<Canvas>();
        JoinPersistence();
        RunnerStage.UISystem = Object.Instantiate(RunnerStage.ReferenceHolder.UISystemObj).GetComponent<UISystem>();
        RunnerStage.UISystem.Initiate(RunnerStage);
        SetProperty(RunnerStage, "StageTimerList", new List<StageTimer>());
        CurrentGameData.NewStage(RunnerStage);
    }

    /// <summary>
    /// What Stage.Awake sets: the Persistence's saver (and its icon), achievements, weapon
    /// previews, sound player and input (and its key names) work for this stage.
    /// </summary>
    public void JoinPersistence() {
        Persistence persistence = RunnerStage.Persistence;
        persistence.GameSaver.NewStage(RunnerStage);
        persistence.AchievementManager.NewStage(RunnerStage);
        persistence.RenderTextureManager.NewStage(RunnerStage);
        RunnerStage.SoundPlayer = persistence.SoundPlayer;
        RunnerStage.SoundPlayer.NewStage(RunnerStage);
        RunnerStage.InputManager = persistence.InputManager;
        RunnerStage.InputManager.NewStage(RunnerStage);
    }
}
