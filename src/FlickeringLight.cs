/*
 * Drives a light that pulses between its full intensity and a dimmed fraction of it, while also
 * fading in and out as a whole. Each frame combines two values: Alpha, the overall fade from 0 to
 * 1, and FlickerCounter, which bounces between 0 and 1. UpdateIntensity multiplies them onto the
 * light. FadeInLight and FadeOutLight set FlickerState and the fade Duration, and Update advances
 * both values. Once a fade-out ends, Update switches off the light and this component.
 */
using UnityEngine;

public class FlickeringLight : LightControl
{
    // ----------------------------------------
    // VARIABLES

    public float FlickerDuration = 0.2f;
    /// <summary>
    /// Fraction of the default intensity reached at the bottom of each pulse: with a default of 2
    /// and 0.25, the light dips to 0.5.
    /// </summary>
    public float FlickerIntensity = 0.25f;

    public bool AutoFlicker;
    public ParticleSystem PTFX;
    public ParticleSystem ExtraPTFX;

    private const float DefaultFadeDuration = 0.2f;

    // ----------------------------------------  
    // SHORTCUTS

    private float TargetFlickerIntensity { get; set; }
    private FlickerStateType FlickerState { get; set; }
    private float Alpha { get; set; } // Overall alpha so can mix fading out while flickering
    private bool FlickerUp { get; set; }
    private float FlickerCounter { get; set; }

    // ----------------------------------------
    // SETUP

    public override void Initiate()
    {
        // Runs once, because the base Awake only calls it while HasBeenInitiated is false. The
        // light starts dark with Alpha at 0. Without AutoFlicker, the light and this component
        // stay off until a fade-in.
        if (!HasBeenInitiated)
        {
            DefaultIntensity = Light.intensity;
            DefaultColour = Light.color;
            TargetFlickerIntensity = DefaultIntensity * FlickerIntensity;
            Alpha = 0;

            _IsVisible = false;
            Light.intensity = 0;

            if (AutoFlicker)
            {
                FadeInLight(DefaultFadeDuration);
            }
            else
            {
                Light.enabled = false;
                enabled = false;
            }

            HasBeenInitiated = true;
        }
    }

    // ------------------------------------------------
    // VISIBILITY

    protected override void SetVisibility(bool isVisible)
    {
        // The base IsVisible setter calls this on a change, so visibility here fades over
        // DefaultFadeDuration instead of snapping.
        if (isVisible)
        {
            FadeInLight(DefaultFadeDuration);
        }
        else
        {
            FadeOutLight(DefaultFadeDuration);
        }
    }

    // ------------------------------------------------
    // CONTROL
    public void Play()
    {
        FadeInLight(0.1f);
    }

    public void Stop()
    {
        FadeOutLight(0.15f);
    }

    // -----------------------
    // FLICKER

    protected override void Update()
    {
        // Replaces the base fade logic without calling it, so only FlickerState and Alpha matter
        // here. Frames where Stage.CanUpdate is false freeze both the fade and the pulse.
        if (Stage.CanUpdate)
        {
            switch (FlickerState)
            {
                case FlickerStateType.FadingIn:
                    if (Alpha < 1)
                    {
                        // Alpha moves 1/Duration per second, so a full fade takes Duration
                        // seconds; with Play's 0.1, about 0.1 s.
                        Alpha = Mathf.MoveTowards(Alpha, 1, Time.deltaTime / Duration);
                    }
                    else
                    {
                        FlickerState = FlickerStateType.On;
                    }
                    break;
                case FlickerStateType.FadingOut:
                    if (Alpha > 0)
                    {
                        Alpha = Mathf.MoveTowards(Alpha, 0, Time.deltaTime / Duration);
                    }
                    else
                    {
                        // Disabling the light and this component stops Update until a fade-in
                        // enables them again.
                        FlickerState = FlickerStateType.Off;
                        Light.enabled = false;
                        enabled = false;
                    }
                    break;
            }

            if (FlickerState != FlickerStateType.Off)
            {
                if (FlickerUp)
                {
                    // Each pulse leg takes FlickerDuration, so with 0.2 a full dim-and-back cycle
                    // takes 0.4 s. MoveTowards lands exactly on the end value, which the
                    // Approximately check catches to reverse direction.
                    FlickerCounter = Mathf.MoveTowards(FlickerCounter, 1, Time.deltaTime / FlickerDuration);

                    if (Mathf.Approximately(FlickerCounter, 1))
                    {
                        FlickerUp = false;
                    }
                }
                else
                {
                    FlickerCounter = Mathf.MoveTowards(FlickerCounter, 0, Time.deltaTime / FlickerDuration);

                    if (Mathf.Approximately(FlickerCounter, 0))
                    {
                        FlickerUp = true;
                    }
                }

                UpdateIntensity(FlickerCounter, Alpha);
            }
        }
    }

    public override void FadeInLight(float duration)
    {
        // Ignored while already fading in or on, so repeated calls don't restart the pulse. Alpha
        // isn't reset, so a fade-in that interrupts a fade-out continues from the current alpha.
        if (FlickerState != FlickerStateType.FadingIn && FlickerState != FlickerStateType.On)
        {
            Light.enabled = true;
            FlickerUp = true;
            FlickerCounter = 0;
            _IsVisible = true;
            Duration = duration;

            if (PTFX != null)
            {
                PTFX.Play();

                if (ExtraPTFX != null)
                {
                    ExtraPTFX.Play();
                }
            }

            if (duration > 0)
            {
                enabled = true;
                FlickerState = FlickerStateType.FadingIn;
            }
            else
            {
                // A zero or negative duration skips the fade and sets full alpha at once.
                FlickerState = FlickerStateType.On;
                Alpha = 1;
            }
        }
    }

    public override void FadeOutLight(float duration)
    {
        if (FlickerState != FlickerStateType.FadingOut && FlickerState != FlickerStateType.Off)
        {
            _IsVisible = false;
            Duration = duration;

            if (PTFX != null)
            {
                PTFX.Stop();

                if (ExtraPTFX != null)
                {
                    ExtraPTFX.Stop();
                }
            }

            if (duration > 0)
            {
                enabled = true;
                FlickerState = FlickerStateType.FadingOut;
            }
            else
            {
                FlickerState = FlickerStateType.Off;
                Alpha = 0;
                Light.enabled = false;
                enabled = false;
            }
        }
    }

    public void UpdateIntensity(float flickerTime, float alpha)
    {
        // Example: default 2, dimmed target 0.5 and flickerTime 0.5 give 1.25; an alpha of 0.8
        // then sets the light to 1.0.
        float intensity = Mathf.Lerp(DefaultIntensity, TargetFlickerIntensity, flickerTime);
        Light.intensity = intensity * alpha;
    }

    private enum FlickerStateType
    {
        Off,
        FadingIn,
        FadingOut,
        On
    }
}
