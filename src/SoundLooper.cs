/*
 * Drives one SoundAudioSource for a sound that may loop, keeping its volume in step with distance
 * and with pausing. Initiate must be called first: it hooks the looper to the SoundPlayer's
 * fade-out and reverb events and sets SoundData, which Play, Stop and FadeOut read. For looping
 * sounds, IsPlaying guards a per-frame RoutineLoop that replays, re-volumes or silences the
 * source. When DestroyOnFadeOut is set, stopping or fading schedules the object's destruction, and
 * playing again cancels it.
 */
using System.Collections;
using UnityEngine;

public class SoundLooper : MonoBehaviour
{
    [SerializeField]
    private SoundAudioSource SoundAudioSource = null;

    private SoundPlayer SoundPlayer { get; set; }

    public SoundData SoundData { get; set; }
    public AudioSource AudioSource { get { return SoundAudioSource.AudioSource; } }
    public bool IsPlaying { get; set; }
    public DistanceVolumeType DistanceVolumeType { get; set; }
    public Vector2 Position { get; set; }

    private bool SoundOn { get; set; }
    /// <summary>
    /// RoutineLoop is started by this name, so it must also be stopped by the same string.
    /// </summary>
    private const string ROUTINE_LOOP = "RoutineLoop";
    public float ManualDistanceVolume
    {
        private get
        {
            return _ManualDistanceVolume;
        }
        set
        {
            // Setting the value applies it at once; a value of 0 or less stops the source and
            // clears SoundOn, so RoutineLoop can restart the sound once the volume rises again.
            _ManualDistanceVolume = value;
            UpdateDistanceVolume(value);
        }
    }
    private float SoundRange { get; set; }
    private float _ManualDistanceVolume;

    private bool UsesReverb { get; set; }

    public bool DestroyOnFadeOut { get; set; }
    public const string ROUTINE_DESTROY_ON_FADE_OUT = "RoutineDestroyOnFadeOut";


    public void Initiate(SoundData soundData, SoundPlayer soundPlayer, bool updateDistanceVolume, bool useReverb = true, bool isUI = false)
    {
        // SoundData is assigned after the private setup, so nothing in that setup can read it.
        InitiatePrivate(soundPlayer, updateDistanceVolume, useReverb, isUI);
        SoundData = soundData;
    }

    private void UpdateReverb(AudioReverbPreset audioReverbPreset)
    {
        SoundAudioSource.SetAudioReverbFilter(audioReverbPreset);
    }

    private void FadeOutLoopingSounds(float duration)
    {
        FadeOut(duration);
    }

    private void OnDestroy()
    {
        // Relies on Initiate having set SoundPlayer; the reverb handler is removed only when it
        // was added.
        SoundPlayer.FadeOutLoopingSoundsEvent -= FadeOutLoopingSounds;

        if (UsesReverb)
        {
            SoundPlayer.UpdateReverbEvent -= UpdateReverb;
        }
    }

    public void SetSoundRange(float soundRange)
    {
        SoundRange = soundRange;
    }

    private void InitiatePrivate(SoundPlayer soundPlayer, bool updateDistanceVolume, bool useReverb, bool isUI)
    {
        // Passing false forces NoDistanceVolume; passing true keeps whatever DistanceVolumeType
        // was already set.
        if (!updateDistanceVolume)
        {
            DistanceVolumeType = DistanceVolumeType.NoDistanceVolume;
        }
        SoundPlayer = soundPlayer;
        SoundRange = 1.0f;

        SoundAudioSource.Initiate(soundPlayer, useReverb, isUI);
        UsesReverb = useReverb;

        SoundPlayer.FadeOutLoopingSoundsEvent += FadeOutLoopingSounds;

        if (UsesReverb)
        {
            SoundPlayer.UpdateReverbEvent += UpdateReverb;
            SoundAudioSource.SetAudioReverbFilter(SoundPlayer.AudioReverbPreset);
        }

        SoundAudioSource.AudioSource.enabled = false;
    }

    public void Play()
    {
        if (SoundPlayer.AllowingSoundsToBePlayed)
        {
            // Only looping sounds update IsPlaying and run RoutineLoop; a one-shot just plays at
            // the current distance volume.
            if (SoundData.Loops)
            {
                if (DestroyOnFadeOut)
                {
                    // A new Play cancels any destruction scheduled by an earlier Stop or FadeOut.
                    StopDestroyOnFadeOut();
                }
                
                if (!IsPlaying)
                {
                    IsPlaying = true;
                    SoundAudioSource.StopRoutines();

                    SoundAudioSource.PlaySound(SoundData, DistanceVolume);
                    StartCoroutine(ROUTINE_LOOP);
                }
            }
            else
            {
                SoundAudioSource.PlaySound(SoundData, DistanceVolume);
            }
        }
    }

