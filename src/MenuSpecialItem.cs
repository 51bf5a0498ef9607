/*
 * Shows the item-collected screen for a power-up or a soul eater piece. ItemSetup must run first:
 * it stores the item type, id, callback and save flag, and picks per-type layout values.
 * RoutineNewItemDisplay then fades in the item picture, waits half a second of real time, and
 * types out a description panel. After another half second it opens a Continue option that calls
 * ContinueGame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuSpecialItem : MenuModuleOrSpecialItem 
{

	#region Properties

	/// <summary>
	/// For soul eater pieces the id is appended to the name code, so 2 gives
	/// "ITEM_SoulEaterPiece_2".
	/// </summary>
	private int ItemID
	{
		get;
		set;
	}


	private PooledItemType ItemType
	{
		get;
		set;
	}


	private float ModuleHolderY
	{
		get;
		set;
	}


	private float DescriptionPanelWidth
	{
		get;
		set;
	}


	private float DescriptionPanelHeight
	{
		get;
		set;
	}


	private float DescriptionPanelY
	{
		get;
		set;
	}


	private float BasePanelY
	{
		get;
		set;
	}


	/// <summary>
	/// Typing speed of the description panel: 6 characters per tick for power-ups, 3 for soul eater
	/// pieces.
	/// </summary>
	private int TypeCharactersPerTick
	{
		get;
		set;
	}
	
	#endregion


	#region Methods

	/// <summary>
	/// Used to setup the item.
	/// </summary>
	public void ItemSetup( PooledItemType pooledItemType, int itemID, bool saveGame, FunctionBool finishedFunction )
	{
		ItemType = pooledItemType;
		ItemID = itemID;
		ItemCollectedFunction = finishedFunction;
		SaveUponCollection = saveGame;

		IsSoulEaterPiece = false;
		// Types other than these two leave the layout values as they were.
		switch ( pooledItemType )
		{
			case PooledItemType.PowerUp:
				TypeCharactersPerTick = 6;
				ModuleHolderY = 195f;
				DescriptionPanelY = -65f;
				DescriptionPanelWidth = 730f;
				DescriptionPanelHeight = 215f;
				BasePanelY = -255f;
			break;
			case PooledItemType.SoulEaterPiece:
				IsSoulEaterPiece = true;
				TypeCharactersPerTick = 3;
				ModuleHolderY = 160f;
				DescriptionPanelY = -60f;
				DescriptionPanelWidth = 700f;
				DescriptionPanelHeight = 128f;
				BasePanelY = -230f;
			break;
		}
	}
	

	/// <summary>
	/// Used to setup the display of the collected item.
	/// </summary>
	protected override IEnumerator RoutineNewItemDisplay()
	{
		Fader = UISystem.CreateFader( new FaderData( FaderColour.NavyBlue, 0f, 0.125f, 0.15f ) );

		UIElementList = new List<UIElement>();

		// Scale factor for the glow and the image. At 1 both stay 256 by 256.
		float i = 1f;
		ModuleHolder = UISystem.CreateInvisiblePanel( UISystem.transform, new Vector2( 0f, ModuleHolderY ), AnchorMiddle );
		
		// Setup text.
		string itemNameText = null;
		string itemDesText = null;

		switch ( ItemType )
		{
			case PooledItemType.PowerUp:
				itemNameText = "ITEM_PowerUp";
				// The power-up description combines the generic text, a heading and the
				// enhancement description of the destroyer at index EquippedDestroyer.
				itemDesText = XMLReader.GetText( "ITEM_PowerUp_DES_1" ) + "\n\n<smallcaps><color=#ffe71c>" + XMLReader.GetText( "DESTROYER_PowerUpEffect" ) + ": </color></smallcaps>" + XMLReader.GetText( CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].EnhancementDescriptionCode );
			break;
			case PooledItemType.SoulEaterPiece:
				itemNameText = "ITEM_SoulEaterPiece_" + ItemID;
				itemDesText = XMLReader.GetText( "ITEM_DES_SoulEaterPiece" );
			break;
		}

		ItemAcquiredText = UISystem.CreateText( "LABEL_NewItem", ModuleHolder.transform, new Vector2( 0f, 80f ), AnchorMiddle, TextColourType.White );
		UIText itemNameUIText = UISystem.CreateText( itemNameText, ModuleHolder.transform, new Vector2( 0f, -90f ), AnchorMiddle, TextColourType.White );
		itemNameUIText.SetFontSize( FontSizeType.Large );

		// Setup glow.
		UIImage glow = UISystem.CreateUIElement( UISystem.GlowObj, ModuleHolder.transform, Vector2.zero, AnchorMiddle ).GetComponent<UIImage>();
		glow.SetSize( new Vector2( 256f, 256f ) * i );
		glow.SetColour( new Color( 0f, 0f, 1f, 0.4f ) );

		// Setup image.
		ItemImage = UISystem.CreateUISprite( null, ModuleHolder.transform, Vector2.zero, AnchorMiddle );
		ItemImage.SetSize( new Vector2( 256f, 256f ) * i );
		ItemImage.SetupSpecialItem( ItemType, ItemID );
		// Grow is given sizes 2 and 1 over 0.2 seconds with ease-in sine.
		ItemImage.Grow( new Vector2( 2f, 2f ), new Vector2( 1f, 1f ), 0.2f, EaseType.EaseInSine );

		// All four elements are gathered so the loop below fades them in together.
		UIElementList.AddMultiple( new UIElement[] { glow, ItemImage, ItemAcquiredText, itemNameUIText } );

		foreach ( UIElement element in UIElementList )
		{
			element.FadeIn( 0.15f );
		}
		// Waits in real time, so the delay is not affected by Time.timeScale.
		yield return new WaitForSecondsRealtime( 0.5f );

		Vector2 descriptionPanelPos = new Vector2( 0f, DescriptionPanelY );
		DescriptionPanel = CreateInfoPanel( UISystem.transform, descriptionPanelPos, AnchorMiddle );
		DescriptionPanel.SetupInfoPanel( DescriptionPanelWidth, DescriptionPanelHeight, itemDesText );
		// Typing speed is set after SetupInfoPanel and before Open.
		DescriptionPanel.TypeCharactersPerTick = TypeCharactersPerTick;
		DescriptionPanel.Open();
		yield return new WaitForSecondsRealtime( 0.5f );

		// The Continue panel has no back function. Its y position comes from BasePanelY, chosen in
		// ItemSetup.
		BasePanel = CreateMenuPanel( UISystem.transform, new Vector2( 0f, BasePanelY ), AnchorMiddle, true, null, MenuPanelDefaultWidth );
		BasePanel.AddMenuOptionToPanelAsList( CreateMenuOption( "OP_Continue", BasePanel.transform, Vector2.zero, new Function( ContinueGame ) ), 1f );

		BasePanel.Open();
	}

	#endregion
}
