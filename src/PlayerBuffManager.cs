/*
 * Gives unlimited energy for a set number of seconds after a berserk pickup and shows a countdown
 * above the player. Each pickup refills energy, bumps BerserkId and starts its own countdown; only
 * the countdown whose captured id still matches clears UnlimitedEnergyOn, so after overlapping
 * pickups the effect lasts until the newest countdown ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerBuffManager : MonoBehaviour
{
    [SerializeField]
    private Player Player;

    private RunnerStage RunnerStage { get { return this.Player.RunnerStage; } }
    private TextManager TextManager { get { return this.RunnerStage.UISystem.TextManager; } }

    public bool UnlimitedEnergyOn { get; set; }

    /// <summary>
    /// Generation counter that lets an older countdown tell that a newer pickup has replaced it.
    /// </summary>
    private int BerserkId { get; set; }

    public void PickedUpBerserk(int seconds)
    {
        this.UnlimitedEnergyOn = true;
        this.Player.Energy = this.Player.EnergyMax;
        this.BerserkId++;
        StartCoroutine(RoutineBerserk(seconds));
        this.TextManager.ShowMessage("MSG_UnlimitedEnergy", true, TextAnchor.MiddleCenter);
    }

    private IEnumerator RoutineBerserk(int seconds)
    {
        float counter = 0f;
        int id = this.BerserkId;

        UIText secondsText = this.RunnerStage.UISystem.CreateText("", this.RunnerStage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f), TextColourType.Red);
        secondsText.FollowTarget(this.Player.CentralPointTrans.gameObject, Vector3.up * 1.25f, Vector2.zero);
        secondsText.SetColour(TextColourType.White, true);
        secondsText.SetToLatinFont();

        this.UpdateSecondsText(secondsText, seconds);
        bool hasChangedColour = false;

        // The countdown also stops early if the player dies, and energy is then released in the
        // same way.
        while (this.Player.IsAlive && seconds > 0)
        {
            if (Stage.CanUpdate)
            {
                counter += Time.deltaTime;
                if (counter >= 1f)
                {
                    // The overshoot is carried over rather than reset: a counter of 1.02 becomes
                    // 0.02, so whole seconds do not drift.
                    counter--;
                    seconds--;

                    // At 5 seconds left the text turns orange and grows, warning that the effect
                    // is about to end.
                    if (!hasChangedColour && seconds == 5)
                    {
                        hasChangedColour = true;
                        secondsText.SetColour(TextColourType.Orange, true);
                        secondsText.SetFontSize(FontSizeType.Large);
                    }
                    this.UpdateSecondsText(secondsText, seconds);
                }
            }
            yield return null;
        }

        if (id == this.BerserkId)
        {
            this.UnlimitedEnergyOn = false;
        }
        secondsText.FadeOut(0.15f, true, true);
    }

    private void UpdateSecondsText (UIText secondsText, int seconds)
    {
        // While the HUD is hidden the countdown keeps running but displays an empty string.
        if (Stage.HUDOn)
        {
            secondsText.TextMesh.text = seconds.ToString();
        }
        else
        {
            secondsText.TextMesh.text = "";
        }
    }
}
