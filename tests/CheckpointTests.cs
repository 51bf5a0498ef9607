using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Checkpoints, death and respawn: a pad passed is activated and saved, landing on it opens the
/// landing-pad menu, and a defeat reloads the stage at the checkpoint.
/// </summary>
[Collection("StandInEngine")]
public class CheckpointTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void APadPassedIsActivatedAndSaved() {
        Player player = S.SpawnPlayer();
        // The pad lies just under the player, who starts the level at x -3.5.
        LandingPadToken token = S.LandingPadToken(2, new Vector3(-3.5f, -2f, 0f));
        S.EnterRoute(token);
        player.HP = 1;

        Program.Run(0.2f);

        Assert.Equal(LandingPadState.Active, token.LandingPad.LPState);
        Assert.Equal(player.HPMax, player.HP);
        Assert.Equal(2, S.CurrentGameData.CheckpointCurrent);
        Assert.True(S.RunnerStage.GameSaver.CheckGameData(S.CurrentGameData.SaveSlot, out GameData saved));
        Assert.Equal(2, saved.CheckpointCurrent);
    }

    [Fact]
    public void LandingOnAnActivatedPadOpensTheLandingPadMenuWhoseLaunchTakesOff() {
        S.SpawnPlayer();
        LandingPadToken token = S.LandingPadToken(2, new Vector3(-3.5f, -2f, 0f));
        S.EnterRoute(token);
        Program.Run(0.2f);

        Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
        input.SetButton(Constants.Input.ActionId.Checkpoint, true);
        Program.Run(0.02f);
        input.SetButton(Constants.Input.ActionId.Checkpoint, false);
        Program.Run(3f);

        Assert.Equal("LandingPad", Program.OpenMenu());
        Assert.Equal("Launch", Program.VisibleTexts()[^1]);

        // Launch, held until its ring fills, takes the player off the pad.
        input.SetButton(Constants.Input.ActionId.Confirm, true);
        Program.Run(3f);
        input.SetButton(Constants.Input.ActionId.Confirm, false);
        Program.Run(3f);
        Assert.Null(Program.OpenMenu());
        Assert.Equal(AutoMovmentMode.Off, S.RunnerStage.PlayerControl.AutoMovementMode);
    }

    [Fact]
    public void ADefeatReloadsTheStagesSceneToRestartAtTheCheckpoint() {
        int scene = Constants.Scenes.GetStageSceneNumber(StageType.Ruins);
        int builds = 0;
        RunnerStage stage = null;
        LandingPadToken token = null;
        StageStartType? reloadedWith = null;
        // The stage's scene, built again by the reload.
        StandInEngine.RegisterScene(scene, "Ruins", () => {
            if (++builds == 2) {
                // The start type that the first Awake left for any reload.
                reloadedWith = S.CurrentGameData.StageStartType;
            }
            stage = S.StartStage<RunnerStage>(StageType.Ruins);
            // Under the player's start, at x -3.5.
            token = S.StageLandingPadToken(2, new Vector3(-3.5f, -2f, 0f));
            S.PlayerDeathParts();
        });
        SceneManager.LoadScene(scene);
        Program.Run(Program.FrameTime);
        S.AddBloom();
        Program.Run(0.2f);
        Assert.Equal(LandingPadState.Active, token.LandingPad.LPState);

        Player player = stage.Player;
        player.HP = 1;
        StageFixture.Hit(player, 1);
        Program.Run(3f);

        Assert.Equal(2, builds);
        Assert.Equal(StageStartType.RestartFromCheckpoint, reloadedWith);
        // The player stands on the pad of the checkpoint.
        Assert.Same(token, stage.LandingPadCurrent);
        Assert.Equal(token.LandingPad.transform.position + Vector3.up * 1.7f, stage.Player.transform.position);
    }
}
