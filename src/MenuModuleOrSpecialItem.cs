/*
 * Base menu for the pop-up shown when a module or special item is collected. Opening it plays a
 * sound, pauses the stage, sets Time.timeScale to 0, hides the HUD and starts
 * RoutineNewItemDisplay, which subclasses override to build the display. ContinueGame undoes the
 * pause, may save equipment, reports through ItemCollectedFunction and can trigger the all-pieces
 * event. Close fades every element in UIElementList.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuModuleOrSpecialItem : MenuBase
{
	protected UIImage ItemImage
	{
		get;
		set;
	}

	protected UIText ItemAcquiredText
	{
		get;
		set;
	}

	protected UIElement ModuleHolder
	{
		get;
		set;
	}

	protected Fader Fader
	{
		get;
		set;
	}

	protected InfoPanel DescriptionPanel
	{
		get;
		set;
	}

	protected List<UIElement> UIElementList
	{
		get;
		set;
	}

	public FunctionBool ItemCollectedFunction
	{
		get;
		set;
	}

	protected virtual bool SaveUponCollection
	{
		get;
		set;
	}

	protected bool IsSoulEaterPiece
	{
		get;
		set;
	}

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);
		this.SoundPlayer.PlayUISound(this.CommonSounds.UINewModule);
		Stage.IsPaused = true;
		// With timeScale at 0, scaled WaitForSeconds never completes, so display routines must
		// wait in ways that ignore scaled time.
		Time.timeScale = 0f;
		this.RunnerStage.PlayerHUD.HideHUD();
		base.StartCoroutine(this.RoutineNewItemDisplay());
	}

	protected virtual IEnumerator RoutineNewItemDisplay()
	{
		yield return null;
		yield break;
	}

	protected void ContinueGame()
	{
		this.Close();
		this.RunnerStage.ResumeGame();
		this.RunnerStage.PlayerHUD.ShowHUD();
		this.Fader.Fade(new FaderData(FaderColour.NavyBlue, 0.125f, 0f, 0.3f, true, null, null, 0, 0f));
		if (this.SaveUponCollection)
		{
			this.GameSaver.SaveGame(SaveType.EquipmentOnly);
		}
		if (this.ItemCollectedFunction != null)
		{
			this.ItemCollectedFunction(true);
		}
		// Checked after this collection, so the event fires on the piece that brings the count to
		// exactly the total.
		if (this.IsSoulEaterPiece && this.CurrentGameData.GetSoulEaterPieceTotal == Constants.Upgrade.SoulEaterPieceTotal)
		{
			this.RunnerStage.ReferenceHolder.AllSoulsPiecesFoundEventTrigger.Trigger(this.RunnerStage);
		}
	}

	public override void Close()
	{
		base.Close();
		// UIElementList and DescriptionPanel are used without null checks, so subclasses must set
		// them before Close runs.
		foreach (UIElement uielement in this.UIElementList)
		{
			uielement.Fade(0f, 0.15f, true, false);
		}
		this.DescriptionPanel.Close();
		this.UISystem.RemoveAllLines(true);
	}
}
