using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// GameSaver writes each save type to Application.persistentDataPath and reads it back into a
/// fresh Persistence, as the next start of the game would.
/// </summary>
[Collection("StandInEngine")]
public class GameSaverTests : DataFolderTests {
    /// <summary>
    /// xUnit builds a new test object for each test, so these fields hold the static values as they
    /// stood before that test ran.
    /// </summary>
    private readonly ConsoleType ConsoleType = Persistence.ConsoleType;
    private readonly bool ManualTurnOn = Stage.ManualTurnOn;
    private readonly bool VSyncOn = StaticGameData.VSyncOn;
    private readonly int FrameRateLimit = StaticGameData.FrameRateLimit;

    /// <summary>
    /// The statics are put back before the base disposal, so a changed VSync or frame limit doesn't
    /// reach the next test.
    /// </summary>
    public override void Dispose() {
        Persistence.ConsoleType = ConsoleType;
        Stage.ManualTurnOn = ManualTurnOn;
        StaticGameData.VSyncOn = VSyncOn;
        StaticGameData.FrameRateLimit = FrameRateLimit;
        base.Dispose();
    }

    /// <summary>
    /// The Persistence of a start of the game in the engine's world afresh: the host's prefabs
    /// registered and the Persistence prefab made as the game makes it, for the release mode in
    /// Persistence.ReleaseMode.
    /// </summary>
    internal static Persistence NewPersistence() {
        StandInEngine.Reset();
        Program.RegisterPrefabs();
        return GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Persistence")).GetComponent<Persistence>();
    }

    /// <summary>Saves of a slot are made in a stage, which hands itself to GameSaver.NewStage.</summary>
    internal static Persistence NewPersistenceInStage() {
        Persistence persistence = NewPersistence();
        GameObject stageObj = new GameObject("Stage");
        // The object stays inactive, so the Stage serves only as the stage handed to GameSaver and
        // isn't run as a live stage.
        stageObj.SetActive(false);
        persistence.GameSaver.NewStage(stageObj.AddComponent<Stage>());
        return persistence;
    }

    /// <summary>
    /// For example, SavePath("Slot_0") gives DataPath + BaseFileName + "Slot_0.dat", the name under
    /// which the loaders look for slot 0, so the damaged-file test can plant files where they will
    /// be read.
    /// </summary>
    private string SavePath(string fileName) {
        return DataPath + Constants.Save.BaseFileName + fileName + ".dat";
    }

    [Fact]
    public void ASaveSlotIsReadBackIntoAFreshGame() {
        Persistence saved = NewPersistenceInStage();
        CurrentGameData played = saved.CurrentGameData;
        played.SaveSlot = 1;
        played.StageType = StageType.Ruins;
        played.CheckpointCurrent = 3;
        played.DifficultyLevel = DifficultyType.Hard;
        // The raw value set here is 2550, while the check after loading reads TrueBloodMetal as
        // 25.
        played.SetBloodMetalValue(2550);
        played.KillCount = 7;
        played.TimeSeconds = 123f;
        played.SecretsDiscovered.Add("Secret A");
        played.SoulEaterPiecesFoundArray[1] = true;
        played.DestroyerWeapons[DestroyerType.Hellhammer].Owned = true;
        played.DestroyerWeapons[DestroyerType.Hellhammer].Rank = 2;
        played.Modules[ModuleType.Reaper].Owned = true;
        played.EquippedDestroyer = DestroyerType.Hellhammer;
        played.EquippedModules[0] = ModuleType.Reaper;
        // With SaveSlot 1 this writes slot 1, the slot LoadGame is asked for below.
        saved.GameSaver.SaveGame(SaveType.Game);

        Persistence persistence = NewPersistence();
        Assert.True(persistence.GameSaver.LoadGame(SaveType.Game, 1));
        CurrentGameData loaded = persistence.CurrentGameData;
        Assert.Equal(StageType.Ruins, loaded.StageType);
        Assert.Equal(3, loaded.CheckpointCurrent);
        Assert.Equal(DifficultyType.Hard, loaded.DifficultyLevel);
        Assert.Equal(25, loaded.TrueBloodMetal);
        Assert.Equal(7, loaded.KillCount);
        Assert.Equal(123f, loaded.TimeSeconds);
        Assert.Equal(new[] { "Secret A" }, loaded.SecretsDiscovered);
        // Only index 1 was set, so the other two of the three pieces load as false.
        Assert.Equal(new[] { false, true, false }, loaded.SoulEaterPiecesFoundArray);
        Assert.True(loaded.DestroyerWeapons[DestroyerType.Hellhammer].Owned);
        Assert.Equal(2, loaded.DestroyerWeapons[DestroyerType.Hellhammer].Rank);
        Assert.True(loaded.Modules[ModuleType.Reaper].Owned);
        Assert.False(loaded.Modules[ModuleType.Locator].Owned);
        Assert.Equal(DestroyerType.Hellhammer, loaded.EquippedDestroyer);
        // Only the first of the three module slots was equipped; the other two load as None.
        Assert.Equal(new[] { ModuleType.Reaper, ModuleType.None, ModuleType.None }, loaded.EquippedModules);
    }

