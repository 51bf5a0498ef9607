using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The part of Stage.Awake and of the scene that the stage's menus read: the stage canvas, the
/// Persistence's sound player and input, the camera, the player and HUD that
/// RunnerStage.SpawnPlayer makes, the scene's secret areas and checkpoints, the stage's game data,
/// and the UI system made from the host's prefab.
/// </summary>
public sealed partial class StageFixture {
    public UISystem AddUISystem() {
        Persistence persistence = RunnerStage.Persistence;
        RunnerStage.StageCanvas = Object.Instantiate(persistence.ReferenceHolder.StageCanvasObj).GetComponent<Canvas>();
        persistence.GameSaver.NewStage(RunnerStage);
        persistence.AchievementManager.NewStage(RunnerStage);
        RunnerStage.SoundPlayer = persistence.SoundPlayer;
        RunnerStage.SoundPlayer.NewStage(RunnerStage);
        RunnerStage.InputManager = persistence.InputManager;
        RunnerStage.InputManager.NewStage(RunnerStage);
        RunnerStage.CamBase = Child(RunnerStage.gameObject, "Main Camera").AddComponent<CamBase>();
        RunnerStage.PlayerHUD = Child(RunnerStage.gameObject, "Player HUD").AddComponent<PlayerHUD>();
        RunnerStage.Player = Child(RunnerStage.gameObject, "Player").AddComponent<Player>();
        // A timed text box reads the player's control.
        RunnerStage.Player.PlayerControl = RunnerStage.Player.gameObject.AddComponent<PlayerControl>();
        RunnerStage.SecretAreaArray = new AreaTriggerBase[0];
        RunnerStage.LandingPadTokenArray = new LandingPadToken[0];
        RunnerStage.PausingIsAllowed = true;
        typeof(RunnerStage).GetProperty("StageTimerList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(RunnerStage, new List<StageTimer>());
        CurrentGameData.NewStage(RunnerStage);
        RunnerStage.UISystem = Object.Instantiate(persistence.ReferenceHolder.UISystemObj).GetComponent<UISystem>();
        RunnerStage.UISystem.Initiate(RunnerStage);
        return RunnerStage.UISystem;
    }
}
