/*
 * Runs a results screen as one coroutine. The Continue panel opens first, then the slain and
 * percentage texts pop in and a reward is granted and shown. The routine then waits for Continue
 * before fading everything and calling FinishedFunction. Pressing Continue only sets a flag, so
 * the timed reveals always finish before the screen can leave.
 */
using System.Collections;
using UnityEngine;

public class MenuTherionBattleComplete : MenuBase
{
    private bool ContinueHasBeenPressed { get; set; }
    /// <summary>
    /// Invoked without a null check at the end of the closing sequence, so it must be set before
    /// the routine gets there.
    /// </summary>
    public Function FinishedFunction { get; set; }

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);

        // Cleared on each open, so a press from an earlier showing doesn't skip the wait.
        ContinueHasBeenPressed = false;

        StartCoroutine(RoutineCreateMenu());
    }

    private IEnumerator RoutineCreateMenu()
    {
        // base panel
        BasePanel = CreateMenuPanel
        (UISystem.transform,
            new Vector2(0, -245), AnchorMiddle,
            true, null, MenuPanelDefaultWidth);

        BasePanel.AddMenuOptionToPanelAsList
        (CreateMenuOption("OP_Continue",
            BasePanel.transform, Vector2.zero,
            ContinuePressed));

        BasePanel.Open(true);

        float durationToDisplay = 0.25f;

        UIElement mainPanel = UISystem.CreateInvisiblePanel
        (UISystem.transform,
           new Vector2(0, 215), AnchorMiddle);

        UIText slainText = UISystem.CreateText
        ("STAT_Slain", mainPanel.transform,
           new Vector2(0, 30), AnchorMiddle,
           TextColourType.Orange);
        slainText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
        slainText.SetFontSize(FontSizeType.Large);
        slainText.FadeIn(durationToDisplay, false);
        slainText.Grow(new Vector2(3f, 1.5f), new Vector2(1f, 1f), durationToDisplay, EaseType.EaseInSine);

        yield return new WaitForSeconds(0.2f);

        // Fixed at 100 here, so the reward branch below runs every time this screen is shown.
        int percetage = 100;

        UIText percentageText = UISystem.CreateText
        (null, mainPanel.transform,
           new Vector2(0, -40), AnchorMiddle,
           TextColourType.Red);
        percentageText.SetFontSize(FontSizeType.Gargantuan);
        percentageText.FadeIn(durationToDisplay, false);
        percentageText.Grow(new Vector2(3f, 1.5f), new Vector2(1f, 1f), durationToDisplay, EaseType.EaseInSine);
        percentageText.TextMesh.text = $"{percetage}%";

        yield return new WaitForSeconds(1f);

        UIText bloodText = null;

        // 100%, give blood.
        if (percetage == 100)
        {
            RunnerStage.CurrentGameData.BloodOfValfaris++;
            bloodText = UISystem.CreateText
            ("ITEM_BloodOfValfarisAcquired", UISystem.transform,
               new Vector2(0, -120), new Vector2(0.5f, 0.5f),
               TextColourType.Orange);
            bloodText.SetFontSize(FontSizeType.Large);
            bloodText.TextMesh.fontStyle = TMPro.FontStyles.SmallCaps;
            bloodText.Grow(new Vector2(5f, 3.5f), new Vector2(1f, 1f), 0.15f, EaseType.Linear, true);
            SoundPlayer.PlayUISound(CommonSounds.UIBloodOfValfaris);

            yield return new WaitForSeconds(1.25f);
        }

        // An early press, even before the texts appear, makes this loop exit at once, but the
        // waits above still run first.
        while (!ContinueHasBeenPressed)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.075f);

        BasePanel.Close();

        float fadeDuration = 0.4f;

        slainText.FadeOut(fadeDuration, true, false);
        percentageText.FadeOut(fadeDuration, true, false);

        if (bloodText != null)
        {
            bloodText.FadeOut(fadeDuration, true, false);
        }

        yield return new WaitForSeconds(fadeDuration);

        // The fade is waited out before the callback, while the panel object is destroyed a second
        // later, after FinishedFunction has already run.
        Destroy(mainPanel.gameObject, 1f);

        FinishedFunction();
    }

    private void ContinuePressed()
    {
        ContinueHasBeenPressed = true;
    }
}
