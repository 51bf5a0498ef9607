/*
 * A mood holds light, fog, sky and ambient-sound settings plus a list of MoodElements, and is
 * blended in by a weight. Initiate runs once: it reuses the SoundLooper of an earlier mood in the
 * manager's list with the same AmbientSound, or creates its own with manual volume, then initiates
 * its elements. UpdateMood sets sound volume and element strength from the weight and switches the
 * mood on or off as the weight leaves or reaches zero, leaving alone anything the other blended
 * mood also uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Mood : MonoBehaviour
{
    public MoodManager MoodManager;

    public bool UseStageLightRotation;
    public Color MainLightColour = Color.white;
    public Vector3 MainLightRotation;
    public float MainLightIntensity = 1f;

    [ColorUsage(true, true)]
    public Color AmbientLightColour = Color.white;

    public Color FogColour = Color.white;
    public float FogDensity = 0.01f;

    public Color SkyColour = Color.black;
    public Color SkyboxTintColour = Color.white;
    public float SkyboxExposure = 1f;

    public List<MoodElement> MoodElementList;
    public AudioReverbPreset AudioReverbPreset;

    public SoundData AmbientSound;

    public Material SkyboxMaterial;
    public float SkyboxRotationSpeed;

    public bool UsePlayerLight;

    public VolumetricFogAndMist.VolumetricFogProfile FogProfile;

    public SoundLooper SoundLooper
    {
        get;
        set;
    }

    protected bool IsOn
    {
        get;
        set;
    }

    private bool HasBeenInitiated
    {
        get;
        set;
    }


    public void Initiate(MoodManager moodManager, Stage stage)
    {
        if (!HasBeenInitiated)
        {
            HasBeenInitiated = true;
            bool isAmbientSoundInUse = false;
            // Only moods before this one in MoodList are checked; a shared looper is read from
            // that earlier mood's property, so that mood must already be initiated or the
            // reference is null.
            foreach (Mood mood in moodManager.MoodList)
            {
                if (mood == this)
                {
                    break;
                }
                else if (mood.AmbientSound == AmbientSound)
                {
                    SoundLooper = mood.SoundLooper;
                    isAmbientSoundInUse = true;
                    break;
                }
            }
            if (!isAmbientSoundInUse)
            {
                SoundLooper = stage.CreateSoundLooper(AmbientSound, transform);
                SoundLooper.DistanceVolumeType = DistanceVolumeType.ManualDistanceVolumeValue;
            }


            if (UseStageLightRotation)
            {
                MainLightRotation = moodManager.MainLight.transform.localEulerAngles;
            }

            if (MoodElementList != null)
            {
                foreach (MoodElement moodElement in MoodElementList)
                {
                    moodElement.Initiate(stage);
                }
            }

        }
    }


    /// <summary>
    /// Needs Initiate to have run, since SoundLooper is assigned there.
    /// </summary>
    public void StartMood()
    {
        SoundLooper.ManualDistanceVolume = 1f;
        SoundLooper.FadeIn(0.5f);
    }


    /// <summary>
    /// With weight 0 and no other mood nothing is skipped: the sound stops, every element gets
    /// weight 0, and an active mood is switched off.
    /// </summary>
    public void Stop()
    {
        UpdateMood(0f, null);
    }


    public void UpdateMood(float weight, Mood otherMood)
    {
        // A matching other mood uses the same looper, so the sound keeps running instead of being
        // stopped or re-volumed by this mood.
        if (otherMood == null || otherMood.AmbientSound != AmbientSound)
        {
            if (Mathf.Approximately(weight, 0f))
            {
                if (SoundLooper.IsPlaying)
                {
                    SoundLooper.Stop();
                }

            }
            else
            {
                SoundLooper.ManualDistanceVolume = weight;
                if (!SoundLooper.IsPlaying)
                {
                    SoundLooper.Play();
                }
            }
        }

        // Elements that are also in otherMood's list are skipped so only one mood drives them
        // during a blend.
        foreach (MoodElement moodElement in MoodElementList)
        {
            bool isSharedWithOtherMood = false;
            if (otherMood != null)
            {
                if (otherMood.MoodElementList.Contains(moodElement))
                {
                    isSharedWithOtherMood = true;
                }
            }
            if (!isSharedWithOtherMood)
            {
                moodElement.UpdateMoodElement(weight);
            }
        }


        // IsOn makes switching happen once per edge: a weight near 0 turns an active mood off, and
        // any weight above 0 turns an inactive one on, also enabling the manager's fog when this
        // mood has a fog profile.
        if (IsOn)
        {
            if (Mathf.Approximately(weight, 0f))
            {
                IsOn = false;
                Activate(false, otherMood);
            }
        }
        else
        {
            if (weight > 0f)
            {
                IsOn = true;
                Activate(true, otherMood);
                if (FogProfile != null)
                {
                    MoodManager.Fog.enabled = true;
                }
            }
        }
    }


    public void Activate(bool com, Mood otherMood)
    {
        if (MoodElementList != null)
        {
            foreach (MoodElement moodElement in MoodElementList)
            {
                bool isSharedWithOtherMood = false;
                if (otherMood != null)
                {
                    if (otherMood.MoodElementList.Contains(moodElement))
                    {
                        isSharedWithOtherMood = true;
                    }
                }
                if (!isSharedWithOtherMood)
                {
                    // Elements whose GameObject is inactive are not toggled.
                    if (moodElement.gameObject.activeSelf)
                    {
                        moodElement.Activate(com);
                    }
                }
            }
        }

        // Only activation touches the skybox, and only when this mood's material differs from the
        // current scene skybox; deactivating leaves the skybox as it is.
        if (com)
        {
            if (SkyboxMaterial != null)
            {
                if (SkyboxMaterial != RenderSettings.skybox)
                {
                    MoodManager.SetSkyboxMaterial(SkyboxMaterial, SkyboxTintColour, SkyboxExposure);
                }
            }
        }
    }


    /// <summary>
    /// Captures the live main light, using its world-space rotation, and the scene's ambient and
    /// fog settings into this mood's fields.
    /// </summary>
    public void MakeCurrentLightSettingsIntoMood()
    {
        MainLightColour = MoodManager.MainLight.color;
        MainLightIntensity = MoodManager.MainLight.intensity;
        MainLightRotation = MoodManager.MainLight.transform.rotation.eulerAngles;

        AmbientLightColour = RenderSettings.ambientLight;
        FogColour = RenderSettings.fogColor;
        FogDensity = RenderSettings.fogDensity;
    }


    public void SetMainLightDirectionFromStage()
    {
        MainLightRotation = MoodManager.MainLight.transform.rotation.eulerAngles;
    }

}