    public void Stop()
    {
        if (SoundData.Loops)
        {
            // Destruction is scheduled 0.2 s after the stop, even if the loop was not playing.
            if (DestroyOnFadeOut)
            {
                StartDestroyOnFadeOut(0f);
            }

            if (IsPlaying)
            {
                IsPlaying = false;
                StopCoroutine(ROUTINE_LOOP);
                SoundAudioSource.StopSound();
            }
        }
        else
        {
            SoundAudioSource.StopSound();
        }
    }

    public void FadeOut (float duration)
    {
        if (SoundData.Loops)
        {
            if (IsPlaying)
            {
                if (DestroyOnFadeOut)
                {
                    StartDestroyOnFadeOut(duration);
                }

                // A positive duration ends the loop routine and hands the fade to the source; zero
                // or less falls through to an immediate Stop.
                if (duration > 0f)
                {
                    IsPlaying = false;
                    StopCoroutine(ROUTINE_LOOP);
                    SoundAudioSource.FadeOutSound(duration);
                }
                else
                {
                    Stop();
                }
            }
        }
        else
        {
            if (AudioSource.isPlaying)
            {
                SoundAudioSource.FadeOutSound(duration);
            }
        }
    }

    public void FadeIn(float duration)
    {
        // Unlike Play, FadeIn does not check SoundData.Loops; it always marks the sound as playing
        // and starts RoutineLoop.
        if (!IsPlaying && SoundPlayer.AllowingSoundsToBePlayed)
        {
            if (DestroyOnFadeOut)
            {
                StopDestroyOnFadeOut();
            }

            IsPlaying = true;

            if (duration > 0f)
            {
                SoundAudioSource.FadeInSound(SoundData, duration);
            }
            else
            {
                SoundAudioSource.StopRoutines();
                SoundAudioSource.PlaySound(SoundData, DistanceVolume);
            }
            
            StartCoroutine(ROUTINE_LOOP);
        }
    }

    /// <summary>
    /// Runs every frame until it is stopped by name. While the stage is paused the source is
    /// stopped. After unpausing, the sound restarts only when the distance volume is above 0. For
    /// the two distance-tracking types, the volume is refreshed each frame, which stops the sound
    /// again if it drops to 0.
    /// </summary>
    private IEnumerator RoutineLoop()
    {
        SoundOn = true;
        if (DistanceVolumeType == DistanceVolumeType.NoDistanceVolume)
        {
            // Pins the source's distance factor to 1 so that distance has no effect on this sound.
            SoundAudioSource.DistanceVolume = 1.0f;
        }

        while (true)
        {
            if (!Stage.IsPaused)
            {
                float distVol = DistanceVolume;

                if (!SoundOn)
                {
                    if (distVol > 0f)
                    {
                        SoundAudioSource.PlaySound(SoundData, distVol);
                        SoundOn = true;
                    }
                }
                else
                {
                    if (DistanceVolumeType == DistanceVolumeType.UpdatesDistanceVolume || DistanceVolumeType == DistanceVolumeType.CustomDistanceOrigin)
                    {
                        UpdateDistanceVolume(distVol);
                    }
                }
            }
            else
            {
                if (SoundOn)
                {
                    SoundAudioSource.StopSound();
                    SoundOn = false;
                }
            }

            yield return null;
        }
    }

    private void UpdateDistanceVolume(float distanceVolume)
    {
        if (distanceVolume > 0f)
        {
            SoundAudioSource.DistanceVolume = distanceVolume;
            SoundAudioSource.UpdateVolume();
        }
        else
        {
            SoundAudioSource.StopSound();
            SoundOn = false;
        }
    }

    public void UpdateVolume()
    {
        SoundAudioSource.DistanceVolume = DistanceVolume;
        SoundAudioSource.UpdateVolume();
    }

    private float DistanceVolume
    {
        get
        {
            switch (DistanceVolumeType)
            {
                // UpdatesDistanceVolume follows this object's transform, CustomDistanceOrigin
                // follows the Position property with z taken as 0, and any unlisted type falls
                // back to 1.
                case DistanceVolumeType.UpdatesDistanceVolume:
                    return SoundPlayer.GetVolumeDistanceMultiplier(transform.position, SoundRange);
                case DistanceVolumeType.NoDistanceVolume:
                    return 1f;
                case DistanceVolumeType.CustomDistanceOrigin:
                    return SoundPlayer.GetVolumeDistanceMultiplier(Position, SoundRange);
                case DistanceVolumeType.ManualDistanceVolumeValue:
                    return ManualDistanceVolume;
            }

            return 1f;
        }
    }


    // Destroy on fade out routine
    private void StartDestroyOnFadeOut(float fadeDuration)
    {
        // The extra 0.2 s lets the fade finish before the object goes: a 1 s fade leads to
        // destruction after 1.2 s.
        StartCoroutine(ROUTINE_DESTROY_ON_FADE_OUT, fadeDuration + 0.2f);
    }

    private IEnumerator RoutineDestroyOnFadeOut(float fadeDuration)
    {
        // Real time is used, so the delay ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(fadeDuration);
        Destroy(gameObject);
    }

    private void StopDestroyOnFadeOut()
    {
        StopCoroutine(ROUTINE_DESTROY_ON_FADE_OUT);
    }
}
