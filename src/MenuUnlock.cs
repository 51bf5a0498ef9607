/*
 * Shows the unlock screen: a typed title over a title background, then an info panel joining two
 * text parts, and after two seconds a Continue option. Continue fades the title pieces and closes
 * the info panel. It then closes the menu with New Game queued to open once the panel has closed.
 */
using System.Collections;
using UnityEngine;

public class MenuUnlock : MenuBase
{
    private InfoPanel UnlockInfoPanel { get; set; }
    private UIElement TitleBackground { get; set; }
    private UIText TitleText { get; set; }

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);

        StartCoroutine(RoutineCreateMenu());
    }

    private IEnumerator RoutineCreateMenu()
    {
        Vector2 position = new Vector2(0, 170);
        TitleBackground = UISystem.CreateTitleBackground(position, null);
        TitleText = UISystem.CreateText("UNLOCK_NewGamePlus_0", UISystem.transform, position, AnchorMiddle, TextColourType.Orange);
        TitleText.SetFontSize(FontSizeType.Huge);
        TitleText.TypeText(true, null, 2);
        Vector2 infoPanelPosition = new Vector2(0, 20);

        // Separator between the two parts. Unlisted languages get a blank line, the first group a
        // single line break and the second group a space, so German, for example, reads as one
        // paragraph.
        string splitterText = "\n\n";

        switch (CurrentGameData.LanguageCurrent)
        {
            case LanguageType.Spanish:
            case LanguageType.Japanese:
            case LanguageType.Polish:
            case LanguageType.Portuguese:
            case LanguageType.BrazilianPortuguese:
            case LanguageType.Ukrainian:

                splitterText = "\n";
                break;

            case LanguageType.German:
            case LanguageType.French:
            case LanguageType.Italian:
            case LanguageType.Russian:

                splitterText = " ";
                break;
        }
        string unlockText = XMLReader.GetText("UNLOCK_NewGamePlus_1") + splitterText +
                                                     XMLReader.GetText("UNLOCK_NewGamePlus_2");

        UnlockInfoPanel = CreateInfoPanel(UISystem.transform, infoPanelPosition, AnchorMiddle);
        UnlockInfoPanel.SetupInfoPanel(720f, 165f, unlockText, null, false);
        UnlockInfoPanel.Open(true);

        // Continue appears only after this delay, so the text can't be skipped at once.
        yield return new WaitForSeconds(2f);

        BasePanel = CreateMenuPanel(UISystem.transform,
            new Vector2(0, -150), AnchorMiddle,
            true, null, MenuPanelDefaultWidth);

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Continue", BasePanel.transform, Vector2.zero, ContinuePressed));

        BasePanel.Open(true);
    }

    private void ContinuePressed()
    {
        float fadeDuration = 0.25f;

        TitleText.FadeOut(fadeDuration, false, false);
        TitleBackground.FadeOut(fadeDuration, false, false);

        UnlockInfoPanel.Close();

        // Set before Close so it is in place when the panel finishes closing; Continue then opens
        // New Game.
        BasePanel.ClosedFunction = Continue;

        Close();
    }

    private void Continue()
    {
        UISystem.OpenMenu(MenuType.NewGame, false);
    }
}
