/*
 * Shows the stage-clear screen. A coroutine dims the screen, brings in the stage number and name
 * with a clear label, and then adds one stat row every 0.13 seconds from the current stage's game
 * data. When every row is in, it opens a panel with a single continue option. It then polls each
 * frame until that option sets a flag, closes the panel and moves on to the next scene. All waits
 * use WaitForSecondsRealtime, so the sequence keeps running even when game time is scaled down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuStageComplete : MenuBase
{
	/// <summary>
	/// Only ContinuePressed sets this. The coroutine polls it every frame to decide when to leave
	/// the screen.
	/// </summary>
	private bool ContinueHasBeenPressed { get; set; }

	///////////////////////////////////////////
	#region CREATE MENU
	///////////////////////////////////////////
	public override void CreateMenu(bool useOptionCurrentMemory)
	{
		base.CreateMenu(useOptionCurrentMemory);

		// Reset before the coroutine starts. If it were still true from an earlier showing, the
		// final wait loop would end at once.
		ContinueHasBeenPressed = false;

		StartCoroutine(RoutineCreateMenu());
	}

	///////////////////////////////////////////
	private IEnumerator RoutineCreateMenu()
	{
		RunnerStage.PlayerHUD.StageCompletedMenuAppeared();

		// Peak opacity handed to the fader, so the stage stays partly visible behind the results.
		float fadeMaxOpacity = 0.7f;

		UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, fadeMaxOpacity, 0.25f));

		yield return new WaitForSecondsRealtime(0.15f);

		UIElement holder = UISystem.CreateInvisiblePanel(UISystem.transform, new Vector2(0f, 215f), AnchorMiddle);

		float fadeSpeed = 0.3f;
		// The title reads as number, dash, then localized stage name; stage 3 gives "3 - "
		// followed by that stage's name.
		int stageNumber = Constants.Scenes.GetStageNumber(Stage.StageType);
		string text = stageNumber.ToString() + " - " + XMLReader.GetText(Constants.Scenes.GetTextCodeForStage(Stage.StageType));

		UIText display = UISystem.CreateText(null, holder.transform, new Vector2(0f, 30f), AnchorMiddle, TextColourType.Orange);
		display.TextMesh.text = text;
		display.SetFontSize(FontSizeType.Huge);
		display.FadeIn(fadeSpeed);

		UIText stateUp = UISystem.CreateText("LABEL_Clear", holder.transform, new Vector2(0f, -40f), AnchorMiddle, TextColourType.White);
		stateUp.SetFontSize(FontSizeType.Gargantuan);
		stateUp.FadeIn(fadeSpeed);

		// Scales the holder, and the two texts parented to it, between the two sizes passed in,
		// over the same 0.3 seconds the texts fade in.
		holder.Grow(new Vector2(6f, 2.5f), new Vector2(1f, 1f), fadeSpeed, EaseType.EaseInQuad);

		SoundPlayer.PlayUISound(CommonSounds.UIStageComplete);

		CurrentGameData data = Stage.CurrentGameData;

		yield return new WaitForSecondsRealtime(0.9f);

		/////////////////////////
		//LETS STAT THE RESULTS//
		/////////////////////////

		float statsTopY = 70f;
		float spacing = 37f;
		// statTextCode and statData are parallel lists: entry j of one labels entry j of the
		// other, so their order and count must match.
		List<string> statTextCode = new List<string>();
		statTextCode.AddMultiple(new string[]
		{
			"STAT_KillCount",
			"STAT_Champions",
			"STAT_BloodMetal",
			"STAT_BloodOfValfaris",
			"STAT_Secrets",
			"STAT_CheckpointsDestroyed",
			"STAT_StageTime"
		});

		List<string> statData = new List<string>();
		// The last value is null because the stage-time row takes its value from clearTime, which
		// is passed to StatEntryData.
		statData.AddMultiple(new string[]
		{
			data.KillCountCurrentStage.ToString(),
			data.ChampionsSlainCurrentStage.ToString(),
			data.TrueBloodMetalGainedCurrentStage.ToString(),
			data.BloodOfValfarisGainedCurrentStage.ToString(),
			data.SecretsDiscoveredCurrentStage.ToString() + " / " + RunnerStage.SecretAreaArray.Length.ToString(),
			data.CheckpointsDestroyedCurrentStage.ToString() + " / " + RunnerStage.LandingPadTokenArray.Length.ToString(),
			null
		});

		// Drops the checkpoints row from both lists together so they stay aligned. This relies on
		// that row being sixth, at index 5, in each list.
		if (Stage.CanDestroyCheckpoints == false)
		{
			statTextCode.RemoveAt(5);
			statData.RemoveAt(5);
		}

		int j = 0;
		// One wait object is reused for every row, so rows appear 0.13 seconds apart.
		WaitForSecondsRealtime stateYield = new WaitForSecondsRealtime(0.13f);
		List<StatEntryData> statEntries = new List<StatEntryData>();

		float clearTime = data.TimeSecondsCurrentStage;

		while (j < statTextCode.Count)
		{
			// Each row sits 37 units below the one before: row 0 at y 70, row 2 at 70 - 74 = -4,
			// row 6 at -152.
			StatEntryData entry = new StatEntryData(UISystem, UISystem.transform, new Vector2(0f, statsTopY + j * -spacing), AnchorMiddle, statTextCode[j], statData[j], clearTime, true);

			SoundPlayer.PlayUISound(CommonSounds.UIMoveSound2);

			j++;
			yield return stateYield;
		}

		yield return new WaitForSecondsRealtime(0.5f);

		BasePanel = CreateMenuPanel(UISystem.transform, new Vector2(0f, -245f), AnchorMiddle, true, BackButtonPressed, 350f);
		BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed));

		BasePanel.Open(true);

		// Waits one frame per pass; only ContinuePressed can end this loop.
		while (ContinueHasBeenPressed == false)
		{
			yield return null;
		}

		yield return new WaitForSecondsRealtime(0.075f);

		BasePanel.Close();
		Stage.GoToNextScene();
	}

	///////////////////////////////////////////
	private void ContinuePressed()
	{
		ContinueHasBeenPressed = true;
	}


	#endregion
}
