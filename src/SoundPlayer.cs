/*
 * Central audio service that owns two pools of SoundAudioSource components, one for world sounds
 * and one for UI. It computes volumes from the StaticGameData settings and scales world sounds by
 * their distance from the camera focus point. Initiate must run before anything else, because it
 * builds the lists, pools and volumes that every other method reads; NewStage then supplies the
 * Stage and CamStage. Loopers managed elsewhere learn about reverb, time-scale pitch and global
 * fade-outs through its events. Repeat plays of the same sound id are blocked for a short window,
 * tracked in two parallel lists and counted down in LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundPlayer : MonoBehaviour
{
    /// <summary>
    /// Number of seconds a sound id stays blocked after it plays; LateUpdate counts this down with
    /// Time.deltaTime, so at high frame rates the block spans several frames.
    /// </summary>
    public const float TimeForRepeatSoundToBeAllowed = 0.06f;

    public CommonSounds CommonSounds;

    public MusicController MusicController;

    private List<SoundAudioSource> SoundAudioSources { get; set; }
    private List<SoundAudioSource> UISoundAudioSources { get; set; }
    public event FunctionFloat FadeOutLoopingSoundsEvent;
    public event ReverbFunction UpdateReverbEvent;
    public event FunctionFloat UpdateTimeScalePitchEvent;
    public AudioReverbPreset AudioReverbPreset { get; set; }

    /// <summary>
    /// Holds the ids that are currently blocked, while SoundIdsPlayedThisFrameData holds their
    /// countdowns; the two lists are added to and removed from together.
    /// </summary>
    private List<string> SoundIdsPlayedThisFrame { get; set; }
    private List<SoundIdThisFrameData> SoundIdsPlayedThisFrameData { get; set; }
    private class SoundIdThisFrameData
    {
        public string SoundId;
        public float TimeRemaining;

        public SoundIdThisFrameData(string soundId)
        {
            SoundId = soundId;
            TimeRemaining = TimeForRepeatSoundToBeAllowed;
        }
    }

    public bool AllowingSoundsToBePlayed { get; set; }

    public float SFXVolume { get; set; }
    public float MusicVolume { get; set; }
    public float PauseVolume { get; set; }

    public CamStage CamStage { get; set; }
    private Stage Stage { get; set; }

    public Dictionary<UnifiedSoundEnemyType, UnifiedSoundData> UnifiedSoundDicitonary { get; set; }

    public void Initiate()
    {
        name = "SoundPlayer";
        PauseVolume = 1f;

        UnifiedSoundDicitonary = new Dictionary<UnifiedSoundEnemyType, UnifiedSoundData>();
        // Only PlainsSwarm is registered, so AddOneToUnifiedSound and RemoveOneFromUnifiedSound
        // throw KeyNotFoundException for any other type.
        UnifiedSoundDicitonary[UnifiedSoundEnemyType.PlainsSwarm] = CommonSounds.SwarmUnifiedSound;

        AllowingSoundsToBePlayed = true;
        SoundIdsPlayedThisFrameData = new List<SoundIdThisFrameData>();
        SoundIdsPlayedThisFrame = new List<string>();
        CommonSounds.Initiate();
        MusicController.Initiate(this);
        // The pools must exist before SetupVolume runs, because it walks them to apply the volume.
        CreateSFXAudioSources();
        SetupVolume();
    }

    public void NewStage(Stage stage)
    {
        Stage = stage;

        // With no main camera, CamStage keeps its previous value; if that value is null, distance
        // scaling returns 1.
        Camera cam = Camera.main;
        if (cam != null)
        {
            CamStage = cam.gameObject.GetComponent<CamStage>();
        }

        CommonSounds.NewStage();
        foreach (SoundAudioSource soundSource in SoundAudioSources)
        {
            soundSource.ResetForNewStage();
        }
    }

    private void SetupVolume()
    {
        UpdateSFXVolume();
        UpdateMusicVolume();
    }

    private void CreateSFXAudioSources()
    {
        GameObject oneShotContainerObj = new GameObject("sfx");
        oneShotContainerObj.transform.SetParent(transform);

        SoundAudioSources = new List<SoundAudioSource>();
        for (int i = 0; i < Constants.Sound.NumberOfAudioSources; i++)
        {
            SoundAudioSources.Add(CreateAudioSource(oneShotContainerObj, "Audio Source " + i, false));
        }

        GameObject uiOneShotContainerObj = new GameObject("ui sfx");
        uiOneShotContainerObj.transform.SetParent(transform);

        UISoundAudioSources = new List<SoundAudioSource>();
        for (int i = 0; i < Constants.Sound.NumberOfUIAudioSources; i++)
        {
            SoundAudioSource uiSoundAudioSource = CreateAudioSource(uiOneShotContainerObj, "UI Audio Source " + i, true);
            uiSoundAudioSource.SetAudioReverbFilter(AudioReverbPreset.Off);
            UISoundAudioSources.Add(uiSoundAudioSource);
        }
    }

    private SoundAudioSource CreateAudioSource(GameObject parentObj, string nameStr, bool isUI)
    {
        GameObject audioSourceObj = new GameObject(nameStr);
        audioSourceObj.transform.SetParent(parentObj.transform);

        SoundAudioSource soundAudioSource = audioSourceObj.gameObject.AddComponent<SoundAudioSource>();
        soundAudioSource.Initiate(this, true, isUI);
        return soundAudioSource;
    }

    private void LateUpdate()
    {
        if (SoundIdsPlayedThisFrameData.Count > 0)
        {
            // Iterates over a copy because entries are removed from the original list inside the
            // loop.
            List<SoundIdThisFrameData> soundIdThisFrameDatas = new List<SoundIdThisFrameData>(SoundIdsPlayedThisFrameData);

            foreach (SoundIdThisFrameData soundIdThisFrameData in soundIdThisFrameDatas)
            {
                soundIdThisFrameData.TimeRemaining -= Time.deltaTime;
                if (soundIdThisFrameData.TimeRemaining <= 0f)
                {
                    SoundIdsPlayedThisFrame.Remove(soundIdThisFrameData.SoundId);
                    SoundIdsPlayedThisFrameData.Remove(soundIdThisFrameData);
                }
            }
        }
    }

    public void SetMasterVolume(int volInt)
    {
        StaticGameData.VolumeMaster = volInt;
        UpdateSFXVolume();
        UpdateMusicVolume();
    }

    public void SetSFXVolume(int volInt)
    {
        StaticGameData.VolumeSFX = volInt;
        UpdateSFXVolume();
    }

    public void SetMusicVolume(int volInt)
    {
        StaticGameData.VolumeMusic = volInt;
        UpdateMusicVolume();
    }

    public void UpdateSFXVolume()
    {
        // Settings are integers scaled by 0.1 and multiplied together: SFX 7 with master 5 gives
        // 0.7 × 0.5 = 0.35.
        SFXVolume = ConvertVolumeIntToFloat(StaticGameData.VolumeSFX) * ConvertVolumeIntToFloat(StaticGameData.VolumeMaster);
        foreach (SoundAudioSource soundAudioSource in SoundAudioSources)
        {
            soundAudioSource.UpdateVolume();
        }

        foreach (SoundAudioSource soundAudioSource in UISoundAudioSources)
        {
            soundAudioSource.UpdateVolume();
        }
    }

    private void UpdateMusicVolume()
    {
        MusicVolume = ConvertVolumeIntToFloat(StaticGameData.VolumeMusic) * ConvertVolumeIntToFloat(StaticGameData.VolumeMaster);

        MusicController.UpdateVolume();
    }

    private float ConvertVolumeIntToFloat(int volInt)
    {
        return volInt * 0.1f;
    }

    public void PlayUISound(SoundData soundData)
    {
        // UI sounds skip both the AllowingSoundsToBePlayed check and repeat blocking, and always
        // play at a distance volume of 1.
        SoundAudioSource soundAudioSource = FindFreeUIAudioSource();
        soundAudioSource.PlaySound(soundData, 1f);
    }

    public void PlaySound(SoundData soundData)
    {
        if (soundData.AudioClip != null && AllowingSoundsToBePlayed && !SoundIdsPlayedThisFrame.Contains(soundData.Id))
        {
            PlaySoundPrivate(soundData, 1f);
        }
    }

    public void PlaySound(SoundData soundData, Vector3 pos)
    {
        if (soundData.AudioClip != null && AllowingSoundsToBePlayed && !SoundIdsPlayedThisFrame.Contains(soundData.Id))
        {
            float distanceVolume = GetVolumeDistanceMultiplier(pos);
            // A sound that is out of range takes no source and does not block its id.
            if (distanceVolume > 0f)
            {
                PlaySoundPrivate(soundData, distanceVolume);
            }
        }
    }

    private void PlaySoundPrivate(SoundData soundData, float distanceVolume)
    {
        SoundAudioSource soundAudioSource = FindFreeAudioSource();
        soundAudioSource.PlaySound(soundData, distanceVolume);

        // Sounds without an id are never blocked.
        if (soundData.Id != null)
        {
            SoundIdsPlayedThisFrame.Add(soundData.Id);
            SoundIdsPlayedThisFrameData.Add(new SoundIdThisFrameData(soundData.Id));
        }
    }

    public void SetAudioReverbPreset(AudioReverbPreset audioReverbPreset)
    {
        AudioReverbPreset = audioReverbPreset;
        // Only the world pool gets the new preset; UI sources keep the Off preset set at creation,
        // and loopers follow the change through UpdateReverbEvent.
        foreach (SoundAudioSource soundAudioSource in SoundAudioSources)
        {
            soundAudioSource.SetAudioReverbFilter(audioReverbPreset);
        }

        if (UpdateReverbEvent != null)
        {
            UpdateReverbEvent(audioReverbPreset);
        }
    }

    public void UpdateTimeScalePitch(float timeScale)
    {
        if (UpdateTimeScalePitchEvent != null)
        {
            // Maps time scale to pitch as 0.2 + 0.8 × scale: a scale of 1 gives 1.0, 0.5 gives
            // 0.6, and 0 still leaves 0.2.
            UpdateTimeScalePitchEvent(0.2f + (timeScale * 0.8f));
        }
    }

    private SoundAudioSource FindFreeAudioSource()
    {
        foreach (SoundAudioSource soundAudioSource in SoundAudioSources)
        {
            if (!soundAudioSource.AudioSource.isPlaying)
            {
                return soundAudioSource;
            }
        }

        // When every source is busy, the first source in the pool is reused.
        return SoundAudioSources[0];
    }

    private SoundAudioSource FindFreeUIAudioSource()
    {
        foreach (SoundAudioSource soundAudioSource in UISoundAudioSources)
        {
            if (!soundAudioSource.AudioSource.isPlaying)
            {
                return soundAudioSource;
            }
        }

        return UISoundAudioSources[0];
    }

    // Returns a float which should be multiplied against a sound volume when that sound is played from a position in the world.
    // Near the camera focus point the volume is unchanged (1.0 float) and it shrinks to 0 as the sound moves further away.
    public float GetVolumeDistanceMultiplier(Vector3 pos, float soundRangeMultiplier = 1f)
    {
        if (CamStage != null)
        {
            // Volume works out to range - (distance - 11) × 0.05 / range, clamped to 0..1. With
            // range 1 it is full up to 11 units, 0.5 at 21 and 0 from 31 on. With range 2 it stays
            // at 1 until 51 and reaches 0 at 91.
            float removeSize = ((Vector3.Distance(CamStage.FocusPoint, pos) - 11f) * 0.05f);

            if (soundRangeMultiplier != 1f)
            {
                removeSize /= soundRangeMultiplier;
            }

            float distanceVol = Mathf.Clamp(soundRangeMultiplier - removeSize, 0f, 1f);
            return distanceVol;
        }

        return 1f;
    }

    public void FadeOutAllLoopingSounds(float duration)
    {
        // Every subscriber, such as each initiated SoundLooper, receives the same duration.
        if (FadeOutLoopingSoundsEvent != null)
        {
            FadeOutLoopingSoundsEvent(duration);
        }
    }

    public void AddOneToUnifiedSound(UnifiedSoundEnemyType unifiedEnemyType)
    {
        // The Stage passed in is the one from the latest NewStage call, and unregistered types
        // throw.
        UnifiedSoundDicitonary[unifiedEnemyType].AddOneEntity(Stage);
    }

    public void RemoveOneFromUnifiedSound(UnifiedSoundEnemyType unifiedEnemyType)
    {
        UnifiedSoundDicitonary[unifiedEnemyType].RemoveOneEntity(Stage);
    }
}
