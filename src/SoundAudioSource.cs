/*
 * Wraps one AudioSource created in Initiate and plays SoundData clips on it with a random pitch in
 * range, optional fades, and a volume built from the sound's volume, the fade level, a distance
 * factor and SoundPlayer.SFXVolume. Non-UI sources subscribe to
 * SoundPlayer.UpdateTimeScalePitchEvent so pitch follows the time-scale multiplier, and
 * unsubscribe in OnDestroy; UI sources instead ignore listener pause. Fades run in real time
 * through coroutines started by name. A fade-out ends by stopping and disabling the AudioSource,
 * which the next PlaySound re-enables.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundAudioSource : MonoBehaviour
{
    public AudioSource AudioSource { get; set; }
    /// <summary>
    /// Must match the coroutine method names, because the coroutines are started and stopped by
    /// string.
    /// </summary>
    private string ROUTINE_FADE_IN = "RoutineFadeIn";
    private string ROUTINE_FADE_OUT = "RoutineFadeOut";
    private AudioReverbFilter AudioReverbFilter { get; set; }
    private SoundPlayer SoundPlayer { get; set; }
    /// <summary>
    /// Distance attenuation factor multiplied into the volume; PlaySound sets it, and FadeInSound
    /// keeps the earlier value.
    /// </summary>
    public float DistanceVolume { get; set; }
    private float FadeInVolume { get; set; }
    private float Volume { get; set; }
    /// <summary>
    /// Time-scale pitch factor from SoundPlayer's event; held at 1 while the current sound ignores
    /// time scale.
    /// </summary>
    private float PitchTimeScaleMultiplier { get; set; }
    private float Pitch { get; set; }

    private bool IgnoreTimeScale { get; set; }
    private bool IsUI { get; set; }
    public void Initiate(SoundPlayer soundPlayer, bool reverbOn, bool isUI)
    {
        SoundPlayer = soundPlayer;
        AudioSource = gameObject.AddComponent<AudioSource>();
        AudioSource.playOnAwake = false;
        AudioSource.bypassListenerEffects = true;
        AudioSource.bypassReverbZones = true;

        Pitch = 1f;
        PitchTimeScaleMultiplier = 1f;
        IsUI = isUI;
        if (isUI == false)
        {
            soundPlayer.UpdateTimeScalePitchEvent += UpdatePitchTimeScaleMultiplier;
        }
        else
        {
            AudioSource.ignoreListenerPause = true;
        }

        // The reverb filter exists only when reverbOn is true, so SetAudioReverbFilter must only
        // be called on sources set up that way.
        if (reverbOn)
        {
            AudioReverbFilter = gameObject.AddComponent<AudioReverbFilter>();
            AudioReverbFilter.reverbPreset = AudioReverbPreset.Off;
        }
    }
    public void SetEffectsOff()
    {
        AudioSource.bypassEffects = true;
    }
    public void SetAudioReverbFilter(AudioReverbPreset reverbPreset)
    {
        AudioReverbFilter.reverbPreset = reverbPreset;
    }
    /// <summary>
    /// Skipped while the current sound ignores time scale; for example, a pitch of 1.1 with a
    /// multiplier of 0.5 gives 0.55.
    /// </summary>
    public void UpdatePitchTimeScaleMultiplier(float newPitchMultiplier)
    {
        if(IgnoreTimeScale == false)
        {
            PitchTimeScaleMultiplier = newPitchMultiplier;
            AudioSource.pitch = Pitch * PitchTimeScaleMultiplier;
        }
    }
    public void ResetForNewStage()
    {
        AudioSource.Stop();
        PitchTimeScaleMultiplier = 1f;
    }
    /// <summary>
    /// Stops both fades by name, leaving volume at whatever level the fade had reached.
    /// </summary>
    public void StopRoutines()
    {
        StopCoroutine(ROUTINE_FADE_OUT);
        StopCoroutine(ROUTINE_FADE_IN);
    }
    /// <summary>
    /// Stops any running fade before starting the new fade-in, so two coroutines never both write
    /// FadeInVolume.
    /// </summary>
    public void FadeInSound(SoundData soundData, float fadeDuration)
    {
        Volume = soundData.Volume;
        AudioSource.volume = 0f;
        PlaySound(soundData.AudioClip, soundData.PitchMin, soundData.PitchMax, soundData.Loops, soundData.IgnoreTimeScale);
        StopCoroutine(ROUTINE_FADE_OUT);
        StopCoroutine(ROUTINE_FADE_IN);
        StartCoroutine(ROUTINE_FADE_IN, fadeDuration);
    }
    public void FadeOutSound(float fadeDuration)
    {
        StopCoroutine(ROUTINE_FADE_OUT);
        StopCoroutine(ROUTINE_FADE_IN);
        StartCoroutine(ROUTINE_FADE_OUT, fadeDuration);
    }
    /// <summary>
    /// Ramps FadeInVolume from 1 to 0 in real time, then stops and disables the source; for
    /// example, a 0.5 second fade at 60 fps takes about 30 frames.
    /// </summary>
    private IEnumerator RoutineFadeOut(float duration)
    {
        FadeInVolume = 1f;
        UpdateVolume();
        float timer = 0f;
        while (timer < 1f)
        {
            timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);
            FadeInVolume = Mathf.Lerp(1f, 0f, timer);
            UpdateVolume();
            yield return null;
        }

        StopSound();
        AudioSource.enabled = false;
    }
    private IEnumerator RoutineFadeIn(float duration)
    {
        FadeInVolume = 1f;
        UpdateVolume();
        float timer = 0f;
        // The timer advances by unscaledDeltaTime / duration, so fades still progress when
        // Time.timeScale is 0.
        while (timer < 1f)
        {
            timer = Mathf.MoveTowards(timer, 1f, Time.unscaledDeltaTime / duration);
            FadeInVolume = Mathf.Lerp(0f, 1f, timer);
            UpdateVolume();
            yield return null;
        }
    }
    public void PlaySound(SoundData soundData, float distanceVolume)
    {
        Volume = soundData.Volume;
        DistanceVolume = distanceVolume;
        FadeInVolume = 1f;
        UpdateVolume();
        PlaySound(soundData.AudioClip, soundData.PitchMin, soundData.PitchMax, soundData.Loops, soundData.IgnoreTimeScale);
    }
    public void StopSound()
    {
        AudioSource.Stop();
        AudioSource.enabled = false;
    }
    /// <summary>
    /// Re-enables the source if StopSound or a fade-out disabled it. Equal pitch bounds use the
    /// minimum directly; otherwise pitch is random in range, for example 0.9 to 1.1 might give
    /// 1.03, then it is multiplied by the time-scale factor.
    /// </summary>
    private void PlaySound(AudioClip audioClip, float pitchMin, float pitchMax, bool isLooping, bool ignoreTimeScale)
    {
        if(AudioSource.enabled == false)
        {
            AudioSource.enabled = true;
        }
        AudioSource.clip = audioClip;
        IgnoreTimeScale = ignoreTimeScale;
        if (IgnoreTimeScale)
        {
            PitchTimeScaleMultiplier = 1f;
        }
        if (Mathf.Approximately(pitchMin,pitchMax))
        {
            Pitch = pitchMin;
        }
        else
        {
            Pitch = Random.Range(pitchMin, pitchMax);
        }

        AudioSource.pitch = Pitch * PitchTimeScaleMultiplier;
        AudioSource.Play();
        AudioSource.loop = isLooping;
    }
    /// <summary>
    /// The null check lets this be called before Initiate. For example, a volume of 0.8, fade 1,
    /// distance 1 and SFX 0.5 give 0.4.
    /// </summary>
    public void UpdateVolume()
    {
        if(AudioSource != null)
        {
            AudioSource.volume = Volume * FadeInVolume * DistanceVolume * SoundPlayer.SFXVolume;
        }
    }
    /// <summary>
    /// Only non-UI sources subscribed in Initiate, so only they unsubscribe.
    /// </summary>
    public void OnDestroy()
    {
        if (IsUI == false)
        {
            SoundPlayer.UpdateTimeScalePitchEvent -= UpdatePitchTimeScaleMultiplier;
        }
    }
}
