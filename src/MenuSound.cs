/*
 * Sound settings screen with three arrow selectors, for master, effect and music volume, each
 * ranging 0 to 10. Each step calls straight into SoundPlayer, so a change applies as soon as the
 * selector moves. The settings are written to the save file only when the menu closes. Back
 * returns to the Options menu.
 */
using UnityEngine;

public class MenuSound : MenuBase 
{

	#region Menu Methods

	/// <summary>
	/// Used to initiate the menu.
	/// </summary>
	public override void CreateMenu( bool useOptionCurrentMemory )
	{
		base.CreateMenu( useOptionCurrentMemory );	

		// Some languages need a wider panel for their labels, for example 560 for Spanish. Others
		// keep the default width.
		float menuWidth = MenuPanelDefaultWidth;
		switch ( CurrentGameData.LanguageCurrent )
		{
			case LanguageType.French:
			menuWidth = 470f;
			break;
			case LanguageType.Russian:
			menuWidth = 425f;
			break;
			case LanguageType.Spanish:
			menuWidth = 560f;
			break;
			case LanguageType.BrazilianPortuguese:
			menuWidth = 455f;
			break;
		}
		BasePanel = CreateMenuPanel( UISystem.transform, Vector2.zero, AnchorMiddle, true, new Function( BackButtonPressed ), menuWidth );
		BasePanel.AddTitleToPanel( "OP_Sound", false, 485f );

		float distance = 30f;

		MenuOption masterVolumeOption = CreateMenuOption( "OP_MasterVolume", BasePanel.transform, Vector2.zero, null );
		// Arrow text sits 30 units from the label. The digits use the Latin font.
		masterVolumeOption.ConvertToArrowOption( distance, true, false, null, false );
		masterVolumeOption.ArrowText.SetToLatinFont();
		BasePanel.AddMenuOptionToPanelAsList( masterVolumeOption, 1f );

		MenuOption sfxVolumeOption = CreateMenuOption( "OP_SFXVolume", BasePanel.transform, Vector2.zero, null );
		sfxVolumeOption.ConvertToArrowOption( distance, true, false, null, false );
		sfxVolumeOption.ArrowText.SetToLatinFont();
		BasePanel.AddMenuOptionToPanelAsList( sfxVolumeOption, 1f );

		MenuOption musicVolumeOption = CreateMenuOption( "OP_MusicVolume", BasePanel.transform, Vector2.zero, null );
		musicVolumeOption.ConvertToArrowOption( distance, true, false, null, false );
		musicVolumeOption.ArrowText.SetToLatinFont();
		BasePanel.AddMenuOptionToPanelAsList( musicVolumeOption, 1f );

		// Adds 11 entries, 0 to 10, so an entry's index equals its volume level. A stored
		// VolumeMaster of 7 therefore selects the entry "7".
		for ( int i = 0; i <= 10; i++ )
		{
			string v = i.ToString();
			masterVolumeOption.AddArrowOption( new InnerOptionData( v, FontSizeType.Normal, new FunctionInt( ChangeMasterVolume ) ) );
			sfxVolumeOption.AddArrowOption( new InnerOptionData( v, FontSizeType.Normal, new FunctionInt( ChangeSFXVolume ) ) );
			musicVolumeOption.AddArrowOption( new InnerOptionData( v, FontSizeType.Normal, new FunctionInt( ChangeMusicVolume ) ) );
		}
		masterVolumeOption.SetOptionArrowCurrent( StaticGameData.VolumeMaster );
		sfxVolumeOption.SetOptionArrowCurrent( StaticGameData.VolumeSFX );
		musicVolumeOption.SetOptionArrowCurrent( StaticGameData.VolumeMusic );

		BasePanel.AddOptionSpacing();
		BasePanel.AddMenuOptionToPanelAsList( CreateMenuOption( "OP_Back", BasePanel.transform, Vector2.zero, new Function( BackButtonPressed ) ), 1f );
		
		BasePanel.Open( true );
	}


	protected override void BackButtonPressed()
	{
		UISystem.OpenMenu( MenuType.Options, true );
	}
	
	
	/// <summary>
	/// Used to chnage the loudness of the sounds.
	/// </summary>
	/// <param name="i">New sound volume level.</param>
	public void ChangeMasterVolume( int i )
	{
		// The selector index passes straight through as the new level.
		SoundPlayer.SetMasterVolume( i );
	}


	/// <summary>
	/// Used to chnage the volume of the sound effects.
	/// </summary>
	/// <param name="i">New sound effects volume level.</param>
	private void ChangeSFXVolume( int i )
	{
		SoundPlayer.SetSFXVolume( i );
	}


	/// <summary>
	/// Used to chnage the volume of the music.
	/// </summary>
	/// <param name="i">New music volume level.</param>
	private void ChangeMusicVolume( int i )
	{
		SoundPlayer.SetMusicVolume( i );
	}


	/// <summary>
	/// Used to close the menu panel.
	/// </summary>
	public override void Close()
	{
		// Saves the settings before the base close, so volume changes are kept however the menu is
		// closed.
		GameSaver.SaveGame( SaveType.Settings );
		base.Close();
	}

	#endregion
}
