/*
 * FaderData holds the settings for one fade, and Fader plays it on its image. Fade applies the
 * chosen colour at the starting alpha and starts a coroutine that moves alpha to the target over
 * the duration, after an optional delay. When the fade finishes, the optional callbacks run, with
 * the int callback receiving IntId. A fade that ends at zero alpha then destroys the fader's
 * object.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public struct FaderData
{
    public FaderColour FaderColour;
    public float FromAlpha;
    public float ToAlpha;
    public float Duration;
    public float DelayDuration;
    public bool UseScaledTime;
    public FaderFunction FadeFinishedFunction;
    public FunctionInt FadeFinishedIntFunction;
    public int IntId;

    public FaderData(FaderColour faderColour, float fromAlpha, float toAlpha, float duration, bool useScaledTime = false, FaderFunction fadeFinishedFunction = null, FunctionInt fadeFinishedIntFunction = null, int intId = 0, float delayDuration = 0.0f)
    {
        FaderColour = faderColour;
        FromAlpha = fromAlpha;
        ToAlpha = toAlpha;
        Duration = duration;
        UseScaledTime = useScaledTime;
        FadeFinishedFunction = fadeFinishedFunction;
        FadeFinishedIntFunction = fadeFinishedIntFunction;
        IntId = intId;
        DelayDuration = delayDuration;
    }

}

public class Fader : UIImage
{
    private Color Colour;

    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        Colour = Color.clear;
    }

    public void Fade(FaderData faderData)
    {
        Colour = GetColour(faderData.FaderColour);

        Colour.a = faderData.FromAlpha;
        Image.color = Colour;

        StartCoroutine(RoutineFade(faderData));
    }

    private Color GetColour(FaderColour faderColour)
    {
        switch(faderColour)
        {
            case FaderColour.Black:
                // Color.clear has RGB of 0, so Black is pure black once Fade sets the alpha.
                return Color.clear;

            case FaderColour.White:
                return new Color(1.0f, 1.0f, 1.0f, 0.0f);

            case FaderColour.Red:
                return new Color(1.0f, 0.0f, 0.0f, 0.0f);

            case FaderColour.NavyBlue:
                return new Color(0.0f, 0.0f, 1.0f, 0.0f);
        }

        return Color.clear;
    }

    private IEnumerator RoutineFade(FaderData faderData)
    {
        if(faderData.DelayDuration > 0.0f)
        {
            // WaitForSeconds uses scaled time even when UseScaledTime is false, so the delay
            // stalls at a time scale of zero.
            yield return new WaitForSeconds(faderData.DelayDuration);
        }

        float timer = 0.0f;

        while(timer < 1.0f)
        {
            float deltaTime = Time.deltaTime;

            if(!faderData.UseScaledTime)
            {
                deltaTime = Time.unscaledDeltaTime;
            }

            // For example, a Duration of 0.5 with 0.02 second frames adds 0.04 per frame, so the
            // fade takes 25 frames.
            timer = Mathf.MoveTowards(timer, 1.0f, deltaTime / faderData.Duration);

            Colour.a = Mathf.Lerp(faderData.FromAlpha, faderData.ToAlpha, timer);

            Image.color = Colour;
            yield return null;
        }

        if(faderData.FadeFinishedFunction != null)
        {
            faderData.FadeFinishedFunction(this);
        }

        if(faderData.FadeFinishedIntFunction != null)
        {
            faderData.FadeFinishedIntFunction(faderData.IntId);
        }

        // Fading has completed
        if(Mathf.Approximately(faderData.ToAlpha, 0.0f))
        {
            // Approximately allows for float noise. A fade that ends at any visible alpha leaves
            // the fader object in place.
            Destroy(gameObject);
        }
    }

}
