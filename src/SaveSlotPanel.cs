/*
 * Builds the contents of one save-slot PanelOption from stored GameData. Initiate must run before
 * Refresh, because Refresh reads UISystem, and GameSaver is reached through it. Refresh clears the
 * panel, sorts the slot into New Game, Continue or New Game Plus, attaches the matching
 * MenuNewGame callback when a menu is present, and adds the difficulty icon, stage name, play time
 * and journey texts. PumpUpDifficulty later swaps the icon's sprite with a shake and two sounds,
 * but only when Refresh has created an icon.
 */
using UnityEngine;

public class SaveSlotPanel
{
	public PanelOption PanelOption
	{
		get;
		set;
	}

	private UISystem UISystem
	{
		get;
		set;
	}

	private MenuNewGame MenuNewGame
	{
		get;
		set;
	}

	public SaveSlotFileType FileType
	{
		get;
		set;
	}

	private GameSaver GameSaver
	{
		get
		{
			return this.UISystem.Stage.GameSaver;
		}
	}

	private UIImage DifficultyIcon
	{
		get;
		set;
	}

	public bool GameComplete
	{
		get;
		set;
	}

	public void Initiate(MenuNewGame menuNewGame, UISystem uiSystem)
	{
		this.MenuNewGame = menuNewGame;
		this.UISystem = uiSystem;
		this.PanelOption.SetSize(new Vector2(440f, 110f));
	}

