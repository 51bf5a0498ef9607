using System;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// Items and upgrades on a stage: blood metal, a module find and a weapon upgrade, with the
/// player's touch of an item called as the engine's physics would call it.
/// </summary>
[Collection("StandInEngine")]
public class ItemTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        // The new-module menu pauses the stage.
        Stage.IsPaused = false;
        SteamManager.Initialized = false;
        S.Dispose();
    }

    /// <summary>The player's trigger touching the item's collect collider.</summary>
    private static void Touch(Player player, ItemPickup item) {
        typeof(Player).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(player, new object[] { item.CollectCollider });
    }

    [Fact]
    public void BloodMetalIsPickedUpOnce() {
        Player player = S.SpawnPlayer();
        // As an item token on the route puts its item on the stage (RunnerStage.NewRoute).
        ItemBloodMetal bloodMetal = UnityEngine.Object.Instantiate(StageFixture.ItemPrefab<ItemBloodMetal>("Blood Metal").gameObject, new Vector3(1f, 0f, 0f), Quaternion.identity).GetComponent<ItemBloodMetal>();
        bloodMetal.Initiate(null, S.RunnerStage);
        bloodMetal.Go(bloodMetal.transform.position, Quaternion.identity, Vector3.zero, null, false, FindScreenType.Off);
        StageFixture.RunFrames(1);

        Touch(player, bloodMetal);
        Touch(player, bloodMetal);

        Assert.Equal(1, S.CurrentGameData.TrueBloodMetal);
    }

    [Fact]
    public void ABerserkPickedUpDuringAnotherKeepsEnergyUnlimitedUntilItsOwnCountdownEnds() {
        Player player = S.SpawnPlayer();
        for (int i = 0; i < 2; i++) {
            ItemBerserk berserk = UnityEngine.Object.Instantiate(StageFixture.ItemPrefab<ItemBerserk>("Berserk").gameObject, new Vector3(1f, 0f, 0f), Quaternion.identity).GetComponent<ItemBerserk>();
            berserk.Initiate(null, S.RunnerStage);
            berserk.Go(berserk.transform.position, Quaternion.identity, Vector3.zero, null, false, FindScreenType.Off);
            StageFixture.RunFrames(1);
            Touch(player, berserk);
            // The second one a second later.
            StageFixture.RunFrames(49);
        }

        // The first countdown of 30 seconds has ended, the second one has not.
        StageFixture.RunFrames(1425);
        player.Energy -= 100;
        Assert.Equal(player.EnergyMax, player.Energy);

        StageFixture.RunFrames(50);
        player.Energy -= 100;
        Assert.Equal(player.EnergyMax - 100, player.Energy);
    }

    [Fact]
    public void AModuleFindOpensTheNewModuleMenu() {
        Player player = S.SpawnPlayer();
        S.RunnerStage.SpawnModuleItem(ModuleType.ItemMagnet, new Vector3(1f, 0f, 0f), Vector3.zero, 0f, WeaponDropMovementMode.Static, null);
        ItemModule item = Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemModule>());
        StageFixture.RunFrames(1);

        Touch(player, item);
        StageFixture.RunFrames(60);

        Assert.True(S.CurrentGameData.Modules[ModuleType.ItemMagnet].Owned);
        UISystem uiSystem = S.RunnerStage.UISystem;
        Assert.Same(uiSystem.MenuDictionary[MenuType.NewModule], uiSystem.MenuCurrent);
        Assert.Same(S.CurrentGameData.Modules[ModuleType.ItemMagnet], ((MenuNewModule)uiSystem.MenuCurrent).ModuleData);
    }

    [Fact]
    public void HeartOfXylaStillStartsItsRageAfterAnotherModuleIsEquippedBesideIt() {
        S.RunnerStage.StageType = StageType.Space;
        Player player = S.SpawnPlayer();
        S.AddEffectPools(PooledPTFXType.XylaRageHit);
        PlayerModuleManager modules = player.ModuleManager;

        // Heart of Xyla chosen for the first slot on the landing pad, then another module for the
        // second (MenuLandingPad.ModuleSelectedFromInventory).
        modules.SetModule(ModuleType.HeartOfXyla, 0);
        modules.UpdateModuleEffects();
        modules.SetModule(ModuleType.ItemMagnet, 1);
        modules.UpdateModuleEffects();
        // A boss's entry into battle (DragonMech.ET_LeapIntoBattle).
        S.RunnerStage.ActivateXylasRage(true);

        Assert.True(modules.HeartOfXylaActive);
        Assert.Equal(1.4f, modules.HeartOfXylaDamageMultiplier);
    }

    [Fact]
    public void AnUpgradeOnTheLandingPadSpendsItsBloodMetalAndUnlocksItsAchievements() {
        // The first stage, where a weapon can be upgraded once.
        S.RunnerStage.StageType = StageType.Space;
        // Steam running, so that the achievements reach it.
        SteamManager.Initialized = true;
        S.SpawnPlayer();
        S.CurrentGameData.AddToBloodMetalValue(5000, false);
        WeaponData swords = S.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.HomingSwords];
        S.RunnerStage.UISystem.OpenMenu(MenuType.LandingPad);
        StageFixture.RunFrames(60);

        // The auxiliary weapon, Upgrade, Yes.
        foreach (string line in new[] { "MoveHorizontal -1", "Confirm", "MoveVertical -1", "Confirm", "Confirm" }) {
            Program.Enter(line);
        }

        Assert.Equal(1, swords.Rank);
        Assert.Equal(50 - swords.UpgradeCostArray[0][0].Amount, S.CurrentGameData.TrueBloodMetal);
        Assert.True(IsAchieved(AchievementType.UPGRADE_WEAPON));
        Assert.False(IsAchieved(AchievementType.FULLY_UPGRADE_AUX));

        // The last rank, as a later stage allows it: once the menu is back, Upgrade (highlighted
        // again), Yes.
        S.CurrentGameData.MaxUpgradeLevel = swords.RankMax;
        swords.Rank = swords.RankMax - 1;
        S.CurrentGameData.AddToBloodMetalValue(5000, false);
        S.CurrentGameData.BloodOfValfaris = 10;
        Program.Enter("1");
        // The cost panel's heading, above costs that are met.
        Assert.Contains("Resources Required", Program.VisibleTexts());
        Program.Enter("Confirm");
        Program.Enter("Confirm");
        Assert.Equal(swords.RankMax, swords.Rank);
        Assert.True(IsAchieved(AchievementType.FULLY_UPGRADE_AUX));
    }

    [Fact]
    public void OnAStageWithoutModuleSlotsMovingRightFromLaunchStaysOnLaunch() {
        // A stage type that sets no module total, so the loadout grid's module column is empty.
        S.RunnerStage.StageType = StageType.BattleRoom;
        S.SpawnPlayer();
        S.RunnerStage.UISystem.OpenMenu(MenuType.LandingPad);
        StageFixture.RunFrames(60);

        Assert.True(Program.Enter("MoveHorizontal 1"));

        Assert.Equal("LandingPad", Program.OpenMenu());
        Assert.Equal(new Vector2Int(1, 0), S.RunnerStage.UISystem.MenuCurrent.MenuPanelList[0].OptionCurrentSlot2D);
    }

    private static bool IsAchieved(AchievementType achievementType) {
        SteamUserStats.GetAchievement(achievementType.ToString(), out bool achieved);
        return achieved;
    }
}
