using UnityEngine;

/// <summary>
/// One save-slot entry: shows difficulty, stage, play time and journey count, and routes selection
/// to the matching new-game menu action.
/// </summary>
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
		// Fixed 440 by 110 size; element positions below are offsets within it.
		this.PanelOption.SetSize(new Vector2(440f, 110f));
	}

	public void Refresh(int slot)
	{
		Vector2 anchor = new Vector2(0.5f, 0.5f);
		this.PanelOption.name = "Save Slot Panel " + slot.ToString();
		this.PanelOption.Id = slot;
		// Elements and GameComplete are reset so a slot can be refreshed in place.
		this.PanelOption.ClearAllElements();
		this.GameComplete = false;
		GameData gameData;
		XMLReader xmlreader = this.UISystem.XMLReader;
		// Tutorial saves and erased slots (StageType None) show as an empty New Game slot.
		if (this.GameSaver.CheckGameData(slot, out gameData) && gameData.StageType != StageType.Tutorial && gameData.StageType != StageType.None)
		{
			// Sprite index: Easy 0, Normal 1, Hard 2, Hard one-hit 3; other difficulties fall back
			// to 0.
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
			if (gameData.StageType != StageType.Finished)
			{
				this.FileType = SaveSlotFileType.Continue;
				// MenuNewGame may be null, in which case the panel shows data but selection does
				// nothing.
				if (this.MenuNewGame != null)
				{
					this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.ContinueGamePressed);
				}
				UIText uitext = this.UISystem.CreateText(Constants.Scenes.GetTextCodeForStage(gameData.StageType), this.PanelOption.transform, new Vector2(-175f, 15f), anchor, TextColourType.Red);
				uitext.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
				uitext.SetColour(TextColourType.White, true);
				// Smaller font for languages whose stage names run longer.
				switch (this.UISystem.Stage.CurrentGameData.LanguageCurrent)
				{
				case LanguageType.Russian:
				case LanguageType.Ukrainian:
					uitext.SetFontSize(FontSizeType.Small);
					break;
				case LanguageType.Italian:
				case LanguageType.Polish:
				case LanguageType.Portuguese:
				case LanguageType.BrazilianPortuguese:
					uitext.SetFontSize(FontSizeType.BetweenSmallAndNormal);
					break;
				}
				this.PanelOption.AddElement(uitext);
				// A save already past its first run continues as new game plus, overriding the
				// plain continue action.
				if (gameData.NewGameCurrent > 0)
				{
					if (this.MenuNewGame != null)
					{
						this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePlusPressed);
					}
					showNewGamePlus = true;
				}
				Vector2 textPosition = new Vector2(180f, -20f);
				UITime uitime = this.UISystem.CreateUIElement(this.UISystem.TimeDisplayObj, this.PanelOption.transform, textPosition, anchor).GetComponent<UITime>();
				uitime.InitiateUITime(TextColourType.White, TimeDisplayAlignment.Right);
				uitime.SetTime(gameData.TimeSeconds);
				this.PanelOption.AddElement(uitime);
				UIText uitext2 = this.UISystem.CreateText("", this.PanelOption.transform, new Vector2(textPosition.x - 140f, textPosition.y), anchor, TextColourType.Orange);
				uitext2.TextMesh.text = xmlreader.GetText("LABEL_Time") + ":";
				uitext2.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineRight;
				this.PanelOption.AddElement(uitext2);
			}
			else
			{
				this.FileType = SaveSlotFileType.NewGamePlus;
				if (this.MenuNewGame != null)
				{
					this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePlusPressed);
				}
				UIText uitext3 = this.UISystem.CreateText(null, this.PanelOption.transform, new Vector2(0f, 10f), anchor, TextColourType.Red);
				string text = "~ " + xmlreader.GetText("LABEL_GameClear") + " ~";
				uitext3.TextMesh.text = text;
				uitext3.TextMesh.fontStyle = TMPro.FontStyles.UpperCase;
				uitext3.SetColour(TextColourType.White, true);
				this.PanelOption.AddElement(uitext3);
				showNewGamePlus = true;
				this.GameComplete = true;
			}
			if (showNewGamePlus)
			{
				Vector2 textPosition2 = Vector2.zero;
				TMPro.TextAlignmentOptions alignment;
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
				// Journey count is one-based: NewGameCurrent 0 shows Journey 1, 2 shows Journey 3.
				string text2 = xmlreader.GetText("LABEL_Journey") + " " + (gameData.NewGameCurrent + 1).ToString();
				UIText uitext4 = this.UISystem.CreateText(null, this.PanelOption.transform, textPosition2, anchor, TextColourType.Red);
				uitext4.TextMesh.alignment = alignment;
				uitext4.TextMesh.text = text2;
				uitext4.SetFontSize(FontSizeType.Small);
				uitext4.SetColour(TextColourType.Red, true);
				this.PanelOption.AddElement(uitext4);
				// Returns here only to skip the empty-slot branch below.
				return;
			}
		}
		else
		{
			this.FileType = SaveSlotFileType.NewGame;
			if (this.MenuNewGame != null)
			{
				this.PanelOption.SelectedFunctionInt = new FunctionInt(this.MenuNewGame.NewGamePressed);
			}
			UIText uitext5 = this.UISystem.CreateText(null, this.PanelOption.transform, Vector2.zero, anchor, TextColourType.Red);
			string text3 = "~ " + xmlreader.GetText("LABEL_NewGame") + " ~";
			uitext5.TextMesh.text = text3;
			uitext5.TextMesh.fontStyle = TMPro.FontStyles.UpperCase;
			uitext5.SetColour(TextColourType.White, true);
			this.PanelOption.AddElement(uitext5);
		}
	}

	/// <summary>
	/// Swaps the icon to the new difficulty with a shake and two sounds; does nothing if Refresh
	/// made no icon.
	/// </summary>
	public void PumpUpDifficulty(DifficultyType newDifficultyType, bool isOneHitMode)
	{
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
		if (this.DifficultyIcon != null)
		{
			this.DifficultyIcon.Image.sprite = this.UISystem.TextManager.DifficultySpriteArray[spriteIndex];
			this.DifficultyIcon.Shake(new ShakeInstruction(6f, 1.2f, false, false, null));
			// PanelOption.SpecialSoundArray needs at least two entries.
			this.DifficultyIcon.UISystem.Stage.SoundPlayer.PlaySound(this.PanelOption.SpecialSoundArray[0]);
			this.DifficultyIcon.UISystem.Stage.SoundPlayer.PlaySound(this.PanelOption.SpecialSoundArray[1]);
		}
	}
}
