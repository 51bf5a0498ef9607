/*
 * Runs a two-page tutorial as one coroutine that CreateMenu starts. Each page types its texts in
 * with timed pauses, then builds a Continue panel and polls a flag until ContinuePressed sets it.
 * The first page also shows the player HUD and draws two pointer lines with labels toward HUD
 * positions, and those labels stay up across both pages. After the second Continue, the texts,
 * lines, background and HUD are removed and the landing-pad menu opens.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuBloodMetalTutorial : MenuBase
{
    /// <summary>
    /// The coroutine's wait loops poll this every frame. Only ContinuePressed sets it, and the
    /// coroutine clears it between pages so the second wait does not end at once.
    /// </summary>
    private bool ContinueHasBeenPressed { get; set; }
    UIElement TutorialPanel { get; set; }
    /// <summary>
    /// Holds the texts of the page on screen so they can be faded together. It is cleared after
    /// each fade, so the next page's list holds only its own texts.
    /// </summary>
    List<UIText> TextList { get; set; }

    /// <summary>
    /// The flag is cleared before the coroutine starts, so a menu opened again waits for a fresh
    /// Continue press.
    /// </summary>
    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);

        ContinueHasBeenPressed = false;
        StartCoroutine(RoutineCreateMenu());
    }

    IEnumerator RoutineCreateMenu()
    {
        UISystem.CreateMenuBackground(0f, 0.2f);
        TextList = new List<UIText>();

        // Panel
        Vector2 panelPos = new Vector2(0f, 0f);
        // Invisible parent for all page texts. The pointer labels are parented to UISystem
        // instead, and this panel is destroyed at the end.
        TutorialPanel = UISystem.CreateInvisiblePanel(UISystem.transform, panelPos, AnchorMiddle);

        // Title
        UIText newText = UISystem.CreateText("TUT_Upgrade_Title", TutorialPanel.transform, new Vector2(-540f, 160f), AnchorMiddle, TextColourType.Red);
        newText.TextMesh.fontStyle = FontStyles.SmallCaps;
        newText.TextMesh.alignment = TextAlignmentOptions.Left;
        newText.SetFontSize(FontSizeType.Large);
        newText.TypeText(true);
        TextList.Add(newText);

        yield return new WaitForSeconds(0.6f);

        // Text
        UIText tutText0 = UISystem.CreateText("TUT_Upgrade_0", TutorialPanel.transform, new Vector2(-210f, 110f), AnchorMiddle);
        tutText0.TextMesh.enableWordWrapping = true;
        tutText0.SetSize(new Vector2(650f, 0f));
        tutText0.TextMesh.alignment = TextAlignmentOptions.TopLeft;
        tutText0.TypeText(true);
        TextList.Add(tutText0);

        yield return new WaitForSeconds(1.2f);

        UIText tutText1 = UISystem.CreateText("TUT_Upgrade_1", TutorialPanel.transform, new Vector2(-210f, 0f), AnchorMiddle);
        tutText1.TextMesh.enableWordWrapping = true;
        tutText1.SetSize(new Vector2(650f, 0f));
        tutText1.TextMesh.alignment = TextAlignmentOptions.TopLeft;
        tutText1.TypeText(true);
        TextList.Add(tutText1);

        yield return new WaitForSeconds(0.7f);

        // HUD
        RunnerStage.PlayerHUD.ShowHUD();

        yield return new WaitForSeconds(0.5f);

        // Pointers
        UISystem.CreateUILineSet(2);
        // Two lines were reserved just above. Index 0 points at the gauge and index 1 at the
        // total.
        Vector2 bloodGaugePos = new Vector2(220f, 300f);
        Vector2 bloodGaugeMsgPos = new Vector2(210f, 155f);
        UIText bloodGaugeMsg = UISystem.CreateText("TUT_MSG_BloodGauge", UISystem.transform, bloodGaugeMsgPos, AnchorMiddle, TextColourType.Orange);
        bloodGaugeMsg.TextMesh.fontStyle = FontStyles.SmallCaps;
        bloodGaugeMsg.TextMesh.alignment = TextAlignmentOptions.TopLeft;
        // Pointer 0 starts 50 right and 5 up of the label position, so it runs from (260, 160) up
        // to the gauge at (220, 300).
        UISystem.DrawLineBetween2Points(0, bloodGaugeMsgPos + Vector2.right * 50f + Vector2.up * 5f, bloodGaugePos, false);

        yield return new WaitForSeconds(0.3f);

        Vector2 bloodMetalTotalPos = new Vector2(400f, 300f);
        Vector2 bloodMetalMsgPos = new Vector2(510f, 30f);
        UIText bloodMetalMsg = UISystem.CreateText("TUT_MSG_BMTotal", UISystem.transform, bloodMetalMsgPos, AnchorMiddle, TextColourType.Orange);
        bloodMetalMsg.TextMesh.fontStyle = FontStyles.SmallCaps;
        bloodMetalMsg.TextMesh.alignment = TextAlignmentOptions.TopRight;
        // Pointer 1 runs from the total at (400, 300) to 40 left and 5 up of the label, which is
        // (470, 35).
        UISystem.DrawLineBetween2Points(1, bloodMetalTotalPos, bloodMetalMsgPos + Vector2.right * -40f + Vector2.up * 5f, false);

        yield return new WaitForSeconds(1f);

        // Panel
        Vector2 continuePanelPos = new Vector2(0f, -200f);
        // Each page builds a new Continue panel and stores it in BasePanel, replacing the previous
        // reference.
        BasePanel = CreateMenuPanel(UISystem.transform, continuePanelPos, AnchorMiddle, true, BackButtonPressed);
        MenuOption continueOption = CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed);
        BasePanel.AddMenuOptionToPanelAsList(continueOption);
        BasePanel.Open(true);

        // Yielding null waits one frame per check, so the page stays until ContinuePressed flips
        // the flag.
        while (!ContinueHasBeenPressed)
        {
            yield return null;
        }

        BasePanel.Close();
        // The short pause after closing the panel comes before the page texts start fading.
        yield return new WaitForSeconds(0.075f);

        // New Page
        ContinueHasBeenPressed = false;
        float fadeSpeed = 0.4f;
        foreach (UIText text in TextList)
        {
            text.FadeOut(fadeSpeed);
        }
        TextList.Clear();

        yield return new WaitForSeconds(0.5f);

        // Title
        newText = UISystem.CreateText("TUT_Champions_Title", TutorialPanel.transform, new Vector2(-540f, 160f), AnchorMiddle, TextColourType.Red);
        newText.TextMesh.fontStyle = FontStyles.SmallCaps;
        newText.TextMesh.alignment = TextAlignmentOptions.Left;
        newText.SetFontSize(FontSizeType.Large);
        newText.TypeText(true);
        TextList.Add(newText);

        yield return new WaitForSeconds(0.6f);

        // Text
        UIText text00 = UISystem.CreateText("TUT_Champions_0", TutorialPanel.transform, new Vector2(-210f, 110f), AnchorMiddle);
        text00.TextMesh.enableWordWrapping = true;
        text00.SetSize(new Vector2(650f, 0f));
        text00.TextMesh.alignment = TextAlignmentOptions.TopLeft;
        text00.TypeText(true);
        TextList.Add(text00);

        yield return new WaitForSeconds(1.2f);

        UIText text01 = UISystem.CreateText("TUT_Champions_1", TutorialPanel.transform, new Vector2(-210f, 30f), AnchorMiddle);
        text01.TextMesh.enableWordWrapping = true;
        text01.SetSize(new Vector2(650f, 0f));
        text01.TextMesh.alignment = TextAlignmentOptions.TopLeft;
        text01.TypeText(true);
        TextList.Add(text01);

        yield return new WaitForSeconds(1f);

        // Panel
        BasePanel = CreateMenuPanel(UISystem.transform, continuePanelPos, AnchorMiddle, true, BackButtonPressed);
        MenuOption continueOption2 = CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed);
        BasePanel.AddMenuOptionToPanelAsList(continueOption2);
        BasePanel.Open(true);

        while (!ContinueHasBeenPressed)
        {
            yield return null;
        }

        BasePanel.Close();
        yield return new WaitForSeconds(0.075f);

        // Close
        foreach (UIText text in TextList)
        {
            text.FadeOut(fadeSpeed);
        }
        TextList.Clear();
        // The pointer labels were never put in TextList, so they are faded here, apart from the
        // page texts.
        bloodGaugeMsg.FadeOut(fadeSpeed, false);
        bloodMetalMsg.FadeOut(fadeSpeed, false);

        // Undoes the first page's setup: the background, both pointer lines and the HUD that was
        // shown before the pointers.
        UISystem.RemoveMenuBackground();
        UISystem.RemoveAllLines(true);
        RunnerStage.PlayerHUD.HideHUD();

        yield return new WaitForSeconds(0.5f);
        // The panel is destroyed one second later rather than at once, while the landing-pad menu
        // opens right away.
        Destroy(TutorialPanel.gameObject, 1f);
        UISystem.OpenMenu(MenuType.LandingPad, false);
    }

    /// <summary>
    /// Only raises the flag. All closing and page changes happen in the coroutine.
    /// </summary>
    void ContinuePressed()
    {
        ContinueHasBeenPressed = true;
    }
}
