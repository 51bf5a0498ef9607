/*
 * Builds a remapping menu for player controls on top of Rewired. Subclasses supply the controller,
 * the action order, the input mappers and the row labels. CreateMenu lists one row per action.
 * Selecting a row opens a waiting panel, and once that panel has opened the subclass starts
 * listening for input. The mapper's events play sounds, refresh every row's icon text and hand
 * menu control back after a short real-time delay. Back saves the control bindings and returns to
 * the Controls or Options menu.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;

public class MenuControllerConfigBase : MenuBase
{
    #region Variables

    #region Constants

    /// <summary>
    /// Seconds to wait for input. The input mapper's timeout and the on-screen countdown both use
    /// this value, so they run out together.
    /// </summary>
    private const int TimeOut = 5;

    #endregion

    #region Private

    protected virtual bool IsGamepadMenu { get { return true; } }

    protected Rewired.Player RewiredPlayer { get { return InputManager.RewiredPlayer; } }

    protected PlayerInputManager InputManager { get { return Stage.InputManager; } }

    protected InputMapper[] InputMapperArray { get; set; }

    private List<Row> RowList { get; set; }

    protected List<int> KeyIgnoreList { get; set; }

    protected List<int> ConflictGroup1 { get; set; }

    protected List<int> ConflictGroup2 { get; set; }

    /// <summary>
    /// Recomputed on every read: map category 0, layout 0 of the current controller, or null when
    /// GetController finds none.
    /// </summary>
    protected ControllerMap ControllerMap
    {
        get
        {
            Controller controller = GetController();
            if (controller == null)
            {
                return null;
            }

            return RewiredPlayer.controllers.maps.GetMap(controller, 0, 0);
        }
    }

    private MenuPanel WaitingForInputPanel { get; set; }

    private UIText WaitingForInputCountDownText { get; set; }

    protected Row ChosenRowForInputListen { get; set; }

    private float WindowWidth { get; set; }

    #endregion

    #endregion

    #region Methods

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        // Conflict groups, ignore list and mappers are set up before any row exists, because rows
        // and mapper events depend on them.
        base.CreateMenu(useOptionCurrentMemory);
        SetupConflictGroups();
        SetupIgnoreList();
        SetupInputMappers();

        WindowWidth = 620f;
        switch (CurrentGameData.LanguageCurrent)
        {
            case LanguageType.Portuguese:
            case LanguageType.German:
            case LanguageType.French:
            {
                WindowWidth = 700f;
            }
                break;
        }

        // WindowWidth must be set before this point, since the panel and every row position in
        // CreateUIRow are derived from it.
        BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, BackButtonPressed, WindowWidth);
        BasePanel.AddTitleToPanel("OP_Controls");
        RowList = new List<Row>();

        CreateUnselectableOptions();

        // GetActionListOrder returns null in this class, so a subclass must override it for this
        // loop to have anything to enumerate. Axis actions get separate positive and negative rows
        // only outside the gamepad menu. Button actions get one row. Any other action type is
        // skipped.
        foreach (InputAction action in GetActionListOrder())
        {
            if (action.type == InputActionType.Axis)
            {
                if (IsGamepadMenu == false)
                {
                    RowList.Add(CreateUIRow(action, AxisRange.Positive,
                        !string.IsNullOrEmpty(action.positiveDescriptiveName) ? action.positiveDescriptiveName : action.descriptiveName + " +"));
                    RowList.Add(CreateUIRow(action, AxisRange.Negative,
                        !string.IsNullOrEmpty(action.negativeDescriptiveName) ? action.negativeDescriptiveName : action.descriptiveName + " -"));
                }
            }
            else if (action.type == InputActionType.Button)
            {
                RowList.Add(CreateUIRow(action, AxisRange.Positive, action.name));
            }
        }

        BasePanel.AddOptionSpacing();
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_ResetToDefaults", BasePanel.transform, Vector2.zero,
            ResetToDefaults));

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Back", BasePanel.transform, Vector2.zero, BackButtonPressed));
        BasePanel.Open();

        StartCoroutine(RoutineUpdateControllerDetection());

        // Runs after every row exists so the first refresh labels them all.
        UpdateUI();
    }

    protected virtual void SetupInputMappers()
    {
    }

    /// <summary>
    /// Mouse axes and modifier keys are excluded from mapping. A found conflict defaults to Replace
    /// unless the OnConflictFound handler answers otherwise.
    /// </summary>
    protected void ConfigureInputMapper(InputMapper inputMapper)
    {
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;
        inputMapper.options.allowKeyboardKeysWithModifiers = false;
        inputMapper.options.defaultActionWhenConflictFound = InputMapper.ConflictResponse.Replace;
        inputMapper.options.timeout = TimeOut;

        inputMapper.ConflictFoundEvent += OnConflictFound;
        inputMapper.InputMappedEvent += OnInputMapped;
        inputMapper.TimedOutEvent += OnTimedOut;
        inputMapper.StoppedEvent += OnStopped;
    }

    protected virtual List<InputAction> GetActionListOrder()
    {
        return null;
    }

    /// <summary>
    /// Action ids are split into two groups. The gamepad conflict handler uses these groups to
    /// decide whether the conflicting action is in the same group as the action being assigned.
    /// </summary>
    private void SetupConflictGroups()
    {
        ConflictGroup1 = new List<int>();
        ConflictGroup1.AddMultiple(new int[]
        {
            0, 1, 2, 3, 4, 5, 10, 6, 9
        });
        ConflictGroup2 = new List<int>();
        ConflictGroup2.AddMultiple(new int[] { 7, 8 });
    }

    /// <summary>
    /// Action ids listed here block a remap: the gamepad conflict handler cancels any assignment
    /// that conflicts with one of them.
    /// </summary>
    protected virtual void SetupIgnoreList()
    {
        KeyIgnoreList = new List<int>();
        KeyIgnoreList.AddMultiple(new [] { 0, 1, 9 });
    }

    protected Row CreateUIRow(InputAction action, AxisRange axisRange, string name, bool isSelectableOption = true)
    {
        // Worked case for a 620 window: the label sits at x = -(310 - 180) = -130, and the icon
        // text is offset 620 - 150 = 470 to its right. At 700 these become -170 and 550.
        float centreWidth = WindowWidth * 0.5f - 180f;
        float iconOffsetX = WindowWidth - 150f;
        MenuOption rowOption = CreateMenuOption($"ACTION_{name}", BasePanel.transform, new Vector2(-centreWidth, 0f), null).GetComponent<MenuOption>();
        float spacing = 0.85f;
        // The TURN row gets a second, smaller line of text and needs extra room. It is shifted
        // down 8, uses list spacing 1.2 instead of 0.85, and has a taller highlight bar.
        if (name == "TURN")
        {
            BasePanel.AddToCurrentY(-8f);
            rowOption.Text.TextMesh.text = $"{XMLReader.GetText("ACTION_TURN")}\n<color=#ffe71c><size=21>({XMLReader.GetText("LABEL_ManualTurnOnly")})</color>";
            spacing = 1.2f;
            rowOption.Text.TextMesh.lineSpacing = -20f;
            rowOption.SetHighlightBarScaleY(38f);
        }
        rowOption.SetHighlightBarScaleX(500f, 200f);
        BasePanel.AddMenuOptionToPanelAsList(rowOption, spacing);

        // Non-selectable rows are still laid out, but they are moved from the navigable option
        // list into the plain element list.
        if (isSelectableOption == false)
        {
            BasePanel.MenuOptionList1D.Remove(rowOption);
            BasePanel.UIElementList.Add(rowOption);
        }

        UIText icons = UISystem.CreateText("", rowOption.transform, Vector2.right * iconOffsetX, AnchorMiddle, TextColourType.Red);
        icons.TextMesh.alignment = TextAlignmentOptions.MidlineRight;

        BasePanel.UIElementList.Add(icons);
        // Icon text starts hidden. Nothing in this class shows it again; the gamepad movement row
        // sets it visible itself.
        icons.IsVisible = false;

        switch (CurrentGameData.LanguageCurrent)
        {
            case LanguageType.Italian:
            case LanguageType.Polish:
            case LanguageType.Russian:
            case LanguageType.Spanish:
            case LanguageType.German:
            case LanguageType.French:
            {
                rowOption.Text.SetFontSize(FontSizeType.Small);
                icons.SetFontSize(FontSizeType.Small);
            }
                break;
        }

        return new Row(this, action, axisRange, rowOption, icons);
    }

    private void UpdateUI()
    {
        Controller controller = GetController();

        // Rows are left unchanged when no controller map is available.
        if (ControllerMap != null)
        {
            foreach (Row row in RowList)
            {
                string inputIconString = string.Empty;
                // Reset to -1 before each lookup. GetInputStrForRow stores the id of the binding
                // it finds, and the gamepad mapper later uses that id to pick the element map to
                // replace.
                row.ActionElementMapId = -1;
                inputIconString = GetInputStrForRow(row);

                TMP_SpriteAsset inputIconSprite;
                string textString = InputManager.GetStrForInput(inputIconString, controller, out inputIconSprite);
                // A null result from GetStrForInput blanks the row instead of keeping a stale
                // label.
                if (textString != null)
                {
                    row.Text.TextMesh.spriteAsset = inputIconSprite;
                    row.Text.TextMesh.text = textString;
                }
                else
                {
                    row.Text.TextMesh.text = "";
                }
            }
        }
    }

    protected virtual string GetInputStrForRow(Row row)
    {
        return null;
    }

    protected virtual void CreateUnselectableOptions()
    {
        List<InputAction> unselectableList = new List<InputAction>();
        // Outside the gamepad menu these rows list actions 7 and 8 as fixed entries. Action 9 is
        // listed in every menu.
        if (IsGamepadMenu == false)
        {
            unselectableList.Add(ReInput.mapping.Actions[7]);
            unselectableList.Add(ReInput.mapping.Actions[8]);
        }
        unselectableList.Add(ReInput.mapping.Actions[9]);

        foreach (InputAction action in unselectableList)
        {
            Row newRow = CreateUIRow(action, AxisRange.Positive, action.name, false);

            Controller controller = GetController();
            ControllerMap controllerMap = ControllerMap;
            string textString = null;
            TMP_SpriteAsset inputIconSprite = null;
            if (controllerMap != null)
            {
                // If several element maps bind the action, the label comes from the last one
                // enumerated. If none bind it, the row keeps its empty text.
                foreach (ActionElementMap elementMap in controllerMap.ElementMapsWithAction(newRow.Action.id))
                {
                    textString = InputManager.GetStrForInput(elementMap.elementIdentifierName, controller, out inputIconSprite);
                }
            }
            if (textString != null)
            {
                newRow.Text.TextMesh.text = textString;
                newRow.Text.TextMesh.spriteAsset = inputIconSprite;
            }
        }
        BasePanel.AddOptionSpacing();
    }

    protected virtual Controller GetController()
    {
        return null;
    }

    protected virtual IEnumerator RoutineUpdateControllerDetection()
    {
        yield return null;
    }

    /// <summary>
    /// Opens a 700-wide modal panel with a waiting label and a countdown line. Listening is left to
    /// WaitingForInputPanelOpened, which runs only after the panel finishes opening.
    /// </summary>
    private void ActionOptionSelected(Row row)
    {
        ChosenRowForInputListen = row;
        WaitingForInputPanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, true, null, 700f);
        WaitingForInputPanel.AddOptionSpacing();
        UIText thePressAnyKeyText = UISystem.CreateText("LABEL_WaitingForInput", WaitingForInputPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red);
        WaitingForInputPanel.AddTextToPanel(thePressAnyKeyText, -35f);
        WaitingForInputCountDownText = UISystem.CreateText("", WaitingForInputPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red);
        WaitingForInputPanel.AddTextToPanel(WaitingForInputCountDownText, -35f);
        WaitingForInputPanel.AddOptionSpacing();

        WaitingForInputPanel.FinishedOpeningFunction = WaitingForInputPanelOpened;
        WaitingForInputPanel.Open();
    }

    private void OnTimedOut(InputMapper.TimedOutEventData data)
    {
        Debug.Log("timed out");
        SoundPlayer.PlayUISound(CommonSounds.UIBackSound);
    }

    private void OnCancelled(InputMapper.CanceledEventData data)
    {
        Debug.Log("cancelled");
        SoundPlayer.PlayUISound(CommonSounds.UIBackSound);
    }

    protected virtual void WaitingForInputPanelOpened()
    {
    }

    protected virtual IEnumerator RoutineInputCountDown()
    {
        // Starting one above TimeOut makes the first frame always write the text: CeilToInt(5 -
        // dt) = 5 differs from 6. Later changes show 4, 3 and so on, down to 0, which ends the
        // loop. Unscaled time keeps the countdown running while the game's time scale is changed.
        int timeSeconds = TimeOut + 1;
        float timeF = TimeOut;
        // The loop also stops as soon as the waiting panel is closed.
        while (timeSeconds > 0 && WaitingForInputPanel.IsActive)
        {
            timeF -= Time.unscaledDeltaTime;
            int currentSeconds = Mathf.CeilToInt(timeF);
            if (timeSeconds != currentSeconds)
            {
                timeSeconds = currentSeconds;
                WaitingForInputCountDownText.TextMesh.text = timeSeconds.ToString();
            }
            yield return null;
        }
    }

    protected virtual void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
    }

    /// <summary>
    /// Used by a subclass after it resolves a conflict itself: it refreshes the labels and restores
    /// menu control after the same delay as a normal mapping.
    /// </summary>
    protected void ReturnFromConflict()
    {
        StartCoroutine(RoutineRestoreControlDelay());

        UpdateUI();
    }

    private IEnumerator RoutineRestoreControlDelay()
    {
        // Real-time wait, unaffected by time scale, before RestoreMenuControl hands input back to
        // the menu.
        yield return new WaitForSecondsRealtime(0.1f);
        RestoreMenuControl();
    }

    protected virtual void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        Debug.Log("successfully mapped");
        SoundPlayer.PlayUISound(CommonSounds.UISelectSound2);
        UpdateUI();
        StartCoroutine(RoutineRestoreControlDelay());
    }

    private void OnStopped(InputMapper.StoppedEventData data)
    {
        // The waiting panel is closed here, whenever the mapper stops.
        WaitingForInputPanel.Close();
        StartCoroutine(RoutineRestoreControlDelay());
    }

    protected override void BackButtonPressed()
    {
        // Bindings are saved before leaving.
        GameSaver.SaveGame(SaveType.Controls);

        if (StaticGameData.UsesKeyboard)
        {
            UISystem.OpenMenu(MenuType.Controls, true);
        }
        else
        {
            UISystem.OpenMenu(MenuType.Options, true);
        }
    }

    protected void ResetToDefaults()
    {
        // Only the device types this menu edits are reset: joysticks for the gamepad menu,
        // keyboard and mouse otherwise.
        if (IsGamepadMenu)
        {
            RewiredPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
        }
        else
        {
            RewiredPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
            RewiredPlayer.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        }

        UpdateUI();
        StartCoroutine(RoutineRestoreControlDelay());
    }

    #endregion

    #region Inner classes

    /// <summary>
    /// One listed action with its option and icon text. Non-selectable rows are kept out of
    /// RowList, so UpdateUI does not refresh them.
    /// </summary>
    protected class Row
	{
		public InputAction Action { get; set; }

        public AxisRange AxisRange { get; set; }

        /// <summary>
        /// Derived from AxisRange in the constructor: Negative maps to Pole.Negative, while
        /// Positive and Full map to Pole.Positive.
        /// </summary>
        public Pole AxisContribution { get; set; }

		public MenuOption MenuOption { get; set; }

		public UIText Text { get; set; }

        private MenuControllerConfigBase Menu { get; set; }

        /// <summary>
        /// -1 means no binding has been found yet. UpdateUI sets it through GetInputStrForRow.
        /// </summary>
        public int ActionElementMapId { get; set; }

        public Row(MenuControllerConfigBase menu, InputAction inputAction, AxisRange axisRange, MenuOption menuOption, UIText text)
		{
            Menu = menu;
		    Action = inputAction;
            AxisRange = axisRange;
            if (this.AxisRange == AxisRange.Negative)
            {
                this.AxisContribution = Pole.Negative;
            }
            else
            {
                this.AxisContribution = Pole.Positive;

            }
			MenuOption = menuOption;
			// Selecting the option routes back to the owning menu, which opens the waiting panel
			// for this row.
			MenuOption.SelectedFunction = SelectedFunction;
			Text = text;
		}

        private void SelectedFunction()
        {
            Menu.ActionOptionSelected(this);
        }
	}
    #endregion
}
