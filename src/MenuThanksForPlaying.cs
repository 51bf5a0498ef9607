/*
 * Shows the closing thanks screen. After 0.6 seconds a title types in over a title background, and
 * 1.3 seconds later a panel offers return to title, plus a wishlist option on the Steam format.
 * Back is turned off by the null handler and the empty override. Returning to the title sets the
 * close callback and then closes the menu, which also removes the background and fades the title.
 * These waits use scaled WaitForSeconds, unlike the other menus' real-time waits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuThanksForPlaying : MenuBase
{
	private UIText TitleText { get; set; }

	///////////////////////////////////////////
	#region CREATE MENU
	///////////////////////////////////////////

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		StartCoroutine(RoutineCreateMenu());
	}

	/////////////////////////////////////////
	private IEnumerator RoutineCreateMenu()
	{
		yield return new WaitForSeconds(0.6f);

		Vector3 pos = new Vector2(-420f, 220f);

		UISystem.CreateTitleBackground(new Vector2(pos.x + 330f, pos.y));

		TitleText = UISystem.CreateText("LABEL_Thanks", UISystem.transform, pos, AnchorMiddle, TextColourType.Orange);
		TitleText.TextMesh.alignment = TMPro.TextAlignmentOptions.Left;
		TitleText.SetFontSize(FontSizeType.Huge);
		TitleText.TypeText(true, null, 2);

		yield return new WaitForSeconds(1.3f);

		// The back handler passed is null, and the override below is empty, so back does nothing
		// on this screen.
		BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(-220f, -185f), AnchorMiddle, true, null, MenuPanelDefaultWidth);

		if (Stage.ReleaseModeData.GameFormat == GameFormatType.Steam)
		{
			BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_SteamWishlist", BasePanel.transform, Vector2.zero, SteamWishlistPressed));
		}

		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_ReturnToTitle", BasePanel.transform, Vector2.zero, ReturnToTitlePressed));

		BasePanel.Open(true);
	}

	/////////////////////////////////////////
	protected override void BackButtonPressed()
	{
	}

	#endregion

	/////////////////////////////////////////
	private void ReturnToTitle()
	{
		Stage.JumpToScene(Constants.Scenes.Title, FadeSpeedType.Slow, true);
	}

	/////////////////////////////////////////
	public override void Close()
	{
		base.Close();

		// Removes the background and fades the title out after the base close, because neither
		// belongs to the panel.
		UISystem.RemoveTitleBackground();
		TitleText.FadeOut(0.25f, false);
	}

	/////////////////////////////////////////
	private void ReturnToTitlePressed()
	{
		// The callback is set before Close so the scene change runs once the panel has finished
		// closing.
		BasePanel.ClosedFunction = ReturnToTitle;
		Close();
	}
}
