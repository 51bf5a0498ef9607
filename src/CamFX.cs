/*
 * Drives timed bloom flashes on a post-processing volume and keeps a volumetric fog reference.
 * BloomExplosionData describes one flash: it grows, optionally holds, then fades. With no hold
 * time, the flash stays lit until StopBloom is called with its Id. Each BloomExplosion call sets
 * diffusion and colour on the shared Bloom settings and starts its own coroutine. ActiveBloomCount
 * tracks running flashes so the volume weight returns to zero only when the last one ends.
 * Overlapping flashes share one intensity value, and whichever coroutine runs last in a frame sets
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using VolumetricFogAndMist;

[Serializable]
public struct BloomExplosionData
{
    public float Intensity;
    public float Diffusion;
    public float GrowthDuration;
    public float HoldDuration;
    public float FadeDuration;
    public Color Colour;
    public string Id;

    public BloomExplosionData(float intensity, float diffusion, float growthDuration, float holdDuration, float fadeDuration, BloomColourType colourType = BloomColourType.White, string id = null)
    {
        Intensity = intensity;
        Diffusion = diffusion;
        GrowthDuration = growthDuration;
        HoldDuration = holdDuration;
        FadeDuration = fadeDuration;
        Id = id;

        // Purple is built from RGB (0.9, 0, 1), and any value not listed falls back to white.
        switch (colourType)
        {
            case BloomColourType.White:
                Colour = Color.white;
                break;
            case BloomColourType.Red:
                Colour = Color.red;
                break;
            case BloomColourType.Yellow:
                Colour = Color.yellow;
                break;
            case BloomColourType.Green:
                Colour = Color.green;
                break;
            case BloomColourType.Cyan:
                Colour = Color.cyan;
                break;
            case BloomColourType.Purple:
                Colour = new Color(0.9f, 0, 1);
                break;
            default:
                Colour = Color.white;
                break;
        }
    }
}

public class CamFX : MonoBehaviour
{
    [SerializeField]
    public VolumetricFog VolumetricFog;
    public PostProcessVolume PostProcessVolume;

    /// <summary>
    /// Holds the Ids queued by StopBloom. A waiting flash removes its own Id when it sees it, so
    /// each request ends one waiting flash.
    /// </summary>
    List<string> StopBloomStrList { get; set; }
    /// <summary>
    /// Counts flash coroutines that have not yet finished fading. It goes up per BloomExplosion
    /// call and down when a fade reaches zero.
    /// </summary>
    int ActiveBloomCount { get; set; }
    const string ROUTINE_BLOOM_EXPLOSION = "RoutineBloomExplosion";

    public void Initiate()
    {
        UpdateQualitySettings();
    }

    public void BloomExplosion(BloomExplosionData bloomExplosionData)
    {
        ActiveBloomCount++;

        // Diffusion and colour are set only once here, on the shared profile, so a newer flash
        // changes them for any flash still running.
        PostProcessVolume.profile.TryGetSettings<Bloom>(out Bloom bloom);
        bloom.diffusion.value = bloomExplosionData.Diffusion;
        bloom.color.value = bloomExplosionData.Colour;

        StartCoroutine(RoutineBloomExplosion(bloomExplosionData));
    }

    public void StopBloom(string id)
    {
        // Null and empty ids are ignored. The list is created on first use and holds each id at
        // most once.
        if(id != null && id != "")
        {
            if(StopBloomStrList == null)
            {
                StopBloomStrList = new List<string>();
            }

            if(!StopBloomStrList.Contains(id))
            {
                StopBloomStrList.Add(id);
            }
        }
    }

    /// <summary>
    /// State machine with these steps: 0 grows intensity from 0 to full over GrowthDuration; 1
    /// holds for HoldDuration; 2 waits for a StopBloom request with this Id; 3 fades to 0 over
    /// FadeDuration; 4 exits the loop. No state advances while Stage.CanUpdate is false, though the
    /// coroutine keeps yielding.
    /// </summary>
    IEnumerator RoutineBloomExplosion(BloomExplosionData bloomExplosionData)
    {
        // The weight is set to 1 on every start, so the flash shows even if an earlier flash has
        // just set it to 0.
        PostProcessVolume.weight = 1;

        int state = 0;
        float timer = 0;
        while (state < 4)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        // The step of deltaTime / GrowthDuration reaches 1 after GrowthDuration
                        // seconds. For example, a 0.5 s growth at 60 fps steps about 0.033 per
                        // frame and takes 30 frames.
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / bloomExplosionData.GrowthDuration);
                        UpdateBloomIntensity(timer * bloomExplosionData.Intensity);
                        if (Mathf.Approximately(timer, 1))
                        {
                            timer = 0;
                            // With a zero or negative hold time, the flash stays at full intensity
                            // in state 2 until StopBloom names its Id.
                            if (bloomExplosionData.HoldDuration > 0)
                            {
                                state = 1;
                            }
                            else
                            {
                                state = 2;
                            }
                        }
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        if (timer >= bloomExplosionData.HoldDuration)
                        {
                            // The timer is reset to 1 because the fade state counts down from
                            // full.
                            timer = 1;
                            state = 3;
                        }
                        break;
                    case 2:
                        if(StopBloomStrList != null && StopBloomStrList.Contains(bloomExplosionData.Id))
                        {
                            // The Id is removed on use, so the same stop request cannot also end a
                            // later flash that shares the Id.
                            StopBloomStrList.Remove(bloomExplosionData.Id);

                            timer = 1;
                            state = 3;
                        }
                        break;
                    case 3:
                        timer = Mathf.MoveTowards(timer, 0, Time.deltaTime / bloomExplosionData.FadeDuration);
                        UpdateBloomIntensity(timer * bloomExplosionData.Intensity);
                        if (Mathf.Approximately(timer, 0))
                        {
                            // Moving to state 4 ends the loop. The count is lowered here, before
                            // the weight check that follows the loop.
                            state++;
                            ActiveBloomCount--;
                        }
                        break;
                }
            }
            yield return null;
        }

        // Only the last flash to finish clears the volume weight; earlier finishers leave it at 1.
        if(ActiveBloomCount == 0)
        {
            PostProcessVolume.weight = 0;
        }
    }

    void UpdateBloomIntensity(float intensity)
    {
        PostProcessVolume.profile.TryGetSettings<Bloom>(out Bloom bloom);
        bloom.intensity.value = intensity;
    }

    public void UpdateQualitySettings()
    {
    }
}
