/*
 * Fades a Unity Light in and out and can tween its colour and intensity. Fades treat intensities
 * as fractions of DefaultIntensity, which Initiate captures. FadeInLight and FadeOutLight record a
 * start and end fraction, set LightState and enable the component. Update then advances Counter
 * from 0 to 1 over Duration and disables the component again. IsVisible and SetVisibility switch
 * the light fully on or off with no fade. ChangeColour and ChangeIntensity run separate coroutines
 * that write absolute values and leave LightState alone.
 */
using System.Collections;
using UnityEngine;

public class LightControl : MonoBehaviour
{
    // ----------------------------------------
    // VARIABLES

    public Light Light;

    public Color DefaultColour { get; set; }

    private float _DefaultIntensity;
    public float DefaultIntensity 
    {
        get { return _DefaultIntensity; }
        set { _DefaultIntensity = value; }
    }

    /// <summary>
    /// When set, the end of a fade-out destroys the whole GameObject instead of switching the light
    /// off.
    /// </summary>
    public bool DestroyOnFadeOut;

    protected bool _IsVisible;

    [HideInInspector]
    public float HoldFullPowerDuration;

    // ----------------------------------------
    // SHORTCUTS

    protected LightStateType LightState { get; set; }

    /// <summary>
    /// Fade progress from 0 to 1, or seconds elapsed while holding a flash.
    /// </summary>
    protected float Counter { get; set; }
    protected float Duration { get; set; }

    private float StartIntensity { get; set; }
    private float EndIntensity { get; set; }

    public bool HasBeenInitiated { get; set; }
    public bool IsVisible
    {
        get
        {
            return _IsVisible;
        }
        set
        {
            // Return if sets to same to avoid unnecessary calls to the corutouties and avoid mistakes
            if (value != _IsVisible)
            {
                _IsVisible = value;

                SetVisibility(value);
            }
        }
    }

    protected virtual void Awake()
    {
        // A light already initiated before Awake is not initiated a second time.
        if (!HasBeenInitiated)
        {
            Initiate();
        }
    }

    // ----------------------------------------
    // SETUP

    public virtual void Initiate()
    {
        // The light starts visible at its editor intensity. The component is disabled, so Update
        // only runs during a fade.
        DefaultIntensity = Light.intensity;
        DefaultColour = Light.color;

        HasBeenInitiated = true;
        _IsVisible = true;

        enabled = false;
    }

    // ----------------------------------------
    // UPDATE

    protected virtual void Update()
    {
        // Frames where Stage.CanUpdate is false leave fade and hold progress untouched.
        if (Stage.CanUpdate)
        {
            switch (LightState)
            {
                case LightStateType.FadingOut:
                    Light.enabled = true;

                    if (Counter < 1)
                    {
                        // Example: with a default of 4, a fade-in from intensity 2 goes from
                        // fraction 0.5 to 1; at Counter 0.5 the light is Lerp(0.5, 1, 0.5) * 4 =
                        // 3.
                        Counter = Mathf.MoveTowards(Counter, 1, Time.deltaTime / Duration);
                        Light.intensity = Mathf.Lerp(StartIntensity, EndIntensity, Counter) * DefaultIntensity;
                    }
                    else
                    {
                        enabled = false;

                        // In this branch LightState is FadingOut, so this path runs. The light is
                        // switched off and marked invisible, or the GameObject is destroyed when
                        // DestroyOnFadeOut is set.
                        if (LightState == LightStateType.FadingOut)
                        {
                            LightState = LightStateType.Off;

                            if (DestroyOnFadeOut == false)
                            {
                                Light.enabled = false;
                                _IsVisible = false;
                            }
                            else
                            {
                                Destroy(gameObject);
                            }
                        }
                        else
                        {
                            LightState = LightStateType.On;

                            FinishedFadingIn();
                        }
                    }
                    break;
                case LightStateType.FadingIn:
                    Light.enabled = true;

                    if (Counter < 1)
                    {
                        Counter = Mathf.MoveTowards(Counter, 1, Time.deltaTime / Duration);
                        Light.intensity = Mathf.Lerp(StartIntensity, EndIntensity, Counter) * DefaultIntensity;
                    }
                    else
                    {
                        enabled = false;

                        // In this branch LightState is FadingIn, so the else path runs: the state
                        // becomes On and FinishedFadingIn is called.
                        if (LightState == LightStateType.FadingOut)
                        {
                            LightState = LightStateType.Off;

                            if (DestroyOnFadeOut == false)
                            {
                                Light.enabled = false;
                                _IsVisible = false;
                            }
                            else
                            {
                                Destroy(gameObject);
                            }
                        }
                        else
                        {
                            LightState = LightStateType.On;

                            FinishedFadingIn();
                        }
                    }
                    break;
                case LightStateType.FlashOfLightHolding:
                    if (Counter < HoldFullPowerDuration)
                    {
                        // Counter here counts seconds, not a 0 to 1 fraction.
                        Counter += Time.deltaTime;
                    }
                    else
                    {
                        FinishedHoldingFlashOfLight();
                    }
                    break;
            }
        }
    }

