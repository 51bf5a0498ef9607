using System;
using Galaxy.Api;
using UnityEngine;
using Xunit;

/// <summary>
/// A GOG release's achievement for 666 kills, from the kill count through AchievementManager to the
/// host's GOG manager, on a stage over the host's prefabs.
/// </summary>
[Collection("StandInEngine")]
public class GogAchievementTests : IDisposable {
    private readonly ReleaseModeType ReleaseMode = Persistence.ReleaseMode;
    private readonly bool IsDebugBefore = global::Stage.IsDebug;
    private readonly StageFixture Stage;

    public GogAchievementTests() {
        Persistence.ReleaseMode = ReleaseModeType.GOG;
        Stage = new StageFixture();
    }

    public void Dispose() {
        GalaxyInstance.User().IsSignedIn = true;
        GalaxyInstance.Stats().ClearAchievement(AchievementType.KILL_666.ToString());
        GalaxyInstance.User().IsSignedIn = false;
        Persistence.ReleaseMode = ReleaseMode;
        global::Stage.IsDebug = IsDebugBefore;
        Stage.Dispose();
    }

    [Fact]
    public void SixHundredSixtySixKillsStoreTheAchievementAndShowItsPopUpOnlyOnceTheUserIsSignedIn() {
        // The stage as its Awake leaves it for the kill count: its UI system, and the game data and
        // achievements bound to it.
        Stage.AddUISystem();
        StandInEngine.RunFrame(Program.FrameTime);

        Stage.CurrentGameData.KillCount = Constants.Achievements.ManyKills;
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<AchievementPopUp>());

        GalaxyInstance.User().IsSignedIn = true;
        StandInEngine.RunFrame(Program.FrameTime);
        Assert.False(IsUnlocked(AchievementType.KILL_666));
        Stage.CurrentGameData.KillCount = 665;
        Stage.CurrentGameData.KillCount = Constants.Achievements.ManyKills;
        Assert.True(IsUnlocked(AchievementType.KILL_666));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementPopUp>());
    }

    private static bool IsUnlocked(AchievementType achievementType) {
        bool found = false;
        uint unlockTime = 0;
        GalaxyInstance.Stats().GetAchievement(achievementType.ToString(), ref found, ref unlockTime);
        return found;
    }
}
