using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies on a stage: a token spawns its enemy when the screen reaches it, and a wave's last
/// kill gives the wave's bonus.
/// </summary>
[Collection("StandInEngine")]
public class EnemyTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ATokenSpawnsItsEnemyWhenTheScreenReachesIt() {
        // The screen spans x -10..10; the Bat's view (2, plus 2 of padding) at x 20 spans 18..22.
        EnemyToken token = S.Token(new Vector3(20f, 0f, 0f));
        token.IsActive = false;
        token.SpawnObj = S.BatPrefab;
        S.EnterRoute(token);
        Stage.CanUpdate = true;
        Program.Run(0.5f);
        Assert.Null(token.EnemyControl);

        // The screen moves 10 along the route, as RunnerStage.UpdateScreen leaves it.
        S.RunnerStage.AxisPosition = new Vector3(10f, 0f, 0f);
        Program.Run(0.1f);

        Bat bat = (Bat)token.EnemyControl.Character;
        Assert.True(bat.IsAlive);
        Assert.True(token.HasAlreadySpawned);
        Assert.Equal(new Vector3(20f, 0f, 0f), bat.transform.position);
    }

    [Fact]
    public void AWavesLastKillGivesItsBonus() {
        S.SpawnPlayer();
        EnemyGroup group = new GameObject("Wave").AddComponent<EnemyGroup>();
        group.EnemyTokenArray = new[] { S.Token(Vector3.zero), S.Token(Vector3.up) };
        StageFixture.Set(group, "EnemyTotal", 2);
        foreach (EnemyToken token in group.EnemyTokenArray) {
            token.SpawnObj = S.BatPrefab;
        }
        // As the stage's event trigger activates it.
        group.Activate(S.RunnerStage);

        StageFixture.Hit(group.EnemyTokenArray[0].EnemyControl.Character, 500);
        Assert.Equal((50, 0), (S.CurrentGameData.BloodMetal, S.CurrentGameData.WavesDestroyed));

        StageFixture.Hit(group.EnemyTokenArray[1].EnemyControl.Character, 500);
        Assert.Equal((50 + 50 + 30, 1), (S.CurrentGameData.BloodMetal, S.CurrentGameData.WavesDestroyed));
        Assert.True(group.HasBeenDefeated);
    }
}
