/*
 * Light that flashes once. Go brings it to full intensity, either instantly or by a fade over
 * FadeInDuration. It then holds for HoldFullPowerDuration when that is nonzero and fades out over
 * FadeOutDuration. Without FlashOnAwake it starts hidden and disabled until Go is called.
 */
using UnityEngine;

/// <summary>
/// This class controls the light that is invisible then flashes for a few seconds
/// </summary>
public class FlashOfLight : LightControl
{
    public bool FlashOnAwake = true;
    public bool InstantlyFullPower = true;
    public float FadeInDuration = 0.2f;
    public float FadeOutDuration = 0.2f;

    public override void Initiate()
    {
        base.Initiate();

        if (FlashOnAwake)
        {
            Go();
        }
        else
        {
            _IsVisible = false;
            Light.enabled = false;
        }
    }

    /// <summary>
    /// Use this to activate once the light is idle
    /// </summary>
    public void Go()
    {
        IsVisible = true;

        if (InstantlyFullPower)
        {
            IsVisible = true;
            LightState = LightStateType.On;
            FinishedFadingIn();
        }
        else
        {
            // Starting from zero intensity in the Off state makes the fade-in begin from dark.
            Light.intensity = 0f;
            LightState = LightStateType.Off;
            FadeInLight(FadeInDuration);
        }
    }

    protected override void FinishedFadingIn()
    {
        _IsVisible = false;

        if (Mathf.Approximately(HoldFullPowerDuration, 0f))
        {
            FadeOutLight(FadeOutDuration);
        }
        else
        {
            // The component is enabled and Counter reset for the hold; FinishedHoldingFlashOfLight
            // then starts the fade-out.
            enabled = true;
            LightState = LightStateType.FlashOfLightHolding;
            Counter = 0f;
        }
    }

    protected override void FinishedHoldingFlashOfLight()
    {
        FadeOutLight(FadeOutDuration);
    }
}
