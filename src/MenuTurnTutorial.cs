/*
 * Asks the player to pick automatic or manual turning during the tutorial. It pauses play, shows
 * two tutorial texts one after the other, then offers Auto and Manual. The choice updates
 * Stage.ManualTurnOn, saving settings only when the value changes, tells TutorialStage which mode
 * was picked and closes the menu, which removes both texts.
 */
using System.Collections;
using UnityEngine;

public class MenuTurnTutorial : MenuBase
{
    public TutorialStage TutorialStage { get; set; }

    private TutorialTextSet[] TextArray { get; set; }

    public override void CreateMenu(bool useOptionCurrentMemory)
    {
        base.CreateMenu(useOptionCurrentMemory);

        RunnerStage.PausePressedOtherMenu();

        StartCoroutine(RoutineCreateMenu());
    }

    private IEnumerator RoutineCreateMenu()
    {
        TextArray = new TutorialTextSet[2];
        string firstText = XMLReader.GetText("TUT_Turn_0") + "\n" + XMLReader.GetText("TUT_Turn_1");
        TutorialTextSet textSet = UISystem.CreateTutorialText(firstText, new Vector2(0, 200), AnchorMiddle, null, 0, TMPro.TextAlignmentOptions.Top, true, Vector2.zero, Vector2.zero, FontSizeType.Small, false);
        TextArray[0] = textSet;

        // Realtime waits don't depend on Time.timeScale, so the texts advance whatever the pause
        // does to it.
        yield return new WaitForSecondsRealtime(1.5f);

        string secondText = XMLReader.GetText("TUT_Turn_2") + "\n<color=#ffe71c> (" + XMLReader.GetText("TUT_Turn_3") + ")</color>";
        TutorialTextSet textSet2 = UISystem.CreateTutorialText(secondText, new Vector2(0, 90), AnchorMiddle, null, 0, TMPro.TextAlignmentOptions.Top, true, Vector2.zero, Vector2.zero, FontSizeType.Normal, false);
        TextArray[1] = textSet2;

        yield return new WaitForSecondsRealtime(1.1f);

        // base panel
        BasePanel = CreateMenuPanel(UISystem.transform,
            new Vector2(0f, -140f), AnchorMiddle,
            true, BackButtonPressed, 400f);

        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Auto", BasePanel.transform, Vector2.zero, AutoModeSelected));
        BasePanel.AddMenuOptionToPanelAsList(CreateMenuOption("OP_Manual", BasePanel.transform, Vector2.zero, ManualModeSelected));

        BasePanel.Open(true);
    }

    private void AutoModeSelected()
    {
        // global:: picks the Stage type's static setting rather than the inherited Stage member;
        // the save is skipped when the mode is already set.
        if (global::Stage.ManualTurnOn == true)
        {
            global::Stage.ManualTurnOn = false;
            GameSaver.SaveGame(SaveType.Settings);
        }

        TutorialStage.AutoTurnModeSelected();

        Close();
    }

    private void ManualModeSelected()
    {
        if (global::Stage.ManualTurnOn == false)
        {
            global::Stage.ManualTurnOn = true;
            GameSaver.SaveGame(SaveType.Settings);
        }

        TutorialStage.ManualTurnModeSelected();

        Close();
    }

    public override void Close()
    {
        base.Close();

        // Both slots are filled before the options appear, so a close from either choice finds
        // both texts.
        UISystem.RemoveTutorialText(TextArray[0], false);
        UISystem.RemoveTutorialText(TextArray[1], false);
        TextArray = null;
    }
}