    /// <summary>
    /// A stage saves both parts at its start (7 kills later, the Hellhammer found): then each slot
    /// save type replaces its part with the snapshot, and loading plays the game part.
    /// </summary>
    [Theory]
    [InlineData(SaveType.StartOfLevel, 1, 7, false)]
    [InlineData(SaveType.GameAndStartOfLevel, 7, 7, true)]
    [InlineData(SaveType.EquipmentOnly, 1, 1, true)]
    public void EachSlotSaveTypeStoresItsSnapshotInItsPart(SaveType saveType, int gameKills, int startOfLevelKills, bool hellhammerOwned) {
        // Rows traced: the first save writes kills 1 to both parts. StartOfLevel then replaces
        // only the start-of-level part, giving game 1, start 7, no Hellhammer. GameAndStartOfLevel
        // gives 7, 7 and the Hellhammer. EquipmentOnly leaves both kill counts at 1 but the loaded
        // game part owns the Hellhammer, so only equipment is replaced.
        Persistence saved = NewPersistenceInStage();
        CurrentGameData played = saved.CurrentGameData;
        played.KillCount = 1;
        saved.GameSaver.SaveGame(SaveType.GameAndStartOfLevel);
        played.KillCount = 7;
        played.DestroyerWeapons[DestroyerType.Hellhammer].Owned = true;
        saved.GameSaver.SaveGame(saveType);

        Persistence persistence = NewPersistence();
        // SaveSlot is never set here, so these saves land in slot 0, which this load reads and
        // which succeeds.
        Assert.True(persistence.GameSaver.LoadGame(SaveType.Game, 0));
        CurrentGameData loaded = persistence.CurrentGameData;
        Assert.Equal(gameKills, loaded.KillCount);
        Assert.Equal(startOfLevelKills, loaded.StartOfStageData.KillCount);
        Assert.Equal(hellhammerOwned, loaded.DestroyerWeapons[DestroyerType.Hellhammer].Owned);
    }

