using System;
using System.Collections.Generic;
using System.IO;
using Galaxy.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A GOG release's achievement for 666 kills, from the kill count through AchievementManager to the
/// GOG manager, on a stage over the host's prefabs.
/// </summary>
[Collection("StandInEngine")]
public class GogAchievementTests : IDisposable {
    private readonly ReleaseModeType ReleaseMode = Persistence.ReleaseMode;
    private readonly bool IsDebugBefore = Stage.IsDebug;
    private readonly string DataPath = Path.Combine(Path.GetTempPath(), "gog-" + Guid.NewGuid().ToString("N"));

    public void Dispose() {
        GalaxyInstance.User().IsSignedIn = true;
        GalaxyInstance.Stats().ClearAchievement(AchievementType.KILL_666.ToString());
        GalaxyInstance.User().IsSignedIn = false;
        Persistence.ReleaseMode = ReleaseMode;
        Stage.IsDebug = IsDebugBefore;
        StandInEngine.Reset();
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(DataPath)) {
            Directory.Delete(DataPath, true);
        }
    }

    [Fact]
    public void SixHundredSixtySixKillsStoreTheAchievementAndShowItsPopUpOnlyOnceTheUserIsSignedIn() {
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", DataPath);
        Persistence.ReleaseMode = ReleaseModeType.GOG;
        Program.RegisterPrefabs();
        // The host's Persistence prefab has no GOG manager yet: the test gives it one, with its pop-up.
        GameObject persistencePrefab = Resources.Load<GameObject>(ResourcePath.ForUIPrefab("Persistence"));
        GogGalaxyManager gogManager = persistencePrefab.AddComponent<GogGalaxyManager>();
        StageFixture.Set(gogManager, "AchievementPopupObj", PopUpPrefab());
        StageFixture.Set(persistencePrefab.GetComponent<AchievementManager>(), "GOGManager", gogManager);

        // The stage as its Awake leaves it for the kill count: its UI system, and the game data and
        // achievements bound to it.
        GameObject stageObj = new GameObject("Stage");
        stageObj.SetActive(false);
        RunnerStage stage = stageObj.AddComponent<RunnerStage>();
        stage.UISystem = new GameObject("UI System").AddComponent<UISystem>();
        stage.UISystem.Stage = stage;
        StageFixture.Set(stage, "<StageTimerList>k__BackingField", new List<StageTimer>());
        stage.CurrentGameData.NewStage(stage);
        stage.AchievementManager.NewStage(stage);
        StandInEngine.RunFrame(Program.FrameTime);

        stage.CurrentGameData.KillCount = 666;
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<AchievementPopUp>());

        GalaxyInstance.User().IsSignedIn = true;
        StandInEngine.RunFrame(Program.FrameTime);
        Assert.False(IsUnlocked(AchievementType.KILL_666));
        stage.CurrentGameData.KillCount = 665;
        stage.CurrentGameData.KillCount = 666;
        Assert.True(IsUnlocked(AchievementType.KILL_666));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AchievementPopUp>());
    }

    private static bool IsUnlocked(AchievementType achievementType) {
        bool found = false;
        uint unlockTime = 0;
        GalaxyInstance.Stats().GetAchievement(achievementType.ToString(), ref found, ref unlockTime);
        return found;
    }

    /// <summary>The pop-up: its icon, its two texts and its scrolling background, with blank art.</summary>
    private static GameObject PopUpPrefab() {
        GameObject obj = StandInEngine.NewAsset("Achievement Pop Up");
        AchievementPopUp popUp = obj.AddComponent<AchievementPopUp>();
        popUp.RectTransform = obj.AddComponent<RectTransform>();
        StageFixture.Set(popUp, "AchievementIcon", obj.AddComponent<Image>());
        StageFixture.Set(popUp, "AchievementName", Text(obj, "Name"));
        StageFixture.Set(popUp, "UnlockedText", Text(obj, "Unlocked"));
        PanelBackgroundScroll scroll = obj.AddComponent<PanelBackgroundScroll>();
        foreach (string image in new[] { "BackgroundImage", "CloudOverlayImage" }) {
            Image blank = Part(obj, image).AddComponent<Image>();
            blank.material = new Material(new Shader());
            StageFixture.Set(scroll, image, blank);
        }
        StageFixture.Set(popUp, "BackgroundScroll", scroll);
        return obj;
    }

    private static UIText Text(GameObject parent, string name) {
        UIText text = Part(parent, name).AddComponent<UIText>();
        text.TextMesh = text.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
        return text;
    }

    /// <summary>A part of a prefab: an asset too, under its parent.</summary>
    private static GameObject Part(GameObject parent, string name) {
        GameObject part = StandInEngine.NewAsset(name);
        part.transform.SetParent(parent.transform, false);
        return part;
    }
}
