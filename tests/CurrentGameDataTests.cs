/*
 * Checks the two reset routines of CurrentGameData, ResetValuesForNewGame and
 * ResetValuesForNewGamePlus, against one played-campaign state that PlayedGame builds fresh for
 * each test. Each test resets that state and asserts, field by field, which values fall back and
 * which survive. The class derives from DataFolderTests, so each test gets its own persistent data
 * folder and has the engine's statics restored in Dispose. Tests in the "StandInEngine" collection
 * run one after another, not in parallel.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A new game starts the campaign afresh; a new game plus starts the stages again with what the
/// player has gathered.
/// </summary>
[Collection("StandInEngine")]
public class CurrentGameDataTests : DataFolderTests {

    /// <summary>Game data after a played campaign: everything found, ranked up and counted.</summary>
    private static CurrentGameData PlayedGame() {
        // The data comes from a fresh persistence, so it starts at new-game values. Every field
        // below is then moved off its reset value, so each assertion can tell whether a reset
        // touched it.
        CurrentGameData data = GameSaverTests.NewPersistence().CurrentGameData;
        data.AddAllWeapons();
        data.AddAllModules();
        // With rank 2 on every weapon, the new-game-plus test can see an unequipped weapon
        // (IceAxe) keep its rank, and the new-game test can see Hellwraith fall back to 0.
        data.SetRanksOfAllWeapons(2);
        data.EquippedDestroyer = DestroyerType.Manowar;
        data.EquippedModules[0] = ModuleType.Reaper;
        data.NewGameCurrent = 1;
        data.SecretsDiscovered.Add("Secret A");
        data.SoulEaterPiecesFoundArray[0] = true;
        data.TutorialProgress = 4;
        data.ActivatedEventListHard.Add("Event A");
        data.GameClearStatsList.Add(new GameClearStatsData());
        // From this value the new-game-plus test expects a TrueBloodMetal of 99, while a new game
        // sets it to 15 whatever was held.
        data.SetBloodMetalValue(9950);
        data.BloodOfValfaris = 6;
        data.OverallBloodOfValfaris = 9;
        data.KillCount = 40;
        data.DeathCount = 3;
        data.ChampionsSlain = 2;
        data.SetThreatLevel(4);
        data.TimeSeconds = 500f;
        data.IsPoweredUp = true;
        // Set away from EnteringNewStage so that both tests can see the reset put it back.
        data.StageStartType = StageStartType.RestartFromCheckpoint;
        return data;
    }

    [Fact]
    public void ANewGameStartsWithTheStarterWeaponsAndFifteenBloodMetal() {
        CurrentGameData data = PlayedGame();
        data.ResetValuesForNewGame();

        // A new game leaves exactly one owned weapon in each category, the starter, and equips it.
        Assert.Equal(new[] { DestroyerType.Hellwraith }, data.DestroyerWeapons.Where(w => w.Value.Owned).Select(w => w.Key));
        Assert.Equal(new[] { MeleeType.Bathoryn }, data.MeleeWeapons.Where(w => w.Value.Owned).Select(w => w.Key));
        Assert.Equal(new[] { AuxiliaryType.HomingSwords }, data.AuxiliaryWeapons.Where(w => w.Value.Owned).Select(w => w.Key));
        Assert.DoesNotContain(data.Modules.Values, module => module.Owned);
        Assert.Equal(0, data.DestroyerWeapons[DestroyerType.Hellwraith].Rank);
        Assert.Equal(DestroyerType.Hellwraith, data.EquippedDestroyer);
        Assert.Equal(MeleeType.Bathoryn, data.EquippedMelee);
        Assert.Equal(AuxiliaryType.HomingSwords, data.EquippedAuxiliary);
        // Three slots, each holding the enum's default value.
        Assert.Equal(new ModuleType[3], data.EquippedModules);
        Assert.Equal(0, data.NewGameCurrent);
        Assert.Empty(data.SecretsDiscovered);
        Assert.Equal(new bool[3], data.SoulEaterPiecesFoundArray);
        Assert.Equal(0, data.TutorialProgress);
        Assert.Empty(data.ActivatedEventListHard);
        Assert.Empty(data.GameClearStatsList);
        Assert.Equal(15, data.TrueBloodMetal);
        Assert.Equal(0, data.OverallBloodMetal);
        Assert.Equal(0, data.BloodOfValfaris);
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { data.KillCount, data.DeathCount, data.ChampionsSlain, data.ThreatLevel });
        Assert.Equal(0f, data.TimeSeconds);
        Assert.False(data.IsPoweredUp);
        Assert.Equal(StageStartType.EnteringNewStage, data.StageStartType);
    }

    [Fact]
    public void ANewGamePlusKeepsTheEquipmentAndBloodMetalAndClearsTheCounts() {
        CurrentGameData data = PlayedGame();
        // New game plus keeps what was gathered, equipped and discovered, and clears the per-run
        // records.
        data.ResetValuesForNewGamePlus();

        Assert.All(data.DestroyerWeapons.Values, weapon => Assert.True(weapon.Owned));
        Assert.All(data.Modules.Values, module => Assert.True(module.Owned));
        Assert.Equal(2, data.MeleeWeapons[MeleeType.IceAxe].Rank);
        Assert.Equal(DestroyerType.Manowar, data.EquippedDestroyer);
        Assert.Equal(ModuleType.Reaper, data.EquippedModules[0]);
        Assert.Equal(1, data.NewGameCurrent);
        Assert.Equal(new[] { "Secret A" }, data.SecretsDiscovered);
        Assert.True(data.SoulEaterPiecesFoundArray[0]);
        Assert.Equal(4, data.TutorialProgress);
        Assert.Single(data.GameClearStatsList);
        Assert.Equal(99, data.TrueBloodMetal);
        Assert.Equal(6, data.BloodOfValfaris);

        // BloodOfValfaris keeps its 6, but OverallBloodOfValfaris drops from 9 to 0, and the
        // hard-mode event list is emptied as in a new game.
        Assert.Empty(data.ActivatedEventListHard);
        Assert.Equal(0, data.OverallBloodMetal);
        Assert.Equal(0, data.OverallBloodOfValfaris);
        Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { data.KillCount, data.DeathCount, data.ChampionsSlain, data.ThreatLevel });
        Assert.Equal(0f, data.TimeSeconds);
        Assert.False(data.IsPoweredUp);
        Assert.Equal(StageStartType.EnteringNewStage, data.StageStartType);
    }
}
