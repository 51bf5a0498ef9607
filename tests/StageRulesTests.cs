using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of a running stage that several jobs rest on: what counts as a kill, how Xyla's mech
/// turns, and the text box of a line with no named speaker.
/// </summary>
[Collection("StandInEngine")]
public class StageRulesTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void EveryEnemyKilledCountsOnceAndABossCountsAsOne() {
        StageFixture.Hit(S.SpawnBat(), 100);
        StageFixture.Hit(S.SpawnPooledBat(Vector3.zero), 100);
        Assert.Equal(2, S.CurrentGameData.KillCount);

        UndeadKykris kykris = S.AddUndeadKykris();
        StageFixture.Hit(kykris, 100);
        Assert.False(kykris.IsAlive);
        Assert.Equal(3, S.CurrentGameData.KillCount);
    }
}
