/*
 * Shows the battle control tutorial. After 0.85 s it adds three labels across an upper row, 0.1 s
 * apart, then two centred lines below them. All five are removed 6.5 s after the last was created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TherionBattleExplanation : MonoBehaviour
{
    public void Initiate(RunnerStage runnerStage, TherionBattleManager therionBattleManager)
    {
        StartCoroutine(RoutineExplanation(runnerStage, therionBattleManager));
    }
    private IEnumerator RoutineExplanation(RunnerStage runnerStage, TherionBattleManager therionBattleManager)
    {
        yield return new WaitForSeconds(0.85f);
        
        UISystem uiSystem = runnerStage.UISystem;
        XMLReader xmlReader = runnerStage.XMLReader;
        PlayerInputManager inputManager = runnerStage.InputManager;
        Vector2 anchorCentre = new Vector2(0.5f, 0.5f);
        TMP_SpriteAsset spriteAsset = null;
        YieldInstruction textInterval = new WaitForSeconds(0.1f);
        Vector2 textPosUpper = new Vector2(0, 230);
        float spacingX = 280;
        List<TutorialTextSet> tutorialTextList = new List<TutorialTextSet>();
        // GetSpacedPosition spreads the three labels about the centre by 280 units each, all at y
        // 230.
        for (int i = 0; i < 3; i++)
        {
            float posX = Calculations.GetSpacedPosition(i, 3, spacingX);
            var pos = new Vector2(posX, textPosUpper.y);
            string str = null;
            switch (i)
            {
                // Each input string call also writes spriteAsset through the out argument. The
                // asset from the last label is then reused for the two lower texts.
                case 0: str = xmlReader.GetText("TUT_TB_Aim") + ":\n" + inputManager.GetStrForDirectionalInput(out spriteAsset); break;
                case 1: str = xmlReader.GetText("TUT_TB_Destroyer") + ":\n" + xmlReader.GetText("INPUT_HOLD") + " " + inputManager.GetStrForInputOnActiveController(2, out spriteAsset); break;
                case 2: str = xmlReader.GetText("TUT_TB_Sword") + ":\n" + inputManager.GetStrForInputOnActiveController(3, out spriteAsset); break;
            }
            // Each label is kept in the list so it can be removed in the final step.
            TutorialTextSet textSet = uiSystem.CreateTutorialText(str, pos, anchorCentre, spriteAsset, 0, TextAlignmentOptions.Top);
            tutorialTextList.Add(textSet);
            yield return textInterval;
        }

        string middleStr = xmlReader.GetText("TUT_TB_SwordCharge");
        // These two lines sit lower, at y 120 and y 60, with different values for the fifth
        // argument, 800 and 400.
        TutorialTextSet middleTextSet = uiSystem.CreateTutorialText(middleStr, new Vector2(0, 120), anchorCentre, spriteAsset, 800, TextAlignmentOptions.Top);
        tutorialTextList.Add(middleTextSet);

        string lowerStr = xmlReader.GetText("TUT_TB_Reflect");
        TutorialTextSet lowerTextSet = uiSystem.CreateTutorialText(lowerStr, new Vector2(0, 60), anchorCentre, spriteAsset, 400, TextAlignmentOptions.Top);
        tutorialTextList.Add(lowerTextSet);

        yield return new WaitForSeconds(6.5f);
        foreach (var item in tutorialTextList)
        {
            uiSystem.RemoveTutorialText(item);
        }
    }
}
