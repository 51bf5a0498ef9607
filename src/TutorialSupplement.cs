/*
 * Holds event-trigger handlers for tutorial prompts. The break-through hint shows a point of
 * interest and a flashing message until the rubble is gone or three seconds pass. Approaching a
 * landing pad marks it until the pad is no longer active or stops detecting the player. Passing
 * the first checkpoint fires a text trigger. ET_SlowDownForCheckpoint and
 * ET_ShowDestroyGeneratorText have no first-playthrough check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Tutorial hints run only on the first playthrough (NewGameCurrent == 0). The landing-pad hints
/// are also skipped on Hard difficulty.
/// </summary>
public class TutorialSupplement : MonoBehaviour
{
	[SerializeField]
	private RunnerStage RunnerStage = null;

	[SerializeField]
	private LandingPadToken[] LandingPadTokenArray = null;

	[SerializeField]
	private EventTriggerBase[] TriggerArray = null;

	[SerializeField]
	private TextTrigger[] TextTriggerArray = null;

	[SerializeField]
	private DestructibleToken BreakThroughRubbleToken = null;

	/// <summary>
	/// LandingPadTokenArray needs at least two entries for these two properties.
	/// </summary>
	private LandingPad FirstLandingPad
	{
		get { return LandingPadTokenArray[0].LandingPad; }
	}

	private LandingPad SecondLandingPad
	{
		get { return LandingPadTokenArray[1].LandingPad; }
	}

	private CurrentGameData CurrentGameData
	{
		get { return RunnerStage.CurrentGameData; }
	}

	private UISystem UISystem
	{
		get { return RunnerStage.UISystem; }
	}

	private XMLReader XMLReader
	{
		get { return UISystem.XMLReader; }
	}

	private CamRouteTraveller MainRouteTraveller
	{
		get { return RunnerStage.MainRouteTraveller; }
	}
		
	public void ET_BreakThroughTutorial()
	{
		if (CurrentGameData.NewGameCurrent == 0)
		{
			// The hint appears only while the rubble's destructible exists and is alive.
			if (BreakThroughRubbleToken.Destructible != null && BreakThroughRubbleToken.Destructible.IsAlive)
			{
				RunnerStage.ShowPointOfInterest(BreakThroughRubbleToken.Destructible.CentralPointTrans, 2.25f);
				TMPro.TMP_SpriteAsset iconSprite = null;
				string text = UISystem.TextManager.GetBoostToBreakThroughStr(out iconSprite);
				UISystem.TextManager.ShowFlashingMessage(text, false, TextAnchor.UpperCenter, iconSprite, 0f);
				StartCoroutine(RoutineBreakThrough());
			}
		}
	}

	private IEnumerator RoutineBreakThrough()
	{
		float timer = 0f;
		float duration = 3f;

		// Ends at whichever comes first, the rubble breaking or 3 seconds; if it breaks at 1.2
		// seconds, the message stops then, and the message is stopped in every case.
		while (BreakThroughRubbleToken.Destructible != null && BreakThroughRubbleToken.Destructible.IsAlive && timer < duration)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		UISystem.TextManager.StopFlashingMessage();
	}

	public const int LandingTutorialLandingPadId = 3;
	public void ET_ApproachingFirstCheckpoint()
	{
		if (FirstLandingPad.LPState == LandingPadState.Active)
		{
			// Compares enum order, so this passes for every difficulty declared before Hard.
			if(CurrentGameData.DifficultyLevel < DifficultyType.Hard)
			{
				if(CurrentGameData.NewGameCurrent == 0)
				{
					PointOfInterest pointOfInterest = RunnerStage.ShowPointOfInterest(FirstLandingPad.CentralPointTrans, 0f);
					StartCoroutine(RoutineLandingPadWait(FirstLandingPad, pointOfInterest));
				}
			}
		}
	}

	public const int BloodMetalInDemoLandingPadId = 1;
	public void ET_ApproachingSecondCheckpoint()
	{
		if (SecondLandingPad.LPState == LandingPadState.Active)
		{
			if (CurrentGameData.DifficultyLevel < DifficultyType.Hard)
			{
				if (CurrentGameData.NewGameCurrent == 0)
				{
					PointOfInterest pointOfInterest = RunnerStage.ShowPointOfInterest(SecondLandingPad.CentralPointTrans, 0f);
					StartCoroutine(RoutineLandingPadWait(SecondLandingPad, pointOfInterest));
				}
			}
		}
	}

	private IEnumerator RoutineLandingPadWait(LandingPad lp, PointOfInterest pointOfInterest)
	{
		// Polls each frame and removes the point of interest once the pad leaves Active or can no
		// longer detect the player.
		while (lp.LPState == LandingPadState.Active && lp.CanDetectPlayer)
		{
			yield return null;
		}

		pointOfInterest.Kill();
	}

	public void ET_PassedFirstCheckpoint()
	{
		if (FirstLandingPad.LPState == LandingPadState.Active)
		{
			if (CurrentGameData.DifficultyLevel < DifficultyType.Hard)
			{
				if (CurrentGameData.NewGameCurrent == 0)
				{
					TextTriggerArray[0].Trigger(RunnerStage);
				}
			}
		}
	}

	public void ET_SlowDownForCheckpoint(EventMessage eventMessage)
	{
		// Uses the stage's own token array at index 2, not this component's array; it unblocks
		// landing there and hooks the landing-start callback.
		LandingPad lp = RunnerStage.LandingPadTokenArray[2].LandingPad;
		lp.LandingPadToken.LandingBlocked = false;
		lp.StartLandingFunction = StartLandingOnFirstLandableCheckpoint;

		// Object2 of the message must carry a RouteSplineEventNode, whose Distance is passed to
		// SlowDown.
		RouteSplineEventNode node = eventMessage.Object2.GetComponent<RouteSplineEventNode>();
		MainRouteTraveller.SlowDown(node.Distance, 8f);
	}

	public void StartLandingOnFirstLandableCheckpoint()
	{
		// When landing starts, the second text trigger is cancelled.
		TextTriggerArray[1].Cancel(RunnerStage);
	}

	public void ET_ShowDestroyGeneratorText()
	{
		UISystem.TextManager.ShowFlashingMessage("MSG_DestroyGenerators", true, TextAnchor.UpperCenter, null, 2.4f);
	}
}
