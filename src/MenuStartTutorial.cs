/*
 * Asks whether to play the tutorial before a new game, then starts it with the slot and difficulty
 * kept in static fields. When shown at the end of a cutscene there is no back option and back does
 * nothing. Otherwise back closes the panel, and the close callback reopens the difficulty menu.
 */
using UnityEngine;

public class MenuStartTutorial : MenuBase
{
	/// <summary>
	/// Static, so an earlier menu can set the slot and difficulty before this one opens.
	/// </summary>
	public static int SaveSlot = 0;
	public static DifficultyType ChosenDifficulty;

	public bool IsAtTheEndOfCutscene { get; set; }

	///////////////////////////////////////
	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
		BasePanel.AddTitleToPanel("HE_ViewTutorial", false, 485f);
		BasePanel.AddOptionSpacing();
		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Yes", BasePanel.transform, Vector2.zero, StartTutorial));
		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_No", BasePanel.transform, Vector2.zero, StartGame));

		if (IsAtTheEndOfCutscene)
		{
			// Cleared so that closing the panel here does not reopen the difficulty menu.
			BasePanel.ClosedFunction = null;
		}
		else
		{
			BasePanel.AddOptionSpacing();
			BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
			BasePanel.ClosedFunction = FinishedClosingToGoBack;
		}


		BasePanel.Open(true);
	}

	///////////////////////////////////////
	public void StartTutorial()
	{
		Stage.StartNewGameFromTutorial(SaveSlot, ChosenDifficulty);
	}

	///////////////////////////////////////
	public void StartGame()
	{
		// Only the plain start fades the music here; the tutorial start leaves it to the stage
		// call.
		SoundPlayer.MusicController.FadeOutMusic(0.55f);
		Stage.StartNewGame(SaveSlot, ChosenDifficulty, FadeSpeedType.Normal);
	}

	///////////////////////////////////////
	protected override void BackButtonPressed()
	{
		if (IsAtTheEndOfCutscene == false)
		{
			BasePanel.Close();
		}
	}

	///////////////////////////////////////
	private void FinishedClosingToGoBack()
	{
		UISystem.OpenMenu(MenuType.ChooseDifficulty, true);
	}
}
