/*
 * Base for menus that list saved completion stats for the slot in the static SaveSlot. CreateMenu
 * makes an invisible holder before the base setup runs. StatsPanel holds the panels that rows are
 * drawn into, and CreateStatsPanels is an empty virtual here. ShowStats loads the slot's saved
 * clear records and starts one coroutine per panel, and each coroutine reveals its rows 0.13
 * seconds apart. Close clears the panels and destroys the holder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuStatsBase : MenuBase
{
	/// <summary>
	/// Static and shared: other menus set it before opening this one, as
	/// MenuStartNewGamePlus.ViewStats does.
	/// </summary>
	public static int SaveSlot = 1;

	protected UIText TitleText { get; set; }
	protected UIElement[] StatsPanel { get; set; }
	/// <summary>
	/// True here, which hides the journey header in RoutineShowStats; a false override shows it.
	/// </summary>
	protected virtual bool IsMissionCompletionScreen { get { return true; } }
	protected UIElement StatsPanelHolder { get; set; }


	/////////////////////////////////////////
	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		// Made before base.CreateMenu, so the holder already exists during the base setup.
		StatsPanelHolder = UISystem.CreateInvisiblePanel(UISystem.transform, Vector2.zero, AnchorMiddle);

		base.CreateMenu(useOptionCurrentMemory);
	}

	/////////////////////////////////////////
	protected virtual void CreateStatsPanels()
	{
	}

	/////////////////////////////////////////
	protected void ShowStats(Vector2 pos, bool showOnlyLatestStats)
	{
		List<GameClearStatsData> statsList = null;
		GameData gameData = null;

		// When the check fails or the list is empty, nothing is drawn.
		if (GameSaver.CheckCompletionData(SaveSlot, out statsList, out gameData))
		{
			if (statsList.Count > 0)
			{
				if (showOnlyLatestStats)
				{
					// The latest record is the last one in the list, and it is always drawn into
					// panel 0.
					StartCoroutine(RoutineShowStats(0, statsList[statsList.Count - 1], pos));
				}
				else
				{
					// Record i fills panel i. One coroutine per panel, so all panels reveal their
					// rows at the same time.
					for (int i = 0; i < StatsPanel.Length; i++)
					{
						StartCoroutine(RoutineShowStats(i, statsList[i], pos));
					}
				}
			}
		}
	}

	/////////////////////////////////////////
	private IEnumerator RoutineShowStats(int i, GameClearStatsData statsData, Vector2 pos)
	{
		CurrentGameData data = Stage.CurrentGameData;
		// Index 1 of each total array is used as the denominator in the weapon and module rows.
		int[] totalWeapons = data.GetWeaponTotal;
		int[] totalModules = data.GetModuleTotal;

		DifficultyType difficulty = statsData.DifficultyLevel;

		float ySpacing = 34f;
		List<MissionStatData> statDataList = new List<MissionStatData>();

		string difficultyCode = null;

		switch (difficulty)
		{
			case DifficultyType.Easy:
				difficultyCode = "LABEL_Easy";
				break;
			case DifficultyType.Normal:
				difficultyCode = "LABEL_Normal";
				break;
			case DifficultyType.Hard:

				// One-hit runs are stored as Hard plus a flag, so the flag picks the label.
				if (statsData.IsOneHitMode)
				{
					difficultyCode = "LABEL_OneHit";
				}
				else
				{
					difficultyCode = "LABEL_Hard";
				}

				break;
		}

		if (IsMissionCompletionScreen == false)
		{
			UIText journeyNumberText = UISystem.CreateText(null, StatsPanel[i].transform, new Vector2(0f, pos.y + 50f), AnchorMiddle, TextColourType.Red);
			journeyNumberText.TextMesh.alignment = TMPro.TextAlignmentOptions.Midline;
			journeyNumberText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
			// The saved count starts at 0, so NewGameCurrent 0 reads "Journey: 1".
			journeyNumberText.TextMesh.text = XMLReader.GetText("LABEL_Journey") + ": " + (statsData.NewGameCurrent + 1).ToString();
		}

		statDataList.AddMultiple(new MissionStatData[]
		{
			new MissionStatData("STAT_Difficulty", XMLReader.GetText(difficultyCode), false, false),
			new MissionStatData("STAT_KillCount", statsData.KillCount.ToString(), false, true),
			new MissionStatData("STAT_Champions", statsData.ChampionsSlain.ToString(), false, true),
			new MissionStatData("STAT_BloodMetal", data.GetTrueBloodMetalFromValue(statsData.BloodMetal).ToString(), false, true),
			new MissionStatData("STAT_BloodOfValfaris", statsData.BloodOfValfaris.ToString(), false, true),
			new MissionStatData("STAT_Weapons", statsData.WeaponTotal.ToString() + " / " + totalWeapons[1].ToString(), false, true),
			new MissionStatData("STAT_Modules", statsData.ModuleTotal.ToString() + " / " + totalModules[1].ToString(), false, true),
			new MissionStatData("STAT_Secrets", statsData.SecretsDiscovered.ToString() + " / " + 19.ToString(), false, true),
			new MissionStatData("STAT_MysteryWeaponParts", statsData.WeaponPiecesFound.ToString() + " / " + 3.ToString(), false, true),
			new MissionStatData("STAT_Deaths", statsData.DeathCount.ToString(), false, true),
			new MissionStatData("STAT_GameTime", null, false, true),
		});

		int count = 0;
		float time = statsData.TimeSeconds;
		WaitForSecondsRealtime yieldInterval = new WaitForSecondsRealtime(0.13f);
		List<StatEntryData> statEntries = new List<StatEntryData>();

		while (count < statDataList.Count)
		{
			// Rows step down 34 units from pos.y; row 3 sits at pos.y - 102.
			StatEntryData entry = new StatEntryData(UISystem, StatsPanel[i].transform, new Vector2(pos.x, pos.y + count * -ySpacing), AnchorMiddle, statDataList[count].LabelCode, statDataList[count].DataStr, time, statDataList[count].ForceStatValueToLatin);

			// Only the first panel plays the sound, so panels revealing together do not stack the
			// same sound.
			if (i == 0)
			{
				SoundPlayer.PlayUISound(CommonSounds.UIMoveSound2);
			}

			count++;
			yield return yieldInterval;
		}
	}

	/////////////////////////////////////////
	public override void Close()
	{
		if (IsActive)
		{
			// Destroying the holder removes everything created under it.
			StatsPanel = null;
			Destroy(StatsPanelHolder.gameObject);
			StatsPanelHolder = null;
			base.Close();
		}
	}
}
