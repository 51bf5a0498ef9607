/*
 * Keeps a small health bar hidden until its value changes. DamageBar and HealBar make it visible,
 * set the target alpha to full and restart a 1.8 second countdown. RoutineAlpha, started by the
 * scale-and-centre Initiate and running while IsActive, fades alpha toward the target and sets the
 * target to zero when the countdown ends. UpdateAlpha applies the alpha to all three images, and
 * all of this timing pauses while Stage.CanUpdate is false.
 */
using System.Collections;
using UnityEngine;

public class MiniHealthBar : ProgressBar
{
    private Color BarColour { get; set; }
    private Color BarChangeColour { get; set; }

    private float AlphaCounter { get; set; }
    private float AlphaTarget { get; set; }

    private const float AppearTimeLimit = 1.8f;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        // Starting transparent with no countdown keeps the bar unseen until its first damage or
        // heal.
        Alpha = 0.0f;
        AlphaCounter = 0.0f;

        BarColour = BarImage.color;
        BarChangeColour = BarChangeImage.color;
    }

    public override void Initiate(float barScale, bool centralise)
    {
        // Resetting the scale means a bar that RoutineGrowBar squashed to zero height starts at
        // full size again.
        RectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        base.Initiate(barScale, centralise);

        StartCoroutine(RoutineAlpha());
    }

    private IEnumerator RoutineAlpha()
    {
        while(IsActive)
        {
            if(Stage.CanUpdate)
            {
                if(Alpha != AlphaTarget)
                {
                    if(Alpha < AlphaTarget)
                    {
                        // Fades in at 5 alpha per second, taking 0.2 seconds to reach full. Fades
                        // out at 1 per second, taking a full second, and the bar is hidden once
                        // alpha reaches zero.
                        Alpha = Mathf.MoveTowards(Alpha, AlphaTarget, Time.deltaTime * 5.0f);
                    }
                    else
                    {
                        Alpha = Mathf.MoveTowards(Alpha, AlphaTarget, Time.deltaTime * 1.0f);

                        if(Mathf.Approximately(Alpha, 0.0f))
                        {
                            IsVisible = false;
                        }
                    }

                    UpdateAlpha();
                }

                if(AlphaCounter > 0.0f)
                {
                    AlphaCounter = Mathf.MoveTowards(AlphaCounter, 0.0f, Time.deltaTime);

                    if(Mathf.Approximately(AlphaCounter, 0.0f))
                    {
                        AlphaTarget = 0.0f;
                    }
                }
            }

            yield return null;
        }
    }

    protected override void UpdateAlpha()
    {
        // Base
        BarImage.color = new Color(BarColour.r, BarColour.g, BarColour.b, Alpha);

        // Smaller Fill-In
        if(Mathf.Approximately(AlphaTarget, 0.0f))
        {
            // Once the target is zero, the change fill is hidden at once instead of fading out
            // with the rest.
            BarChangeImage.color = new Color(BarChangeColour.r, BarChangeColour.g, BarChangeColour.b, 0.0f);
        }
        else
        {
            BarChangeImage.color = new Color(BarChangeColour.r, BarChangeColour.g, BarChangeColour.b, Alpha);
        }

        // Container
        BarContainerImage.color = new Color(BarContainerImage.color.r, BarContainerImage.color.g, BarContainerImage.color.b, Alpha);
    }

    public override void DamageBar(int statCurrent, int statMax)
    {
        base.DamageBar(statCurrent, statMax);

        if(!IsVisible)
        {
            IsVisible = true;
        }

        AlphaTarget = 1.0f;
        AlphaCounter = AppearTimeLimit;
    }

    public override void HealBar(int statCurrent, int statMax)
    {
        base.HealBar(statCurrent, statMax);

        if(!IsVisible)
        {
            IsVisible = true;
        }

        AlphaTarget = 1.0f;
        AlphaCounter = AppearTimeLimit;
    }

    public override void GrowBar(float newScale, float duration, float anchorX)
    {
        // This override squashes the bar's height from 1 to 0 over the given duration, pausing
        // while the stage can't update.
        StartCoroutine(RoutineGrowBar(newScale, duration));
    }

    private IEnumerator RoutineGrowBar(float newScale, float duration)
    {
        float timer = 0.0f;

        while(timer < 1.0f)
        {
            if(Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);

                float scale = Mathf.Lerp(1.0f, 0.0f, timer);

                RectTransform.localScale = new Vector3(1.0f, scale, 1.0f);
            }

            yield return null;
        }
    }

}
