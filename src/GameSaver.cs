/*
 * Saves and loads game state by snapshotting the live CurrentGameData that Persistence holds.
 * Snapshots are serialized with BinaryFormatter into per-slot or shared .dat files under
 * Application.persistentDataPath and read back through a binder that limits which types a file may
 * name. Slot saves can also write the snapshot back into CurrentGameData, so the in-memory "last
 * saved" data matches the file. On Switch, SaveGame still builds the snapshots but writes no file
 * here, and every load or check returns false. Stage must be set through NewStage before settings
 * saves or the save icon, because both read Stage. Controller maps are cached as XML strings so
 * ReloadMaps can reapply them later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Rewired;
using UnityEngine;

public class GameSaver : MonoBehaviour
{
	/// <summary>
	/// Written into every settings file. PullSettingsFromSaveData ignores a file with a different
	/// number, so raising it makes older settings files be skipped as a whole.
	/// </summary>
	private static int SettingsVersion = 1;

	public Persistence Persistence;

	/// <summary>
	/// Read through Persistence on every access, so it always follows whatever CurrentGameData
	/// object Persistence holds at that moment.
	/// </summary>
	private CurrentGameData CurrentGameData
	{
		get
		{
			return Persistence.CurrentGameData;
		}
	}

	private Stage Stage { get; set; }

	/// <summary>
	/// XML of the keyboard map. SaveAllMaps or LoadAllMaps fills it, and ReloadMaps reads it; null
	/// means no keyboard map is applied.
	/// </summary>
	private string KeyboardMap { get; set; }

	private string MouseMap { get; set; }

	/// <summary>
	/// Joystick map XML keyed by controller name, not id, so a map follows a pad of the same name
	/// across reconnects. It is kept across calls, so entries for pads that are not connected
	/// survive.
	/// </summary>
	private Dictionary<string, string> GamepadMapDictionary { get; set; }

	private GameSaverSwitch NintendoSwitchSaver { get; set; }

	private bool IsNintendoSwitch { get; set; }

	/// <summary>
	/// Set once by ShowSaveIcon. While it refers to a live object, later saves create no second
	/// icon.
	/// </summary>
	private SaveIcon SaveIcon { get; set; }

	public void Initiate(Persistence persistence)
	{
		// The check reads the Persistence field, so that field must already be assigned when this
		// runs.
		if (Persistence.ConsoleType == ConsoleType.Switch)
		{
			NintendoSwitchSaver = base.gameObject.AddComponent<GameSaverSwitch>();
			NintendoSwitchSaver.Initiate();
		}
	}

	public void NewStage(Stage stage)
	{
		Stage = stage;
	}

	public void SaveGame(SaveType saveType)
	{
		SaveGame(saveType, CurrentGameData.SaveSlot);
	}

	/// <summary>
	/// Writes an already-built GameData to the current slot together with the live start-of-stage
	/// data and clear stats. Unlike SaveGame with SaveType.Game, it leaves CurrentGameData.GameData
	/// as it is. On consoles other than PC, it only shows the icon.
	/// </summary>
	public void SavePreparedGameData(GameData gameData)
	{
		SaveType type = SaveType.Game;
		int slot = CurrentGameData.SaveSlot;
		SaveSlotData saveSlotData = new SaveSlotData();
		saveSlotData.GameData = gameData;
		saveSlotData.StartOfLevelData = CurrentGameData.StartOfStageData;
		saveSlotData.GameClearStatsList = CurrentGameData.GameClearStatsList;
		if (Persistence.ConsoleType == ConsoleType.PC)
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			// FileMode.Create truncates any existing file in this slot before the new data is
			// written.
			FileStream fileStream = File.Open(GetPath(type, slot), FileMode.Create);
			binaryFormatter.Serialize(fileStream, saveSlotData);
			fileStream.Close();
		}
		ShowSaveIcon();
	}

	/// <summary>
	/// The PC path opens the target file once before branching, so every save type below writes
	/// into the same truncated stream. Only the slot-type saves show the save icon.
	/// </summary>
	public void SaveGame(SaveType saveType, int slot)
	{
		switch (Persistence.ConsoleType)
		{
		case ConsoleType.PC:
		{
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			FileStream fileStream = File.Open(GetPath(saveType, slot), FileMode.Create);
			switch (saveType)
			{
			case SaveType.Game:
			case SaveType.StartOfLevel:
			case SaveType.GameAndStartOfLevel:
			case SaveType.EquipmentOnly:
			case SaveType.CompletionStats:
			{
				SaveSlotData saveSlotData = CreateSaveSlotDataSnapshot(saveType);
				// Copies the freshly snapshotted halves back into CurrentGameData. For example,
				// StartOfLevel replaces only StartOfStageData and keeps the previously saved
				// GameData, while CompletionStats replaces both.
				switch (saveType)
				{
				case SaveType.Game:
				case SaveType.EquipmentOnly:
					CurrentGameData.GameData = saveSlotData.GameData;
					break;
				case SaveType.StartOfLevel:
					CurrentGameData.StartOfStageData = saveSlotData.StartOfLevelData;
					break;
				case SaveType.GameAndStartOfLevel:
				case SaveType.CompletionStats:
					CurrentGameData.GameData = saveSlotData.GameData;
					CurrentGameData.StartOfStageData = saveSlotData.StartOfLevelData;
					break;
				}
				binaryFormatter.Serialize(fileStream, saveSlotData);
				ShowSaveIcon();
				break;
			}
			case SaveType.Settings:
			{
				binaryFormatter.Serialize(fileStream, CreateSettingsData());
				break;
			}
			case SaveType.OverallProgress:
			{
				binaryFormatter.Serialize(fileStream, CreateOverallProgressData());
				break;
			}
			case SaveType.Controls:
			{
				binaryFormatter.Serialize(fileStream, SaveAllMaps());
				break;
			}
			}
			fileStream.Close();
			break;
		}
		// The snapshot and data builders still run, so CompletionStats still appends to
		// GameClearStatsList. Their results are discarded, however, and, unlike the PC path,
		// nothing is copied back into CurrentGameData.
		case ConsoleType.Switch:
			switch (saveType)
			{
			case SaveType.Game:
			case SaveType.StartOfLevel:
			case SaveType.GameAndStartOfLevel:
			case SaveType.EquipmentOnly:
			case SaveType.CompletionStats:
				CreateSaveSlotDataSnapshot(saveType);
				ShowSaveIcon();
				break;
			case SaveType.Settings:
				CreateSettingsData();
				break;
			case SaveType.OverallProgress:
				CreateOverallProgressData();
				break;
			case SaveType.Controls:
				SaveAllMaps();
				break;
			}
			break;
		}
	}

	/// <summary>
	/// Builds one SaveSlotData from a single GameData snapshot and decides which half it fills. The
	/// other half and the clear-stats list are taken from what CurrentGameData last saved. For
	/// GameAndStartOfLevel and CompletionStats, the same GameData object fills both fields.
	/// </summary>
	private SaveSlotData CreateSaveSlotDataSnapshot(SaveType saveType)
	{
		SaveSlotData saveSlotData = new SaveSlotData();
		bool equipmentOnly = false;
		// EquipmentOnly is the only type that makes the snapshot start from a copy of the last
		// saved GameData rather than from live progress.
		if (saveType == SaveType.EquipmentOnly)
		{
			equipmentOnly = true;
		}
		GameData gameDataSnapshot = GetGameDataSnapshot(equipmentOnly);
		switch (saveType)
		{
		case SaveType.Game:
		case SaveType.EquipmentOnly:
			saveSlotData.GameData = gameDataSnapshot;
			saveSlotData.StartOfLevelData = CurrentGameData.StartOfStageData;
			saveSlotData.GameClearStatsList = CurrentGameData.GameClearStatsList;
			break;
		case SaveType.StartOfLevel:
			saveSlotData.StartOfLevelData = gameDataSnapshot;
			saveSlotData.GameData = CurrentGameData.GameData;
			saveSlotData.GameClearStatsList = CurrentGameData.GameClearStatsList;
			break;
		case SaveType.GameAndStartOfLevel:
			saveSlotData.GameData = gameDataSnapshot;
			saveSlotData.StartOfLevelData = gameDataSnapshot;
			saveSlotData.GameClearStatsList = CurrentGameData.GameClearStatsList;
			break;
		case SaveType.CompletionStats:
		{
			saveSlotData.GameData = gameDataSnapshot;
			saveSlotData.StartOfLevelData = gameDataSnapshot;
			GameClearStatsData gameClearStatsData = default(GameClearStatsData);
			gameClearStatsData.NewGameCurrent = CurrentGameData.NewGameCurrent;
			gameClearStatsData.DifficultyLevel = CurrentGameData.DifficultyLevel;
			gameClearStatsData.IsOneHitMode = CurrentGameData.IsOneHitMode;
			gameClearStatsData.WeaponTotal = CurrentGameData.GetWeaponTotal[0];
			gameClearStatsData.ModuleTotal = CurrentGameData.GetModuleTotal[0];
			gameClearStatsData.KillCount = CurrentGameData.KillCount;
			gameClearStatsData.ChampionsSlain = CurrentGameData.ChampionsSlain;
			gameClearStatsData.DeathCount = CurrentGameData.DeathCount;
			gameClearStatsData.BloodMetal = CurrentGameData.OverallBloodMetal;
			gameClearStatsData.BloodOfValfaris = CurrentGameData.OverallBloodOfValfaris;
			gameClearStatsData.SecretsDiscovered = CurrentGameData.SecretsDiscovered.Count;
			gameClearStatsData.WeaponPiecesFound = CurrentGameData.GetSoulEaterPieceTotal;
			gameClearStatsData.TimeSeconds = CurrentGameData.TimeSeconds;
			// The list is created on first use, because a slot that has never recorded a clear may
			// hold null here.
			if (CurrentGameData.GameClearStatsList == null)
			{
				CurrentGameData.GameClearStatsList = new List<GameClearStatsData>();
			}
			CurrentGameData.GameClearStatsList.Add(gameClearStatsData);
			// Keeps at most nine records, dropping the oldest. For example, nine entries plus this
			// one makes ten, and RemoveAt(0) brings the list back to nine.
			if (CurrentGameData.GameClearStatsList.Count > 9)
			{
				CurrentGameData.GameClearStatsList.RemoveAt(0);
			}
			saveSlotData.GameClearStatsList = CurrentGameData.GameClearStatsList;
			break;
		}
		}
		return saveSlotData;
	}

	/// <summary>
	/// Builds a new GameData. With equipmentOnly, it starts as a copy of the last saved GameData,
	/// so stage, checkpoint, currencies, kills and time stay at their saved values. Only the fields
	/// set after the if/else are taken from live state. Otherwise all of these fields are read from
	/// live state.
	/// </summary>
	public GameData GetGameDataSnapshot(bool equipmentOnly)
	{
		GameData gameData = new GameData();
		if (equipmentOnly)
		{
			gameData.Copy(CurrentGameData.GameData);
		}
		else
		{
			gameData.StageType = CurrentGameData.StageType;
			gameData.CheckpointCurrent = CurrentGameData.CheckpointCurrent;
			gameData.NewGameCurrent = CurrentGameData.NewGameCurrent;
			gameData.Difficulty = CurrentGameData.DifficultyLevel;
			gameData.IsOneHitMode = CurrentGameData.IsOneHitMode;
			gameData.BloodMetal = CurrentGameData.BloodMetal;
			gameData.OverallBloodMetal = CurrentGameData.OverallBloodMetal;
			gameData.BloodOfValfaris = CurrentGameData.BloodOfValfaris;
			gameData.OverallBloodOfValfaris = CurrentGameData.OverallBloodOfValfaris;
			gameData.KillCount = CurrentGameData.KillCount;
			gameData.ChampionsSlain = CurrentGameData.ChampionsSlain;
			gameData.JellySpyKills = CurrentGameData.JellySpyKills;
			gameData.FuelCanistersDestroyed = CurrentGameData.FuelCanistersDestroyed;
			gameData.TimeSeconds = CurrentGameData.TimeSeconds;
			gameData.CheckpointsDestroyed = CurrentGameData.CheckpointsDestroyed;
		}
		gameData.DeathCount = CurrentGameData.DeathCount;
		gameData.DamageTakenCurrentStage = CurrentGameData.DamageTakenCurrentStage;
		gameData.OrbiterTotal = CurrentGameData.OrbiterTotal;
		gameData.IsPoweredUp = CurrentGameData.IsPoweredUp;
		// The array object itself is assigned rather than copied, so the snapshot and the live
		// data share it.
		gameData.SoulEaterPiecesFoundArray = CurrentGameData.SoulEaterPiecesFoundArray;
		gameData.SecretsDiscovered = CurrentGameData.SecretsDiscovered;
		gameData.EquippedDestroyer = CurrentGameData.EquippedDestroyer;
		gameData.EquippedMelee = CurrentGameData.EquippedMelee;
		gameData.EquippedAuxiliary = CurrentGameData.EquippedAuxiliary;
		// Unlike the line above, the equipped modules get a fresh array of Constants.ModuleLimit
		// slots. Later live changes therefore do not leak into the snapshot. The live array must
		// have at least that many entries.
		gameData.EquippedModules = new ModuleType[Constants.ModuleLimit];
		for (int i = 0; i < gameData.EquippedModules.Length; i++)
		{
			gameData.EquippedModules[i] = CurrentGameData.EquippedModules[i];
		}
		gameData.TutorialProgress = CurrentGameData.TutorialProgress;
		gameData.HasCollectedPowerUp = CurrentGameData.HasCollectedPowerUp;
		gameData.HasSeenPowerUpWindowDescription = CurrentGameData.HasSeenPowerUpWindowDescription;
		Dictionary<DestroyerType, SavedWeaponData> destroyerInventory = new Dictionary<DestroyerType, SavedWeaponData>();
		Dictionary<MeleeType, SavedWeaponData> meleeInventory = new Dictionary<MeleeType, SavedWeaponData>();
		Dictionary<AuxiliaryType, SavedWeaponData> auxiliaryInventory = new Dictionary<AuxiliaryType, SavedWeaponData>();
		Dictionary<ModuleType, bool> moduleInventory = new Dictionary<ModuleType, bool>();
		// The inventories are rebuilt as new dictionaries holding only ownership and rank per
		// weapon. Key value 0 is skipped, so it never appears in a save.
		foreach (DestroyerType key in CurrentGameData.DestroyerWeapons.Keys)
		{
			if (key != 0)
			{
				destroyerInventory[key] = CreateSavedWeaponData(CurrentGameData.DestroyerWeapons[key]);
			}
		}
		foreach (MeleeType key in CurrentGameData.MeleeWeapons.Keys)
		{
			if (key != 0)
			{
				meleeInventory[key] = CreateSavedWeaponData(CurrentGameData.MeleeWeapons[key]);
			}
		}
		foreach (AuxiliaryType key in CurrentGameData.AuxiliaryWeapons.Keys)
		{
			if (key != 0)
			{
				auxiliaryInventory[key] = CreateSavedWeaponData(CurrentGameData.AuxiliaryWeapons[key]);
			}
		}
		foreach (ModuleType key in CurrentGameData.Modules.Keys)
		{
			if (key != 0)
			{
				moduleInventory[key] = CurrentGameData.Modules[key].Owned;
			}
		}
		gameData.DestroyerInventory = destroyerInventory;
		gameData.MeleeInventory = meleeInventory;
		gameData.AuxiliaryInventory = auxiliaryInventory;
		gameData.ModuleInventory = moduleInventory;
		return gameData;
	}

	private SavedWeaponData CreateSavedWeaponData(WeaponData weaponData)
	{
		return new SavedWeaponData(weaponData.Owned, weaponData.Rank);
	}

	/// <summary>
	/// Writes a default-constructed SaveSlotData to the slot's game file, replacing whatever was
	/// there. It uses the file path regardless of console type.
	/// </summary>
	public void SaveFreshGameData(int slot)
	{
		BinaryFormatter binaryFormatter = new BinaryFormatter();
		FileStream fileStream = File.Open(GetPath(SaveType.Game, slot), FileMode.Create);
		SaveSlotData saveSlotData = new SaveSlotData();
		binaryFormatter.Serialize(fileStream, saveSlotData);
		fileStream.Close();
	}

	public void LoadGame(SaveType saveType)
	{
		LoadGame(saveType, CurrentGameData.SaveSlot);
	}

	/// <summary>
	/// Reads only the GameData from a slot file and leaves CurrentGameData untouched. It returns
	/// false, with gameData as a new empty GameData, when the file is missing, fails to deserialize
	/// or holds another type, or when not on PC. On success gameData may still be null if the
	/// file's slot held none.
	/// </summary>
	public bool CheckGameData(int slot, out GameData gameData)
	{
		gameData = new GameData();
		SaveType type = SaveType.Game;
		switch (Persistence.ConsoleType)
		{
		case ConsoleType.PC:
			if (PathExists(type, slot))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new SaveDataBinder();
				FileStream fileStream = File.Open(GetPath(type, slot), FileMode.Open);
				SaveSlotData saveSlotData = null;
				try
				{
					// The cast sits inside the try, so a file whose root object is not a
					// SaveSlotData is caught here too and returns false.
					saveSlotData = (SaveSlotData)binaryFormatter.Deserialize(fileStream);
				}
				catch (Exception ex)
				{
					Debug.Log(ex.Message);
					fileStream.Close();
					return false;
				}
				gameData = saveSlotData.GameData;
				fileStream.Close();
				return true;
			}
			return false;
		case ConsoleType.Switch:
		default:
			return false;
		}
	}

	/// <summary>
	/// SaveType.CompletionStats maps to the same Slot_ file as game saves, so this reads the same
	/// file as CheckGameData but also returns the clear-stats list. On failure gameData is null and
	/// the list is empty.
	/// </summary>
	public bool CheckCompletionData(int slot, out List<GameClearStatsData> gameClearStatsList, out GameData gameData)
	{
		gameClearStatsList = new List<GameClearStatsData>();
		gameData = null;
		SaveType type = SaveType.CompletionStats;
		switch (Persistence.ConsoleType)
		{
		case ConsoleType.PC:
			if (PathExists(type, slot))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new SaveDataBinder();
				FileStream fileStream = File.Open(GetPath(type, slot), FileMode.Open);
				SaveSlotData saveSlotData = null;
				try
				{
					saveSlotData = (SaveSlotData)binaryFormatter.Deserialize(fileStream);
				}
				catch (Exception ex)
				{
					Debug.Log(ex.Message);
					fileStream.Close();
					return false;
				}
				gameClearStatsList = saveSlotData.GameClearStatsList;
				gameData = saveSlotData.GameData;
				fileStream.Close();
				return true;
			}
			return false;
		case ConsoleType.Switch:
		default:
			return false;
		}
	}

	/// <summary>
	/// Returns true only after a file was found and read on PC. Missing files, read failures and
	/// Switch all return false with CurrentGameData unchanged. A SaveType with no case below, such
	/// as EquipmentOnly, opens and closes the file and still returns true.
	/// </summary>
	public bool LoadGame(SaveType loadType, int slot)
	{
		switch (Persistence.ConsoleType)
		{
		case ConsoleType.PC:
			if (PathExists(loadType, slot))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new SaveDataBinder();
				FileStream fileStream = File.Open(GetPath(loadType, slot), FileMode.Open);
				switch (loadType)
				{
				case SaveType.Game:
				case SaveType.StartOfLevel:
				case SaveType.GameAndStartOfLevel:
				case SaveType.CompletionStats:
				{
					SaveSlotData saveSlotData = null;
					try
					{
						saveSlotData = (SaveSlotData)binaryFormatter.Deserialize(fileStream);
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
						fileStream.Close();
						return false;
					}
					// Every slot-type load replaces all three slot fields and then hard-pulls from
					// the GameData half. So StartOfLevel and CompletionStats loads apply the same
					// values as a Game load.
					CurrentGameData.GameData = saveSlotData.GameData;
					CurrentGameData.StartOfStageData = saveSlotData.StartOfLevelData;
					CurrentGameData.GameClearStatsList = saveSlotData.GameClearStatsList;
					PullFromGameData(saveSlotData.GameData, true);
					break;
				}
				case SaveType.Settings:
				{
					SettingsData settingsData = null;
					try
					{
						settingsData = (SettingsData)binaryFormatter.Deserialize(fileStream);
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
						fileStream.Close();
						return false;
					}
					PullSettingsFromSaveData(settingsData);
					break;
				}
				case SaveType.Controls:
				{
					ControlsData controlsData = null;
					try
					{
						controlsData = (ControlsData)binaryFormatter.Deserialize(fileStream);
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
						fileStream.Close();
						return false;
					}
					// Only a non-null object is applied, so an empty controls file keeps the
					// current maps.
					if (controlsData != null)
					{
						LoadAllMaps(controlsData);
					}
					break;
				}
				case SaveType.OverallProgress:
				{
					OverallProgressData overallProgressData = null;
					try
					{
						overallProgressData = (OverallProgressData)binaryFormatter.Deserialize(fileStream);
					}
					catch (Exception ex)
					{
						Debug.Log(ex.Message);
						fileStream.Close();
						return false;
					}
					PullOverallProgressFromSaveData(overallProgressData);
					break;
				}
				}
				fileStream.Close();
				return true;
			}
			return false;
		case ConsoleType.Switch:
		default:
			return false;
		}
	}

	/// <summary>
	/// Reads Stage.ManualTurnOn, so NewStage must have been called before saving settings.
	/// </summary>
	public SettingsData CreateSettingsData()
	{
		SettingsData settingsData = new SettingsData();
		settingsData.SettingsVersion = SettingsVersion;
		settingsData.VolumeMaster = StaticGameData.VolumeMaster;
		settingsData.VolumeSFX = StaticGameData.VolumeSFX;
		settingsData.VolumeMusic = StaticGameData.VolumeMusic;
		settingsData.LanguageType = CurrentGameData.LanguageCurrent;
		settingsData.HasChosenLanguage = CurrentGameData.HasChosenLanguage;
		settingsData.ManualTurnOn = Stage.ManualTurnOn;
		settingsData.VSyncOn = StaticGameData.VSyncOn;
		settingsData.FrameRateLimit = StaticGameData.FrameRateLimit;
		return settingsData;
	}

	public void PullSettingsFromSaveData(SettingsData settingsData)
	{
		// On a version mismatch nothing is applied, including volume, VSync and language, so all
		// defaults stay in effect.
		if (settingsData.SettingsVersion != SettingsVersion)
		{
			return;
		}
		StaticGameData.VolumeMaster = settingsData.VolumeMaster;
		StaticGameData.VolumeSFX = settingsData.VolumeSFX;
		StaticGameData.VolumeMusic = settingsData.VolumeMusic;
		CurrentGameData.HasChosenLanguage = settingsData.HasChosenLanguage;
		Stage.ManualTurnOn = settingsData.ManualTurnOn;
		StaticGameData.VSyncOn = settingsData.VSyncOn;
		StaticGameData.FrameRateLimit = settingsData.FrameRateLimit;
		// The saved language is applied only once the player has chosen one. Otherwise
		// LanguageType in the file is ignored.
		if (settingsData.HasChosenLanguage)
		{
			Persistence.XMLReader.SetLanguage(settingsData.LanguageType);
		}
	}

	public OverallProgressData CreateOverallProgressData()
	{
		OverallProgressData overallProgressData = new OverallProgressData();
		overallProgressData.UnlockProgress = CurrentGameData.UnlockProgress;
		overallProgressData.UnlockProgressExtra = CurrentGameData.UnlockProgressExtra;
		overallProgressData.DestroyersFound = CurrentGameData.DestroyersFoundOverall;
		overallProgressData.MeleesFound = CurrentGameData.MeleesFoundOverall;
		overallProgressData.AuxiliariesFound = CurrentGameData.AuxiliariesFoundOverall;
		overallProgressData.ModulesFound = CurrentGameData.ModulesFoundOverall;
		return overallProgressData;
	}

	/// <summary>
	/// Unlock progress is always overwritten. Each found-list is replaced only when the file has
	/// one, so a null list in an older file keeps the list already in memory.
	/// </summary>
	private void PullOverallProgressFromSaveData(OverallProgressData overallProgressData)
	{
		CurrentGameData.UnlockProgress = overallProgressData.UnlockProgress;
		CurrentGameData.UnlockProgressExtra = overallProgressData.UnlockProgressExtra;
		if (overallProgressData.DestroyersFound != null)
		{
			CurrentGameData.DestroyersFoundOverall = overallProgressData.DestroyersFound;
		}
		if (overallProgressData.MeleesFound != null)
		{
			CurrentGameData.MeleesFoundOverall = overallProgressData.MeleesFound;
		}
		if (overallProgressData.AuxiliariesFound != null)
		{
			CurrentGameData.AuxiliariesFoundOverall = overallProgressData.AuxiliariesFound;
		}
		if (overallProgressData.ModulesFound != null)
		{
			CurrentGameData.ModulesFoundOverall = overallProgressData.ModulesFound;
		}
	}

	/// <summary>
	/// Merges owned equipment from every readable slot file, indexes 0 to SaveSlotTotal - 1, into
	/// the overall found-lists without duplicates. It returns true if at least one entry was added.
	/// Only keys present in the live dictionaries are checked, and the found-lists must be
	/// non-null.
	/// </summary>
	public bool PullOverallEquipmentFoundFromAllSaveSlots()
	{
		bool result = false;
		for (int i = 0; i < Constants.Save.SaveSlotTotal; i++)
		{
			GameData gameData = null;
			if (!CheckGameData(i, out gameData))
			{
				continue;
			}
			if (gameData.DestroyerInventory != null)
			{
				foreach (DestroyerType key in CurrentGameData.DestroyerWeapons.Keys)
				{
					if (key != 0 && gameData.DestroyerInventory.ContainsKey(key) && gameData.DestroyerInventory[key].Owned && !CurrentGameData.DestroyersFoundOverall.Contains(key))
					{
						CurrentGameData.DestroyersFoundOverall.Add(key);
						result = true;
					}
				}
			}
			if (gameData.MeleeInventory != null)
			{
				foreach (MeleeType key in CurrentGameData.MeleeWeapons.Keys)
				{
					if (key != 0 && gameData.MeleeInventory.ContainsKey(key) && gameData.MeleeInventory[key].Owned && !CurrentGameData.MeleesFoundOverall.Contains(key))
					{
						CurrentGameData.MeleesFoundOverall.Add(key);
						result = true;
					}
				}
			}
			if (gameData.AuxiliaryInventory != null)
			{
				foreach (AuxiliaryType key in CurrentGameData.AuxiliaryWeapons.Keys)
				{
					if (key != 0 && gameData.AuxiliaryInventory.ContainsKey(key) && gameData.AuxiliaryInventory[key].Owned && !CurrentGameData.AuxiliariesFoundOverall.Contains(key))
					{
						CurrentGameData.AuxiliariesFoundOverall.Add(key);
						result = true;
					}
				}
			}
			// A slot without a module inventory skips straight to the next slot. Its weapon
			// results above are already merged.
			if (gameData.ModuleInventory == null)
			{
				continue;
			}
			foreach (ModuleType key in CurrentGameData.Modules.Keys)
			{
				if (key != 0 && gameData.ModuleInventory.ContainsKey(key) && gameData.ModuleInventory[key] && !CurrentGameData.ModulesFoundOverall.Contains(key))
				{
					CurrentGameData.ModulesFoundOverall.Add(key);
					result = true;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Applies a GameData to live state. Counters and progress are always overwritten, and
	/// inventories are updated per key. With hardPull, time and every equipped item are also taken
	/// from the save. Otherwise the current equipment is kept unless it stops being owned once the
	/// inventory has been updated.
	/// </summary>
	public void PullFromGameData(GameData gameData, bool hardPull)
	{
		CurrentGameData.StageType = gameData.StageType;
		CurrentGameData.DeathCount = gameData.DeathCount;
		CurrentGameData.DamageTakenCurrentStage = gameData.DamageTakenCurrentStage;
		CurrentGameData.CheckpointCurrent = gameData.CheckpointCurrent;
		CurrentGameData.NewGameCurrent = gameData.NewGameCurrent;
		CurrentGameData.DifficultyLevel = gameData.Difficulty;
		CurrentGameData.IsOneHitMode = gameData.IsOneHitMode;
		CurrentGameData.SetBloodMetalValue(gameData.BloodMetal, false);
		CurrentGameData.OverallBloodMetal = gameData.OverallBloodMetal;
		CurrentGameData.BloodOfValfaris = gameData.BloodOfValfaris;
		CurrentGameData.OverallBloodOfValfaris = gameData.OverallBloodOfValfaris;
		CurrentGameData.SetThreatLevel(gameData.ThreatLevel);
		CurrentGameData.KillCount = gameData.KillCount;
		CurrentGameData.ChampionsSlain = gameData.ChampionsSlain;
		CurrentGameData.OrbiterTotal = gameData.OrbiterTotal;
		CurrentGameData.IsPoweredUp = gameData.IsPoweredUp;
		// A null array or collection in an older save leaves the live one in place instead of
		// nulling it.
		if (gameData.SoulEaterPiecesFoundArray != null)
		{
			CurrentGameData.SoulEaterPiecesFoundArray = gameData.SoulEaterPiecesFoundArray;
		}
		if (gameData.SecretsDiscovered != null)
		{
			CurrentGameData.SecretsDiscovered = gameData.SecretsDiscovered;
		}
		CurrentGameData.JellySpyKills = gameData.JellySpyKills;
		CurrentGameData.FuelCanistersDestroyed = gameData.FuelCanistersDestroyed;
		CurrentGameData.TutorialProgress = gameData.TutorialProgress;
		CurrentGameData.HasCollectedPowerUp = gameData.HasCollectedPowerUp;
		CurrentGameData.HasSeenPowerUpWindowDescription = gameData.HasSeenPowerUpWindowDescription;
		CurrentGameData.CheckpointsDestroyed = gameData.CheckpointsDestroyed;
		// Inventories must be updated before the equipment checks below, because those checks test
		// Owned on the updated entries.
		if (gameData.DestroyerInventory != null)
		{
			foreach (DestroyerType key in CurrentGameData.DestroyerWeapons.Keys)
			{
				if (key != 0 && gameData.DestroyerInventory.ContainsKey(key))
				{
					CurrentGameData.DestroyerWeapons[key].UpdateFromSaveData(gameData.DestroyerInventory[key]);
				}
			}
		}
		if (gameData.MeleeInventory != null)
		{
			foreach (MeleeType key in CurrentGameData.MeleeWeapons.Keys)
			{
				if (key != 0 && gameData.MeleeInventory.ContainsKey(key))
				{
					CurrentGameData.MeleeWeapons[key].UpdateFromSaveData(gameData.MeleeInventory[key]);
				}
			}
		}
		if (gameData.AuxiliaryInventory != null)
		{
			foreach (AuxiliaryType key in CurrentGameData.AuxiliaryWeapons.Keys)
			{
				if (key != 0 && gameData.AuxiliaryInventory.ContainsKey(key))
				{
					CurrentGameData.AuxiliaryWeapons[key].UpdateFromSaveData(gameData.AuxiliaryInventory[key]);
				}
			}
		}
		if (gameData.ModuleInventory != null)
		{
			foreach (ModuleType key in CurrentGameData.Modules.Keys)
			{
				if (key != 0 && gameData.ModuleInventory.ContainsKey(key))
				{
					CurrentGameData.Modules[key].Owned = gameData.ModuleInventory[key];
				}
			}
		}
		if (hardPull)
		{
			CurrentGameData.TimeSeconds = gameData.TimeSeconds;
			CurrentGameData.EquippedDestroyer = gameData.EquippedDestroyer;
			CurrentGameData.EquippedMelee = gameData.EquippedMelee;
			CurrentGameData.EquippedAuxiliary = gameData.EquippedAuxiliary;
			// Loops over the live array's length, so the saved EquippedModules must be non-null
			// and at least that long.
			for (int i = 0; i < CurrentGameData.EquippedModules.Length; i++)
			{
				CurrentGameData.EquippedModules[i] = gameData.EquippedModules[i];
			}
			return;
		}
		// Soft pull example: if the equipped destroyer is still owned after the update, it stays
		// equipped; if not, the save's choice is equipped. A save with no destroyer inventory
		// always supplies the equipped destroyer.
		if (gameData.DestroyerInventory != null)
		{
			if (!CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].Owned)
			{
				CurrentGameData.EquippedDestroyer = gameData.EquippedDestroyer;
			}
		}
		else
		{
			CurrentGameData.EquippedDestroyer = gameData.EquippedDestroyer;
		}
		if (gameData.MeleeInventory != null)
		{
			if (!CurrentGameData.MeleeWeapons[CurrentGameData.EquippedMelee].Owned)
			{
				CurrentGameData.EquippedMelee = gameData.EquippedMelee;
			}
		}
		else
		{
			CurrentGameData.EquippedMelee = gameData.EquippedMelee;
		}
		if (gameData.AuxiliaryInventory != null)
		{
			if (!CurrentGameData.AuxiliaryWeapons[CurrentGameData.EquippedAuxiliary].Owned)
			{
				CurrentGameData.EquippedAuxiliary = gameData.EquippedAuxiliary;
			}
		}
		else
		{
			CurrentGameData.EquippedAuxiliary = gameData.EquippedAuxiliary;
		}
		if (gameData.EquippedModules == null)
		{
			return;
		}
		// An empty module slot (0) and a still-owned module are kept. Only an equipped module no
		// longer owned is replaced with the save's module for that slot.
		for (int j = 0; j < CurrentGameData.EquippedModules.Length; j++)
		{
			if (gameData.ModuleInventory != null)
			{
				if (CurrentGameData.EquippedModules[j] != 0 && !CurrentGameData.Modules[CurrentGameData.EquippedModules[j]].Owned)
				{
					CurrentGameData.EquippedModules[j] = gameData.EquippedModules[j];
				}
			}
			else
			{
				CurrentGameData.EquippedModules[j] = gameData.EquippedModules[j];
			}
		}
	}

	/// <summary>
	/// Collects the Rewired player's maps as XML into the cached fields and returns them wrapped in
	/// ControlsData. Joystick maps are keyed by controller name, so two maps for the same name
	/// leave the later one. The last keyboard or mouse map seen wins.
	/// </summary>
	private ControlsData SaveAllMaps()
	{
		PlayerSaveData saveData = Persistence.InputManager.RewiredPlayer.GetSaveData(true);
		if (GamepadMapDictionary == null)
		{
			GamepadMapDictionary = new Dictionary<string, string>();
		}
		foreach (ControllerMapSaveData allControllerMapSaveData in saveData.AllControllerMapSaveData)
		{
			switch (allControllerMapSaveData.map.controllerType)
			{
			case ControllerType.Joystick:
			{
				string name = allControllerMapSaveData.map.controller.name;
				GamepadMapDictionary[name] = allControllerMapSaveData.map.ToXmlString();
				break;
			}
			case ControllerType.Keyboard:
				KeyboardMap = allControllerMapSaveData.map.ToXmlString();
				break;
			case ControllerType.Mouse:
				MouseMap = allControllerMapSaveData.map.ToXmlString();
				break;
			}
		}
		// The returned object is built from the same dictionary instance this class keeps caching
		// into.
		return new ControlsData(GamepadMapDictionary, KeyboardMap, MouseMap);
	}

	/// <summary>
	/// Applies the cached XML maps to the Rewired player. Keyboard and mouse use id 0. Joysticks
	/// are matched by name among those currently connected and use each joystick's id. Cached maps
	/// for absent pads remain for a later call.
	/// </summary>
	public void ReloadMaps()
	{
		Rewired.Player rewiredPlayer = Persistence.InputManager.RewiredPlayer;
		if (KeyboardMap != null)
		{
			rewiredPlayer.controllers.maps.AddMapFromXml(ControllerType.Keyboard, 0, KeyboardMap);
		}
		if (MouseMap != null)
		{
			rewiredPlayer.controllers.maps.AddMapFromXml(ControllerType.Mouse, 0, MouseMap);
		}
		if (GamepadMapDictionary == null)
		{
			return;
		}
		foreach (Joystick joystick in rewiredPlayer.controllers.Joysticks)
		{
			if (GamepadMapDictionary.ContainsKey(joystick.name))
			{
				rewiredPlayer.controllers.maps.AddMapFromXml(ControllerType.Joystick, joystick.id, GamepadMapDictionary[joystick.name]);
			}
		}
	}

	/// <summary>
	/// The caches must be replaced before ReloadMaps, which applies only what is in the fields.
	/// </summary>
	private void LoadAllMaps(ControlsData controlsData)
	{
		KeyboardMap = controlsData.KeyboardMap;
		MouseMap = controlsData.MouseMap;
		GamepadMapDictionary = controlsData.GamepadMapDictionary;
		ReloadMaps();
	}

	/// <summary>
	/// The icon is made only when the stage has a UI system and no icon exists. Unity's overloaded
	/// null check treats a destroyed icon as null, so one appears again once the earlier icon has
	/// been destroyed.
	/// </summary>
	private void ShowSaveIcon()
	{
		if (Stage.UISystem != null && SaveIcon == null)
		{
			SaveIcon = Stage.UISystem.CreateUIElement(Stage.UISystem.SaveIconObj, Stage.UISystem.transform, new Vector2(-60f, 55f), new Vector2(1f, 0f)).GetComponent<SaveIcon>();
			SaveIcon.StartFadeInOutGlow();
		}
	}

	public bool PathExists(SaveType type)
	{
		return PathExists(type, CurrentGameData.SaveSlot);
	}

	public bool PathExists(SaveType type, int slot)
	{
		string path = GetPath(type, slot);
		return File.Exists(path);
	}

	/// <summary>
	/// Creating the directory is a side effect even of PathExists checks. For example, slot 2 with
	/// SaveType.Game gives persistentDataPath + "/MechaTherion_Slot_2.dat", or
	/// "/MechaTherionDemo_Slot_2.dat" in the demo save folder. All five slot-type saves share that
	/// one file.
	/// </summary>
	private string GetPath(SaveType type, int slot)
	{
		string directory = GetDirectory(type, slot);
		if (!Directory.Exists(directory))
		{
			Directory.CreateDirectory(directory);
		}
		string text = "/MechaTherion_";
		if (Persistence.ReleaseModeData.UsesDemoSaveFolder)
		{
			text = "/MechaTherionDemo_";
		}
		return directory + text + GetFileName(type, slot) + ".dat";
	}

	/// <summary>
	/// Both arguments are ignored, so every save file lives directly in
	/// Application.persistentDataPath.
	/// </summary>
	public string GetDirectory(SaveType type, int slot)
	{
		return Application.persistentDataPath;
	}

	private string GetFileName(SaveType type, int slot)
	{
		switch (type)
		{
		case SaveType.Game:
		case SaveType.StartOfLevel:
		case SaveType.GameAndStartOfLevel:
		case SaveType.EquipmentOnly:
		case SaveType.CompletionStats:
			return "Slot_" + slot;
		case SaveType.OverallProgress:
			return "Progress";
		case SaveType.Settings:
			return "Settings";
		case SaveType.Controls:
			return "Controls";
		default:
			return "";
		}
	}

	/// <summary>
	/// Lets a save file name only the game's own types and the generic lists, dictionaries and
	/// comparers of them that the saves hold, so that a file from elsewhere can't have the
	/// formatter build any other type.
	/// </summary>
	private class SaveDataBinder : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			// An assembly-qualified name that cannot be resolved yields null and is rejected like
			// a disallowed type. The exception comes out of Deserialize, inside the callers' try
			// blocks, so the load returns false.
			Type type = Type.GetType(typeName + ", " + assemblyName);
			if (type == null || !IsSaveType(type))
			{
				throw new SerializationException("A save file can't hold " + typeName);
			}
			return type;
		}

		/// <summary>
		/// Checks a type recursively. A non-generic type passes if it comes from this game's
		/// assembly, is primitive, or is string. A generic type passes only if it is List,
		/// Dictionary, KeyValuePair or a direct EqualityComparer subclass, and every type argument
		/// passes too. For example, Dictionary&lt;DestroyerType, SavedWeaponData&gt; passes because
		/// both arguments come from the game's assembly.
		/// </summary>
		private static bool IsSaveType(Type type)
		{
			if (!type.IsGenericType)
			{
				return type.Assembly == typeof(GameSaver).Assembly || type.IsPrimitive || type == typeof(string);
			}
			Type definition = type.GetGenericTypeDefinition();
			bool isCollection = definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>) || (type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>));
			return isCollection && Array.TrueForAll(type.GetGenericArguments(), IsSaveType);
		}
	}
}
