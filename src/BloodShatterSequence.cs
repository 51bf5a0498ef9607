/*
 * Runs the blood shatter exchange. Go removes the given BloodOfValfaris quantity, credits blood
 * metal at the conversion rate without raising threat, saves, and then starts a timed effect. The
 * coroutine attaches a charge effect to the player's core and later swaps it for a white flash and
 * a finish effect. It then shows an animated success text, calls the supplied finish callback and
 * destroys this sequence object.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BloodShatterSequence : MonoBehaviour
{
    [SerializeField]
    private PooledPTFX BloodShatterChargePTFX;

    [SerializeField]
    private PooledPTFX BloodShatterFinishPTFX;

    public void Go(RunnerStage runnerStage, Function sequenceFinishFunction, int bovQuantity)
    {
        CurrentGameData currentGameData = runnerStage.CurrentGameData;

        // The exchange and the save both happen before any effect plays, so the new totals are
        // already saved while the animation is still running.
        currentGameData.BloodOfValfaris -= bovQuantity;
        currentGameData.GainBloodMetalWithoutThreatIncrease(bovQuantity * Constants.Upgrade.BloodOfValfarisToBloodMetalConversionRate);

        runnerStage.GameSaver.SaveGame(SaveType.Game);

        StartCoroutine(RoutineBloodShatterSequence(runnerStage, sequenceFinishFunction));
    }

    private IEnumerator RoutineBloodShatterSequence(RunnerStage runnerStage, Function sequenceFinishFunction)
    {
        // All waits use scaled time: about 0.4 + 1.5 + 1.4 + 0.4 = 3.7 seconds in total. A time
        // scale of zero would stall the sequence before the callback.
        yield return new WaitForSeconds(0.4f);

        PlayerFX playerFX = runnerStage.Player.PlayerFX;
        Transform coreTrans = playerFX.CoreTrans;

        // Parenting to the core with zeroed local position and rotation makes the effect sit on
        // and follow the player.
        BloodShatterChargePTFX.transform.SetParent(coreTrans);
        BloodShatterChargePTFX.transform.localPosition = Vector3.zero;
        BloodShatterChargePTFX.transform.localEulerAngles = Vector3.zero;
        BloodShatterChargePTFX.Initiate(null, runnerStage);
        BloodShatterChargePTFX.Go(runnerStage, true);

        yield return new WaitForSeconds(1.5f);

        BloodShatterChargePTFX.Stop(0.2f);
        // Destruction is delayed 2 seconds so the 0.2 second stop can play out first.
        Destroy(BloodShatterChargePTFX.gameObject, 2);

        runnerStage.CreateFlashFade(FaderColour.White, 0.5f, 0.15f);

        BloodShatterFinishPTFX.transform.SetParent(coreTrans);
        BloodShatterFinishPTFX.transform.localPosition = Vector3.zero;
        BloodShatterFinishPTFX.transform.localEulerAngles = Vector3.zero;
        BloodShatterFinishPTFX.Initiate(null, runnerStage);
        BloodShatterFinishPTFX.Go(runnerStage, true);

        float duration = 0.2f;

        UIText shatterCompleteText = runnerStage.UISystem.CreateText("BSHATTER_ShatterSuccess", runnerStage.UISystem.transform, new Vector2(0.0f, -180.0f), new Vector2(0.5f, 0.5f), TextColourType.Orange);
        shatterCompleteText.SetFontSize(FontSizeType.Huge);
        shatterCompleteText.Grow(new Vector2(7.0f, 3.0f), new Vector2(1.0f, 1.0f), duration, EaseType.Linear);
        shatterCompleteText.FadeIn(duration);
        shatterCompleteText.Shake(new ShakeInstruction(30.0f, 0.375f));

        Destroy(BloodShatterFinishPTFX.gameObject, 2);

        yield return new WaitForSeconds(1.4f);

        shatterCompleteText.FadeOut(0.3f);

        yield return new WaitForSeconds(0.4f);

        sequenceFinishFunction();
        Destroy(gameObject);
    }

}
