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

    [Theory]
    [InlineData(ReleaseModeType.Steam, false, LimitedStageType.Off, 0, 0, false)]
    [InlineData(ReleaseModeType.DemoQuaroRix, true, LimitedStageType.Off, 0, 5, false)]
    [InlineData(ReleaseModeType.IndieLand, true, LimitedStageType.CanChooseFromLimitedSelection, 0, 3, false)]
    [InlineData(ReleaseModeType.DevGAMM, true, LimitedStageType.CanChooseFromLimitedSelection, 1, 2, true)]
    [InlineData(ReleaseModeType.SteamDemo, true, LimitedStageType.Stage2Only, 0, 2, true)]
    public void ADemoLimitsTheStagesAndMayUseTheDemoSaveFolder(ReleaseModeType mode, bool isDemo, LimitedStageType limitedStageMode,
        int stageLimitMin, int stageLimitMax, bool usesDemoSaveFolder) {
        ReleaseModeData data = new ReleaseModeData(mode);
        Assert.Equal(isDemo, data.IsDemo);
        Assert.Equal(limitedStageMode, data.LimitedStageMode);
        Assert.Equal(stageLimitMin, data.StageLimitMin);
        Assert.Equal(stageLimitMax, data.StageLimitMax);
        Assert.Equal(usesDemoSaveFolder, data.UsesDemoSaveFolder);
    }

    [Fact]
    public void OnlyAConsoleLosesTheDisplayAndQualityOptions() {
        foreach (ReleaseModeType mode in Enum.GetValues(typeof(ReleaseModeType))) {
            Persistence.ConsoleType = ConsoleType.PC;
            ReleaseModeData data = new ReleaseModeData(mode);
            bool isConsole = mode == ReleaseModeType.Switch;
            Assert.Equal(isConsole, data.IsConsole);
            Assert.Equal(!isConsole, data.CanChangeResolution);
            Assert.Equal(!isConsole, data.CanChangeFullScreen);
            Assert.Equal(!isConsole, data.CanChangeFrameRate);
            Assert.Equal(!isConsole, data.CanChangeGraphicsQuality);
            Assert.Equal(isConsole ? ConsoleType.Switch : ConsoleType.PC, Persistence.ConsoleType);
        }
    }

    [Theory]
    [InlineData(ReleaseModeType.Debug, true)]
    [InlineData(ReleaseModeType.SteamDebug, true)]
    [InlineData(ReleaseModeType.GOGDebug, true)]
    [InlineData(ReleaseModeType.DemoQuaroRix, true)]
    [InlineData(ReleaseModeType.Steam, false)]
    [InlineData(ReleaseModeType.GOG, false)]
    [InlineData(ReleaseModeType.DRMFree, false)]
    public void TheDebugFlagIsMirroredIntoStage(ReleaseModeType mode, bool isUsingDebug) {
        Stage.IsDebug = !isUsingDebug;
        ReleaseModeData data = new ReleaseModeData(mode);
        Assert.Equal(isUsingDebug, data.IsUsingDebug);
        Assert.Equal(isUsingDebug, Stage.IsDebug);
    }

    [Theory]
    [InlineData(ReleaseModeType.Steam, GameFormatType.Steam, true)]
    [InlineData(ReleaseModeType.GOG, GameFormatType.GOG, true)]
    [InlineData(ReleaseModeType.SteamDemo, GameFormatType.Steam, false)]
    [InlineData(ReleaseModeType.DRMFree, GameFormatType.DRMFree, false)]
    [InlineData(ReleaseModeType.Debug, GameFormatType.DRMFree, false)]
    public void SteamAndGogCanUnlockAchievementsDrmFreeCannot(ReleaseModeType mode, GameFormatType gameFormat, bool canUnlockAchievements) {
        ReleaseModeData data = new ReleaseModeData(mode);
        Assert.Equal(gameFormat, data.GameFormat);
        Assert.Equal(canUnlockAchievements, data.CanUnlockAchievements);
    }
}
