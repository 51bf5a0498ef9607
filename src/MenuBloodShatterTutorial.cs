/*
 * Shows a one-page tutorial in two chained coroutines. The first sets up the background and an
 * invisible panel, plays a sound, grows and fades in the title, then types an explanation built
 * from localized strings. When typing ends, its callback starts the second coroutine, which adds a
 * growing red message and waits for Continue through a flag polled each frame. It then fades every
 * listed text and returns to the landing-pad menu.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MenuBloodShatterTutorial : MenuBase
{
    private bool ContinueHasBeenPressed { get; set; }
    UIElement TutorialPanel { get; set; }
    List<UIText> TextList { get; set; }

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

        // The same value goes to the title's FadeIn and Grow, so both animations are given one
        // timing.
        float fadeSpeed = 0.45f;

        // Panel
        Vector2 panelPos = new Vector2(0f, 0f);
        TutorialPanel = UISystem.CreateInvisiblePanel(UISystem.transform, panelPos, AnchorMiddle);

        SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.UIStageComplete);
        // Title
        Vector2 titlePos = new Vector2(0f, 200f);
        UIText title = UISystem.CreateText("OP_BloodShatter", TutorialPanel.transform, titlePos, AnchorMiddle, TextColourType.Orange);
        title.TextMesh.fontStyle = FontStyles.SmallCaps;
        title.SetFontSize(FontSizeType.Huge);
        title.FadeIn(fadeSpeed);
        title.Grow(new Vector2(3f, 1.5f), new Vector2(1f, 1f), fadeSpeed, EaseType.EaseInSine);
        TextList.Add(title);

        yield return new WaitForSeconds(0.8f);

        // Built at run time from three parts. A localized intro comes first. Next is a conversion
        // line with the numbers 1 and 10 wrapped in rich-text colour tags, each beside an item
        // name. Last is a closing line that quotes the localized option name.
        string explanationStr = XMLReader.GetText("TUT_BSHATTER_00") +
                                "\n<color=#ffe71c>" + 1.ToString() + "</color> " + XMLReader.GetText("ITEM_BloodOfValfaris") + " = <color=#ffe71c>" + 10.ToString() + "</color> " + XMLReader.GetText("ITEM_BloodMetal") +
                                "\n" + XMLReader.GetText("TUT_BSHATTER_01") + " '" + XMLReader.GetText("OP_BloodShatter") + "'";
        Vector2 textPos = new Vector2(0f, 130f);
        // Created with no text code because the composed string is assigned to the mesh directly
        // below.
        UIText newText = UISystem.CreateText(null, TutorialPanel.transform, textPos, AnchorMiddle);
        newText.TextMesh.alignment = TextAlignmentOptions.Top;
        newText.TextMesh.text = explanationStr;
        // The typing callback starts the second part, so its timing follows the end of typing
        // rather than a fixed wait.
        newText.TypeText(true, TutorialFinishedTyping);
        TextList.Add(newText);
    }

    void TutorialFinishedTyping()
    {
        StartCoroutine(Routine2ndPart());
    }

    IEnumerator Routine2ndPart()
    {
        yield return new WaitForSeconds(0.45f);
        float speed = 0.15f;

        // Panel
        Vector2 shatterMsgPos = new Vector2(0f, -40f);
        UIText shatterMsg = UISystem.CreateText("TUT_BSHATTER_02", TutorialPanel.transform, shatterMsgPos, AnchorMiddle, TextColourType.Red);
        shatterMsg.SetFontSize(FontSizeType.Large);
        shatterMsg.FadeIn(speed);
        // Scales from (3.5, 2) down to normal size, with the same 0.15 passed as for the fade-in.
        shatterMsg.Grow(new Vector2(3.5f, 2f), new Vector2(1f, 1f), speed, EaseType.Linear);
        TextList.Add(shatterMsg);
        yield return new WaitForSeconds(1.4f);

        Vector2 continuePanelPos = new Vector2(0f, -200f);
        BasePanel = CreateMenuPanel(UISystem.transform, continuePanelPos, AnchorMiddle, true, BackButtonPressed);
        MenuOption continueOption = CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed);
        BasePanel.AddMenuOptionToPanelAsList(continueOption);
        BasePanel.Open(true);

        // Not reset afterwards, since there is only one page to confirm.
        while (!ContinueHasBeenPressed)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.075f);

        // Close
        float fadeSpeed = 0.4f;
        foreach (UIText text in TextList)
        {
            text.FadeOut(fadeSpeed);
        }
        // The Continue panel is closed only after the texts start fading.
        BasePanel.Close();

        UISystem.RemoveMenuBackground();

        yield return new WaitForSeconds(0.5f);
        Destroy(TutorialPanel.gameObject, 1f);
        UISystem.OpenMenu(MenuType.LandingPad, false);
    }

    void ContinuePressed()
    {
        ContinueHasBeenPressed = true;
    }
}
