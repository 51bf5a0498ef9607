/*
 * Builds the menu shown for a chosen save slot, with a save-slot panel sliding in above a menu
 * whose content depends on MenuState. State 0 offers New Game Plus, or continue if the slot's game
 * is not complete, plus stats and back. State 1 asks whether to raise the difficulty, and state 2
 * shows the resulting difficulty and asks for confirmation. Moving between states works by setting
 * BasePanel.ClosedFunction and then closing the panel, so the next CreateMenu runs from the close
 * callback. IncreaseDifficulty carries the state-1 choice through to ActuallyStartNewGamePlus,
 * which passes it with SaveSlot to Stage.SetupForNewGamePlus.
 */
using System.Collections;
using UnityEngine;

public class MenuStartNewGamePlus : MenuBase
{
	/// <summary>
	/// Its difficulty and one-hit flag decide the labels in state 2, the path
	/// BeginNewGamePlusPressed takes, and the step in RoutineIncreasedDifficulty.
	/// </summary>
	public GameData GameDataForNewGamePlus;

	/// <summary>
	/// Must be set before CreateMenu, which refreshes the save-slot panel with it. Continue, stats
	/// and the new game setup also use it.
	/// </summary>
	public int SaveSlot { get; set; }
	/// <summary>
	/// Shown in the New Game Plus button as NewGameNext + 1, and only when it is above 1.
	/// </summary>
	public int NewGameNext { get; set; }
	/// <summary>
	/// Holds the highlighted option from when stats was opened. CreateMenu restores it when asked
	/// to use option memory.
	/// </summary>
	private int SavedOptionSlot { get; set; }
	private SaveSlotPanel SaveSlotPanel { get; set; }
	/// <summary>
	/// 0, 1 or 2, matching the cases in CreateMenu(int); BackButtonPressed reads it to decide where
	/// back leads.
	/// </summary>
	private int MenuState { get; set; }
	private bool IncreaseDifficulty { get; set; }

	/////////////////////////////////////////
	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		// A new panel is built every time, because Close destroys the old one and sets this to
		// null.
		SaveSlotPanel = new SaveSlotPanel();
		SaveSlotPanel.PanelOption = CreatePanelOption(null, UISystem.transform, new Vector2(0f, 100f), Vector2.zero);
		SaveSlotPanel.Initiate(null, UISystem);
		SaveSlotPanel.Refresh(SaveSlot);
		SaveSlotPanel.PanelOption.EntryDir = Vector2.down;
		SaveSlotPanel.PanelOption.Enter(0.2f, 600f);

		// Builds state 0 first, so the remembered option set just after overrides the panel's
		// default highlight.
		CreateMenu(0);

