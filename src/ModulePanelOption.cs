/*
 * Builds one selectable 220x155 card for a module slot on a parent menu panel, with an image, a
 * localized module name and a "Module n" label. The constructor lays out all elements once and
 * stores the slot id and an int callback on the panel option. SetModule then fills the card for a
 * module type, or shows it as empty when the type is 0.
 */
using TMPro;
using UnityEngine;

public class ModulePanelOption
{
	public const float ModulePanelWidth = 220f;

	public const float ModulePanelHeight = 155f;

	private UISystem UISystem => MenuBase.UISystem;

	private CurrentGameData CurrentGameData => UISystem.Stage.CurrentGameData;

	private MenuBase MenuBase { get; set; }

	public PanelOption PanelOption { get; set; }

	private UIImage ModuleImage { get; set; }

	private ModuleData ModuleData { get; set; }

	private XMLReader XMLReader => MenuBase.XMLReader;

	public ModulePanelOption(MenuBase menuBase, MenuPanel parentPanel, Vector2 pos, float exitAngle, int id, FunctionInt pressedFunction)
	{
		MenuBase = menuBase;
		Vector2 anchor = new Vector2(0.5f, 0.5f);
		PanelOption = menuBase.CreatePanelOption("", parentPanel.transform, Vector2.zero, new Vector2(220f, 155f), null);
		PanelOption.Id = id;
		PanelOption.SelectedFunctionInt = pressedFunction;
		PanelOption.name = "Module Option " + id;
		// The name sits below the card centre and wraps inside a 200-unit width with reduced line
		// spacing. Several languages also use a smaller font for it.
		PanelOption.Text.SetPosition(new Vector2(0f, -39f));
		PanelOption.Text.TextMesh.alignment = TextAlignmentOptions.Midline;
		PanelOption.Text.SetSize(new Vector2(200f, 0f));
		PanelOption.Text.TextMesh.enableWordWrapping = true;
		PanelOption.Text.TextMesh.lineSpacing = -15f;
		switch (menuBase.UISystem.Stage.CurrentGameData.LanguageCurrent)
		{
		case LanguageType.French:
		case LanguageType.Spanish:
		case LanguageType.Italian:
		case LanguageType.Portuguese:
		case LanguageType.Russian:
		case LanguageType.Polish:
		case LanguageType.Ukrainian:
		case LanguageType.BrazilianPortuguese:
			PanelOption.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
			break;
		}
		PanelOption.SetExitDirFromAngle(exitAngle);
		// The image is created before the text is moved to the last sibling, so the name draws on
		// top of the image.
		ModuleImage = UISystem.CreateUISprite(null, PanelOption.transform, new Vector2(0f, 15f), anchor);
		ModuleImage.SetSize(new Vector2(256f, 256f));
		PanelOption.AddElement(ModuleImage);
		PanelOption.SetPosition(pos);
		UIText uIText = UISystem.CreateText(null, PanelOption.transform, new Vector2(0f, 90f), anchor, TextColourType.Red);
		// Ids are zero-based, so id 0 is labelled as module 1.
		uIText.TextMesh.text = XMLReader.GetText("LABEL_Module") + " " + (id + 1);
		uIText.SetFontSize(FontSizeType.Small);
		uIText.TextMesh.fontStyle = FontStyles.UpperCase;
		PanelOption.Text.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Type 0 marks an empty slot: the data is cleared, the image is hidden and a localized "empty"
	/// placeholder is shown. Any other type is looked up in CurrentGameData.Modules and also passed
	/// to the panel option and image.
	/// </summary>
	public void SetModule(ModuleType moduleType)
	{
		if (moduleType != 0)
		{
			ModuleData = CurrentGameData.Modules[moduleType];
			PanelOption.Text.TextMesh.text = XMLReader.GetText(ModuleData.NameCode);
			PanelOption.ModuleData = ModuleData;
			ModuleImage.Image.enabled = true;
			ModuleImage.SetupModule(ModuleData, PanelOption.Id);
		}
		else
		{
			ModuleData = null;
			PanelOption.Text.TextMesh.text = "- " + XMLReader.GetText("MOD_Empty") + " -";
			ModuleImage.Image.enabled = false;
		}
	}
}