    protected enum LightStateType
    {
        Off,
        On,
        FadingIn,
        FadingOut,
        FlashOfLightHolding
    }

    /// <summary>
    /// Hooks for subclasses; both do nothing here.
    /// </summary>
    protected virtual void FinishedFadingIn()
    {

    }

    protected virtual void FinishedHoldingFlashOfLight()
    {

    }

    public virtual void FadeOutLight(float duration)
    {
        if (LightState != LightStateType.FadingOut)
        {
            // A zero duration is accepted: Time.deltaTime / 0 is infinite, so MoveTowards finishes
            // the fade on the first update. A negative duration, or a light already at zero
            // intensity, skips the fade.
            if (duration >= 0 && Light.intensity > 0)
            {
                enabled = true;
                _IsVisible = false;

                Counter = 0;
                Duration = duration;

                // Stored as a fraction so Update can multiply back by DefaultIntensity; fading
                // from half brightness starts at 0.5.
                StartIntensity = Light.intensity / DefaultIntensity;
                EndIntensity = 0;

                LightState = LightStateType.FadingOut;
            }
            else
            {
                LightState = LightStateType.Off;

                // The setter only reaches SetVisibility if the light was still marked visible.
                IsVisible = false;

                enabled = false;
            }
        }
    }

    public virtual void FadeInLight(float duration)
    {
        if (LightState != LightStateType.FadingIn && LightState != LightStateType.On)
        {
            // Unlike a fade-out, a zero duration here snaps to full intensity through IsVisible,
            // which does nothing if the light is already marked visible.
            if (duration > 0)
            {
                enabled = true;
                _IsVisible = true;

                Counter = 0;
                Duration = duration;

                LightState = LightStateType.FadingIn;

                Light.enabled = true;
                StartIntensity = Light.intensity / DefaultIntensity;
                EndIntensity = 1;
            }
            else
            {
                IsVisible = true;

                enabled = false;
            }
        }
    }

    protected virtual void SetVisibility(bool isVisible)
    {
        if (isVisible)
        {
            Light.intensity = DefaultIntensity;

            LightState = LightStateType.On;
        }
        else
        {
            Light.intensity = 0;

            LightState = LightStateType.Off;

            enabled = false;
        }

        Light.enabled = isVisible;
    }

    public void SetColour(Color colour)
    {
        Light.color = colour;
    }

    public void SetIntensity(float intensity)
    {
        Light.intensity = intensity;
    }

    /// <summary>
    /// A zero or negative duration applies the colour at once.
    /// </summary>
    public void ChangeColour(Color targetColour, float duration)
    {
        if (duration > 0)
        {
            StartCoroutine(RoutineChangeColour(targetColour, duration));
        }
        else
        {
            Light.color = targetColour;
        }
    }

    private IEnumerator RoutineChangeColour(Color targetColour, float duration)
    {
        float timer = 0;
        var startColour = Light.color;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                // The timer advances 1/duration per second; with 0.5 s at 60 fps that is about
                // 0.033 per frame, finishing in 30 frames.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

                Color colourStep = Color.Lerp(startColour, targetColour, timer);

                Light.color = colourStep;
            }

            yield return null;
        }
    }

    public void ChangeIntensity(float targetIntensity, float duration)
    {
        if (duration > 0)
        {
            StartCoroutine(RoutineChangeIntensity(targetIntensity, duration));
        }
        else
        {
            // A target of zero or below turns the light off through IsVisible instead of setting
            // the intensity.
            if (targetIntensity > 0)
            {
                Light.enabled = true;
                Light.intensity = targetIntensity;
            }
            else
            {
                IsVisible = false;
            }
        }
    }

    private IEnumerator RoutineChangeIntensity(float targetIntensity, float duration)
    {
        float timer = 0;
        // Intensities here are absolute values, not fractions of DefaultIntensity, and LightState
        // is left unchanged.
        var startIntensity = Light.intensity;

        Light.enabled = true;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

                float intensityStep = Mathf.Lerp(startIntensity, targetIntensity, timer);

                Light.intensity = intensityStep;
            }

            yield return null;
        }
    }
}
