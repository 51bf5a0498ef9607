/*
 * Plays a one-off pulsing save indicator on unscaled time and then destroys itself.
 * RoutineInOutGlow multiplies a glow that swings between full and quarter alpha by an envelope
 * that fades in, holds and fades out. It writes the product to the image's alpha each frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SaveIcon : UIImage
{
    private Function FinishFunction { get; set; }

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);
    }

    public void StartFadeInOutGlow()
    {
        StartCoroutine(RoutineInOutGlow());
    }

    /// <summary>
    /// Runs for about 2.35 s: the envelope rises over 0.45 s, holds until the overall timer reaches
    /// 1 at 1.9 s from the start, then falls over 0.45 s. Unscaled time keeps it running while the
    /// game is paused.
    /// </summary>
    private IEnumerator RoutineInOutGlow()
    {
        float alpha = 0;
        float alphaMultiper = 0;

        float targetAlphaLow = 0.25f;

        float fadeInOutDuration = 0.45f;

        bool glowActive = true;

        bool fadingIn = true;

        float glowTarget = 1;
        float glowDuration = 0.75f;

        int state = 0;

        float overallDuration = 1.9f;

        float timer = 0;

        while (glowActive)
        {
            timer += (Time.unscaledDeltaTime / overallDuration);

            switch (state)
            {
                case 0:
                    // MoveTowards lands exactly on its target, so Approximately reliably detects
                    // the end of each ramp.
                    alphaMultiper = Mathf.MoveTowards(alphaMultiper, 1, Time.unscaledDeltaTime / fadeInOutDuration);

                    if (Mathf.Approximately(alphaMultiper, 1))
                    {
                        state++;
                    }
                    break;

                case 1:
                    // The timer counts from the start of the routine, including the fade-in, so
                    // the hold ends 1.9 s after starting.
                    if (timer >= 1)
                    {
                        state++;
                    }
                    break;

                case 2:
                    alphaMultiper = Mathf.MoveTowards(alphaMultiper, 0, Time.unscaledDeltaTime / fadeInOutDuration);

                    if (Mathf.Approximately(alphaMultiper, 0))
                    {
                        glowActive = false;
                    }
                    break;
            }

            // The glow climbs from 0 to 1 in 0.75 s, then swings between 1 and 0.25, with each
            // swing of 0.75 taking about 0.56 s; the displayed alpha is this value times the
            // envelope.
            alpha = Mathf.MoveTowards(alpha, glowTarget, Time.unscaledDeltaTime / glowDuration);
            UpdateColour(alpha * alphaMultiper);

            if (Mathf.Approximately(alpha, glowTarget))
            {
                fadingIn = !fadingIn;
                if (fadingIn)
                {
                    glowTarget = 1;
                }
                else
                {
                    glowTarget = targetAlphaLow;
                }
            }

            yield return null;
        }

        // The finish callback, if one is set, runs before the icon is destroyed.
        if (FinishFunction != null)
        {
            FinishFunction();
        }

        Destroy(gameObject);
    }

    private void UpdateColour(float alpha)
    {
        // The colour is forced to white, so only the alpha varies.
        Image.color = new Color(1, 1, 1, alpha);
    }
}
