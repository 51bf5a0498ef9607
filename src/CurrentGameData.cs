/*
 * Holds the player's persistent run state: the Blood Metal currency and its whole-unit value, the
 * threat level, stat counters, and the weapon and module inventories with their upgrade ranks.
 * Initiate must run first, because it builds every dictionary and list and stores Persistence.
 * NewStage must run next, because it stores the RunnerStage that the HUD updates, the per-stage
 * reset and the secret count all dereference. Getters named CurrentStage subtract a
 * StartOfStageData snapshot from running totals, so they report only what was gained since that
 * snapshot. The reset methods clear different subsets for a new game, New Game Plus, the title
 * screen and a new stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class CurrentGameData : MonoBehaviour
{
	private int _CheckpointCurrent;
	public StageType StageType;

	public int SaveSlot;

	private int _BloodMetal;

	private bool _IsPoweredUp;

	private int _ThreatLevel;

	/// <summary>
	/// Snapshot subtracted by every CurrentStage getter: a getter returns a running total minus the
	/// matching value stored here.
	/// </summary>
	public GameData StartOfStageData;

	public GameData GameData;

	public List<GameClearStatsData> GameClearStatsList;

	private DifficultyType _DifficultyLevel;

	private bool _IsOneHitMode;

	private int _KillCount;

	/// <summary>
	/// Filled lazily by the SecretsDiscovered getter, so it is never returned as null.
	/// </summary>
	private List<string> _SecretsDiscovered;

	private DestroyerType _EquippedDestroyer;

	[HideInInspector]
	public LanguageType LanguageCurrent;

	[HideInInspector]
	public bool HasChosenLanguage;

	public int CheckpointCurrent
	{
		get
		{
			return _CheckpointCurrent;
		}
		set
		{
			_CheckpointCurrent = value;
		}
	}

	public int BloodMetal
	{
		get
		{
			return _BloodMetal;
		}
		private set
		{
			// Out-of-range input is clamped, not rejected: a negative total becomes 0, and
			// anything above BloodMetalLimit is capped there.
			_BloodMetal = Mathf.Clamp(value, 0, Constants.Upgrade.BloodMetalLimit);
			// TrueBloodMetal is recomputed on every write, so it always matches the clamped
			// fragment count; FloorToInt drops any partial unit.
			TrueBloodMetal = Mathf.FloorToInt((float)_BloodMetal * Constants.Upgrade.BloodMetalFragmentMultiplier);
			// Both casts are tested so the setter still works before NewStage has stored a stage,
			// or when the stage has no HUD.
			if ((bool)RunnerStage && (bool)RunnerStage.PlayerHUD)
			{
				RunnerStage.PlayerHUD.UpdateBloodMetal(_BloodMetal, false);
			}
		}
	}

	public int OverallBloodMetal { get; set; }

	public bool IsPoweredUp
	{
		get
		{
			return _IsPoweredUp;
		}
		set
		{
			_IsPoweredUp = value;
			if ((bool)RunnerStage && (bool)RunnerStage.PlayerHUD)
			{
				if (value)
				{
					// The glow takes the currently equipped destroyer's base data, so
					// EquippedDestroyer must name a key that exists in DestroyerWeapons.
					RunnerStage.PlayerHUD.HealthEnergyContainer.ActivatePowerUpGlow(DestroyerWeapons[EquippedDestroyer].BaseData);
				}
				else
				{
					RunnerStage.PlayerHUD.HealthEnergyContainer.DeactivatePowerUpGlow();
				}
			}
		}
	}

	public int GetTrueOverallBloodMetal
	{
		get
		{
			// Converts the unclamped running total with the same floor rule that the BloodMetal
			// setter applies to the clamped value.
			return Mathf.FloorToInt((float)OverallBloodMetal * Constants.Upgrade.BloodMetalFragmentMultiplier);
		}
	}

	public int GetTrueBloodMetalFromValue(int bloodMetal)
	{
		return Mathf.FloorToInt((float)bloodMetal * Constants.Upgrade.BloodMetalFragmentMultiplier);
	}

	public int OrbiterTotal { get; set; }

	public bool[] SoulEaterPiecesFoundArray { get; set; }

	public bool HasSeenPowerUpWindowDescription { get; set; }

	/// <summary>
	/// Both values are overwritten rather than added to; pass false to change the spendable amount
	/// while keeping the running total.
	/// </summary>
	public void SetBloodMetalValue(int bloodMetalValue, bool affectOverallBloodMetal = true)
	{
		BloodMetal = bloodMetalValue;
		if (affectOverallBloodMetal)
		{
			OverallBloodMetal = bloodMetalValue;
		}
	}

	/// <summary>
	/// Adds fragments and raises the threat level at most once per call. With a hypothetical
	/// multiplier of 0.1, going from 9 to 11 fragments lifts TrueBloodMetal from 0 to 1 and
	/// triggers one raise; going from 9 to 31 also triggers only one.
	/// </summary>
	public void AddToBloodMetalValue(int bloodMetalAdd, bool addToThreatLevel, bool affectOverallBloodMetal = true)
	{
		// The whole-unit value is captured before the add so the threat check can tell whether a
		// new whole unit was crossed.
		int trueBloodMetal = TrueBloodMetal;
		BloodMetal += bloodMetalAdd;
		if (affectOverallBloodMetal)
		{
			// OverallBloodMetal is not clamped, so it can keep growing after BloodMetal has hit
			// its cap.
			OverallBloodMetal += bloodMetalAdd;
		}
		// Spending (a negative add) or a gain that stays inside the same whole unit never raises
		// the threat level.
		if (addToThreatLevel && bloodMetalAdd >= 0 && TrueBloodMetal > trueBloodMetal)
		{
			AddToThreatLevel();
		}
	}

	public void GainBloodMetalWithoutThreatIncrease(int total = 1)
	{
		// Converts whole units to fragments by multiplying by BloodMetalFragmentTotal; the running
		// total is still increased.
		AddToBloodMetalValue(total * Constants.Upgrade.BloodMetalFragmentTotal, false);
	}

	public int TrueBloodMetalGainedCurrentStage
	{
		get
		{
			// The fragment difference is floored after subtraction, which can differ from
			// subtracting two floored totals.
			return Mathf.FloorToInt((float)(OverallBloodMetal - StartOfStageData.OverallBloodMetal) * Constants.Upgrade.BloodMetalFragmentMultiplier);
		}
	}

	public int BloodOfValfarisGainedCurrentStage
	{
		get
		{
			return OverallBloodOfValfaris - StartOfStageData.OverallBloodOfValfaris;
		}
	}

	public int ThreatLevel
	{
		get
		{
			return _ThreatLevel;
		}
		private set
		{
			// The private setter clamps to 0..ThreatLevelLimit, while AddToThreatLevel separately
			// stops incrementing once the level reaches 5.
			_ThreatLevel = Mathf.Clamp(value, 0, Constants.ThreatLevelLimit);
		}
	}

	public void SetThreatLevel(int riskLevel)
	{
		ThreatLevel = riskLevel;
	}

	public void AddToThreatLevel()
	{
		if (ThreatLevel < 5)
		{
			ThreatLevel++;
			// Only RunnerStage is null-checked here, so once a stage is set its PlayerHUD must
			// exist for this call to succeed.
			if (RunnerStage != null)
			{
				RunnerStage.PlayerHUD.UpdateRiskLevel();
			}
		}
	}

	public void ResetThreatLevel()
	{
		ThreatLevel = 0;
		// No null check here: NewStage must have stored a stage with a HUD before this is called.
		RunnerStage.PlayerHUD.UpdateRiskLevel();
	}

	public int TrueBloodMetal { get; private set; }

	public StageStartType StageStartType { get; set; }

	public int DeathCount { get; set; }

	public bool DamageTakenCurrentStage { get; set; }

	public int BloodOfValfaris { get; set; }

	public int OverallBloodOfValfaris { get; set; }

	public int NewGameCurrent { get; set; }

	public DifficultyType DifficultyLevel
	{
		get
		{
			return _DifficultyLevel;
		}
		set
		{
			_DifficultyLevel = value;
		}
	}

	public bool IsOneHitMode
	{
		get
		{
			return _IsOneHitMode;
		}
		set
		{
			_IsOneHitMode = value;
		}
	}

	public int JellySpyKills { get; set; }

	public int FuelCanistersDestroyed { get; set; }

	public int KillCount
	{
		get
		{
			return _KillCount;
		}
		set
		{
			_KillCount = value;
			// Equality, not a threshold: the achievement fires only when the count is set to
			// exactly ManyKills. A jump past that value, or the reset to 0, does not fire it.
			if (value == Constants.Achievements.ManyKills)
			{
				Persistence.AchievementManager.UnlockAchievement(AchievementType.KILL_666);
			}
		}
	}

	public int KillCountCurrentStage
	{
		get
		{
			// Example: KillCount 120 with 100 recorded at stage start gives 20.
			return KillCount - StartOfStageData.KillCount;
		}
	}

	public StageType InitialDemoLevel { get; set; }

	public float TimeSeconds { get; set; }

	public float TimeSecondsCurrentStage
	{
		get
		{
			return TimeSeconds - StartOfStageData.TimeSeconds;
		}
	}

	public List<string> SecretsDiscovered
	{
		get
		{
			// The list is created on first read, so callers can use Contains or Add without a null
			// check.
			if (_SecretsDiscovered == null)
			{
				_SecretsDiscovered = new List<string>();
			}
			return _SecretsDiscovered;
		}
		set
		{
			_SecretsDiscovered = value;
		}
	}

	public int SecretsDiscoveredCurrentStage
	{
		get
		{
			int num = 0;
			// Counts only this stage's secret areas whose AreaID is in the list of discoveries,
			// which spans all stages; this needs RunnerStage.
			foreach (AreaTriggerBase areaTriggerBase in RunnerStage.SecretAreaArray)
			{
				if (SecretsDiscovered.Contains(areaTriggerBase.AreaID))
				{
					num++;
				}
			}
			return num;
		}
	}

	public int ChampionsSlain { get; set; }

	public int ChampionsSlainCurrentStage
	{
		get
		{
			return ChampionsSlain - StartOfStageData.ChampionsSlain;
		}
	}

	public int CheckpointsDestroyed { get; set; }

	public int CheckpointsDestroyedCurrentStage
	{
		get
		{
			return CheckpointsDestroyed - StartOfStageData.CheckpointsDestroyed;
		}
	}

	public int ProjectilesSlashed { get; set; }

	public Dictionary<DestroyerType, WeaponData> DestroyerWeapons { get; set; }

	public Dictionary<MeleeType, WeaponData> MeleeWeapons { get; set; }

	public Dictionary<AuxiliaryType, WeaponData> AuxiliaryWeapons { get; set; }

	public Dictionary<ModuleType, ModuleData> Modules { get; set; }

	public DestroyerType EquippedDestroyer
	{
		get
		{
			return _EquippedDestroyer;
		}
		set
		{
			_EquippedDestroyer = value;
			// The colour is refreshed only while powered up; otherwise the new destroyer is just
			// stored, and IsPoweredUp applies its colour later.
			if ((bool)RunnerStage && (bool)RunnerStage.PlayerHUD && IsPoweredUp)
			{
				RunnerStage.PlayerHUD.HealthEnergyContainer.SetPowerUpGlowColour(DestroyerWeapons[value].BaseData);
			}
		}
	}

	public MeleeType EquippedMelee { get; set; }

	public AuxiliaryType EquippedAuxiliary { get; set; }

	public ModuleType[] EquippedModules { get; set; }

	public int ModuleTotal { get; set; }

	public bool ModuleIsEquipped(ModuleType type)
	{
		// Linear scan over every slot; the array is fixed to Constants.ModuleLimit entries by
		// Initiate and ResetValuesForNewGame.
		foreach (ModuleType moduleType in EquippedModules)
		{
			if (moduleType == type)
			{
				return true;
			}
		}
		return false;
	}

	public List<string> CollectedItemList { get; set; }

	public List<string> ActivatedEventListSoft { get; set; }

	public List<string> ActivatedEventListHard { get; set; }

	/// <summary>
	/// Set only by NewStage; until then it is null, and every member that dereferences it depends
	/// on that call.
	/// </summary>
	private RunnerStage RunnerStage { get; set; }

	private Persistence Persistence { get; set; }

	public int WaveTotal { get; set; }

	public int WavesDestroyed { get; set; }

	public int MaxUpgradeLevel { get; set; }

	public MissionCompleteSceneType MissionCompleteType { get; set; }

	public int PlayerBaseHP { get; set; }

	public int UnlockProgress { get; set; }

	public int UnlockProgressExtra { get; set; }

	public bool HasCollectedPowerUp { get; set; }

	public int TutorialProgress { get; set; }

	public bool OneShotModeAvailable { get; set; }

	public bool BloodShatterAvailable { get; set; }

	public int SlashToRestoreEnergyAdviceCount { get; set; }

	public List<DestroyerType> DestroyersFoundOverall { get; set; }

	public List<MeleeType> MeleesFoundOverall { get; set; }

	public List<AuxiliaryType> AuxiliariesFoundOverall { get; set; }

	public List<ModuleType> ModulesFoundOverall { get; set; }

	public StageTimer VGuardShotTimer { get; set; }

	public StageTimer JellyCrawlerTimer { get; set; }

	public StageTimer MaggotTurretTimer { get; set; }

	public StageTimer MountedTurretTimer { get; set; }

	public StageTimer StoneTurretTimer { get; set; }

	public StageTimer TutorialTurretTimer { get; set; }

	public void NewStage(RunnerStage runnerStage)
	{
		RunnerStage = runnerStage;
		// Difficulty is read through the stage's own CurrentGameData reference. Example: a
		// difficulty whose enum value is 1 gives 3 HP.
		PlayerBaseHP = 4 - (int)RunnerStage.CurrentGameData.DifficultyLevel;
		if (IsOneHitMode)
		{
			PlayerBaseHP = 1;
		}
		// The VGuard and mounted turret timers are registered on every stage; the jelly crawler
		// timer is always created but is registered only for Space, Ocean and Cathedral.
		VGuardShotTimer = new StageTimer((int)DifficultyLevel, 3.05f, 2.55f, 2.15f);
		RunnerStage.AddStageTimer(VGuardShotTimer);
		MountedTurretTimer = new StageTimer((int)DifficultyLevel, 2.95f, 2.45f, 2.05f);
		RunnerStage.AddStageTimer(MountedTurretTimer);
		JellyCrawlerTimer = new StageTimer((int)DifficultyLevel, 2.5f, 2.25f, 2f);
		// Reset before the switch so that only Wall, Fortress, Cathedral, ThroneRoom or a New Game
		// Plus can enable it.
		BloodShatterAvailable = false;
		switch (runnerStage.StageType)
		{
		// The default arm handles Tutorial and any unlisted stage type. Only Tutorial sets totals
		// here; the others keep the previous ModuleTotal and MaxUpgradeLevel.
		default:
			if (runnerStage.StageType == StageType.Tutorial)
			{
				ModuleTotal = 2;
				MaxUpgradeLevel = 2;
				TutorialTurretTimer = new StageTimer((int)DifficultyLevel, 2.3f, 2.3f, 2.3f);
				RunnerStage.AddStageTimer(TutorialTurretTimer);
			}
			break;
		case StageType.Space:
			ModuleTotal = 2;
			MaxUpgradeLevel = 2;
			RunnerStage.AddStageTimer(JellyCrawlerTimer);
			break;
		case StageType.Plains:
			ModuleTotal = 2;
			MaxUpgradeLevel = 2;
			MaggotTurretTimer = new StageTimer((int)DifficultyLevel, 2.8f, 2.3f, 2f);
			RunnerStage.AddStageTimer(MaggotTurretTimer);
			StoneTurretTimer = new StageTimer((int)DifficultyLevel, 2.6f, 2.2f, 1.85f);
			RunnerStage.AddStageTimer(StoneTurretTimer);
			break;
		case StageType.OuterCity:
		case StageType.Ruins:
		case StageType.Ocean:
			ModuleTotal = 2;
			MaxUpgradeLevel = 2;
			if (runnerStage.StageType == StageType.Ocean)
			{
				RunnerStage.AddStageTimer(JellyCrawlerTimer);
			}
			break;
		case StageType.Wall:
		case StageType.Fortress:
		case StageType.Cathedral:
			ModuleTotal = 3;
			MaxUpgradeLevel = 3;
			BloodShatterAvailable = true;
			if (runnerStage.StageType == StageType.Cathedral)
			{
				RunnerStage.AddStageTimer(JellyCrawlerTimer);
			}
			break;
		case StageType.ThroneRoom:
		case StageType.BossRush:
			ModuleTotal = 3;
			MaxUpgradeLevel = 3;
			// BossRush gets the higher module and upgrade limits but no Blood Shatter, unless
			// NewGameCurrent overrides it below.
			BloodShatterAvailable = runnerStage.StageType == StageType.ThroneRoom;
			break;
		}
		// Any New Game Plus cycle overrides the per-stage choices, giving the highest limits and
		// Blood Shatter on every stage.
		if (NewGameCurrent > 0)
		{
			ModuleTotal = 3;
			MaxUpgradeLevel = 3;
			BloodShatterAvailable = true;
		}
	}

	public void AutoSetWeaponRanksFromStage(StageType stageType)
	{
		// Stage types not listed, such as Tutorial or BossRush, leave the rank at 0.
		int value = 0;
		switch (stageType)
		{
		case StageType.Space:
		case StageType.Ruins:
			value = 0;
			break;
		case StageType.Plains:
		case StageType.Ocean:
		case StageType.OuterCity:
			value = 1;
			break;
		case StageType.Wall:
		case StageType.Fortress:
		case StageType.Cathedral:
			value = 2;
			break;
		case StageType.ThroneRoom:
			value = 3;
			break;
		}
		SetRanksOfAllWeapons(value);
	}

	public void Initiate(ReferenceHolder referenceHolder, Persistence persistence)
	{
		Persistence = persistence;
		DifficultyLevel = DifficultyType.Normal;
		GameData = new GameData();
		StartOfStageData = new GameData();
		SecretsDiscovered = new List<string>();
		SoulEaterPiecesFoundArray = new bool[Constants.Upgrade.SoulEaterPieceTotal];
		ActivatedEventListSoft = new List<string>();
		ActivatedEventListHard = new List<string>();
		CollectedItemList = new List<string>();
		EquippedModules = new ModuleType[Constants.ModuleLimit];
		DestroyersFoundOverall = new List<DestroyerType>();
		MeleesFoundOverall = new List<MeleeType>();
		AuxiliariesFoundOverall = new List<AuxiliaryType>();
		ModulesFoundOverall = new List<ModuleType>();
		// Rank costs grow from Blood Metal alone to Blood Metal plus 1, then 3, units of Blood of
		// Valfaris; the single table array is passed to every weapon except SoulEater.
		UpgradeCostData[] rank1Costs = new UpgradeCostData[1]
		{
			new UpgradeCostData(ResourceItemType.BloodMetal, Constants.Upgrade.BloodMetalsRequired_Rank1)
		};
		UpgradeCostData[] rank2Costs = new UpgradeCostData[2]
		{
			new UpgradeCostData(ResourceItemType.BloodMetal, Constants.Upgrade.BloodMetalsRequired_Rank2),
			new UpgradeCostData(ResourceItemType.BloodOfValfaris, 1)
		};
		UpgradeCostData[] rank3Costs = new UpgradeCostData[2]
		{
			new UpgradeCostData(ResourceItemType.BloodMetal, Constants.Upgrade.BloodMetalsRequired_Rank3),
			new UpgradeCostData(ResourceItemType.BloodOfValfaris, 3)
		};
		UpgradeCostData[][] array = new UpgradeCostData[3][] { rank1Costs, rank2Costs, rank3Costs };
		// Hellwraith, Bathoryn and HomingSwords are always passed true; every other weapon's
		// ownership follows the release-mode flag.
		bool startWithAllWeapons = persistence.ReleaseModeData.StartWithAllWeapons;
		DestroyerWeapons = new Dictionary<DestroyerType, WeaponData>();
		DestroyerWeapons[DestroyerType.Hellwraith] = new WeaponData(referenceHolder.HellwraithWD, DestroyerType.Hellwraith, true, array);
		DestroyerWeapons[DestroyerType.Hellhammer] = new WeaponData(referenceHolder.HellhammerWD, DestroyerType.Hellhammer, startWithAllWeapons, array);
		DestroyerWeapons[DestroyerType.BringerOfMayhem] = new WeaponData(referenceHolder.BringerOfMayhemWD, DestroyerType.BringerOfMayhem, startWithAllWeapons, array);
		DestroyerWeapons[DestroyerType.Manowar] = new WeaponData(referenceHolder.ManowarWD, DestroyerType.Manowar, startWithAllWeapons, array);
		DestroyerWeapons[DestroyerType.BringerOfLight] = new WeaponData(referenceHolder.BringerOfLightWD, DestroyerType.BringerOfLight, startWithAllWeapons, array);
		UpgradeCostData[] costs4 = new UpgradeCostData[2]
		{
			new UpgradeCostData(ResourceItemType.BloodMetal, 70),
			new UpgradeCostData(ResourceItemType.BloodOfValfaris, 7)
		};
		// SoulEater gets a one-entry cost table (70 Blood Metal, 7 Blood of Valfaris) instead of
		// the shared three-rank table.
		UpgradeCostData[][] soulEaterCosts = new UpgradeCostData[1][] { costs4 };
		DestroyerWeapons[DestroyerType.SoulEater] = new WeaponData(referenceHolder.SoulEaterWD, DestroyerType.SoulEater, startWithAllWeapons, soulEaterCosts);
		MeleeWeapons = new Dictionary<MeleeType, WeaponData>();
		MeleeWeapons[MeleeType.Bathoryn] = new WeaponData(referenceHolder.BathorynWD, MeleeType.Bathoryn, true, array);
		MeleeWeapons[MeleeType.TherionsFist] = new WeaponData(referenceHolder.HammerWD, MeleeType.TherionsFist, startWithAllWeapons, array);
		MeleeWeapons[MeleeType.PlasmaSword] = new WeaponData(referenceHolder.PlasmaSwordWD, MeleeType.PlasmaSword, startWithAllWeapons, array);
		MeleeWeapons[MeleeType.Draconis] = new WeaponData(referenceHolder.DraconisWD, MeleeType.Draconis, startWithAllWeapons, array);
		MeleeWeapons[MeleeType.SwordOfCarnage] = new WeaponData(referenceHolder.SwordOfCarnageWD, MeleeType.SwordOfCarnage, startWithAllWeapons, array);
		MeleeWeapons[MeleeType.IceAxe] = new WeaponData(referenceHolder.IceAxeWD, MeleeType.IceAxe, startWithAllWeapons, array);
		AuxiliaryWeapons = new Dictionary<AuxiliaryType, WeaponData>();
		AuxiliaryWeapons[AuxiliaryType.HomingSwords] = new WeaponData(referenceHolder.HomingMissileWD, AuxiliaryType.HomingSwords, true, array);
		AuxiliaryWeapons[AuxiliaryType.Electroburst] = new WeaponData(referenceHolder.ElectroburstWD, AuxiliaryType.Electroburst, startWithAllWeapons, array);
		AuxiliaryWeapons[AuxiliaryType.BunkerBuster] = new WeaponData(referenceHolder.BunkerBusterWD, AuxiliaryType.BunkerBuster, startWithAllWeapons, array);
		AuxiliaryWeapons[AuxiliaryType.WrathOfKykris] = new WeaponData(referenceHolder.LockOnMissileWD, AuxiliaryType.WrathOfKykris, startWithAllWeapons, array);
		bool startWithAllModules = persistence.ReleaseModeData.StartWithAllModules;
		Modules = new Dictionary<ModuleType, ModuleData>();
		Modules[ModuleType.CrashBurst] = new ModuleData(referenceHolder.CrashBurstMD, startWithAllModules);
		Modules[ModuleType.Reaper] = new ModuleData(referenceHolder.ReaperMD, startWithAllModules);
		Modules[ModuleType.ItemMagnet] = new ModuleData(referenceHolder.ItemMagnetMD, startWithAllModules);
		Modules[ModuleType.RevengeBurst] = new ModuleData(referenceHolder.RevengeBurstMD, startWithAllModules);
		Modules[ModuleType.Reflector] = new ModuleData(referenceHolder.ReflectorMD, startWithAllModules);
		Modules[ModuleType.Locator] = new ModuleData(referenceHolder.LocatorMD, startWithAllModules);
		Modules[ModuleType.Energiser] = new ModuleData(referenceHolder.EnergyRefineryMD, startWithAllModules);
		Modules[ModuleType.HeartOfXyla] = new ModuleData(referenceHolder.HeartOfXylaMD, startWithAllModules);
		Modules[ModuleType.EnergyConverter] = new ModuleData(referenceHolder.EnergyConverterMD, startWithAllModules);
		Modules[ModuleType.SoulOfTheTitan] = new ModuleData(referenceHolder.SoulOfTheTitanMD, startWithAllModules);
		Modules[ModuleType.SoulOfTheBanshee] = new ModuleData(referenceHolder.SoulOfTheBansheeMD, startWithAllModules);
		Modules[ModuleType.Rally] = new ModuleData(referenceHolder.RallyMD, startWithAllModules);
		// Called with false, so the flags set above stay as they are and the three starting
		// weapons are marked owned a second time.
		InitiateInventory(false);
	}

	private void InitiateInventory(bool resetAllFirst)
	{
		// Only ownership and rank are reset; modules have no rank, and equipped selections are
		// handled by the caller.
		if (resetAllFirst)
		{
			foreach (WeaponData value in DestroyerWeapons.Values)
			{
				value.Owned = false;
				value.Rank = 0;
			}
			foreach (WeaponData value in MeleeWeapons.Values)
			{
				value.Owned = false;
				value.Rank = 0;
			}
			foreach (WeaponData value in AuxiliaryWeapons.Values)
			{
				value.Owned = false;
				value.Rank = 0;
			}
			foreach (ModuleData value in Modules.Values)
			{
				value.Owned = false;
			}
		}
		// The three starting weapons are owned after any reset, so a fresh inventory is never
		// empty.
		DestroyerWeapons[DestroyerType.Hellwraith].Owned = true;
		MeleeWeapons[MeleeType.Bathoryn].Owned = true;
		AuxiliaryWeapons[AuxiliaryType.HomingSwords].Owned = true;
	}

	public void AddWeaponsForStage(StageType stageType)
	{
		// Grants the gear a player would have on reaching a stage directly. Stage 2 gets one set
		// plus 45 units, and stage 3 or later gets a further set, rank 1 on five weapons, and 20
		// units instead of the 45.
		int stageNumber = Constants.Scenes.GetStageNumber(stageType);
		if (stageNumber >= 2)
		{
			DestroyerWeapons[DestroyerType.Hellhammer].Owned = true;
			AuxiliaryWeapons[AuxiliaryType.Electroburst].Owned = true;
			Modules[ModuleType.Reaper].Owned = true;
			Modules[ModuleType.CrashBurst].Owned = true;
			// Overwrites equipped slot 0 whatever it held before.
			EquippedModules[0] = ModuleType.Reaper;
			if (stageNumber < 3)
			{
				GainBloodMetalWithoutThreatIncrease(45);
			}
			if (stageNumber >= 3)
			{
				DestroyerWeapons[DestroyerType.BringerOfMayhem].Owned = true;
				MeleeWeapons[MeleeType.PlasmaSword].Owned = true;
				MeleeWeapons[MeleeType.TherionsFist].Owned = true;
				AuxiliaryWeapons[AuxiliaryType.BunkerBuster].Owned = true;
				Modules[ModuleType.ItemMagnet].Owned = true;
				DestroyerWeapons[DestroyerType.Hellwraith].Rank = 1;
				DestroyerWeapons[DestroyerType.Hellhammer].Rank = 1;
				MeleeWeapons[MeleeType.Bathoryn].Rank = 1;
				AuxiliaryWeapons[AuxiliaryType.HomingSwords].Rank = 1;
				AuxiliaryWeapons[AuxiliaryType.BunkerBuster].Rank = 1;
				GainBloodMetalWithoutThreatIncrease(20);
			}
		}
	}

	public void AddAllWeapons()
	{
		foreach (DestroyerType key in DestroyerWeapons.Keys)
		{
			DestroyerWeapons[key].Owned = true;
		}
		foreach (MeleeType key in MeleeWeapons.Keys)
		{
			MeleeWeapons[key].Owned = true;
		}
		foreach (AuxiliaryType key in AuxiliaryWeapons.Keys)
		{
			AuxiliaryWeapons[key].Owned = true;
		}
	}

	public void AddAllModules()
	{
		foreach (ModuleType key in Modules.Keys)
		{
			Modules[key].Owned = true;
		}
	}

	public void SetRanksOfAllWeapons(int rank)
	{
		foreach (DestroyerType key in DestroyerWeapons.Keys)
		{
			DestroyerWeapons[key].Rank = rank;
		}
		foreach (MeleeType key in MeleeWeapons.Keys)
		{
			MeleeWeapons[key].Rank = rank;
		}
		foreach (AuxiliaryType key in AuxiliaryWeapons.Keys)
		{
			AuxiliaryWeapons[key].Rank = rank;
		}
		// SoulEater is excluded from the blanket rank: it stays at 0 except for rank 3, which
		// gives it 1. Example: SetRanksOfAllWeapons(2) leaves it at 0.
		DestroyerWeapons[DestroyerType.SoulEater].Rank = 0;
		if (rank == 3)
		{
			DestroyerWeapons[DestroyerType.SoulEater].Rank = 1;
		}
	}

	public bool CheckIfPlayerOwnsWeapon(WeaponBaseData weaponBaseData)
	{
		switch (weaponBaseData.BaseWeaponType)
		{
		case BaseWeaponType.Destroyer:
			return DestroyerWeapons[weaponBaseData.DestroyerType].Owned;
		case BaseWeaponType.Melee:
			return MeleeWeapons[weaponBaseData.MeleeType].Owned;
		case BaseWeaponType.Auxiliary:
			return AuxiliaryWeapons[weaponBaseData.AuxiliaryType].Owned;
		default:
			return false;
		}
	}

	public int[] GetWeaponTotal
	{
		get
		{
			// Index 0 counts owned weapons and index 1 counts all weapons, across the three weapon
			// dictionaries.
			int[] array = new int[2];
			foreach (WeaponData value in DestroyerWeapons.Values)
			{
				if (value.Owned)
				{
					array[0]++;
				}
				array[1]++;
			}
			foreach (WeaponData value in MeleeWeapons.Values)
			{
				if (value.Owned)
				{
					array[0]++;
				}
				array[1]++;
			}
			foreach (WeaponData value in AuxiliaryWeapons.Values)
			{
				if (value.Owned)
				{
					array[0]++;
				}
				array[1]++;
			}
			return array;
		}
	}

	public int[] GetModuleTotal
	{
		get
		{
			int owned = 0;
			int total = 0;
			foreach (ModuleData value in Modules.Values)
			{
				if (value.Owned)
				{
					owned++;
				}
				total++;
			}
			return new int[2] { owned, total };
		}
	}

	public bool CheckIfPlayerOwnsModule(ModuleType moduleType)
	{
		return Modules[moduleType].Owned;
	}

	public bool HasAtLeastOnePartOfSoulEater
	{
		get
		{
			bool[] soulEaterPiecesFoundArray = SoulEaterPiecesFoundArray;
			foreach (bool flag in soulEaterPiecesFoundArray)
			{
				if (flag)
				{
					return true;
				}
			}
			return false;
		}
	}

	public int GetSoulEaterPieceTotal
	{
		get
		{
			int num = 0;
			foreach (bool flag in SoulEaterPiecesFoundArray)
			{
				if (flag)
				{
					num++;
				}
			}
			return num;
		}
	}

	public bool CheckIfAllWeaponsAreMaxRank()
	{
		// Checks every weapon without exiting early; with empty dictionaries it returns true.
		bool result = true;
		foreach (WeaponData value in DestroyerWeapons.Values)
		{
			if (value.Rank < value.RankMax)
			{
				result = false;
			}
		}
		foreach (WeaponData value in MeleeWeapons.Values)
		{
			if (value.Rank < value.RankMax)
			{
				result = false;
			}
		}
		foreach (WeaponData value in AuxiliaryWeapons.Values)
		{
			if (value.Rank < value.RankMax)
			{
				result = false;
			}
		}
		return result;
	}

	public void ResetValuesForNewGame()
	{
		StageStartType = StageStartType.EnteringNewStage;
		// The inventory is reset before the starting gear is equipped so the equipped weapons are
		// ones that are owned.
		InitiateInventory(true);
		// Goes through the EquippedDestroyer setter, which touches the HUD only while powered up;
		// IsPoweredUp is cleared afterwards.
		EquippedDestroyer = DestroyerType.Hellwraith;
		EquippedMelee = MeleeType.Bathoryn;
		EquippedAuxiliary = AuxiliaryType.HomingSwords;
		EquippedModules = new ModuleType[Constants.ModuleLimit];
		NewGameCurrent = 0;
		SecretsDiscovered.Clear();
		TutorialProgress = 0;
		HasCollectedPowerUp = false;
		BloodOfValfaris = 0;
		SoulEaterPiecesFoundArray = new bool[Constants.Upgrade.SoulEaterPieceTotal];
		ActivatedEventListHard.Clear();
		ActivatedEventListSoft.Clear();
		GameClearStatsList.Clear();
		// Spendable Blood Metal is set without touching the running total, which the shared reset
		// then zeroes; the value is clamped to BloodMetalLimit.
		SetBloodMetalValue(1500, false);
		NewGameAndNewGamePlusResetValues();
	}

	public void ResetValuesForNewGamePlus()
	{
		StageStartType = StageStartType.EnteringNewStage;
		// Keeps the inventory, ranks, Blood Metal, secrets and NewGameCurrent; only the shared
		// statistics are cleared.
		NewGameAndNewGamePlusResetValues();
	}

	private void NewGameAndNewGamePlusResetValues()
	{
		ActivatedEventListHard.Clear();
		ActivatedEventListSoft.Clear();
		HasSeenPowerUpWindowDescription = false;
		// Goes through the IsPoweredUp setter, so the HUD glow is deactivated if a HUD is present.
		IsPoweredUp = false;
		OrbiterTotal = 0;
		DeathCount = 0;
		OverallBloodMetal = 0;
		OverallBloodOfValfaris = 0;
		CheckpointsDestroyed = 0;
		KillCount = 0;
		ChampionsSlain = 0;
		// Written through the private setter, so no HUD refresh happens, unlike ResetThreatLevel.
		ThreatLevel = 0;
		TimeSeconds = 0f;
		ProjectilesSlashed = 0;
		JellySpyKills = 0;
		FuelCanistersDestroyed = 0;
	}

	public void ResetValuesForTitle()
	{
		ActivatedEventListHard.Clear();
		ActivatedEventListSoft.Clear();
		NewGameCurrent = 0;
	}

	public void ResetValuesForNewStage()
	{
		// Needs RunnerStage from NewStage; SecretsDiscovered is kept here, so discoveries carry
		// across stages.
		StageType = RunnerStage.StageType;
		DamageTakenCurrentStage = false;
		CollectedItemList.Clear();
		ActivatedEventListHard.Clear();
		ActivatedEventListSoft.Clear();
		CheckpointCurrent = -1;
	}

	public void UpdateUnlockProgress()
	{
		// Any progress of 5 or more enables the mode; lower values actively disable it rather than
		// leaving it unchanged.
		if (UnlockProgress >= 5)
		{
			OneShotModeAvailable = true;
		}
		else
		{
			OneShotModeAvailable = false;
		}
	}
}
