using System;
using UnityEngine;
using Xunit;

/// <summary>
/// What each release mode (Persistence.ReleaseMode, built into ReleaseModeData at the start) lets
/// the game do.
/// </summary>
[Collection("StandInEngine")]
public class ReleaseModeDataTests : IDisposable {
    private readonly ConsoleType ConsoleType = Persistence.ConsoleType;
    private readonly bool IsDebug = Stage.IsDebug;
    private readonly bool FindAllRoutesOnStartUp = Stage.FindAllRoutesOnStartUp;

    public void Dispose() {
        StandInEngine.Reset();
        Persistence.ConsoleType = ConsoleType;
        Stage.IsDebug = IsDebug;
        Stage.FindAllRoutesOnStartUp = FindAllRoutesOnStartUp;
    }

    /// <summary>
    /// The rules that differ between the modes; the demos' stage limits run from the title
    /// (TitleJobTests) and their save folder in GameSaverTests.
    /// </summary>
    [Fact]
    public void EachModeSetsItsStoreItsDebugFlagAndWhetherItIsAConsole() {
        // The full game on a store: achievements, no debug, every stage and display option.
        Stage.IsDebug = true;
        ReleaseModeData steam = new ReleaseModeData(ReleaseModeType.Steam);
        Assert.Equal(GameFormatType.Steam, steam.GameFormat);
        Assert.True(steam.CanUnlockAchievements);
        Assert.False(Stage.IsDebug);
        Assert.False(steam.IsDemo);
        Assert.Equal(LimitedStageType.Off, steam.LimitedStageMode);
        Assert.True(steam.CanChangeResolution && steam.CanChangeFullScreen && steam.CanChangeFrameRate && steam.CanChangeGraphicsQuality);
        Assert.Equal(GameFormatType.GOG, new ReleaseModeData(ReleaseModeType.GOG).GameFormat);

        // A debug build mirrors its flag into Stage; without a store no achievement unlocks.
        Assert.True(new ReleaseModeData(ReleaseModeType.SteamDebug).IsUsingDebug);
        Assert.True(Stage.IsDebug);
        ReleaseModeData drmFree = new ReleaseModeData(ReleaseModeType.DRMFree);
        Assert.Equal(GameFormatType.DRMFree, drmFree.GameFormat);
        Assert.False(drmFree.CanUnlockAchievements);

        // Only the console loses the display and quality options, and it sets the console type.
        Persistence.ConsoleType = ConsoleType.PC;
        ReleaseModeData console = new ReleaseModeData(ReleaseModeType.Switch);
        Assert.True(console.IsConsole);
        Assert.False(console.CanChangeResolution || console.CanChangeFullScreen || console.CanChangeFrameRate || console.CanChangeGraphicsQuality);
        Assert.Equal(ConsoleType.Switch, Persistence.ConsoleType);
    }
}
