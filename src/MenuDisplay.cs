/*
 * Builds the display settings menu: full-screen mode, resolution, vertical sync, frame-rate limit
 * and graphics quality, each shown as an arrow option whose callback writes to Screen,
 * QualitySettings or StaticGameData. Initiate fills the index-to-mode table and the filtered
 * resolution list, and CreateMenu reads both, so Initiate must run first. Resolution is the only
 * two-step setting. The arrow only picks a candidate, and the separate set option applies it,
 * records the previous size and opens a confirmation panel whose six-second countdown reverts
 * unless Yes is chosen. Closing the menu saves the settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuDisplay : MenuBase
{
	private const string ROUTINE_RESO_COUNTDOWN = "RoutineResolutionCountDown";

	private const string ROUTINE_CHANGE_FULLSCREEN = "RoutineChangeFullScreenMode";

	/// <summary>
	/// Maps a full-screen arrow index to a mode. Keys 0–2 must match the order of the three options
	/// added in CreateMenu and the reverse switch in RefreshFullScreenOption.
	/// </summary>
	private Dictionary<int, FullScreenMode> FullScreenDictionary { get; set; }

	/// <summary>
	/// Distinct landscape sizes offered by the display. Entry i is the size for arrow entry i of
	/// ResolutionOption, so both must be built from the same list in the same order.
	/// </summary>
	private List<Vector2Int> Resolutions { get; set; }

	/// <summary>
	/// Window size captured just before a candidate resolution is applied; NewResolutionCancelled
	/// and the countdown timeout restore it.
	/// </summary>
	public Vector2Int RecordedScreenResolution { get; set; }

	private MenuOption ResolutionOption { get; set; }

	private MenuOption ResolutionConfirmOption { get; set; }

	private UIText[] ResolutionText { get; set; }

	private MenuOption FullScreenOption { get; set; }

	private MenuOption VSyncOption { get; set; }

	private MenuOption FrameRateOption { get; set; }

	private MenuPanel ConfirmResolutionPanel { get; set; }

	private UIText WaitingForConfirmationCountDownText { get; set; }

	public override void Initiate(UISystem uiSystem, Stage stage)
	{
		base.Initiate(uiSystem, stage);
		FullScreenDictionary = new Dictionary<int, FullScreenMode>();
		FullScreenDictionary.Add(0, FullScreenMode.Windowed);
		FullScreenDictionary.Add(1, FullScreenMode.FullScreenWindow);
		FullScreenDictionary.Add(2, FullScreenMode.ExclusiveFullScreen);
		SetupResolutions();
	}

	/// <summary>
	/// Keeps sizes at least 640 wide that are wider than tall and for which
	/// Calculations.GetAspectRatioWidth returns at most 32. The zero minimum height filters
	/// nothing. Screen.resolutions can list one size at several refresh rates, so the Contains
	/// check keeps one entry per width and height; for example, 1920x1080 at 60 Hz and at 144 Hz
	/// yields a single item.
	/// </summary>
	private void SetupResolutions()
	{
		Resolution[] array = Screen.resolutions;
		Resolutions = new List<Vector2Int>();
		int minWidth = 640;
		int minHeight = 0;
		foreach (Resolution resolution in array)
		{
			if (resolution.width >= minWidth && resolution.height >= minHeight)
			{
				Vector2Int vector2Int = new Vector2Int(resolution.width, resolution.height);
				if (!Resolutions.Contains(vector2Int) && vector2Int.x > vector2Int.y && Calculations.GetAspectRatioWidth(vector2Int.x, vector2Int.y) <= 32)
				{
					Resolutions.Add(vector2Int);
				}
			}
		}
	}

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);
		// Treats the current window size as the committed resolution. ChangeResolutionOption
		// compares candidates against it to decide whether the set option is usable.
		StaticGameData.Resolution = new Vector2Int(Screen.width, Screen.height);
		float panelWidth = 500f;
		switch (CurrentGameData.LanguageCurrent)
		{
		case LanguageType.French:
			panelWidth = 540f;
			break;
		case LanguageType.Portuguese:
			panelWidth = 560f;
			break;
		case LanguageType.German:
			panelWidth = 555f;
			break;
		case LanguageType.Spanish:
		case LanguageType.Italian:
			panelWidth = 515f;
			break;
		case LanguageType.Russian:
			panelWidth = 560f;
			break;
		case LanguageType.Ukrainian:
			panelWidth = 580f;
			break;
		}
		base.BasePanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, becomeActive: true, BackButtonPressed, panelWidth);
		base.BasePanel.AddTitleToPanel("OP_Display", has2Lines: false, 485f);
		// Shared x position for the value text of the arrow options, so their values line up in
		// one column.
		float d = 140f;
		if (Stage.ReleaseModeData.CanChangeFullScreen)
		{
			float width = 110f;
			float arrowTextOffsetX = 0f;
			switch (CurrentGameData.LanguageCurrent)
			{
			case LanguageType.Japanese:
			case LanguageType.Portuguese:
			case LanguageType.BrazilianPortuguese:
				width = 125f;
				break;
			case LanguageType.Russian:
			case LanguageType.Ukrainian:
				arrowTextOffsetX = 30f;
				width = 157f;
				break;
			}
			FullScreenOption = CreateMenuOption("OP_FullScreen", base.BasePanel.transform, Vector2.zero, null);
			FullScreenOption.ConvertToArrowOption(width, shiftBelowOption: true, canBePushed: false, null, arrowsCanWrapAround: true, 0f);
			FullScreenOption.ArrowText.SetPosition(new Vector2(d + arrowTextOffsetX, FullScreenOption.ArrowText.Position.y));
			FullScreenOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_Off"), FontSizeType.Normal, ChangeFullScreen));
			FullScreenOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_FullScreenWindow"), FontSizeType.Normal, ChangeFullScreen));
			FullScreenOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_FullScreenExclusive"), FontSizeType.Normal, ChangeFullScreen));
			base.BasePanel.AddMenuOptionToPanelAsList(FullScreenOption);
			// Forced so the arrow is set from the real screen mode even when its index already
			// equals ArrowCurrent. performFunction is false, so this does not start a mode change.
			RefreshFullScreenOption(forced: true);
			base.BasePanel.AddOptionSpacing(0.7f);
		}
		if (Stage.ReleaseModeData.CanChangeResolution)
		{
			ResolutionOption = CreateMenuOption("OP_Resolution", base.BasePanel.transform, Vector2.zero, null);
			ResolutionOption.ConvertToArrowOption(110f, shiftBelowOption: true, canBePushed: false, null, arrowsCanWrapAround: true, 0f);
			ResolutionOption.ArrowText.SetToLatinFont();
			ResolutionOption.ArrowText.SetPosition(new Vector2(d, ResolutionOption.ArrowText.Position.y));
			for (int i = 0; i < Resolutions.Count; i++)
			{
				string innerOptionText = GetResolutionStr(Resolutions[i]) + " (" + Calculations.GetAspectRatioStr(Resolutions[i].x, Resolutions[i].y) + ")";
				ResolutionOption.AddArrowOption(new InnerOptionData(innerOptionText, FontSizeType.Small, ChangeResolutionOption));
			}
			base.BasePanel.AddMenuOptionToPanelAsList(ResolutionOption);
			ResolutionConfirmOption = CreateMenuOption("OP_SetResolution", base.BasePanel.transform, Vector2.zero, ChangeToNewResolution);
			base.BasePanel.AddMenuOptionToPanelAsList(ResolutionConfirmOption);
			// Selects the entry for the current size with performFunction true, so
			// ChangeResolutionOption runs and disables the set option because candidate and
			// committed size are equal. If the current size is not in the list, no entry is
			// selected here and the arrow keeps its initial entry.
			for (int j = 0; j < Resolutions.Count; j++)
			{
				if (ResolutionsMatch(StaticGameData.Resolution, Resolutions[j]))
				{
					ResolutionOption.SetOptionArrowCurrent(j, performFunction: true);
				}
			}
			switch (CurrentGameData.LanguageCurrent)
			{
			case LanguageType.Russian:
				ResolutionConfirmOption.Text.SetFontSize(FontSizeType.BetweenSmallAndNormal);
				break;
			case LanguageType.Ukrainian:
				ResolutionConfirmOption.Text.TextMesh.fontSize = 25f;
				break;
			}
		}
		if (Stage.ReleaseModeData.CanChangeFrameRate)
		{
			base.BasePanel.AddOptionSpacing(0.7f);
			float arrowSpacing = 45f;
			bool assignFullWidth = false;
			float arrowOffsetX = 180f;
			switch (CurrentGameData.LanguageCurrent)
			{
			case LanguageType.French:
				arrowSpacing = 75f;
				break;
			case LanguageType.Spanish:
				assignFullWidth = true;
				break;
			case LanguageType.Russian:
			case LanguageType.Ukrainian:
				arrowSpacing = 55f;
				assignFullWidth = true;
				break;
			case LanguageType.Polish:
				assignFullWidth = true;
				break;
			case LanguageType.Portuguese:
			case LanguageType.BrazilianPortuguese:
				assignFullWidth = true;
				arrowSpacing = 75f;
				break;
			}
			// Languages that need the full-width layout drop the arrow offset and instead place
			// the value text at d, like the other options.
			if (assignFullWidth)
			{
				arrowOffsetX = 0f;
			}
			VSyncOption = CreateMenuOption("OP_VSync", base.BasePanel.transform, Vector2.zero, null);
			VSyncOption.ConvertToArrowOption(arrowSpacing, assignFullWidth, canBePushed: false, null, arrowsCanWrapAround: true, arrowOffsetX);
			VSyncOption.name = "V Sync Option";
			VSyncOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_On"), FontSizeType.Normal, SetVSync));
			VSyncOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_Off"), FontSizeType.Normal, SetVSync));
			if (assignFullWidth)
			{
				VSyncOption.ArrowText.SetPosition(new Vector2(d, VSyncOption.ArrowText.Position.y));
			}
			base.BasePanel.AddMenuOptionToPanelAsList(VSyncOption);
			// Shows the VSync state read back from QualitySettings, not the stored flag.
			UpdateVSyncHighlightedOption();
			base.BasePanel.AddOptionSpacing(0.5f);
			FrameRateOption = CreateMenuOption("OP_FrameRateLimit", base.BasePanel.transform, Vector2.zero, null);
			FrameRateOption.ConvertToArrowOption(45f, shiftBelowOption: true, canBePushed: false, null, arrowsCanWrapAround: true, 0f);
			FrameRateOption.ArrowText.SetPosition(new Vector2(d, FrameRateOption.ArrowText.Position.y));
			FrameRateOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_Off"), FontSizeType.Normal, SetFrameRateLimit));
			FrameRateOption.AddArrowOption(new InnerOptionData("60", FontSizeType.Normal, SetFrameRateLimit));
			FrameRateOption.AddArrowOption(new InnerOptionData("120", FontSizeType.Normal, SetFrameRateLimit));
			base.BasePanel.AddMenuOptionToPanelAsList(FrameRateOption);
			// The stored limit is used directly as the arrow index: 0 Off, 1 60, 2 120.
			FrameRateOption.SetOptionArrowCurrent(StaticGameData.FrameRateLimit, performFunction: false);
			// Runs after the index is set because, with VSync on, it blanks the text and makes the
			// option unselectable.
			UpdateFrameRateOptionBasedOnVSync();
		}
		base.BasePanel.AddOptionSpacing(0.7f);
		MenuOption menuOption = CreateMenuOption("OP_Quality", base.BasePanel.transform, Vector2.zero, null);
		menuOption.ConvertToArrowOption(80f, shiftBelowOption: true, canBePushed: false, null, arrowsCanWrapAround: true, 0f);
		menuOption.ArrowText.SetPosition(new Vector2(d, menuOption.ArrowText.Position.y));
		menuOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_Low"), FontSizeType.Normal, ChangeGraphicsQuality));
		menuOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_Medium"), FontSizeType.Normal, ChangeGraphicsQuality));
		menuOption.AddArrowOption(new InnerOptionData(XMLReader.GetText("OP_High"), FontSizeType.Normal, ChangeGraphicsQuality));
		// The quality level doubles as the arrow index, so levels 0–2 map to Low, Medium and High.
		menuOption.SetOptionArrowCurrent(QualitySettings.GetQualityLevel(), performFunction: false);
		base.BasePanel.AddMenuOptionToPanelAsList(menuOption);
		base.BasePanel.AddOptionSpacing(0.7f);
		MenuOption o = CreateMenuOption("OP_Back", base.BasePanel.transform, Vector2.zero, BackButtonPressed);
		base.BasePanel.AddMenuOptionToPanelAsList(o);
		base.BasePanel.Open();
	}

	/// <summary>
	/// Converts Screen.fullScreenMode back to an arrow index. Any mode not listed, such as a
	/// maximized window, falls back to 0 (Windowed). Without forced, the arrow is only updated when
	/// the index differs.
	/// </summary>
	private void RefreshFullScreenOption(bool forced)
	{
		int modeIndex = 0;
		switch (Screen.fullScreenMode)
		{
		case FullScreenMode.Windowed:
			modeIndex = 0;
			break;
		case FullScreenMode.FullScreenWindow:
			modeIndex = 1;
			break;
		case FullScreenMode.ExclusiveFullScreen:
			modeIndex = 2;
			break;
		}
		if (modeIndex != FullScreenOption.ArrowCurrent || forced)
		{
			FullScreenOption.SetOptionArrowCurrent(modeIndex, performFunction: false);
		}
	}

	/// <summary>
	/// A quality level carries its own VSync setting in Unity. The stored VSync choice is therefore
	/// applied again after the change, and the VSync arrow is refreshed from the result.
	/// </summary>
	private void ChangeGraphicsQuality(int i)
	{
		StaticGameData.UpdateQuality(i);
		StaticGameData.ApplyVSync();
		UpdateVSyncHighlightedOption();
	}

	/// <summary>
	/// Restarts the delayed switch on every arrow press, so rapid presses apply only the last
	/// choice.
	/// </summary>
	private void ChangeFullScreen(int i)
	{
		StopCoroutine("RoutineChangeFullScreenMode");
		StartCoroutine("RoutineChangeFullScreenMode", i);
	}

	private IEnumerator RoutineChangeFullScreenMode(int i)
	{
		// Waits in real time, so the switch still happens when the time scale is zero.
		yield return new WaitForSecondsRealtime(0.1f);
		Screen.fullScreenMode = FullScreenDictionary[i];
		Stage.Persistence.UpdateMousePointerVisibility();
		UpdateVSyncHighlightedOption();
	}

	/// <summary>
	/// Index 0 is On and 1 is Off, matching the order of the two VSync entries.
	/// </summary>
	private void SetVSync(int i)
	{
		bool vSyncOn = true;
		if (i == 1)
		{
			vSyncOn = false;
		}
		StaticGameData.VSyncOn = vSyncOn;
		StaticGameData.ApplyVSync();
		UpdateVSyncHighlightedOption();
		UpdateFrameRateOptionBasedOnVSync();
	}

	/// <summary>
	/// VSyncOption is null when the frame-rate section was not built. A vSyncCount of 0 shows Off
	/// (index 1); any other count shows On.
	/// </summary>
	private void UpdateVSyncHighlightedOption()
	{
		if (!(VSyncOption == null))
		{
			if (QualitySettings.vSyncCount == 0)
			{
				VSyncOption.SetOptionArrowCurrent(1, performFunction: false);
			}
			else
			{
				VSyncOption.SetOptionArrowCurrent(0, performFunction: false);
			}
		}
	}

	/// <summary>
	/// The arrow index is stored as the limit code itself: 0, 1 or 2.
	/// </summary>
	private void SetFrameRateLimit(int i)
	{
		StaticGameData.FrameRateLimit = i;
		StaticGameData.UpdateFrameRate();
	}

	/// <summary>
	/// With VSync on, the limit has no effect, so its text is cleared and the option is locked.
	/// Turning VSync off restores the stored index and re-enables the option.
	/// </summary>
	private void UpdateFrameRateOptionBasedOnVSync()
	{
		if (!(FrameRateOption == null))
		{
			if (StaticGameData.VSyncOn)
			{
				FrameRateOption.ArrowText.TextMesh.text = "";
				FrameRateOption.IsSelectable = false;
			}
			else
			{
				FrameRateOption.SetOptionArrowCurrent(StaticGameData.FrameRateLimit, performFunction: false);
				FrameRateOption.IsSelectable = true;
			}
		}
	}

	private string GetResolutionStr(Vector2Int reso)
	{
		return reso.x + "x" + reso.y;
	}

	/// <summary>
	/// Enables the set option only for a real change. With a committed size of 1920x1080, moving
	/// the arrow to 1280x720 makes it selectable, and moving back disables it.
	/// </summary>
	private void ChangeResolutionOption(int i)
	{
		if (ResolutionsMatch(StaticGameData.Resolution, Resolutions[i]))
		{
			ResolutionConfirmOption.IsSelectable = false;
		}
		else
		{
			ResolutionConfirmOption.IsSelectable = true;
		}
	}

	private bool ResolutionsMatch(Vector2Int reso_1, Vector2Int reso_2)
	{
		if (reso_1.x == reso_2.x && reso_1.y == reso_2.y)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The current size is recorded before SetResolution so the confirmation panel can revert to
	/// it. The full-screen mode is kept. The countdown is started after the panel opens, and it
	/// waits until the panel is active.
	/// </summary>
	private void ChangeToNewResolution()
	{
		RecordedScreenResolution = new Vector2Int(Screen.width, Screen.height);
		Vector2Int vector2Int = Resolutions[ResolutionOption.ArrowCurrent];
		Screen.SetResolution(vector2Int.x, vector2Int.y, Screen.fullScreenMode);
		ConfirmResolutionPanel = CreateMenuPanel(UISystem.transform, Vector2.zero, AnchorMiddle, becomeActive: true, NewResolutionCancelled, 450f);
		ConfirmResolutionPanel.name = "Confirm Resolution Panel";
		UIText uIText = UISystem.CreateText("HE_UseResolution", ConfirmResolutionPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red);
		ConfirmResolutionPanel.AddTextToPanel(uIText, -35f);
		WaitingForConfirmationCountDownText = UISystem.CreateText("", ConfirmResolutionPanel.transform, Vector2.zero, AnchorTop, TextColourType.Red);
		ConfirmResolutionPanel.AddTextToPanel(WaitingForConfirmationCountDownText, -35f);
		ConfirmResolutionPanel.AddOptionSpacing();
		MenuOption yesOption = CreateMenuOption("OP_Yes", ConfirmResolutionPanel.transform, Vector2.zero, NewResolutionSelected);
		ConfirmResolutionPanel.AddMenuOptionToPanelAsList(yesOption);
		MenuOption noOption = CreateMenuOption("OP_No", ConfirmResolutionPanel.transform, Vector2.zero, NewResolutionCancelled);
		ConfirmResolutionPanel.AddMenuOptionToPanelAsList(noOption);
		ConfirmResolutionPanel.Open();
		StartCoroutine("RoutineResolutionCountDown");
	}

	/// <summary>
	/// Stops the countdown first so it cannot revert after acceptance. It then commits the size now
	/// in effect and disables the set option, because the candidate now equals the committed size.
	/// </summary>
	private void NewResolutionSelected()
	{
		StopCoroutine("RoutineResolutionCountDown");
		StaticGameData.Resolution = new Vector2Int(Screen.width, Screen.height);
		ConfirmResolutionPanel.Close();
		RestoreMenuControl(0.15f);
		ResolutionConfirmOption.IsSelectable = false;
	}

	/// <summary>
	/// Also called by the countdown on timeout and by the back button. It restores the recorded
	/// size using the full-screen flag overload of SetResolution.
	/// </summary>
	private void NewResolutionCancelled()
	{
		StopCoroutine("RoutineResolutionCountDown");
		Screen.SetResolution(RecordedScreenResolution.x, RecordedScreenResolution.y, Screen.fullScreen);
		ConfirmResolutionPanel.Close();
		RestoreMenuControl(0.15f);
	}

	/// <summary>
	/// Counts down in unscaled time and rewrites the text only when the rounded-up value changes.
	/// For example, 5.98 still shows 6 and 5.0 shows 5. The loop ends when the value reaches 0 or
	/// the panel closes, and it reverts only in the first case.
	/// </summary>
	private IEnumerator RoutineResolutionCountDown()
	{
		int timeSeconds = 6;
		float timeF = 6f;
		WaitingForConfirmationCountDownText.TextMesh.text = timeSeconds.ToString();
		while (!ConfirmResolutionPanel.IsActive)
		{
			yield return null;
		}
		while (timeSeconds > 0 && ConfirmResolutionPanel.IsActive)
		{
			timeF -= Time.unscaledDeltaTime;
			int num = Mathf.CeilToInt(timeF);
			if (timeSeconds != num)
			{
				timeSeconds = num;
				WaitingForConfirmationCountDownText.TextMesh.text = timeSeconds.ToString();
			}
			yield return null;
		}
		if (timeSeconds == 0)
		{
			NewResolutionCancelled();
		}
	}

	/// <summary>
	/// Saves the settings before the menu is torn down.
	/// </summary>
	public override void Close()
	{
		GameSaver.SaveGame(SaveType.Settings);
		base.Close();
	}

	/// <summary>
	/// On the main panel, back returns to the options menu. On the confirmation panel, it acts like
	/// choosing No.
	/// </summary>
	protected override void BackButtonPressed()
	{
		if (BasePanel.IsActive)
		{
			UISystem.OpenMenu(MenuType.Options, true);
		}
		else if (ConfirmResolutionPanel.IsActive)
		{
			NewResolutionCancelled();
		}
	}
}
