/*
 * Builds a language picker that lists every LanguageType value, each drawn in its own font under
 * its native name, and returns to the Options menu when it is left. The language in use when the
 * menu opens is stored first. On the way out, that stored value is compared with the current
 * language, and only a real change marks the language as chosen and saves the settings. Choosing
 * an entry applies it through XMLReader and then leaves by the same path as the back button.
 */
using System;
using UnityEngine;

public class MenuLanguage : MenuBase
{
	private LanguageType LanguagePrevious
	{
		get;
		set;
	}

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		// Snapshot taken before anything else runs; BackButtonPressed compares against it to
		// decide whether a save is needed.
		this.LanguagePrevious = this.CurrentGameData.LanguageCurrent;
		base.CreateMenu(useOptionCurrentMemory);
		this.BasePanel = this.CreateMenuPanel(this.UISystem.transform, Vector2.zero, this.AnchorMiddle, true, new Function(this.BackButtonPressed), MenuBase.MenuPanelDefaultWidth);
		this.BasePanel.AddTitleToPanel("OP_Language", false, 485f);
		foreach (object obj in Enum.GetValues(typeof(LanguageType)))
		{
			LanguageType id = (LanguageType)obj;
			MenuOption menuOption = this.CreateMenuOption(null, this.BasePanel.transform, Vector2.zero, null);
			menuOption.SetLanguageValue(id, new FunctionLanguage(this.LanguageSelected));
            // Each entry uses the font for its own language, not the current one, so its native
            // name is drawn with that language's font.
            menuOption.Text.TextMesh.font = this.XMLReader.GetForLanguage(id);
            menuOption.Text.TextMesh.text = this.GetLanguageName(id);
            menuOption.Text.TextMesh.fontSize = 28f;
			this.BasePanel.AddMenuOptionToPanelAsList(menuOption, 0.8f);
		}
		this.BasePanel.AddOptionSpacing(1f);
		this.BasePanel.AddMenuOptionToPanelAsList(this.CreateMenuOption("OP_Back", this.BasePanel.transform, Vector2.zero, new Function(this.BackButtonPressed)), 1f);
		this.BasePanel.OptionCurrentSlot1D = (int)this.LanguagePrevious;
		this.BasePanel.Open(true);
	}

	private void LanguageSelected(LanguageType languageType)
	{
		// BackButtonPressed then decides whether to save by comparing
		// CurrentGameData.LanguageCurrent with the snapshot.
		this.XMLReader.SetLanguage(languageType);
		this.BackButtonPressed();
	}

	private string GetLanguageName(LanguageType languageType)
	{
		switch (languageType)
		{
		case LanguageType.English:
			return "English";
		case LanguageType.German:
			return "Deutsch";
		case LanguageType.Spanish:
			return "Español";
		case LanguageType.French:
			return "Français";
		case LanguageType.Italian:
			return "Italiano";
		case LanguageType.Japanese:
			return "日本語";
		case LanguageType.Polish:
			return "Polski";
		case LanguageType.Portuguese:
			return "Português";
		case LanguageType.BrazilianPortuguese:
			return "Português-Brasil";
		case LanguageType.Russian:
			return "Русский";
		case LanguageType.Ukrainian:
			return "Українська";
		case LanguageType.SimplifiedChinese:
			return "简体中文";
		case LanguageType.TraditionalChinese:
			return "繁體中文";
		// Any enum value without a case gets an empty label.
		default:
			return "";
		}
	}

	protected override void BackButtonPressed()
	{
		// Re-picking the current language or just pressing back skips both the flag and the save.
		if (this.CurrentGameData.LanguageCurrent != this.LanguagePrevious)
		{
			this.CurrentGameData.HasChosenLanguage = true;
			this.GameSaver.SaveGame(SaveType.Settings);
		}
		this.UISystem.OpenMenu(MenuType.Options, true);
	}
}
