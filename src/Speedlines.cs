/*
 * Shows speed-line particles that follow the camera's focus point. Go records the emission rate
 * once, then starts a follow coroutine and a fade-in. Stop starts a fade-out, and when it ends it
 * clears IsPlaying, which also ends the follow loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//===============================================================================================
public class Speedlines : MonoBehaviour
{
	[SerializeField] private ParticleSystem SpeedlinePTFX = default;
	[SerializeField] private float OffsetX = 25f;
	[SerializeField] private float OffsetZ = 10f;
	//===============================================================================================
	private bool IsPlaying { get; set; }
	private bool HasBeenInitiated { get; set; }
	private float EmissionBase { get; set; }

	//===============================================================================================
	public void Go(RunnerStage runnerStage, float duration)
	{
		if (!HasBeenInitiated)
		{
			ParticleSystem.EmissionModule emission = this.SpeedlinePTFX.emission;
			// Read only on the first Go, so later fades scale toward the authored rate rather than
			// one a fade left behind.
			this.EmissionBase = emission.rateOverTime.constant;
			HasBeenInitiated = true;
		}

		if (!IsPlaying)
		{
			IsPlaying = true;
			StartCoroutine(RoutineUpdate(runnerStage));
			StartCoroutine(RoutineFade(true, duration));
		}
	}

	public void Stop(float duration)
	{
		if (IsPlaying)
		{
			StartCoroutine(RoutineFade(false, duration));
		}
	}

	private IEnumerator RoutineUpdate(RunnerStage runnerStage)
	{
		CamStage camStage = runnerStage.CamStage;

		while (IsPlaying)
		{
			if (Stage.CanUpdate)
			{
				// Placed OffsetX units along RightDir and OffsetZ along ForwardDir from the focus
				// point, which is 25 and 10 by default.
				this.transform.position = camStage.FocusPoint + (runnerStage.MainRouteData.RightDir * this.OffsetX)
										  + (runnerStage.MainRouteData.ForwardDir * this.OffsetZ);
				this.transform.rotation = runnerStage.MainRouteData.RotationLeft;
			}

			yield return null;
		}
	}

	private IEnumerator RoutineFade(bool fadeIn, float duration)
	{
		ParticleSystem.EmissionModule emissionModule = this.SpeedlinePTFX.emission;

		if (fadeIn)
		{
			emissionModule.rateOverTimeMultiplier = 0f;
			this.SpeedlinePTFX.Play();
		}

		float timer = 0f;

		while (timer < 1f)
		{
			if (Stage.CanUpdate)
			{
				// A duration of 0 makes the step infinite, so the fade completes in a single
				// frame.
				timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

				if (fadeIn)
				{
					emissionModule.rateOverTimeMultiplier = timer * this.EmissionBase;
				}
				else
				{
					emissionModule.rateOverTimeMultiplier = (1f - timer) * this.EmissionBase;
				}
			}

			yield return null;
		}

		if (!fadeIn)
		{
			IsPlaying = false;
			this.SpeedlinePTFX.Stop();
		}
	}
}
