/*
 * Builds the in-game pause screen. It has a main option panel, a stats panel beside it for
 * non-tutorial stages and a bottom strip showing elapsed time. Debug builds add checkpoint and
 * stage jump selectors and on-screen debug text. CreateMenu assembles all of it in display order
 * and opens the panels. Handlers that open a confirmation or sub menu first store the highlighted
 * slot in OptionCurrentMemory, so a later CreateMenu(true) puts the cursor back there. Close tears
 * down the stats panel, lower panel and background, marks the UI busy and tells the player before
 * the base close runs.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pause menu so player can access options while playing.
/// </summary>
public class MenuPause : MenuBase 
{

	#region Constants

	/// <summary>
	/// Horizontal offset of each panel from screen centre: the option panel sits at -220 and the
	/// stats panel at +220, so their centres are 440 apart. Tutorials have no stats panel and put
	/// the options at 0 instead.
	/// </summary>
	private const float PanelSpacingX = 220f;	// The x distance between the 2 main panels.

	#endregion


	#region Properties

	/// <summary>
	/// Parent of the time display and its label. Close destroys its game object, so CreateMenu must
	/// have set it before Close runs.
	/// </summary>
	private UIElement LowerPanel						// Container for the time elements.
	{
		get;
		set;
	}


	/// <summary>
	/// Only created for non-tutorial stages and stays null otherwise, which is why Close checks it
	/// before use.
	/// </summary>
	private MenuPanel DataPanel							// Panel of stat information.
	{
		get;
		set;
	}


	/// <summary>
	/// Number of real stages in the debug stage selector. JumpToStage treats any index at or above
	/// it as the extra Ending entry.
	/// </summary>
	private int StageLimit
	{
		get;
		set;
	}


	#endregion

	
	#region Menu Methods

	/// <summary>
	/// Used to initiate the menu.
	/// </summary>
	public override void CreateMenu( bool useOptionCurrentMemory )
	{
		base.CreateMenu( useOptionCurrentMemory );

		UIElement background = UISystem.CreateMenuBackground( 0f );
		// A 90 degree turn about z swaps the visible axes, so the 500 by 1500 background shows as
		// 1500 wide and 500 tall.
		background.RectTransform.localEulerAngles = new Vector3( 0f, 0f, 90f );
		background.SetSize( new Vector2( 500f, 1500f ) );

		// For example, a normal stage puts the options at x = -220 to make room for the stats
		// panel at +220. A tutorial has no stats panel, so its options are centred at 0.
		float optionX = -PanelSpacingX;
		if ( Stage.StageType == StageType.Tutorial )
		{
			optionX = 0f;
		}
		// The panel's back action is RunnerStage.PausePressed, the same call the Resume option
		// makes.
		BasePanel = CreateMenuPanel( UISystem.transform, new Vector2( optionX, 0f ), AnchorMiddle, true, new Function( RunnerStage.PausePressed ), MenuPanelDefaultWidth );

		// Resume Option
		BasePanel.AddMenuOptionToPanelAsList( CreateMenuOption( "OP_Resume", BasePanel.transform, Vector2.zero,  new Function( ResumePressed ) ), 1f );

		if ( Stage.StageType != StageType.Tutorial )
		{
			// Restart at last checkpoint option.
			MenuOption restartCheckpointOption = CreateMenuOption( "OP_LastCheckpoint", BasePanel.transform, Vector2.zero, new Function( LastCheckpointPressed ) );
			// When checkpoint restart is blocked, the option is still created and listed but made
			// unselectable, so the list layout stays the same.
			if ( RunnerStage != null )
			{
				if ( RunnerStage.RestartAtLastCheckpointBlocked == true )
				{
					restartCheckpointOption.IsSelectable = false;
				}
			}
			// Some translations need a smaller button label. Russian and Ukrainian drop to small
			// font, and Russian is also squeezed to 90% width. Spanish, French, Polish and
			// Portuguese use the in-between size.
			switch ( CurrentGameData.LanguageCurrent )
			{
				// Features harder to translate buttons needing modification.
				case LanguageType.Russian:
				case LanguageType.Ukrainian:
				restartCheckpointOption.Text.SetFontSize( FontSizeType.Small );
					if ( CurrentGameData.LanguageCurrent == LanguageType.Russian )
					{
						restartCheckpointOption.Text.transform.localScale = new Vector3( 0.9f, 1f, 1f );
					}
				break;
				case LanguageType.Spanish:
				case LanguageType.French:
				case LanguageType.Polish:
				case LanguageType.Portuguese:
					restartCheckpointOption.Text.SetFontSize( FontSizeType.BetweenSmallAndNormal );
				break;
			}
			BasePanel.AddMenuOptionToPanelAsList( restartCheckpointOption, 1f );

			// Restart stage option.
			MenuOption restartStageOption = CreateMenuOption( "OP_RestartStage", BasePanel.transform, Vector2.zero, new Function( RestartStagePressed ) );
			// Only French and Polish need the smaller label on this button.
			if ( CurrentGameData.LanguageCurrent == LanguageType.French || CurrentGameData.LanguageCurrent == LanguageType.Polish )
			{
				restartStageOption.Text.SetFontSize( FontSizeType.BetweenSmallAndNormal );
			}
			BasePanel.AddMenuOptionToPanelAsList( restartStageOption, 1f );
		}
		else
		{
			// Tutorial mode only.
			// Skip Tutorial button.
			MenuOption skipButton = CreateMenuOption( "OP_SkipTutorial", BasePanel.transform, Vector2.zero, new Function( SkipTutorialPressed ) );

			// Restart button.
			MenuOption restartButton = CreateMenuOption( "OP_RestartTutorial", BasePanel.transform, Vector2.zero, new Function( RestartStagePressed ) );
			
			// In the tutorial, French shrinks only the restart label, and Polish also narrows it
			// to 90% width. Russian and Ukrainian shrink both labels.
			switch ( CurrentGameData.LanguageCurrent )
			{
				// Features harder to translate buttons needing modification.
				case LanguageType.French:
				restartButton.Text.SetFontSize( FontSizeType.BetweenSmallAndNormal );
				break;
				case LanguageType.Polish:
				restartButton.Text.SetFontSize( FontSizeType.Small );
				restartButton.Text.transform.localScale = new Vector3( 0.9f, 1f, 1f );
				break;
				case LanguageType.Russian:
				case LanguageType.Ukrainian:
				skipButton.Text.SetFontSize( FontSizeType.BetweenSmallAndNormal );
				restartButton.Text.SetFontSize( FontSizeType.BetweenSmallAndNormal );
				break;
			}
			
			// Add to panel.
			BasePanel.AddMenuOptionToPanelAsList( skipButton, 1f );
			BasePanel.AddMenuOptionToPanelAsList( restartButton, 1f );
		}

		// Options option
		BasePanel.AddMenuOptionToPanelAsList( CreateMenuOption( "OP_Options", BasePanel.transform, Vector2.zero, new Function( OptionsPressed ) ), 1f );

		// Debug options option
		if ( Stage.IsDebug && Stage.ReleaseModeData.IsConsole )
		{
			// The label is written straight to the text mesh rather than taken from a text code,
			// so it is not looked up through XMLReader.
			MenuOption debugOptionsButton = CreateMenuOption( "", BasePanel.transform, Vector2.zero, new Function( DebugMenuPressed ) );
			debugOptionsButton.Text.TextMesh.text = "Debug Options";
			BasePanel.AddMenuOptionToPanelAsList( debugOptionsButton, 1f );
		}
		// Gap separating the main options from the debug selectors or the Quit option.
		BasePanel.AddOptionSpacing( 1f );

		if ( Stage.IsDebug )
		{
			// Jump checkpoint option
			if ( Stage.StageType != StageType.Tutorial )
			{
				// Selector indices: 0 is "Start" and index n is LandingPadTokenArray[n - 1].
				// CheckpointHighlighted relies on the same mapping, and JumpToCheckpoint passes
				// the index on unchanged.
				MenuOption jumpToCheckpointOption = CreateMenuOption( "", BasePanel.transform, Vector2.zero, null );
				jumpToCheckpointOption.Text.TextMesh.text = "Jump to Checkpoint";
				jumpToCheckpointOption.ConvertToArrowOption( 100f, true, true, new FunctionInt( JumpToCheckpoint ), true );
				jumpToCheckpointOption.AddArrowOption( new InnerOptionData( "Start", FontSizeType.Normal, new FunctionInt( CheckpointHighlighted ) ) );
				jumpToCheckpointOption.ArrowText.SetSize( new Vector2( 180f, 0f ) );
				jumpToCheckpointOption.ArrowText.TextMesh.enableWordWrapping = true;
				// After word wrapping is enabled, the arrow text is moved 10 units down.
				jumpToCheckpointOption.ArrowText.SetPosition( jumpToCheckpointOption.ArrowText.Position - new Vector2( 0f, 10f ) );
				foreach ( LandingPadToken token in RunnerStage.LandingPadTokenArray )
				{
					jumpToCheckpointOption.AddArrowOption( new InnerOptionData( token.Id + " - " + token.Descriptor, FontSizeType.Small, new FunctionInt( CheckpointHighlighted ) ) );
				}
				// The selector starts on index 0, the "Start" entry.
				jumpToCheckpointOption.SetOptionArrowCurrent( 0, false );
				BasePanel.AddMenuOptionToPanelAsList( jumpToCheckpointOption, 1f );
				BasePanel.AddOptionSpacing( 1f );
			}

			// Jump stage option
			MenuOption jumpToStageOption = CreateMenuOption( "", BasePanel.transform, Vector2.zero, null );
			jumpToStageOption.Text.TextMesh.text = "Jump to Stage";
			jumpToStageOption.ConvertToArrowOption( 100f, true, true, new FunctionInt( JumpToStage ), true );
			jumpToStageOption.ArrowText.SetSize( new Vector2( 180f, 0f ) );
			jumpToStageOption.ArrowText.TextMesh.enableWordWrapping = true;
			jumpToStageOption.ArrowText.SetPosition( jumpToStageOption.ArrowText.Position - new Vector2( 0f, 10f ) );
			// Defaults to 9 stages unless the release data gives a positive maximum. For example,
			// StageLimitMax 5 lists stages 1 to 5 at indices 0 to 4, and Ending lands at index 5.
			StageLimit = 9;
			if ( ReleaseModeData.StageLimitMax > 0 )
			{
				StageLimit = Stage.ReleaseModeData.StageLimitMax;
			}
			for ( int i = 0; i < StageLimit; i++ )
			{
				// Labels count from 1 (i + 1), while the index handed to JumpToStage counts from
				// 0.
				jumpToStageOption.AddArrowOption( new InnerOptionData( ( i + 1 ) + " - " + XMLReader.GetText( Constants.Scenes.GetTextCodeForStage( i + 1 ) ), FontSizeType.Small, null ) );
			}
			// The Ending entry always ends up at index StageLimit, which is the branch JumpToStage
			// sends to the ending scene.
			jumpToStageOption.AddArrowOption( new InnerOptionData( "Ending", FontSizeType.Small, null ) );
			jumpToStageOption.SetOptionArrowCurrent( 0, false );
			BasePanel.AddMenuOptionToPanelAsList( jumpToStageOption, 1f );
			BasePanel.AddOptionSpacing( 1f );
		}

		// Quit option
		BasePanel.AddMenuOptionToPanelAsList( CreateMenuOption( "OP_Quit", BasePanel.transform, Vector2.zero, new Function( QuitPressed ) ), 1f );
		
		// Create lower panel to hepl keep everything in centre
		LowerPanel = UISystem.CreateInvisiblePanel( UISystem.transform, Vector2.zero, AnchorBottom );

		// Create time elements.
		Vector2 timePosition = new Vector2( 0f, 90f );
		// Shows CurrentGameData.TimeSeconds once, as it is when the menu opens. Nothing in this
		// class updates it afterwards.
		UITime uiTime = UISystem.CreateUIElement( UISystem.TimeDisplayObj, LowerPanel.transform, timePosition, AnchorBottom ).GetComponent<UITime>();
		uiTime.InitiateUITime( TextColourType.Red, TimeDisplayAlignment.Left );
		uiTime.SetTime( Stage.CurrentGameData.TimeSeconds );
		
		// The label is right-aligned at x -45 and the time value is left-aligned at x 0, so the
		// label ends just before the number.
		UIText timeText = UISystem.CreateText( "", LowerPanel.transform, new Vector2( -45f, timePosition.y ), AnchorBottom, TextColourType.Red );
		timeText.TextMesh.text = XMLReader.GetText( "LABEL_Time" ) + ":";
		timeText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineRight;
					
		// OptionCurrentMemory is written by the button handlers just before they open another
		// menu.
		if ( useOptionCurrentMemory == true )
		{
			// Set default option if required.
			BasePanel.OptionCurrentSlot1D = OptionCurrentMemory;
		}

		// Open menu
		BasePanel.Open( true );
		// The stats panel and debug info are built after BasePanel opens. AddDebugInfo adds to
		// BasePanel.UIElementList, so BasePanel must already exist.
		if ( Stage.StageType != StageType.Tutorial )
		{
			SetupDataPanel();
		}
		if ( Stage.IsDebug )
		{
			AddDebugInfo();
		}
	}


	/// <summary>
	/// Create the stat information panel.
	/// </summary>
	private void SetupDataPanel()
	{
		// Non-interactive panel: no selection and no back function, placed at +220.
		DataPanel = CreateMenuPanel( UISystem.transform, new Vector2( PanelSpacingX, 0f ), AnchorMiddle, false, null, MenuPanelDefaultWidth );

		// Make a list of data to show, to help get the correct top point.
		List<MissionStatData> dataList = new List<MissionStatData>();
		// The list is built first and laid out in one pass below. The two optional flags are read
		// back as ForceStatValueToLatin and HasSpaceAfter.
		dataList.Add( new MissionStatData( "STAT_Stage", XMLReader.GetText( Constants.Scenes.GetTextCodeForStage( CurrentGameData.StageType ) ) ) );

		// Check if data has it.
		bool hasNewGamePlus = false;
		bool hasAtLeastOnePartOfSoulEater = false;
		// A NewGameCurrent above 0 marks a repeat journey. The row shows NewGameCurrent + 1, so 1
		// displays as "2".
		if ( CurrentGameData.NewGameCurrent > 0 )
		{
			hasNewGamePlus = true;
		}
		if ( CurrentGameData.HasAtLeastOnePartOfSoulEater == true )
		{
			hasAtLeastOnePartOfSoulEater = true;
		}

		// Add to list.
		string difficultyCode = null;
		switch ( CurrentGameData.DifficultyLevel )
		{
			case DifficultyType.Easy:
				difficultyCode = "LABEL_Easy";
			break;
			case DifficultyType.Normal:
				difficultyCode = "LABEL_Normal";
			break;
			case DifficultyType.Hard:
				// Hard difficulty is labelled as one-hit when that mode is on.
				if ( CurrentGameData.IsOneHitMode == false )
				{
					difficultyCode = "LABEL_Hard";
				}
				else
				{
					difficultyCode = "LABEL_OneHit";
				}
			break;
		}
		dataList.Add( new MissionStatData( "STAT_Difficulty", XMLReader.GetText( difficultyCode ), !hasNewGamePlus ) );

		// Journeys.
		if ( hasNewGamePlus == true )
		{
			int journeyNumber = CurrentGameData.NewGameCurrent + 1;
			dataList.Add( new MissionStatData( "LABEL_Journey", journeyNumber.ToString(), true, true ) );
		}

		dataList.Add( new MissionStatData( "ITEM_BloodMetal", CurrentGameData.TrueBloodMetal.ToString(), false, true ) );
		dataList.Add( new MissionStatData( "ITEM_BloodOfValfaris", CurrentGameData.BloodOfValfaris.ToString(), true, true ) );
		dataList.Add( new MissionStatData( "STAT_Champions", CurrentGameData.ChampionsSlainCurrentStage.ToString(), false, true ) );
		// Shows found secrets over the stage's secret area count, for example "2 / 5".
		dataList.Add( new MissionStatData( "STAT_Secrets", CurrentGameData.SecretsDiscoveredCurrentStage + " / " + RunnerStage.SecretAreaArray.Length, false, true ) );
		if ( hasAtLeastOnePartOfSoulEater == true )
		{
			// Only shown once at least one piece is held. It compares the pieces held with the
			// constant total.
			dataList.Add( new MissionStatData( "STAT_MysteryWeaponParts", CurrentGameData.GetSoulEaterPieceTotal + " / " + Constants.Upgrade.SoulEaterPieceTotal, false, true ) );
		}
		
		// Setup UI
		float yPos = 25f;
		foreach ( MissionStatData data in dataList )
		{
			// The label is created from its text code. The value is created with null and given
			// DataStr directly, because it is already a finished string.
			UIText labelText = UISystem.CreateText( data.LabelCode, DataPanel.transform, new Vector2( -170f, 0f ), AnchorTop, TextColourType.Orange );
			labelText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
			labelText.SetFontSize( FontSizeType.Small );
			
			UIText dataText = UISystem.CreateText( null, DataPanel.transform, new Vector2( 170f, 0f ), AnchorTop, TextColourType.White );
			dataText.TextMesh.text = data.DataStr;
			dataText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineRight;
			dataText.SetFontSize( FontSizeType.Small );

			// Values flagged this way, such as counts, switch to the Latin font.
			if ( data.ForceStatValueToLatin == true )
			{
				dataText.SetToLatinFont();
			}

			DataPanel.AddTextToPanel( labelText, 0f );
			DataPanel.AddTextToPanel( dataText, -yPos );
			
			if ( data.HasSpaceAfter == true )
			{
				DataPanel.AddOptionSpacing( 1f );
			}
		}
		// Trailing 0.4 gap after the last row.
		DataPanel.AddOptionSpacing( 0.4f );

		DataPanel.Open( true );
	}


	/// <summary>
	/// Used to add extra debugging information.
	/// </summary>
	private void AddDebugInfo()
	{
		if ( Persistence.ConsoleType == ConsoleType.PC )
		{
			// Debugging info text top left.
			float yPos = -150f;
			if ( Stage.HasExtraDebugFeatures == true )
			{
				yPos = -100f;
			}
			UIText pcDebugText = UISystem.CreateText( "", UISystem.transform, new Vector2( -600f, yPos ), AnchorMiddle, TextColourType.Red );
			pcDebugText.gameObject.name = "Debug Text";
			pcDebugText.TextMesh.text = "H - Hide / Show HUD\nI - Invisible\n1-4 - Set Weapon Ranks\n5 - All Weapons\n7 - Power Up\n8 - Unlimited Energy\n9 - Unlimited Boost\n0 - Invincibility\n+ Add 10 Blood Metals\n- Remove 10 Blood Metals";
			if ( Stage.HasExtraDebugFeatures == false )
			{
				pcDebugText.TextMesh.text = "1-4 - Set Weapon Ranks\n5 - All Weapons\n7 - Power Up\n8 - Unlimited Energy\n9 - Unlimited Boost\n0 - Invincibility\n+ Add 10 Blood Metals\n- Remove 10 Blood Metals";
			}
			else
			{
				pcDebugText.TextMesh.text = "H - Hide / Show HUD\nI - Invisible\n1-4 - Set Weapon Ranks\n5 - All Weapons\n7 - Power Up\n8 - Unlimited Energy\n9 - Unlimited Boost\n0 - Invincibility\n+ Add 10 Blood Metals\n- Remove 10 Blood Metals";
			}
			pcDebugText.TextMesh.alignment = TMPro.TextAlignmentOptions.TopLeft;
			pcDebugText.TextMesh.fontSize = 22;
			// Registered in BasePanel's element list alongside the panel's own elements.
			BasePanel.UIElementList.Add( pcDebugText );
		}

		// Resolution text, bottom right.
		UIText resolutionText = UISystem.CreateText( "", UISystem.transform, new Vector2( 600f, -250f ), AnchorMiddle, TextColourType.Red );
		resolutionText.gameObject.name = "Resolution Text";
		// Reads Screen.width and Screen.height once, at the time the menu opens.
		resolutionText.TextMesh.text = "Resolution: " + Screen.width + " x " + Screen.height;
		resolutionText.TextMesh.alignment = TMPro.TextAlignmentOptions.TopRight;
		resolutionText.TextMesh.fontSize = 22;
		BasePanel.UIElementList.Add( resolutionText );
	}



	/// <summary>
	/// Used to close the menu.
	/// </summary>
	public override bool UnpausePressed()
	{
		// Refuses while a menu transition has MenuBusy set. The return value tells the caller
		// whether the unpause was handled. On success, ResumeGame becomes the panel's closed
		// callback before Close runs.
		if ( IsActive == true && UISystem.MenuBusy == false )
		{
			BasePanel.ClosedFunction = new Function( RunnerStage.ResumeGame );
			Close();
			return true;
		}
		
		return false;
	}


	/// <summary>
	/// Show the highlighted checkpoint in the debug jump selection.
	/// </summary>
	private void CheckpointHighlighted( int i )
	{
		// A temporary traveller component on this object computes the route pose. It is removed at
		// the end of the method.
		CamRouteTraveller camRouteTraveller = gameObject.AddComponent<CamRouteTraveller>();

		float distanceTraveled = 0f;
		RouteSpline routeSpline = null;

		CamStage camStage = RunnerStage.CamStage;

		// Initiate all varibles.
		if ( i == 0 )
		{
			distanceTraveled = RunnerStage.RestartDistance;
			routeSpline = RunnerStage.AreaManager.AreaList[0].InitialRouteSpline;
		}
		else
		{
			LandingPadToken token = RunnerStage.LandingPadTokenArray[i - 1];
			distanceTraveled = token.DistanceAlongRoute;
			routeSpline = token.RouteSpline;
		}

		// Initiate cam traveller.
		camRouteTraveller.Initiate( routeSpline );
		camRouteTraveller.UpdateRoutePosition( distanceTraveled );

		// Update cam position.
		Quaternion viewRotation = camRouteTraveller.CamRouteData.ViewRotation * Quaternion.AngleAxis( -90f, Vector3.up );
		Vector3 camPos = camRouteTraveller.RouteData.Position - viewRotation * Vector3.forward * 15f;

		// Apply cam changes.
		camStage.RB.interpolation = RigidbodyInterpolation.None;
		camStage.transform.position = camPos;
		camStage.transform.rotation = viewRotation;
		camStage.RB.interpolation = RigidbodyInterpolation.Interpolate;

		// Destory traveller now done.
		Destroy( camRouteTraveller );
	}


	/// <summary>
	/// Jump to the selected checkpoint.
	/// </summary>
	private void JumpToCheckpoint( int i )
	{
		RunnerStage.JumpToCheckpointPressed( i );
	}



	/// <summary>
	/// Used to jump to a stage that player selects.
	/// </summary>
	/// <param name="i">Stage number to go to, indexed from zero.</param>
	private void JumpToStage( int i )
	{
		// With StageLimit 9, indices 0 to 8 go to JumpToStagePressed and index 9, Ending, loads
		// FortressCollapse.
		if ( i < StageLimit )
		{
			RunnerStage.JumpToStagePressed( i );
		}
		else
		{
			// Ending.
			RunnerStage.JumpToScene( Constants.Scenes.FortressCollapse );
		}
	}


	/// <summary>
	/// Skip to the next tutorial.
	/// </summary>
	public void SkipTutorialPressed()
	{
		// Starts a 0.7 second music fade, moves to the next scene, then closes this menu.
		RunnerStage.SoundPlayer.MusicController.FadeOutMusic( 0.7f );
		RunnerStage.GoToNextScene();
		Close();
	}


	#endregion

	
	#region Button Methods

	/// <summary>
	/// Respond when the resume button is pressed.
	/// </summary>
	private void ResumePressed()
	{
		// Clears MenuBusy before calling the same PausePressed that the panel's back action uses.
		UISystem.MenuBusy = false;
		RunnerStage.PausePressed();
	}


	/// <summary>
	/// Respond when the restart at last checkpoint all button is pressed.
	/// </summary>
	private void LastCheckpointPressed()
	{
		// Saves the highlighted slot so that reopening with CreateMenu(true) restores the cursor
		// after the confirmation.
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
		RunnerStage.UISystem.OpenAreYouSureMenu( AreYouSureType.RestartFromCheckpoint );
	}


	/// <summary>
	/// Respond when the restart stage button is pressed.
	/// </summary>
	private void RestartStagePressed()
	{
		// Stores the slot for the same reason before asking for confirmation.
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
		RunnerStage.UISystem.OpenAreYouSureMenu( AreYouSureType.RestartStage );
	}


	/// <summary>
	/// Respond when the quit button is pressed.
	/// </summary>
	private void QuitPressed()
	{
		// Stores the slot before the quit confirmation opens.
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
		RunnerStage.UISystem.OpenAreYouSureMenu( AreYouSureType.QuitToTitle );
	}


	/// <summary>
	/// Respond when the options button is pressed.
	/// </summary>
	private void OptionsPressed()
	{
		// Stores the slot so that returning from Options puts the cursor back on this option.
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
		UISystem.OpenMenu( MenuType.Options, false );
	}


	/// <summary>
	/// Respond when the debug menu button is pressed.
	/// </summary>
	private void DebugMenuPressed()
	{
		// Stores the slot before the debug menu opens.
		OptionCurrentMemory = BasePanel.OptionCurrentSlot1D;
		UISystem.OpenMenu( MenuType.Debug, false );
	}

	#endregion
	

	#region Additional Methods

	/// <summary>
	/// Used toclose the menu panel.
	/// </summary>
	public override void Close()
	{
		// Taken out of MenuPanelList before being force-closed, so base.Close below no longer
		// finds it in that list.
		if ( DataPanel != null )
		{
			MenuPanelList.Remove( DataPanel );
			DataPanel.ForceClose();
		}

		// UnpausePressed refuses to act while this flag is set. ResumePressed clears it.
		UISystem.MenuBusy = true;
		// Destroying the lower panel also removes the time display and its label parented under
		// it.
		Destroy( LowerPanel.gameObject );
		UISystem.RemoveMenuBackground();

		// Both RunnerStage and its Player are checked, since either may be null.
		if ( RunnerStage != null )
		{
			if ( RunnerStage.Player != null )
			{
				RunnerStage.Player.ReturnFromPauseMenu();
			}
		}

		base.Close();
	}

	#endregion
}
