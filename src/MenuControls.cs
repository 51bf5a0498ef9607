/*
 * Builds the controls menu: buttons that open the keyboard and gamepad configuration menus, an
 * Auto/Manual turn-mode arrow option, and a back button. A description panel sits off-screen and
 * slides into view while the turn-mode option is highlighted. The turn mode is read from and
 * written straight to the static Stage.ManualTurnOn, and Close compares it with the copy taken at
 * creation to decide whether to save settings. While the menu is active, a coroutine enables or
 * disables the gamepad button from the joystick count.
 */
using System.Collections;
using UnityEngine;

public class MenuControls : MenuBase
{
	/// <summary>
	/// Y positions the description panel eases between: the On value while the turn-mode option is
	/// highlighted, the Off value otherwise; the panel is created at the Off position.
	/// </summary>
	private const float AutoTurnDescriptionPanelOnY = -240f;
	private const float AutoTurnDescriptionPanelOffY = -580f;

	private MenuOption KeyboardOption { get; set; }
	private MenuOption GamepadOption { get; set; }
	private Rewired.Player RewiredPlayer { get { return Stage.InputManager.RewiredPlayer; } }
	public InfoPanel AutoTurnDescriptionPanel { get; set; }
	/// <summary>
	/// Copy of Stage.ManualTurnOn taken in CreateMenu; Close compares against it to detect a
	/// change.
	/// </summary>
	private bool ManualTurnOn { get; set; }

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		//store switch state
		ManualTurnOn = global::Stage.ManualTurnOn;

		BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, 30f), AnchorMiddle, true, BackButtonPressed, MenuPanelDefaultWidth);
		BasePanel.AddTitleToPanel("OP_Controls", false, 485f);

		AutoTurnDescriptionPanel = CreateInfoPanel(UISystem.transform, new Vector2(0f, AutoTurnDescriptionPanelOffY), AnchorMiddle);
		AutoTurnDescriptionPanel.SetupInfoPanel(650f, 120f, null, null, true);
		AutoTurnDescriptionPanel.gameObject.name = "Auto-Turn Description Panel";
		AutoTurnDescriptionPanel.Text.SetPosition(new Vector2(0f, -19f));
		AutoTurnDescriptionPanel.TypeCharactersPerTick = 5;
		AutoTurnDescriptionPanel.Open(true);

		//add keyboard and controller config menu buttons to the panel
		if (StaticGameData.UsesKeyboard)
		{
			// The keyboard button is added only when StaticGameData.UsesKeyboard is set, whereas
			// the gamepad button is always created because the detection coroutine updates it
			// every frame.
			KeyboardOption = CreateMenuOption("HE_Keyboard", BasePanel.transform, Vector2.zero, KeyboardConfigPressed);
			BasePanel.AddMenuOptionToPanelAsList(KeyboardOption, 1f);
		}

		GamepadOption = CreateMenuOption("HE_Gamepad", BasePanel.transform, Vector2.zero, GamepadConfigPressed);
		BasePanel.AddMenuOptionToPanelAsList(GamepadOption, 1f);

		BasePanel.AddOptionSpacing(1f);

		//add switch auto/manual turn option
		float xshift = 0f;
		float buttonWidth = 65f; //width is defaulted as 65

		// Longer localized labels get a wider arrow button and a shift; any language not listed
		// keeps width 65 and shift 0, while Russian, for example, gets width 123 and shift 35.
		switch (this.CurrentGameData.LanguageCurrent)
		{
			case LanguageType.English:              buttonWidth = 65f;  xshift = 0f;    break;
			case LanguageType.Spanish:              buttonWidth = 83f;  xshift = 0f;    break;
			case LanguageType.Italian:              buttonWidth = 90f;  xshift = 20f;   break;
			case LanguageType.BrazilianPortuguese:  buttonWidth = 85f;  xshift = 20f;   break;
			case LanguageType.Polish:               buttonWidth = 100f; xshift = 20f;   break;
			case LanguageType.Russian:              buttonWidth = 123f; xshift = 35f;   break;
		}

		MenuOption optionAutoTurn = CreateMenuOption("OP_TurnMode", BasePanel.transform, Vector2.zero, null);
		optionAutoTurn.ConvertToArrowOption(buttonWidth, true, false, null, true, xshift);
		// Both entries call AutoTurnSelected with their index, so index 0 is Auto and index 1 is
		// Manual, matching the checks in SetAutoTurnText and AutoTurnSelected.
		optionAutoTurn.AddArrowOption(new InnerOptionData(this.XMLReader.GetText("OP_Auto"), FontSizeType.Normal, AutoTurnSelected));
		optionAutoTurn.AddArrowOption(new InnerOptionData(this.XMLReader.GetText("OP_Manual"), FontSizeType.Normal, AutoTurnSelected));
		optionAutoTurn.HighlightedFunctionInt = AutoTurnHighlighted;
		optionAutoTurn.UnhighlightedFunction = AutoTurnUnhighlighted;
		BasePanel.AddMenuOptionToPanelAsList(optionAutoTurn, 1f);

		// Shows the entry for the stored mode and sets its description directly.
		if (!global::Stage.ManualTurnOn)
		{
			optionAutoTurn.SetOptionArrowCurrent(0, false);
			SetAutoTurnText(0);
		}
		else
		{
			optionAutoTurn.SetOptionArrowCurrent(1, false);
			SetAutoTurnText(1);
		}

		BasePanel.AddOptionSpacing(1f);
		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed), 1f); //back button

		if (useOptionCurrentMemory) //memory
		{
			// Restores the highlighted slot saved by KeyboardConfigPressed or GamepadConfigPressed
			// before they opened a sub-menu.
			BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
		}

		//Open menu
		BasePanel.Open(true);

		//check controller availability
		StartCoroutine(RoutineUpdateControllerDetection());
	}

	/// <summary>
	/// For 0, the panel shows the auto description by its text key; for any other value, it builds
	/// the manual text by inserting the name of the input bound to action 10 on the active
	/// controller, and passes the returned sprite asset so that input can be drawn.
	/// </summary>
	private void SetAutoTurnText(int com)
	{
		if (com == 0) //auto
		{
			AutoTurnDescriptionPanel.SetText("OP_TurnMode_Auto", null, true);
		}
		else //manual
		{
			TMPro.TMP_SpriteAsset spriteAsset = null;
			string text = this.XMLReader.GetText("INPUT_PRESS") + " " + this.Stage.InputManager.GetStrForInputOnActiveController(10, out spriteAsset, true) + ": " + this.XMLReader.GetText("OP_TurnMode_Manual");
			AutoTurnDescriptionPanel.SetText(text, spriteAsset, false);
		}
	}

	private void AutoTurnHighlighted(int id)
	{
		// Eases from the panel's current position over 0.12 s, so a quick highlight change starts
		// from wherever the panel has reached.
		AutoTurnDescriptionPanel.MovePosition(AutoTurnDescriptionPanel.Position, new Vector2(0f, AutoTurnDescriptionPanelOnY), 0.12f, EaseType.EaseOutSine, false);
	}

	private void AutoTurnUnhighlighted()
	{
		AutoTurnDescriptionPanel.MovePosition(AutoTurnDescriptionPanel.Position, new Vector2(0f, AutoTurnDescriptionPanelOffY), 0.12f, EaseType.EaseOutSine, false);
	}

	/// <summary>
	/// Writes the flag immediately; saving waits until Close.
	/// </summary>
	private void AutoTurnSelected(int com)
	{
		if (com == 0) //auto
		{
			global::Stage.ManualTurnOn = false;
			SetAutoTurnText(0);
		}
		else //manual
		{
			global::Stage.ManualTurnOn = true;
			SetAutoTurnText(1);
		}
	}

	protected virtual IEnumerator RoutineUpdateControllerDetection()
	{
		while (IsActive)
		{
			// Checked every frame, so plugging in or removing a gamepad updates the button while
			// the menu is open; the loop ends once IsActive is false.
			if (RewiredPlayer.controllers.joystickCount > 0)
			{
				GamepadOption.IsSelectable = true;
			}
			else
			{
				GamepadOption.IsSelectable = false;
			}
			yield return null;
		}
	}

	private void KeyboardConfigPressed()
	{
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;	//storing current option
		UISystem.OpenMenu(MenuType.ControllerConfigKeyboard, false);
	}

	private void GamepadConfigPressed()
	{
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;	//storing current option
		UISystem.OpenMenu(MenuType.ControllerConfigGamepad, false);
	}

	protected override void BackButtonPressed()
	{
		UISystem.OpenMenu(MenuType.Options, true);
	}

	public override void Close()
	{
		if (AutoTurnDescriptionPanel != null)
			AutoTurnDescriptionPanel.Close();

		// Saves only when the mode differs from the value at creation, so switching Auto, Manual,
		// then back to Auto writes nothing.
		if (ManualTurnOn != global::Stage.ManualTurnOn) //save if the value was changed
		{
			GameSaver.SaveGame(SaveType.Settings);
		}

		base.Close();
	}
}