    [Fact]
    public void ClearingTheGameAddsItsStatsKeepingTheLastNine() {
        Persistence saved = NewPersistenceInStage();
        CurrentGameData played = saved.CurrentGameData;
        // Nine earlier clears numbered 0 to 8; this save adds a tenth for NewGameCurrent 9, and
        // the oldest, 0, is dropped, leaving 1 to 9.
        for (int i = 0; i < 9; i++) {
            played.GameClearStatsList.Add(new GameClearStatsData { NewGameCurrent = i });
        }
        played.NewGameCurrent = 9;
        played.KillCount = 40;
        played.DestroyerWeapons[DestroyerType.Manowar].Owned = true;
        saved.GameSaver.SaveGame(SaveType.CompletionStats);

        GameSaver gameSaver = NewPersistence().GameSaver;
        // CheckCompletionData reads slot 0's file into the clear list and the slot's game data
        // without a stage; entry 8 is the clear this save added, with this game's 40 kills.
        Assert.True(gameSaver.CheckCompletionData(0, out List<GameClearStatsData> statsList, out GameData gameData));
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, statsList.ConvertAll(stats => stats.NewGameCurrent));
        Assert.Equal(40, statsList[8].KillCount);
        Assert.Equal(4, statsList[8].WeaponTotal);
        Assert.Equal(40, gameData.KillCount);
    }

    [Fact]
    public void SettingsAreReadBackWithTheChosenLanguage() {
        Persistence saved = NewPersistence();
        StaticGameData.VolumeMaster = 3;
        StaticGameData.VolumeSFX = 4;
        StaticGameData.VolumeMusic = 5;
        StaticGameData.VSyncOn = false;
        StaticGameData.FrameRateLimit = 2;
        Stage.ManualTurnOn = true;
        saved.XMLReader.SetLanguage(LanguageType.German);
        saved.CurrentGameData.HasChosenLanguage = true;
        saved.GameSaver.SaveGame(SaveType.Settings);

        // The statics are moved to other values before loading, so the assertions can only pass if
        // the load writes the saved ones back.
        StaticGameData.VolumeMaster = StaticGameData.VolumeSFX = StaticGameData.VolumeMusic = 10;
        StaticGameData.VSyncOn = true;
        StaticGameData.FrameRateLimit = 1;
        Stage.ManualTurnOn = false;
        Persistence loaded = NewPersistence();
        Assert.True(loaded.GameSaver.LoadGame(SaveType.Settings, 0));
        Assert.Equal(new[] { 3, 4, 5 }, new[] { StaticGameData.VolumeMaster, StaticGameData.VolumeSFX, StaticGameData.VolumeMusic });
        Assert.False(StaticGameData.VSyncOn);
        Assert.Equal(2, StaticGameData.FrameRateLimit);
        Assert.True(Stage.ManualTurnOn);
        Assert.True(loaded.CurrentGameData.HasChosenLanguage);
        Assert.Equal(LanguageType.German, loaded.CurrentGameData.LanguageCurrent);
        // The German text shows that loading applies the saved language to the XMLReader, beyond
        // restoring the LanguageCurrent value.
        Assert.Equal("Ja", loaded.XMLReader.GetText("OP_Yes"));
    }

    /// <summary>The title gathers the equipment found in the slots into the overall progress and saves it.</summary>
    [Fact]
    public void OverallProgressGathersTheSlotsEquipmentAndIsReadBack() {
        Persistence saved = NewPersistenceInStage();
        CurrentGameData played = saved.CurrentGameData;
        played.SaveSlot = 2;
        played.MeleeWeapons[MeleeType.IceAxe].Owned = true;
        played.Modules[ModuleType.Rally].Owned = true;
        saved.GameSaver.SaveGame(SaveType.Game);

        Persistence title = NewPersistence();
        // The first pull returns true as it takes in slot 2's equipment; the second returns false,
        // as nothing new is left to add.
        title.CurrentGameData.UnlockProgress = 5;
        Assert.True(title.GameSaver.PullOverallEquipmentFoundFromAllSaveSlots());
        Assert.False(title.GameSaver.PullOverallEquipmentFoundFromAllSaveSlots());
        title.GameSaver.SaveGame(SaveType.OverallProgress);

        Persistence persistence = NewPersistence();
        Assert.True(persistence.GameSaver.LoadGame(SaveType.OverallProgress, 0));
        // OneShotModeAvailable is asserted only after UpdateUnlockProgress has recomputed it from
        // the loaded data.
        persistence.CurrentGameData.UpdateUnlockProgress();
        CurrentGameData loaded = persistence.CurrentGameData;
        Assert.True(loaded.OneShotModeAvailable);
        // Beside the IceAxe and Rally set in slot 2, the lists hold equipment this test never set.
        Assert.Equal(new[] { DestroyerType.Hellwraith }, loaded.DestroyersFoundOverall);
        Assert.Equal(new[] { MeleeType.Bathoryn, MeleeType.IceAxe }, loaded.MeleesFoundOverall);
        Assert.Equal(new[] { AuxiliaryType.HomingSwords }, loaded.AuxiliariesFoundOverall);
        Assert.Equal(new[] { ModuleType.Rally }, loaded.ModulesFoundOverall);
    }

    /// <summary>
    /// The bindings are saved with the controls; at the next start the keyboard's are put back on
    /// loading, a pad's when a pad of its name connects.
    /// </summary>
    [Fact]
    public void ControlsAreReadBackIntoTheKeyboardAndThePadMaps() {
        // On both the keyboard map and the map of a connected pad, the element bound to Confirm is
        // rebound to Cancel. Passing the existing binding's id replaces that binding in place,
        // which is why Confirm ends up with no binding at all.
        const int Confirm = Constants.Input.ActionId.Confirm;
        const int Cancel = Constants.Input.ActionId.Cancel;
        Persistence saved = NewPersistence();
        Rewired.Player player = saved.InputManager.RewiredPlayer;
        // Enter and the pad's A moved from Confirm to Cancel.
        foreach (ControllerMap map in new[] { player.controllers.maps.GetMap(player.controllers.Keyboard, 0, 0), player.controllers.maps.GetMap(ReInput.ConnectJoystick("Pad"), 0, 0) }) {
            ActionElementMap button = map.GetElementMapsWithAction(Confirm)[0];
            map.ReplaceOrCreateElementMap(ElementAssignment.CompleteAssignment(ElementAssignmentType.Button, button.elementIdentifierId,
                AxisRange.Positive, KeyCode.None, default(ModifierKeyFlags), Cancel, Pole.Positive, false, button.id));
        }
        saved.GameSaver.SaveGame(SaveType.Controls);

        // The pad's map is fetched only after a pad of the same name connects again, the point at
        // which its saved bindings are applied.
        player = NewPersistence().InputManager.RewiredPlayer;
        ControllerMap keyboardMap = player.controllers.maps.GetMap(player.controllers.Keyboard, 0, 0);
        Assert.Empty(keyboardMap.GetElementMapsWithAction(Confirm));
        Assert.Contains("Enter", keyboardMap.ElementMapsWithAction(Cancel).Select(button => button.elementIdentifierName));
        ControllerMap padMap = player.controllers.maps.GetMap(ReInput.ConnectJoystick("Pad"), 0, 0);
        Assert.Empty(padMap.GetElementMapsWithAction(Confirm));
        Assert.Contains("A", padMap.ElementMapsWithAction(Cancel).Select(button => button.elementIdentifierName));
    }

    /// <summary>An object that isn't the game's, which notes when a formatter builds it.</summary>
    [Serializable]
    private class ForeignObject {
        /// <summary>
        /// The flag is static because the formatter builds its own instance, which the test cannot
        /// reach.
        /// </summary>
        public static bool WasBuilt;

        [OnDeserialized]
        private void Built(StreamingContext context) {
            WasBuilt = true;
        }
    }

    /// <summary>
    /// A missing or damaged file, a file holding what isn't the game's (refused before it is
    /// built), or settings of another version, leave the game's values as they are.
    /// </summary>
    [Fact]
    public void AMissingOrDamagedFileLeavesTheValuesAsTheyAre() {
        // The first round has no files at all: every load and check reports false, and the values
        // set here must survive.
        Persistence persistence = NewPersistence();
        CurrentGameData data = persistence.CurrentGameData;
        data.KillCount = 7;
        data.UnlockProgress = 3;
        Assert.False(persistence.GameSaver.LoadGame(SaveType.Game, 0));
        Assert.False(persistence.GameSaver.CheckGameData(0, out GameData gameData));
        Assert.False(persistence.GameSaver.CheckCompletionData(0, out List<GameClearStatsData> statsList, out gameData));

        foreach (string fileName in new[] { "Slot_0", "Settings", "Controls", "Progress" }) {
            // Three bytes aren't a readable formatter stream, so each loader fails on them.
            File.WriteAllBytes(SavePath(fileName), new byte[] { 1, 2, 3 });
        }
        Assert.False(persistence.GameSaver.LoadGame(SaveType.Game, 0));
        Assert.False(persistence.GameSaver.CheckGameData(0, out gameData));
        Assert.False(persistence.GameSaver.CheckCompletionData(0, out statsList, out gameData));
        Assert.False(persistence.GameSaver.LoadGame(SaveType.Settings, 0));
        Assert.False(persistence.GameSaver.LoadGame(SaveType.Controls, 0));
        Assert.False(persistence.GameSaver.LoadGame(SaveType.OverallProgress, 0));
        Assert.Equal(7, data.KillCount);
        Assert.Equal(3, data.UnlockProgress);

        // A well-formed stream of a type the game doesn't save: the load fails and WasBuilt stays
        // false, so the object was refused before its OnDeserialized callback could run.
        using (FileStream stream = File.Create(SavePath("Slot_0"))) {
            new BinaryFormatter().Serialize(stream, new ForeignObject());
        }
        Assert.False(persistence.GameSaver.LoadGame(SaveType.Game, 0));
        Assert.False(ForeignObject.WasBuilt);

        // Settings of version 0 are read, so LoadGame returns true, yet VolumeMaster stays 10,
        // since that version's values aren't applied.
        using (FileStream stream = File.Create(SavePath("Settings"))) {
            new BinaryFormatter().Serialize(stream, new SettingsData { SettingsVersion = 0, VolumeMaster = 1 });
        }
        StaticGameData.VolumeMaster = 10;
        Assert.True(persistence.GameSaver.LoadGame(SaveType.Settings, 0));
        Assert.Equal(10, StaticGameData.VolumeMaster);
    }

    [Fact]
    public void ADemoKeepsItsSavesApartFromTheFullGame() {
        // The full game's settings are saved first, so the demo's failing load shows it looks
        // under its own file name.
        Persistence.ReleaseMode = ReleaseModeType.Steam;
        NewPersistence().GameSaver.SaveGame(SaveType.Settings);

        Persistence.ReleaseMode = ReleaseModeType.SteamDemo;
        Persistence demo = NewPersistence();
        Assert.False(demo.GameSaver.LoadGame(SaveType.Settings, 0));
        demo.GameSaver.SaveGame(SaveType.Settings);
        // The demo writes under BaseFileNameDemo, and it reads that file back.
        Assert.True(File.Exists(DataPath + Constants.Save.BaseFileNameDemo + "Settings.dat"));
        Assert.True(demo.GameSaver.LoadGame(SaveType.Settings, 0));
    }
}
