/*
 * Runs the mission-complete screen. After a delay it types the title, dims the background and
 * shows stats through the base class. A separate coroutine adds a Continue option 2.25 s later. On
 * Continue the stats slide off, and the menu either closes straight to the title scene or, on Hard
 * difficulty with UnlockProgress below 6, first raises the progress to 6, saves, and shows an
 * unlock info panel with its own Continue. In both paths the scene jump is set as the panel's
 * ClosedFunction, so it runs when the panel has closed.
 */
using System.Collections;
using UnityEngine;

public class MenuMissionComplete : MenuStatsBase
{
	private InfoPanel UnlockInfoPanel
	{
		get;
		set;
	}

	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);
		this.CreateStatsPanels();
		base.StartCoroutine(this.RoutineCreateMenu());
	}

	protected override void CreateStatsPanels()
	{
		// A single invisible holder; the title and its background are parented to it, so both
		// slide off with it in ContinuePressed.
		this.StatsPanel = new UIElement[1];
		this.StatsPanel[0] = this.UISystem.CreateInvisiblePanel(this.StatsPanelHolder.transform, Vector2.zero, this.AnchorMiddle);
	}

	private IEnumerator RoutineCreateMenu()
	{
		yield return new WaitForSeconds(0.6f);
		// The title is left-aligned at x -420, and its background is centred 330 to the right, at
		// x -90, on the same row.
		Vector3 StatsPanel0 = new Vector2(-420f, 260f);
		this.UISystem.CreateTitleBackground(new Vector2(StatsPanel0.x + 330f, StatsPanel0.y), this.StatsPanel[0].transform);
		this.TitleText = this.UISystem.CreateText("LABEL_MissionComplete", this.StatsPanel[0].transform, StatsPanel0, this.AnchorMiddle, TextColourType.Orange);
		this.TitleText.TextMesh.alignment = TMPro.TextAlignmentOptions.Left;
		this.TitleText.SetFontSize(FontSizeType.Huge);
		this.TitleText.TypeText(true, null, 2);
		yield return new WaitForSeconds(1.3f);
		// Started before the stats appear, so Continue shows about 0.6 + 1.3 + 2.25 = 4.15 s after
		// the menu opens.
		base.StartCoroutine(this.RoutineContinueMenu());
		this.UISystem.CreateMenuBackground(-170f, 0.6f);
		this.ShowStats(new Vector2(-100f, 175f), true);
		yield break;
	}

	private IEnumerator RoutineContinueMenu()
	{
		yield return new WaitForSeconds(2.25f);
		this.BasePanel = this.CreateMenuPanel(this.UISystem.transform, new Vector2(-220f, -260f), this.AnchorMiddle, true, null, MenuBase.MenuPanelDefaultWidth);
		this.BasePanel.AddMenuOptionToPanelAsList(this.CreateMenuOption("OP_Continue", this.BasePanel.transform, Vector2.zero, new Function(this.ContinuePressed)), 1f);
		this.BasePanel.Open(true);
		yield break;
	}

	private void ContinuePressed()
	{
		this.StatsPanel[0].EntryDir = Vector2.right;
		this.StatsPanel[0].Exit(0.3f, 1000f);
		// UnlockProgress is raised to 6 inside this branch, so once saved, later Hard completions
		// skip the unlock panel and take the normal path.
		if (this.CurrentGameData.DifficultyLevel == DifficultyType.Hard && this.CurrentGameData.UnlockProgress < 6)
		{
			// ClosedFunction is assigned before closing, so the close leads to the unlock panel
			// instead of the title scene.
			this.BasePanel.ClosedFunction = new Function(this.ShowOneHitModeUnlock);
			this.BasePanel.Close();
			this.CurrentGameData.UnlockProgress = 6;
			this.GameSaver.SaveGame(SaveType.OverallProgress);
			return;
		}
		// The scene jump is queued on the panel, so the title scene loads from the close rather
		// than immediately.
		this.BasePanel.ClosedFunction = new Function(this.Continue);
		this.Close();
	}

	private void Continue()
	{
		this.Stage.JumpToScene(Constants.Scenes.Title, FadeSpeedType.Slow, true, false);
	}

	private void ShowHardModeUnlock()
	{
		base.StartCoroutine(this.RoutineShowHardModeUnlock(false));
	}

	private void ShowOneHitModeUnlock()
	{
		base.StartCoroutine(this.RoutineShowHardModeUnlock(true));
	}

	private IEnumerator RoutineShowHardModeUnlock(bool oneHitMode)
	{
		Vector2 panelPos = new Vector2(0f, 50f);
		string text = null;
		// The flag selects which pair of text codes is used; in both, the heading line is wrapped
		// in small-caps and colour tags and the description follows on the next line.
		if (!oneHitMode)
		{
			text = "<smallcaps><color=#ffe71c>" + this.XMLReader.GetText("UNLOCK_Hard_0") + "</color></smallcaps>\n" + this.XMLReader.GetText("UNLOCK_Hard_1");
		}
		else
		{
			text = "<smallcaps><color=#ffe71c>" + this.XMLReader.GetText("UNLOCK_OneHit_0") + "</color></smallcaps>\n" + this.XMLReader.GetText("UNLOCK_OneHit_1");
		}
		this.UnlockInfoPanel = this.CreateInfoPanel(this.UISystem.transform, panelPos, this.AnchorMiddle);
		this.UnlockInfoPanel.SetupInfoPanel(700f, 158f, text, null, false);
		this.UnlockInfoPanel.Open(true);
		// The unlock text stays alone for 1.5 s before its Continue option is built.
		yield return new WaitForSeconds(1.5f);
		this.BasePanel = this.CreateMenuPanel(this.UISystem.transform, new Vector2(0f, -100f), this.AnchorMiddle, true, null, MenuBase.MenuPanelDefaultWidth);
		this.BasePanel.AddMenuOptionToPanelAsList(this.CreateMenuOption("OP_Continue", this.BasePanel.transform, Vector2.zero, new Function(this.HardModeUnlockContinuePressed)), 1f);
		this.BasePanel.Open(true);
		yield break;
	}

	private void HardModeUnlockContinuePressed()
	{
		this.UnlockInfoPanel.Close();
		// Ends the same way as the normal path: closing leads to the title scene.
		this.BasePanel.ClosedFunction = new Function(this.Continue);
		this.Close();
	}
}
