/*
 * Applies a scene's light, sky colour, skybox, fog and audio reverb from Mood settings, either at
 * once or blended between two moods. InitiateMoodManager must run first, because it sets
 * RunnerStage, which SoundPlayer reads. SetInitialMood applies one mood through SetMoodLight,
 * while ChangeMoodTimed runs a coroutine that feeds a rising weight into SetMoodWeight each frame.
 * LightIntensity and AmbientLightColour hold the base values that DarkenScreen fades from, and
 * UpdateNonFixed spins the instanced skybox material each frame.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class MoodManager : MonoBehaviour {

	[SerializeField] public Light MainLight;
	[SerializeField] public Camera SkyCam;
	[SerializeField] CamFX CamFX;

	[SerializeField] public List<Mood> MoodList;

	// private
	Material SkyboxMaterialReference;
	Material SkyboxMaterial;

	const float Angle360 = 360;

	// properties
	RunnerStage RunnerStage { get; set; }
	SoundPlayer SoundPlayer { get { return RunnerStage.SoundPlayer; } }

	public Mood MoodCurrent { get; set; }

	float LightIntensity { get; set; }
	Color AmbientLightColour { get; set; }

	public VolumetricFogAndMist.VolumetricFog Fog { get { return CamFX.VolumetricFog; } }

	float SkyboxRotationAngle { get; set; }
	
	public void InitiateMoodManager(RunnerStage runnerStage) 
	{
        RunnerStage = runnerStage;
		foreach (Mood moodElement in MoodList) {
			moodElement.Initiate(this, runnerStage);		
		}
	}

	/// <summary>
	/// Stops the previous mood only when it is a different one. It then applies the new mood's
	/// lighting and reverb and updates the mood at full weight with no partner mood.
	/// </summary>
	public void SetInitialMood(Mood mood) {
		if (MoodCurrent != null && mood != MoodCurrent) {
			MoodCurrent.Stop();
		}
		MoodCurrent = mood;
		SetMoodLight(mood);
		mood.StartMood();
		SoundPlayer.SetAudioReverbPreset(mood.AudioReverbPreset);
		mood.UpdateMood(1f, null);
	}

	public void SetMoodLight(Mood mood) {
		
		MainLight.color = mood.MainLightColour;
		LightIntensity = mood.MainLightIntensity;
		MainLight.intensity = mood.MainLightIntensity;

		MainLight.transform.rotation = Quaternion.Euler(mood.MainLightRotation);

		if (mood.MainLightIntensity > 0) {
			MainLight.enabled = true;
		} else {
			MainLight.enabled = false;
		}

		SetSkyColour(mood.SkyColour);

		// Clearing the cached references forces SetSkyboxMaterial to make a fresh copy and apply
		// tint and exposure, even for the same material. A mood with no skybox material leaves the
		// current skybox as it is.
		if (mood.SkyboxMaterial != null) {
			SkyboxMaterial = null;
			SkyboxMaterialReference = null;
			SetSkyboxMaterial(mood.SkyboxMaterial, mood.SkyboxTintColour, mood.SkyboxExposure);
		}

		AmbientLightColour = mood.AmbientLightColour;
		RenderSettings.ambientLight = mood.AmbientLightColour;
		
		RenderSettings.fogColor = mood.FogColour;
		RenderSettings.fogDensity = mood.FogDensity;
		if (mood.FogProfile != null) {
			Fog.enabled = true;
			Fog.profile = mood.FogProfile;
			mood.FogProfile.Load(Fog);
		} else {
			Fog.enabled = false;
		}
	}		

	/// <summary>
	/// Turns off the editor preview of every other mood's MoodLight components first, then turns on
	/// the target's, so that elements shared with another mood end up on.
	/// </summary>
	public void SetMoodLightsEditor(Mood targetMood) {
		foreach (Mood moodElement in MoodList) {
			if (moodElement != targetMood) {
				foreach (MoodElement mel in moodElement.MoodElementList) {
					MoodLight light = mel.GetComponent<MoodLight>();
					if (light) {
						light.ActivateEditor(false);
					}
				}
			}
		}

		foreach (MoodElement mel in targetMood.MoodElementList) {
			MoodLight light = mel.GetComponent<MoodLight>();
			if (light) {
				light.ActivateEditor(true);
			}
		}
	}

	public void ChangeMoodTimed(Mood fromMood, Mood toMood, float duration, EaseType easeType = EaseType.EaseInOutSine) 
	{
        StartCoroutine(RoutineChangeMoodTimed(fromMood, toMood, duration, easeType));
    }
    
    /// <summary>
    /// The timer rises linearly from 0 to 1 over duration seconds and freezes while Stage.CanUpdate
    /// is false. For example, a duration of 2 at 60 fps adds about 0.0083 per frame.
    /// </summary>
    IEnumerator RoutineChangeMoodTimed(Mood fromMood, Mood toMood, float duration, EaseType easeType)
    {
        float timer = 0;
        while (timer < 1) {
			if (Stage.CanUpdate) {
				timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
				SetMoodWeight(fromMood, toMood, timer);
			}
            yield return null;
        }
	}

	public void UpdateNonFixed()
	{
		// Needs both a current mood and an instanced skybox. The angle wraps back into 0 to 360,
		// so 355 plus a 10 degree step gives 5.
		if (MoodCurrent != null && SkyboxMaterial != null) {
			SkyboxRotationAngle += (MoodCurrent.SkyboxRotationSpeed * Time.deltaTime);
			if (SkyboxRotationAngle >= Angle360) {
				SkyboxRotationAngle -= Angle360;
			} else if (SkyboxRotationAngle < 0) {
				SkyboxRotationAngle += Angle360;
			}
			SkyboxMaterial.SetFloat("_Rotation", SkyboxRotationAngle);
		}
	}
    
	public void SetMoodWeight(Mood fromMood, Mood toMood, float weight) 
	{
		// The incoming weight is linear and is eased here, so every blended value below follows
		// the curve.
		weight = Calculations.GetEaseValue(weight, EaseType.EaseInOutSine);
		float fromWeight = 1f - weight;

		fromMood.UpdateMood(fromWeight, toMood);
		toMood.UpdateMood(weight, fromMood);

		// MoodCurrent and the reverb preset switch once, when the eased weight crosses 0.5,
		// instead of blending.
		if (weight < 0.5f) {
			if (MoodCurrent != fromMood) {
				MoodCurrent = fromMood;
				SoundPlayer.SetAudioReverbPreset(fromMood.AudioReverbPreset);
			}
		} else if (MoodCurrent != toMood) {
			MoodCurrent = toMood;
			SoundPlayer.SetAudioReverbPreset(toMood.AudioReverbPreset);
		}
		
		// Main Light
		float cIntensity = Mathf.Lerp(fromMood.MainLightIntensity, toMood.MainLightIntensity, weight);
		MainLight.color = Color.Lerp(fromMood.MainLightColour, toMood.MainLightColour, weight);
		MainLight.intensity = cIntensity;
		
		MainLight.transform.rotation = Quaternion.Slerp(Quaternion.Euler(fromMood.MainLightRotation), Quaternion.Euler(toMood.MainLightRotation), weight);

		// The light switches on as soon as the blended intensity is positive and switches off only
		// once it is approximately zero.
		if (!MainLight.enabled && cIntensity > 0) {
			MainLight.enabled = true;
		} else if (MainLight.enabled && Mathf.Approximately(cIntensity, 0)) {
			MainLight.enabled = false;
		}

		if (fromMood.SkyColour != toMood.SkyColour) {
			Color cSkyColour = Color.Lerp(fromMood.SkyColour, toMood.SkyColour, weight);
			SetSkyColour(cSkyColour);
		}

		// When only one mood has a fog profile, that profile's alpha and sky alpha are scaled by
		// its own weight, so the fog fades in or out. When both have one, the library blends the
		// two into Fog.
		if (fromMood.FogProfile != null || toMood.FogProfile != null) {
			if (fromMood.FogProfile != null && toMood.FogProfile == null) {
				UpdateFogWeight(fromMood.FogProfile, (1 - weight));
			} else if (fromMood.FogProfile == null && toMood.FogProfile != null) {
				UpdateFogWeight(toMood.FogProfile, weight);
			} else if (fromMood.FogProfile != null && toMood.FogProfile != null) {
				VolumetricFogAndMist.VolumetricFogProfile.Lerp(fromMood.FogProfile, toMood.FogProfile, weight, Fog);
			}
		}

		AmbientLightColour = Color.Lerp(fromMood.AmbientLightColour, toMood.AmbientLightColour, weight);
		RenderSettings.ambientLight = AmbientLightColour;

		RenderSettings.fogColor = Color.Lerp(fromMood.FogColour, toMood.FogColour, weight);
		RenderSettings.fogDensity = Mathf.Lerp(fromMood.FogDensity, toMood.FogDensity, weight);

		// Exposure is blended inside this branch, so during a transition it changes only when the
		// two tint colours differ.
		if (fromMood.SkyboxTintColour != toMood.SkyboxTintColour) {
			Color skyColour = Color.Lerp(fromMood.SkyboxTintColour, toMood.SkyboxTintColour, weight);
			float skyExpsoure = Mathf.Lerp(fromMood.SkyboxExposure, toMood.SkyboxExposure, weight);
			SetSkyboxColour(skyColour, skyExpsoure);
		}
	}

	/// <summary>
	/// When the outgoing mood had no fog profile, the incoming profile is loaded into Fog before
	/// blending, so UpdateFogWeight then only has to scale its alpha values.
	/// </summary>
	public void EnteredMoodTransition(Mood fromMood, Mood toMood) {
		// FogProfile
		if (fromMood.FogProfile == null && toMood.FogProfile != null) {
			toMood.FogProfile.Load(Fog);
		}
	}

	void UpdateFogWeight(VolumetricFogAndMist.VolumetricFogProfile fogProfile, float weight) {
		Fog.alpha = fogProfile.alpha * weight;
		Fog.skyAlpha = fogProfile.skyAlpha * weight;
	}

	void UpdateFogTransition(VolumetricFogAndMist.VolumetricFogProfile fromFog, VolumetricFogAndMist.VolumetricFogProfile toFog, float weight) {

	}

	void SetSkyColour(Color skyColour) {
		if (SkyCam != null) {
			SkyCam.backgroundColor = skyColour;
		}
	}	

	public void SetSkyboxMaterial(Material skyboxMaterialReference, Color skyboxTintColour, float skyboxExposure) {
		if (skyboxMaterialReference == null) {
			RenderSettings.skybox = null;
			SkyboxMaterial = null;
			SkyboxMaterialReference = null;
			return;
		}

		// Passing the material already in use changes nothing, not even the tint. Instantiate
		// makes a copy, so later rotation, tint and exposure changes leave the shared asset
		// untouched.
		if (skyboxMaterialReference != SkyboxMaterialReference) {
			SkyboxMaterialReference = skyboxMaterialReference;
			SkyboxMaterial = Instantiate(skyboxMaterialReference);
			RenderSettings.skybox = SkyboxMaterial;
			SetSkyboxColour(skyboxTintColour, skyboxExposure);
		}
	}

	public void SetSkyboxColour(Color skyboxColour, float skyboxExposure) {
		if (SkyboxMaterial != null) {
			RenderSettings.skybox.SetColor("_Tint", skyboxColour);
			RenderSettings.skybox.SetFloat("_Exposure", skyboxExposure);
		}
	}

 	public void DarkenScreen(bool darken, float duration) 
	{
		StartCoroutine(RoutineDarken(darken, duration));
	}
    
    /// <summary>
    /// Fades toward zero light and black ambient, or back from them, starting from LightIntensity
    /// and AmbientLightColour. Only SetMoodLight updates LightIntensity, so after a timed blend the
    /// intensity used is the one it last set.
    /// </summary>
    IEnumerator RoutineDarken(bool darken, float duration)
    {
        float timer = 0;
        while (timer < 1f) {
			if (Stage.CanUpdate) {
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
				float a = timer;
				if (!darken) {
					a = 1f - timer;
				}
				MainLight.intensity = Mathf.Lerp(LightIntensity, 0, a);
				RenderSettings.ambientLight = Color.Lerp(AmbientLightColour, Color.black, a);
			}
            yield return null;
        }
	}
}
