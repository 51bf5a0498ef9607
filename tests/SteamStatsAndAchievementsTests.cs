/*
 * Checks that AchievementManager, in the Steam release mode, passes an unlock on to Steam's user
 * stats only while SteamManager.Initialized is true, and that clearing all achievements takes it
 * back. The constructor forces Initialized to false. Dispose restores Initialized and
 * Stage.IsDebug to their earlier values and resets the engine, so these static values don't carry
 * into other tests.
 */
using System;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamStatsAndAchievementsTests : IDisposable {
    private readonly bool IsDebugBefore = Stage.IsDebug;
    private readonly bool InitializedBefore = SteamManager.Initialized;

    public SteamStatsAndAchievementsTests() {
        SteamManager.Initialized = false;
    }

    public void Dispose() {
        SteamManager.Initialized = InitializedBefore;
        Stage.IsDebug = IsDebugBefore;
        StandInEngine.Reset();
    }

    [Fact]
    public void OnASteamReleaseAnUnlockReachesSteamOnlyOnceSteamIsInitialisedAndClearAllTakesItBack() {
        // The object is inactive, so the components added below don't get Awake before their
        // members are set.
        GameObject persistenceObj = UITestScene.NewInactive("Persistence");
        Persistence persistence = persistenceObj.AddComponent<Persistence>();
        persistence.ReleaseModeData = new ReleaseModeData(ReleaseModeType.Steam);
        AchievementManager achievementManager = persistenceObj.AddComponent<AchievementManager>();
        StageFixture.Set(achievementManager, "Persistence", persistence);
        achievementManager.Initiate();

        achievementManager.UnlockAchievement(AchievementType.FIRST_WEAPON);
        // An unlock made before Steam is initialised doesn't reach Steam, yet it doesn't stop the
        // later call from unlocking.
        Assert.False(IsAchieved(AchievementType.FIRST_WEAPON));

        SteamManager.Initialized = true;
        achievementManager.UnlockAchievement(AchievementType.FIRST_WEAPON);
        Assert.True(IsAchieved(AchievementType.FIRST_WEAPON));
        Assert.False(IsAchieved(AchievementType.FIRST_MODULE));

        achievementManager.ClearAllAchievements();
        Assert.False(IsAchieved(AchievementType.FIRST_WEAPON));
    }

    private static bool IsAchieved(AchievementType achievementType) {
        // Steam looks the achievement up by the enum member's name and reports through the out
        // flag.
        SteamUserStats.GetAchievement(achievementType.ToString(), out bool achieved);
        return achieved;
    }
}