	public void Refresh(int slot)
	{
		Vector2 anchor = new Vector2(0.5f, 0.5f);
		// Id records the slot number on the option itself.
		this.PanelOption.name = "Save Slot Panel " + slot.ToString();
		this.PanelOption.Id = slot;
		// Clearing the elements and resetting GameComplete lets the same panel be refreshed again
		// without stacking elements or keeping the previous slot's state.
		this.PanelOption.ClearAllElements();
		this.GameComplete = false;
		GameData gameData;
		XMLReader xmlreader = this.UISystem.XMLReader;
		// Tutorial saves and erased slots (StageType None) show as an empty New Game slot.
		if (this.GameSaver.CheckGameData(slot, out gameData) && gameData.StageType != StageType.Tutorial && gameData.StageType != StageType.None)
		{
			// Easy maps to 0, Normal to 1, Hard to 2, and Hard one-hit to 3; any other difficulty
			// keeps 0.
			int spriteIndex = 0;
			switch (gameData.Difficulty)
			{
			case DifficultyType.Easy:
				spriteIndex = 0;
				break;
			case DifficultyType.Normal:
				spriteIndex = 1;
				break;
			case DifficultyType.Hard:
				spriteIndex = 2;
				if (gameData.IsOneHitMode)
				{
					spriteIndex = 3;
				}
				break;
			}
			this.DifficultyIcon = this.UISystem.CreateUISprite(this.UISystem.TextManager.DifficultySpriteArray[spriteIndex], this.PanelOption.transform, new Vector2(180f, 25f), anchor);
			this.DifficultyIcon.SetSize(new Vector2(96f, 96f));
			this.PanelOption.AddElement(this.DifficultyIcon);
			bool showNewGamePlus = false;
			// A Finished stage means a cleared game; anything else is still in progress.
			if (gameData.StageType != StageType.Finished)
			{
				this.FileType = SaveSlotFileType.Continue;
				if (this.MenuNewGame != null)
				{
					this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.ContinueGamePressed);
				}
				UIText stageNameText = this.UISystem.CreateText(Constants.Scenes.GetTextCodeForStage(gameData.StageType), this.PanelOption.transform, new Vector2(-175f, 15f), anchor, TextColourType.Red);
				stageNameText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
				stageNameText.SetColour(TextColourType.White, true);
				// Stage names in these languages get smaller fonts; other languages keep the
				// default size.
				switch (this.UISystem.Stage.CurrentGameData.LanguageCurrent)
				{
				case LanguageType.Russian:
				case LanguageType.Ukrainian:
					stageNameText.SetFontSize(FontSizeType.Small);
					break;
				case LanguageType.Italian:
				case LanguageType.Polish:
				case LanguageType.Portuguese:
				case LanguageType.BrazilianPortuguese:
					stageNameText.SetFontSize(FontSizeType.BetweenSmallAndNormal);
					break;
				}
				this.PanelOption.AddElement(stageNameText);
				// On a repeat playthrough, the selection is switched to NewGamePlusPressed even
				// though FileType stays Continue.
				if (gameData.NewGameCurrent > 0)
				{
					if (this.MenuNewGame != null)
					{
						this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePlusPressed);
					}
					showNewGamePlus = true;
				}
				// The time readout is right-aligned at x 180, and its label is right-aligned 140
				// to the left, at x 40.
				Vector2 textPosition = new Vector2(180f, -20f);
				UITime uitime = this.UISystem.CreateUIElement(this.UISystem.TimeDisplayObj, this.PanelOption.transform, textPosition, anchor).GetComponent<UITime>();
				uitime.InitiateUITime(TextColourType.White, TimeDisplayAlignment.Right);
				uitime.SetTime(gameData.TimeSeconds);
				this.PanelOption.AddElement(uitime);
				UIText timeLabelText = this.UISystem.CreateText("", this.PanelOption.transform, new Vector2(textPosition.x - 140f, textPosition.y), anchor, TextColourType.Orange);
				timeLabelText.TextMesh.text = xmlreader.GetText("LABEL_Time") + ":";
				timeLabelText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineRight;
				this.PanelOption.AddElement(timeLabelText);
			}
			else
			{
				this.FileType = SaveSlotFileType.NewGamePlus;
				if (this.MenuNewGame != null)
				{
					this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePlusPressed);
				}
				UIText gameClearText = this.UISystem.CreateText(null, this.PanelOption.transform, new Vector2(0f, 10f), anchor, TextColourType.Red);
				string gameClearStr = "~ " + xmlreader.GetText("LABEL_GameClear") + " ~";
				gameClearText.TextMesh.text = gameClearStr;
				gameClearText.TextMesh.fontStyle = TMPro.FontStyles.UpperCase;
				gameClearText.SetColour(TextColourType.White, true);
				this.PanelOption.AddElement(gameClearText);
				showNewGamePlus = true;
				this.GameComplete = true;
			}
			if (showNewGamePlus)
			{
				Vector2 textPosition2 = Vector2.zero;
				TMPro.TextAlignmentOptions alignment;
				// A cleared slot centres the journey line under "Game Clear"; a continue slot
				// left-aligns it under the stage name at x -175.
				if (this.FileType == SaveSlotFileType.NewGamePlus)
				{
					textPosition2 = new Vector2(0f, -20f);
					alignment = TMPro.TextAlignmentOptions.Midline;
				}
				else
				{
					textPosition2 = new Vector2(-175f, -20f);
					alignment = TMPro.TextAlignmentOptions.MidlineLeft;
				}
				// The journey number is one-based: NewGameCurrent 2 shows the journey label
				// followed by 3.
				string journeyStr = xmlreader.GetText("LABEL_Journey") + " " + (gameData.NewGameCurrent + 1).ToString();
				UIText journeyText = this.UISystem.CreateText(null, this.PanelOption.transform, textPosition2, anchor, TextColourType.Red);
				journeyText.TextMesh.alignment = alignment;
				journeyText.TextMesh.text = journeyStr;
				journeyText.SetFontSize(FontSizeType.Small);
				journeyText.SetColour(TextColourType.Red, true);
				this.PanelOption.AddElement(journeyText);
				return;
			}
		}
		else
		{
			// Reached when the slot has no data or holds a Tutorial or None stage; no icon or time
			// is added here.
			this.FileType = SaveSlotFileType.NewGame;
			if (this.MenuNewGame != null)
			{
				this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePressed);
			}
			UIText newGameText = this.UISystem.CreateText(null, this.PanelOption.transform, Vector2.zero, anchor, TextColourType.Red);
			string newGameStr = "~ " + xmlreader.GetText("LABEL_NewGame") + " ~";
			newGameText.TextMesh.text = newGameStr;
			newGameText.TextMesh.fontStyle = TMPro.FontStyles.UpperCase;
			newGameText.SetColour(TextColourType.White, true);
			this.PanelOption.AddElement(newGameText);
		}
	}

	public void PumpUpDifficulty(DifficultyType newDifficultyType, bool isOneHitMode)
	{
		// Same sprite mapping as Refresh, so a pumped icon matches what a later Refresh would
		// show.
		int spriteIndex = 0;
		switch (newDifficultyType)
		{
		case DifficultyType.Easy:
			spriteIndex = 0;
			break;
		case DifficultyType.Normal:
			spriteIndex = 1;
			break;
		case DifficultyType.Hard:
			spriteIndex = 2;
			if (isOneHitMode)
			{
				spriteIndex = 3;
			}
			break;
		}
		// A slot refreshed as New Game never gets an icon set by this panel, so nothing changes
		// there.
		if (this.DifficultyIcon != null)
		{
			this.DifficultyIcon.Image.sprite = this.UISystem.TextManager.DifficultySpriteArray[spriteIndex];
			this.DifficultyIcon.Shake(new ShakeInstruction(6f, 1.2f, false, false, null));
			// PanelOption.SpecialSoundArray needs at least two entries; both sounds play together
			// with the shake.
			this.DifficultyIcon.UISystem.Stage.SoundPlayer.PlaySound(this.PanelOption.SpecialSoundArray[0]);
			this.DifficultyIcon.UISystem.Stage.SoundPlayer.PlaySound(this.PanelOption.SpecialSoundArray[1]);
		}
	}
}
