/*
 * Base behaviour shared by menu options: highlighting, visibility, delayed selection callbacks,
 * and an optional arrow mode that cycles through a list of inner choices. Select checks that the
 * option can be pressed and is selectable, then flashes the highlight bar and plays a sound. After
 * the flash duration in real time, RunSelectFunction invokes every assigned callback.
 * ConvertToArrowOption must run before AddArrowOption or SetOptionArrowCurrent, because it creates
 * the inner list, the arrow text and the two arrows those methods use. Extra UI elements added
 * with AddElement follow the option's visibility.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine;
using TMPro;

/// <summary>
/// Class used to spawn menu options. Each type of menu option (text option, toggle, etc) extends this class. 
/// </summary>
public class MenuOption : UIElement 
{
	[SerializeField] private UIImage HighlightBar = null;
	[SerializeField] private Image HighlightIcon = null;
	[SerializeField] public UIText Text = null;
		
	[SerializeField] private Color BarHighlightedColour=Color.white;

	public Function SelectedFunction
	{ 
		get {return _SelectedFunction;} 
		set {_SelectedFunction = value;} 
	}
	private Function _SelectedFunction;

	public FunctionInt SelectedFunctionInt
	{ 
		get {return _SelectedFunctionInt;} 
		set {_SelectedFunctionInt = value;} 
	}
	private FunctionInt _SelectedFunctionInt;

	public FunctionBool SelectedFunctionBool
	{ 
		get {return _SelectedFunctionBool;} 
		set {_SelectedFunctionBool = value;} 
	}
	private FunctionBool _SelectedFunctionBool;

	private FunctionLanguage SelectedFunctionLanguage
	{ 
		get {return _SelectedFunctionLanguage;} 
		set {_SelectedFunctionLanguage = value;} 
	}
	private FunctionLanguage _SelectedFunctionLanguage;

	private LanguageType LanguageValue
	{ 
		get {return _LanguageValue;} 
		set {_LanguageValue = value;} 
	}
	private LanguageType _LanguageValue;

	public FunctionInt HighlightedFunctionInt
	{ 
		get {return _HighlightedFunctionInt;} 
		set {_HighlightedFunctionInt = value;} 
	}
	private FunctionInt _HighlightedFunctionInt;


	public Function UnhighlightedFunction
	{
		get{ return _UnhighlightedFunction; }
		set{ _UnhighlightedFunction = value; }
	}
	private Function _UnhighlightedFunction;

	public bool BoolValue
	{
		get {return _BoolValue;} 
		set {_BoolValue = value;} 
	}
	private bool _BoolValue;

	public SoundData SelectedSound
	{ 
		get {return _SelectedSound;} 
		set {_SelectedSound = value;} 
	}
	private SoundData _SelectedSound;
	
	
	public bool IsHighlighted
	{ 
		get {return _IsHighlighted;} 
		set {_IsHighlighted = value;} 
	}
	private bool _IsHighlighted;

	//#############################################
	//ARROW OPTIONS
	public FunctionInt SidewaysFunction;

	public FunctionInt ArrowOptionSelectedFunction;

	protected bool IsArrowOption
	{ 
		get {return _IsArrowOption;} 
		set {_IsArrowOption = value;} 
	}
	private bool _IsArrowOption;

	public UIText ArrowText
	{ 
		get {return _ArrowText;} 
		set {_ArrowText = value;} 
	}
	private UIText _ArrowText;

	protected OptionArrow ArrowLeft
	{
		get{ return _ArrowLeft; }
		set{ _ArrowLeft = value; }
	}
	private OptionArrow _ArrowLeft;

	protected OptionArrow ArrowRight
	{
		get{ return _ArrowRight; }
		set{ _ArrowRight = value; }
	}
	private OptionArrow _ArrowRight;

	protected List<InnerOptionData> InnerOptionList
	{ 
		get {return _InnerOptionList;} 
		set {_InnerOptionList = value;} 
	}
	private List<InnerOptionData> _InnerOptionList;

	public float MenuPanelExtraHeight
	{ 
		get {return _MenuPanelExtraHeight;} 
		set {_MenuPanelExtraHeight = value;} 
	}
	private float _MenuPanelExtraHeight;

	public int ArrowCurrent
	{ 
		get {return _ArrowCurrent;} 
		set {_ArrowCurrent = value;} 
	}
	private int _ArrowCurrent;

	protected bool ArrowsCanWrapAround
	{ 
		get {return _ArrowsCanWrapAround;} 
		set {_ArrowsCanWrapAround = value;} 
	}
	private bool _ArrowsCanWrapAround;

	protected bool CanBePressed
	{ 
		get {return _CanBePressed;} 
		set {_CanBePressed = value;} 
	}
	private bool _CanBePressed;

	private List<UIElement> AdditionalElementList
	{
		get{ return _AdditionalElementList; }
		set{ _AdditionalElementList = value; }
	}
	private List<UIElement> _AdditionalElementList;

	//##############################################

	public int Id
	{
		get { return _Id; }
		set { _Id = value; }
	}
	private int _Id;

	public Vector2Int Id2D
	{
		get{return _Id2D;}
		set{_Id2D = value;}
	}
	private Vector2Int _Id2D;

	private bool _IsSelectable;
	public bool IsSelectable
	{ 
		get {return _IsSelectable;} 
		set 
		{
			// Acts only on an actual change. It recolours the label, and in arrow mode also the
			// arrow text, and hides the arrows while the option is unselectable.
			if(_IsSelectable != value) 
			{
				_IsSelectable = value;
				if(value)
				{
					Text.RestoreColour();
				}
				else
				{
					Text.SetGreyedOut();
				}

				if(IsArrowOption) 
				{
					if(value) 
					{
						ArrowText.RestoreColour();
					}
					else
					{
						ArrowText.SetGreyedOut();
					}

					ArrowLeft.IsVisible = value;
					ArrowRight.IsVisible = value;
				}
			}
		} 
	}



	public virtual bool CanBeHeld
	{
		get{return false;}
	}

	public override void Initiate(UISystem uiSystem)
	{
		base.Initiate(uiSystem);

		Text.Initiate(uiSystem);
		Text.SetColour(TextColourType.Red, true);

		// Set through the field rather than the property, so the label keeps the red colour set
		// above and RestoreColour is not called.
		_IsSelectable = true;

		if(HighlightBar) 
		{
			HighlightBar.Initiate(uiSystem);
		}
		
		CanBePressed = true;
		SelectedSound = CommonSounds.UISelectSound1;
	}

	public void SetHighlightBarScaleX(float scaleX, float offsetX)
	{
		if(HighlightBar)
		{
			// Changes only the width, keeping the current height, and shifts the bar horizontally
			// by offsetX.
			HighlightBar.SetSize (new Vector2 (scaleX, HighlightBar.RectTransform.sizeDelta.y));
			HighlightBar.SetPosition(new Vector2(offsetX, 0f));
		}	
	}

	public void SetHighlightBarScaleY(float scaleY)
	{
		if(HighlightBar)
		{
			HighlightBar.SetSize (new Vector2 (HighlightBar.RectTransform.sizeDelta.x, scaleY));
		}	
	}

	protected override void SetVisibilty(bool com)
	{
		// Hiding also hides the highlight bar and icon. Showing does not bring them back; that is
		// left to Highlight.
		if(!com) {
			HighlightBar.IsVisible = com;
			HighlightIcon.enabled = false;
		}

		Text.IsVisible = com;
		if(IsArrowOption) 
		{
			ArrowText.IsVisible = com;
			// Arrows are shown only when the option is both visible and selectable.
			if(IsSelectable & com)
			{
				ArrowLeft.IsVisible = com;
				ArrowRight.IsVisible = com;
			}
			else
			{
				ArrowLeft.IsVisible = false;
				ArrowRight.IsVisible = false;
			}
		}

        SetAdditionalElementVisibility(com);
	}

	protected void SetAdditionalElementVisibility(bool com)
	{
		if(AdditionalElementList != null)
		{
			foreach(UIElement uie in AdditionalElementList) {uie.IsVisible = com;}
		}
	}

	public void ClearAllElements()
	{
		if(AdditionalElementList != null)
		{
			for(int i = 0; i < AdditionalElementList.Count; i++)
			{
				// Destroys each element's game object before emptying the list.
				Destroy(AdditionalElementList[i].gameObject);
			}
			AdditionalElementList.Clear();
		}
	}

	public void AddElement(UIElement uiElement)
	{
		if(AdditionalElementList == null)
		{
			AdditionalElementList = new List<UIElement>();
		}

		AdditionalElementList.Add(uiElement);

		// An element added while the option is hidden starts hidden, so it matches the rest of the
		// option.
		if(!_IsVisible)
		{
			uiElement.IsVisible = false;
		}
	}

	public virtual void Highlight(bool com)
	{
		IsHighlighted = com;
		HighlightBar.IsVisible = com;
		HighlightIcon.enabled = com;

		// Highlighting passes this option's Id to the highlight callback; unhighlighting calls the
		// unhighlight callback with no argument.
		if(com && HighlightedFunctionInt != null)
		{
			HighlightedFunctionInt(Id);
		}

		if(!com && UnhighlightedFunction != null)
		{
			UnhighlightedFunction();
		}
	}

	public virtual void Select()
	{
			if(CanBePressed && IsSelectable)
			{
				// The menu is marked busy for the delay before the callbacks run.
				UISystem.MenuBusy = true;

				float barChangeColourDuration = 0.125f;
				if(HighlightBar) 
				{
					HighlightBar.ChangeColour(BarHighlightedColour, HighlightBar.ColourDefault, barChangeColourDuration);
				}
				SoundPlayer.PlayUISound(SelectedSound);
				// Callbacks fire after the same 0.125 seconds of real time that the bar takes to
				// fade from the highlight colour back to its default.
				StartCoroutine(RoutineRunSelectFunction(barChangeColourDuration));
			}
	}

	public virtual void ButtonHeld(){}

	protected IEnumerator RoutineRunSelectFunction(float duration)
	{
		yield return new WaitForSecondsRealtime(duration);
		RunSelectFunction();
	}

	/// <summary>
	/// Runs each assigned callback in this order: plain, Id, BoolValue, language value, then the
	/// arrow index when in arrow mode. Any of them may be unassigned.
	/// </summary>
	protected virtual void RunSelectFunction()
	{
		if(SelectedFunction != null) {SelectedFunction();}
		if(SelectedFunctionInt != null) {SelectedFunctionInt(Id);}
		if(SelectedFunctionBool != null) {SelectedFunctionBool(BoolValue);}
		if(SelectedFunctionLanguage != null) {SelectedFunctionLanguage(LanguageValue);}
		if(IsArrowOption && ArrowOptionSelectedFunction != null) {ArrowOptionSelectedFunction(ArrowCurrent);}
	}

	public virtual void ConvertToArrowOption(float arrowSpacing, bool shiftBelowOption = true, 
		bool canBePushed = false, FunctionInt arrowOptionSelectedFunction = null, bool arrowsCanWrapAround = true, float arrowOffsetX = 0f)
	{
		IsArrowOption = true;
		ArrowsCanWrapAround = arrowsCanWrapAround;
		// Once the option is converted, sideways input is routed to ShiftOptionAlong.
		SidewaysFunction = ShiftOptionAlong;
		InnerOptionList = new List<InnerOptionData>();
		CanBePressed = canBePushed;
		ArrowOptionSelectedFunction = arrowOptionSelectedFunction;

		// Without shifting, the arrow row sits level with the option and the panel gains 10 units.
		// With shifting, the row drops 35 units and the panel gains 45.
		float optionYOffset = 0f;
		MenuPanelExtraHeight = optionYOffset + 10f;
		if(shiftBelowOption) {
			optionYOffset = 35f;
			MenuPanelExtraHeight = optionYOffset + 10f;
		}
		Vector2 arrowAnchor = new Vector2(0.5f, 0.5f);

		ArrowText = UISystem.CreateText ("", transform, new Vector2(70f + arrowOffsetX, -optionYOffset), arrowAnchor, TextColourType.Red);

		// Index 0 is the left arrow at -arrowSpacing and index 1 the right arrow at +arrowSpacing.
		// Each is parented to the arrow text and flipped by its direction.
		int[] arrowAccel = new int[]{-1, 1};

		for(int i = 0; i < 2; i++)
		{
			OptionArrow arrow = UISystem.CreateUIElement (UISystem.OptionArrowObj, ArrowText.transform, new Vector2(arrowAccel[i]*arrowSpacing, 0f), arrowAnchor)
				.GetComponent<OptionArrow>();

			if(i == 0) {ArrowLeft = arrow;}
			else {ArrowRight = arrow;}

			arrow.SetArrowDir(arrowAccel[i]);
		}
	}

	protected void ShiftOptionAlong(int dir)
	{
		// Needs at least two inner choices to move. The chosen entry's own callback is run by
		// SetOptionArrowCurrent.
		if(InnerOptionList.Count > 1 && IsSelectable)
		{
			SetOptionArrowCurrent(ArrowCurrent+dir, true);

			if(dir == 1)
			{
				ArrowRight.Press();
			}
			else
			{
				ArrowLeft.Press();
			}
			SoundPlayer.PlayUISound(CommonSounds.UIArrowSound);
		}
	}

	public void SetOptionArrowCurrent(int option, bool performFunction = false)
	{
		ArrowCurrent = option;

		// Out-of-range indices either wrap or clamp. With three choices and wrapping on, 3 becomes
		// 0 and -1 becomes 2. With wrapping off, they clamp to 2 and 0 and the entry's callback is
		// suppressed, so pushing past an end does nothing.
		if(ArrowCurrent < 0) 
		{
			if(ArrowsCanWrapAround) 
			{
				ArrowCurrent = InnerOptionList.Count-1;
			}
			else
			{
				ArrowCurrent = 0;
				performFunction = false;
			}
		}
		else if(ArrowCurrent > InnerOptionList.Count-1) 
		{
			if(ArrowsCanWrapAround) 
			{
				ArrowCurrent = 0;
			}
			else
			{
				ArrowCurrent = InnerOptionList.Count-1;
				performFunction = false;
			}
		}

		// Indexes the list directly, so at least one choice must have been added before this is
		// called.
		ArrowText.TextMesh.text = InnerOptionList[ArrowCurrent].Str;
		ArrowText.SetFontSize(InnerOptionList[ArrowCurrent].FontSizeType);

		if(performFunction && InnerOptionList[ArrowCurrent].FunctionInt != null) {InnerOptionList[ArrowCurrent].FunctionInt(ArrowCurrent);}
	}

	public void AddArrowOption(InnerOptionData innerOptionData)
	{
		InnerOptionList.Add(innerOptionData);
	}

	/// <summary>
	/// Stores the language together with its callback; RunSelectFunction passes the one to the
	/// other on selection.
	/// </summary>
	public void SetLanguageValue(LanguageType languageType, FunctionLanguage selectedFunction)
	{
		LanguageValue = languageType;
		SelectedFunctionLanguage = selectedFunction;
	}
}

/// <summary>
/// One choice of an arrow option: its label, its font size, and a callback that receives the
/// choice's index.
/// </summary>
public struct InnerOptionData
{
	public string Str;
	public FontSizeType FontSizeType;
	public FunctionInt FunctionInt;

	public InnerOptionData(string str, FontSizeType fontSizeType, FunctionInt functionInt)
	{
		Str = str;
		FontSizeType = fontSizeType;
		FunctionInt = functionInt;
	}
}
