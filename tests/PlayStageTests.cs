using System;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing a stage: the player flies where the stick holds it and the camera follows, the boost
/// spends its fuel until it runs out and the fuel comes back, and with manual turning Turn turns
/// the player round.
/// </summary>
[Collection("StandInEngine")]
public class PlayStageTests : IDisposable {
    private readonly StageFixture S = new StageFixture();
    private readonly Rewired.Player Input = ReInput.players.GetPlayer(0);

    public void Dispose() {
        Stage.ManualTurnOn = false;
        S.Dispose();
    }

    [Fact]
    public void AHeldMoveFliesThePlayerAlongTheRouteTheCameraFollowsAndBoostAndTurnAct() {
        Player player = S.SpawnPlayer(true);
        StageFixture.RunFrames(2);
        Vector3 playerStart = player.transform.position, cameraStart = S.RunnerStage.CamStage.transform.position;

        Input.SetAxis(Constants.Input.ActionId.MoveHorizontal, 1f);
        StageFixture.RunFrames(50);
        Input.SetAxis(Constants.Input.ActionId.MoveHorizontal, 0f);

        Assert.True(player.transform.position.x > playerStart.x + 5f, "player " + playerStart + " -> " + player.transform.position);
        Assert.True(S.RunnerStage.CamStage.transform.position.x > cameraStart.x + 1f, "camera " + cameraStart + " -> " + S.RunnerStage.CamStage.transform.position);

        Assert.Equal(1, player.FacingDir);
        Input.SetButton(Constants.Input.ActionId.Turn, true);
        StageFixture.RunFrames(1);
        Input.SetButton(Constants.Input.ActionId.Turn, false);
        StageFixture.RunFrames(20);
        Assert.Equal(-1, player.FacingDir);

        Assert.Equal(player.FuelMax, player.Fuel);
        Input.SetButton(Constants.Input.ActionId.Boost, true);
        StageFixture.RunFrames(1);
        Assert.Equal(player.FuelMax - 500, player.Fuel);
        // Held on, the boost burns the rest of its fuel, ends and lets the fuel come back.
        StageFixture.RunFrames(250);
        Input.SetButton(Constants.Input.ActionId.Boost, false);
        Assert.Equal(BoostStateType.Off, player.WeaponManager.BoostAction.BoostState);
        Assert.InRange(player.Fuel, 1, 499);
    }

    [Fact]
    public void EnergyDroppingBelowHalfShowsTheEnergyBarOverThePlayer() {
        Player player = S.SpawnPlayer();
        StageFixture.RunFrames(2);
        PersonalEnergyBar bar = S.RunnerStage.PlayerHUD.PersonalEnergyBar;
        Assert.False(bar.IsVisible);

        player.Energy = 300;
        Assert.True(bar.IsVisible);
    }
}
