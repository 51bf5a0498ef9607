/*
 * Plays a timed upgrade-results sequence over a dimmed background. A large title grows and fades
 * in, two upgrade lines slide in from the side, and then a Continue option appears. The coroutine
 * polls a flag that the Continue callback sets, then fades every text out, removes the background,
 * destroys the holder and calls FinishedFunction. FinishedFunction is invoked with no null check,
 * so it must be assigned before the sequence ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class MenuMechUpgrade : MenuBase
{
	private bool ContinueHasBeenPressed
	{
		get;
		set;
	}

	public Function FinishedFunction
	{
		get;
		set;
	}

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);
		// Reset here because the coroutine waits on this flag; a true value left over from an
		// earlier run would skip the wait for Continue.
		this.ContinueHasBeenPressed = false;
		base.StartCoroutine(this.RoutineCreateMenu());
	}

	private IEnumerator RoutineCreateMenu()
	{
		this.UISystem.CreateMenuBackground(0f, 0.2f);
		// Slot 0 holds the title and slots 1 and 2 the upgrade lines (index i + 1), so the length
		// must be upgrades.Length + 1 for the fade-out loop to find every entry.
		UIText[] addedUIText = new UIText[3];
		float TransitionTime = 0.45f;
		UIElement uiElement = this.UISystem.CreateInvisiblePanel(this.UISystem.transform, new Vector2(0f, 200f), this.AnchorMiddle);
		Vector2 textPosition = new Vector2(0f, 0f);
		this.SoundPlayer.PlayUISound(this.SoundPlayer.CommonSounds.UIStageComplete);
		UIText resultsText = this.UISystem.CreateText("MECH_UPGRADE_Results", uiElement.transform, textPosition, this.AnchorMiddle, TextColourType.Orange);
		resultsText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
		resultsText.SetFontSize(FontSizeType.Huge);
		resultsText.FadeIn(TransitionTime, false);
		resultsText.Grow(new Vector2(3f, 1.5f), new Vector2(1f, 1f), TransitionTime, EaseType.EaseInSine, false, null);
		addedUIText[0] = resultsText;
		yield return new WaitForSeconds(0.8f);
		// With two upgrades, the title sits at y 0 and the lines land at y -110 and -160 on the
		// holder, which is itself raised by 200.
		textPosition -= new Vector2(0f, 110f);
		float speed = 0.2f;
		string[] upgrades = new string[]
		{
			"MECH_UPGRADE_Weapon",
			"MECH_UPGRADE_Module"
		};
		int i = 0;
		while (i < upgrades.Length)
		{
			UIText upgradeText = this.UISystem.CreateText(null, uiElement.transform, new Vector2(-280f, textPosition.y), this.AnchorMiddle, TextColourType.White);
			upgradeText.TextMesh.text = "- " + this.XMLReader.GetText(upgrades[i]);
			upgradeText.TextMesh.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
			upgradeText.SetFontSize(FontSizeType.Normal);
			upgradeText.FadeIn(speed, false);
			upgradeText.EntryDir = Vector2.right;
			upgradeText.Enter(speed, 600f);
			this.SoundPlayer.PlayUISound(this.SoundPlayer.CommonSounds.UIMoveSound2);
			addedUIText[i + 1] = upgradeText;
			yield return new WaitForSeconds(0.16f);
			textPosition -= new Vector2(0f, 50f);
			i++;
		}
		textPosition -= new Vector2(0f, 70f);
		yield return new WaitForSeconds(1.4f);
		// The panel's back action is the inherited BackButtonPressed; only the Continue option
		// sets the flag the coroutine waits on.
		this.BasePanel = this.CreateMenuPanel(this.UISystem.transform, new Vector2(0f, -200f), this.AnchorMiddle, true, new Function(this.BackButtonPressed), 350f);
		this.BasePanel.AddMenuOptionToPanelAsList(this.CreateMenuOption("OP_Continue", this.BasePanel.transform, Vector2.zero, new Function(this.ContinuePressed)), 1f);
		this.BasePanel.Open(true);
		// Checked once per frame until ContinuePressed runs.
		while (!this.ContinueHasBeenPressed)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.075f);
		this.BasePanel.Close();
		float fadeTime = 0.4f;
		foreach (UIText text in addedUIText)
		{
			text.FadeOut(fadeTime, true, false);
		}
		this.UISystem.RemoveMenuBackground();
		yield return new WaitForSeconds(0.4f);
		// The 1 s destroy delay comes after the 0.4 s wait, leaving the 0.4 s fades time to
		// complete before the holder goes.
		UnityEngine.Object.Destroy(uiElement.gameObject, 1f);
		this.FinishedFunction();
		yield break;
	}

	/// <summary>
	/// Only sets the flag; closing and cleanup happen in the coroutine.
	/// </summary>
	private void ContinuePressed()
	{
		this.ContinueHasBeenPressed = true;
	}
}
