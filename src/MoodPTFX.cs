/*
 * A mood element that drives a particle system, its renderer's colour alpha and an optional sound.
 * While active, it also runs a coroutine that keeps the effect placed relative to the camera or
 * the route. Initiate caches the material's colour property name and default alpha once and stops
 * the particles. After that, UpdateMoodElement reacts to blend weights and Activate turns the
 * effect on or off.
 */
using UnityEngine;
using System.Collections;

public class MoodPTFX : MoodElement {

	public ParticleSystem PTFX;
	public Renderer Renderer;
	
	public MoodPTFXActivationMode SwitchOn;
	public MoodPTFXActivationMode SwitchOff;

	public MoodPTFXCameraConstraintMode ConstraintMode;
	public Vector3 Axis;
	public bool UseYAxis;
	public float XOffset;
	public float YOffset;
	public float ZOffset;
	public bool UsesCameraRotationOffset;
	public bool UsesFixedWorldRotation;
	
	public float YRotOffset;

	public bool MatchCameraRotation = true;

	public bool PlayOnMoodStartUp = true;

	public SoundData Sound;
	public bool SoundLoops;

	// private vars
	Color ColourCurrent;

	// properties
	string ColourStr { get; set; } 
	float AlphaDefault { get; set; }

	Camera Cam { get { return RunnerStage.CamStage.Cam; } }

	bool IsPlayingPTFX { get; set; }
	float WeightPrevious { get; set; }

	public override void Initiate(Stage stage) 
	{
		if (!AlreadyInitiated) {
			ColourStr = Constants.MaterialProperties.GetColourString(Renderer.material);
			ColourCurrent = Renderer.material.GetColor(ColourStr);
			AlphaDefault = ColourCurrent.a;

			PTFX.Stop();
			base.Initiate(stage);
		}
	}

	public override void UpdateMoodElement(float weight) 
	{
		if (PlayOnMoodStartUp) {
			// Fade scales the alpha by the weight. Switch leaves a gap between 0.45 and 0.55, so a
			// weight near 0.5 does not toggle the particles every frame: they start above 0.55 and
			// stop only below 0.45.
			switch (SwitchOn) {
				case MoodPTFXActivationMode.Fade :
					ColourCurrent.a = AlphaDefault * weight;
					Renderer.material.SetColor(ColourStr, ColourCurrent);
				break;
				case MoodPTFXActivationMode.Switch :
					if (IsPlayingPTFX) {
						if (weight < 0.45f) {
							IsPlayingPTFX = false;
							PTFX.Stop();
						}
					} else {
						if (weight > 0.55f) {
							IsPlayingPTFX = true;
							PTFX.Play();
						}
					}
				break;
			}
		}
	}

	public override void Activate(bool com, bool activatedFromMood = true) 
	{
		// When the element is not meant to play at mood start-up, an activation that comes from
		// the mood becomes a deactivation.
		if (!PlayOnMoodStartUp && com) {
			if (activatedFromMood) {
				com = false;
			} else {
				UpdateMoodElement(1);
			}
		}

		if (activatedFromMood) {
			base.Activate(com);
		} else {
			IsActive = com;
		}

		if (com) {
			if (Sound != null) {
				RunnerStage.SoundPlayer.PlaySound(Sound);
			}
			PTFX.Play();
			switch (ConstraintMode) {
				case MoodPTFXCameraConstraintMode.Axis :
					StartCoroutine(RoutineUpdateAxis());				
				break;
				case MoodPTFXCameraConstraintMode.ConnectedToRoute :
					if (!UsesFixedWorldRotation) {
						StartCoroutine(RoutineUpdateRoute());
					} else {
						StartCoroutine(RoutineUpdateRouteUsingWorldRotation());
					}
				break;
			}
		} else {
			PTFX.Stop();
		}
		IsPlayingPTFX = com;
	}

	/// <summary>
	/// With a unit-length Axis, the effect moves along Axis to line up with the camera, plus
	/// XOffset. For example, Axis (1,0,0), camera x 10, effect x 4 and XOffset 2 give a move of 8
	/// to x 12. The loop runs until IsActive turns false.
	/// </summary>
	IEnumerator RoutineUpdateAxis() 
	{
	    while (IsActive) {
			if (Stage.CanUpdate) {
				Vector3 toTarget = Cam.transform.position - transform.position;
				
				float axisX = Vector3.Dot(Axis, toTarget) + XOffset;
				transform.position += (Axis * axisX);

				if (UseYAxis) {
					float axisY = Vector3.Dot(Vector3.up, toTarget) + YOffset;
					transform.position += (Vector3.up * axisY);
				}
			}
			yield return null;
	    }
	}

	IEnumerator RoutineUpdateRoute() 
	{
		while (IsActive) {
			// Places the effect at the camera focus point, offset along the route's own axes. The
			// rotation offset is applied after the route rotation, so it turns about the route's
			// up axis.
			if (Stage.CanUpdate && RunnerStage.CamStage.HasBeenInitiated) {
				transform.position = RunnerStage.CamStage.FocusPoint + 
											(RunnerStage.MainRouteData.UpDir * YOffset) +
											(RunnerStage.MainRouteData.RightDir * XOffset) +
											(RunnerStage.MainRouteData.ForwardDir * ZOffset);

				if (MatchCameraRotation) {
					if (!UsesCameraRotationOffset) {
						transform.rotation = RunnerStage.MainRouteData.Rotation;
					} else {
						transform.rotation = RunnerStage.MainRouteData.Rotation * Quaternion.AngleAxis(YRotOffset, Vector3.up);
					}
				}
			}
			yield return null;
		}
	}

	IEnumerator RoutineUpdateRouteUsingWorldRotation() 
	{
		while (IsActive) {
			// Works like the route version but uses world axes and leaves the rotation unchanged.
			if (Stage.CanUpdate && RunnerStage.CamStage.HasBeenInitiated) {
				transform.position = RunnerStage.CamStage.FocusPoint + 
											(Vector3.up * YOffset) +
											(Vector3.right * XOffset) +
											(Vector3.forward * ZOffset);
			}
			yield return null;
		}
	}
}
