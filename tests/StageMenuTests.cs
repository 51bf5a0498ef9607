/*
 * Drives a started runner stage through its pause menu and its stage-complete screen with typed
 * input lines. After each step it checks the open menu, the time scale, the distance along the
 * route and the active scene. Each test gets its own StageFixture, which Dispose releases. The
 * scenes that the menus load are registered beforehand as empty scenes, so that the load can
 * finish and set the active build index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The stage's pause and stage-complete menus, on a stage that starts as its scene starts it.
/// </summary>
[Collection("StandInEngine")]
public class StageMenuTests : IDisposable {
    private readonly StageFixture Stage = new StageFixture();

    public void Dispose() {
        Stage.Dispose();
    }

    [Fact]
    public void PauseStopsTimeAndOpensTheMenuResumeGoesOnAndQuitYesLoadsTheTitle() {
        RunnerStage stage = Stage.StartStage<RunnerStage>(StageType.Ruins);
        StandInEngine.RegisterScene(Constants.Scenes.Title, "Title", () => { });
        Program.Run(1f);

        Assert.True(Program.Enter("Pause"));
        Assert.Equal("Pause", Program.OpenMenu());
        Assert.Equal(0f, Time.timeScale);
        // With Time.timeScale at 0, a further second of running must leave this distance exactly
        // unchanged.
        float distance = stage.DistanceAlongRoute;
        Program.Run(1f);
        Assert.Equal(distance, stage.DistanceAlongRoute);

        // Resume is the highlighted option when the menu opens, so Confirm alone resumes the
        // stage.
        Assert.True(Program.Enter("Confirm"));
        Assert.Null(Program.OpenMenu());
        Assert.Equal(1f, Time.timeScale);
        Program.Run(1f);
        Assert.True(stage.DistanceAlongRoute > distance);

        // Quit is the fifth option: Resume, Last Checkpoint, Restart Stage, Options, Quit.
        Assert.True(Program.Enter("Pause"));
        // Confirming Quit opens a confirmation menu instead of leaving the stage at once.
        foreach (string line in new[] { "MoveVertical -1", "MoveVertical -1", "MoveVertical -1", "MoveVertical -1", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }
        Assert.Equal("AreYouSure", Program.OpenMenu());
        Assert.True(Program.Enter("Confirm"));
        // The scene change needs time to run before the active scene reports the title's build
        // index.
        Program.Run(1f);
        Assert.Equal(Constants.Scenes.Title, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void TheStageCompleteScreenShowsTheStagesStatsAndContinueLoadsTheNextStage() {
        RunnerStage stage = Stage.StartStage<RunnerStage>(StageType.Ruins);
        StandInEngine.RegisterScene(Constants.Scenes.GetStageSceneNumber(StageType.Plains), "Plains", () => { });
        // The stats are set before the stage finishes, so the completion screen reads these
        // values.
        Stage.CurrentGameData.KillCount = 37;
        Stage.CurrentGameData.OverallBloodMetal = 42000;

        stage.FinishStage();
        Program.Run(3f);
        Assert.Equal("StageComplete", Program.OpenMenu());
        List<string> texts = Program.VisibleTexts();
        Assert.Contains("2 - Ruins", texts);
        Assert.Equal("37", texts[texts.IndexOf("Kills") + 1]);
        // Each stat's value is the text right after its label. Blood Metal is shown as 42000 / 100
        // = 420.
        Assert.Equal("420", texts[texts.IndexOf("Blood Metal") + 1]);

        Assert.True(Program.Enter("Confirm"));
        Program.Run(2f);
        // Continue from Ruins loads the Plains stage scene, which was registered above.
        Assert.Equal(Constants.Scenes.GetStageSceneNumber(StageType.Plains), SceneManager.GetActiveScene().buildIndex);
    }
}
