/*
 * Plays a strike sound on request and turns an Animator on or off according to a sky-lightning
 * flag.
 */
using UnityEngine;

public class LightningLight : MonoBehaviour
{
    private bool SkyLightningIsOn { get; set; }

    [SerializeField]
    private RunnerStage RunnerStage;

    [SerializeField]
    private SoundData StrikeSound;

    [SerializeField]
    private Animator Animator;

    public void ActivateSkyLightning(bool com)
    {
        if (SkyLightningIsOn != com)
        {
            SkyLightningIsOn = com;

            // Turning the flag off leaves the Animator running until ReachedFinishedStrikePoint is
            // next called, which then disables it.
            if (SkyLightningIsOn)
            {
                Animator.enabled = true;
            }
        }
    }

    public void Strike()
    {
        RunnerStage.SoundPlayer.PlaySound(StrikeSound);
    }

    public void ReachedFinishedStrikePoint()
    {
        if (!SkyLightningIsOn)
        {
            Animator.enabled = false;
        }
    }
}