		if (useOptionCurrentMemory)
		{
			BasePanel.OptionCurrentSlot1D = SavedOptionSlot;
		}
	}

	/////////////////////////////////////////
	private void CreateMenu(int state)
	{
		MenuState = state;

		switch (state)
		{
			case 0:
				// Cleared on returning to state 0 so that a Yes chosen before backing out is not
				// carried into a later start.
				IncreaseDifficulty = false;

				// Default width, widened below for languages whose option labels run longer.
				float buttonExtendWidth = 550f;

				switch (CurrentGameData.LanguageCurrent)
				{
					case LanguageType.French:
						buttonExtendWidth = 620f;
						break;
					case LanguageType.Italian:
						buttonExtendWidth = 580f;
						break;
					case LanguageType.Spanish:
						buttonExtendWidth = 565f;
						break;
					case LanguageType.Russian:
						buttonExtendWidth = 620f;
						break;
					case LanguageType.Ukrainian:
						buttonExtendWidth = 580f;
						break;
				}

				//////////////////////
				//THE WHOLE SHABANG//
				////////////////////
				BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -100f), AnchorMiddle, true, BackButtonPressed, buttonExtendWidth);

				// A completed game offers New Game Plus; otherwise the slot can only be continued.
				if (SaveSlotPanel.GameComplete)
				{
					MenuOption beginNewGame = CreateMenuOption(null, BasePanel.transform, Vector2.zero, BeginNewGamePlusPressed);

					string text = XMLReader.GetText("OP_BeginNewGamePlus");

					// With NewGameNext 2 the button gets a yellow "[" + journey label + " 3]"
					// suffix. Values of 1 or less add nothing.
					if (NewGameNext > 1)
					{
						text += "  <color=#ffe71c><smallcaps>[" + XMLReader.GetText("LABEL_Journey") + " " + (NewGameNext + 1).ToString() + "]";
					}

					beginNewGame.Text.TextMesh.text = text;

					switch (CurrentGameData.LanguageCurrent)
					{
						case LanguageType.French:
						case LanguageType.Russian:
							beginNewGame.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
							break;
					}

					BasePanel.AddMenuOptionToPanelAsList(beginNewGame);
				}
				else
				{
					BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed));
				}

				MenuOption viewStats = CreateMenuOption("OP_ViewStats", BasePanel.transform, Vector2.zero, ViewStats);

				switch (CurrentGameData.LanguageCurrent)
				{
					case LanguageType.Italian:
					case LanguageType.Ukrainian:
						viewStats.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
						break;
					case LanguageType.Polish:
						viewStats.Text.TextMesh.fontSize = 27f;
						break;
				}

				BasePanel.AddMenuOptionToPanelAsList(viewStats);
				BasePanel.AddOptionSpacing();
				BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
				break;
			case 1:
				// Cleared so the state-2 screen reflects only the Yes or No pressed here.
				IncreaseDifficulty = false;

				//////////////////////
				//INCREASE DIFFICULTY//
				//////////////////////
				BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -100f), AnchorMiddle, true, BackButtonPressed, 610f);

				UIText label = UISystem.CreateText("LABEL_IncreaseDifficulty", BasePanel.transform, new Vector2(0f, 0f), new Vector2(0.5f, 1f), TextColourType.Orange).GetComponent<UIText>();

				switch (CurrentGameData.LanguageCurrent)
				{
					case LanguageType.Spanish:
					case LanguageType.Polish:
					case LanguageType.Russian:
					case LanguageType.Ukrainian:
						label.SetFontSize(FontSizeType.BetweenSmallAndNormal);
						break;
				}

				BasePanel.AddTextToPanel(label, -45f);

				BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Yes", BasePanel.transform, Vector2.zero, YesIncreaseDifficultyPressed));

				BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", BasePanel.transform, Vector2.zero, NoIncreaseDifficultyPressed));

				//back
				BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
				break;
			case 2:
				//////////////////////
				//DIFFICULTY CONFIRM//
				//////////////////////
				BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -100f), AnchorMiddle, true, BackButtonPressed, 600f);

				UIText top = UISystem.CreateText(null, BasePanel.transform, new Vector2(0f, 0f), new Vector2(0.5f, 1f), TextColourType.Orange);

				// When raising, each difficulty shows one step up: Easy shows Normal, Normal shows
				// Hard, Hard shows one-hit. Otherwise the current difficulty is shown unchanged.
				string difficultyCode = null;

				if (IncreaseDifficulty)
				{
					switch (GameDataForNewGamePlus.Difficulty)
					{
						case DifficultyType.Easy:
							difficultyCode = "LABEL_Normal";
							break;
						case DifficultyType.Normal:
							difficultyCode = "LABEL_Hard";
							break;
						case DifficultyType.Hard:
							difficultyCode = "LABEL_OneHit";
							break;
					}
				}
				else
				{
					switch (GameDataForNewGamePlus.Difficulty)
					{
						case DifficultyType.Easy:
							difficultyCode = "LABEL_Easy";
							break;
						case DifficultyType.Normal:
							difficultyCode = "LABEL_Normal";
							break;
						case DifficultyType.Hard:
							difficultyCode = "LABEL_Hard";
							break;
					}
				}

				top.TextMesh.text = XMLReader.GetText("LABEL_StartNewDifficulty") + ":";

				switch (CurrentGameData.LanguageCurrent)
				{
					case LanguageType.French:
					case LanguageType.Russian:
						top.SetFontSize(FontSizeType.BetweenSmallAndNormal);
						break;
				}

				BasePanel.AddTextToPanel(top, -35f);

				UIText bottom = UISystem.CreateText(null, BasePanel.transform.transform, new Vector2(0f, 0f), new Vector2(0.5f, 1f), TextColourType.Orange);
				string resultText = "<smallcaps>" + XMLReader.GetText(difficultyCode) + "</smallcaps>";

				if (!IncreaseDifficulty)
				{
					resultText += " (" + XMLReader.GetText("LABEL_Unchanged") + ")";
				}

				bottom.TextMesh.text = resultText;

				BasePanel.AddTextToPanel(bottom, -35f);

				// The OK button leads to a different path depending on the choice, matching the
				// two confirm handlers below.
				if (IncreaseDifficulty)
				{
					BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_OK", BasePanel.transform, Vector2.zero, ProceedWithNewDifficultyPressed));
				}
				else
				{
					BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_OK", BasePanel.transform, Vector2.zero, ProceedWithSameDifficultyPressed));
				}

				//back
				BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
				break;
		}

		BasePanel.Open(true);
	}

	/////////////////////////////////////////
	private void BeginNewGamePlusPressed()
	{
		// In one-hit mode the whole menu closes rather than only the panel, and
		// FinishedClosingNewGame then starts the game without asking about difficulty.
		BasePanel.ClosedFunction = FinishedClosingNewGame;

		if (GameDataForNewGamePlus.IsOneHitMode == false)
		{
			BasePanel.Close();
		}
		else
		{
			Close();
		}
	}

	private void FinishedClosingNewGame()
	{
		if (GameDataForNewGamePlus.IsOneHitMode == false)
		{
			CreateMenu(1);
		}
		else
		{
			ActuallyStartNewGamePlus();
		}
	}

	/////////////////////////////////////////
	private void YesIncreaseDifficultyPressed()
	{
		// Set before closing so that state 2, built from the close callback, reads the new value.
		IncreaseDifficulty = true;
		BasePanel.ClosedFunction = YesIncreaseDifficultyClosed;
		BasePanel.Close();
	}

	/////////////////////////////////////////
	private void YesIncreaseDifficultyClosed()
	{
		CreateMenu(2);
	}

	/////////////////////////////////////////
	private void NoIncreaseDifficultyPressed()
	{
		IncreaseDifficulty = false;
		BasePanel.ClosedFunction = NoIncreaseDifficultyClosed;
		BasePanel.Close();
	}

	/////////////////////////////////////////
	private void NoIncreaseDifficultyClosed()
	{
		CreateMenu(2);
	}

	/////////////////////////////////////////
	private void ProceedWithNewDifficultyPressed()
	{
		// Closes only the panel, so the save-slot panel stays on screen while
		// RoutineIncreasedDifficulty updates it.
		BasePanel.ClosedFunction = IncreaseDifficultyConfirmed;
		BasePanel.Close();
	}

	/////////////////////////////////////////
	private void ProceedWithSameDifficultyPressed()
	{
		// With no change, the whole menu closes and the game starts from the close callback.
		BasePanel.ClosedFunction = ActuallyStartNewGamePlus;
		Close();
	}

	/////////////////////////////////////////
	private void IncreaseDifficultyConfirmed()
	{
		StartCoroutine(RoutineIncreasedDifficulty());
	}

	/////////////////////////////////////////
	private IEnumerator RoutineIncreasedDifficulty()
	{
		// Hard cannot go higher, so it stays Hard and turns on one-hit mode instead.
		bool isOneHit = false;
		DifficultyType newDifficulty = DifficultyType.Easy;

		switch (GameDataForNewGamePlus.Difficulty)
		{
			case DifficultyType.Easy:
				newDifficulty = DifficultyType.Normal;
				break;
			case DifficultyType.Normal:
				newDifficulty = DifficultyType.Hard;
				break;
			case DifficultyType.Hard:
				newDifficulty = DifficultyType.Hard;
				isOneHit = true;
				break;
		}

		SaveSlotPanel.PumpUpDifficulty(newDifficulty, isOneHit);

		// Holds the screen for 1.85 seconds so the raised difficulty can be seen on the save-slot
		// panel, then closes and waits 0.3 seconds more before starting.
		yield return new WaitForSecondsRealtime(1.85f);

		Close();

		yield return new WaitForSecondsRealtime(0.3f);

		ActuallyStartNewGamePlus();
	}

	/////////////////////////////////////////
	private void ActuallyStartNewGamePlus()
	{
		SoundPlayer.MusicController.FadeOutMusic(0.55f);

		// The flag set in state 1 goes to the stage setup together with the slot.
		Stage.SetupForNewGamePlus(SaveSlot, IncreaseDifficulty);
	}

	/////////////////////////////////////////
	private void ContinuePressed()
	{
		BasePanel.ClosedFunction = FinishedClosingContinue;
		Close();
	}

	/////////////////////////////////////////
	private void FinishedClosingContinue()
	{
		Stage.ContinueGame(SaveSlot);
	}

	/////////////////////////////////////////
	private void ViewStats()
	{
		// Remembered so the highlight can be restored when this menu is rebuilt with option
		// memory.
		SavedOptionSlot = BasePanel.OptionCurrentSlot1D;

		// MenuStatsBase keeps its slot in a static field, so it has to be set before the stats
		// menu opens.
		MenuStatsBase.SaveSlot = SaveSlot;
		UISystem.OpenMenu(MenuType.CompletionStats);
	}

	/////////////////////////////////////////
	protected override void BackButtonPressed()
	{
		// In state 0, back leaves for the new-game menu. In states 1 and 2 it closes only the
		// panel and rebuilds state 0.
		switch (MenuState)
		{
			case 0:
				Close();
				BasePanel.ClosedFunction = GoBack;
				break;
			case 1:
			case 2:
				BasePanel.Close();
				BasePanel.ClosedFunction = OpenBaseMenu;
				break;
		}
	}

	/////////////////////////////////////////
	private void OpenBaseMenu()
	{
		CreateMenu(0);
	}


	/////////////////////////////////////////
	private void GoBack()
	{
		UISystem.OpenMenu(MenuType.NewGame, true);
	}

	/////////////////////////////////////////
	public override void Close()
	{
		// The IsActive guard stops a second Close from touching the save-slot panel after it has
		// been set to null.
		if (IsActive)
		{
			SaveSlotPanel.PanelOption.Exit(0.2f, 600f);
			// Destroyed after 0.5 seconds, giving the 0.2-second exit time to play out first.
			Destroy(SaveSlotPanel.PanelOption.gameObject, 0.5f);
			SaveSlotPanel = null;

			base.Close();
		}
	}
}
