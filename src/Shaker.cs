/*
 * Combines any number of timed shakes into one 2D offset. Shake queues a ShakeInstance and starts
 * one coroutine if none is running. Each frame the coroutine ramps every instance's timer up over
 * its Duration and then fades it out. It drops finished instances, takes the largest current
 * magnitude and swings a unit direction between random angles. The result is written to
 * ShakeOffset, whose setter calls the optional update function so a listener can apply it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct ShakeInstruction
{
	public float Magnitude;
	public float Duration;
	public bool UseCameraDistance;
	public bool UseScaledTime;
	public string ShakeID;

	public ShakeInstruction(
		float magnitude,
		float duration,
		bool useCameraDistance = true,
		bool useScaledTime = true,
		string shakeID = null)
	{
		Magnitude = magnitude;
		Duration = duration;
		UseCameraDistance = useCameraDistance;
		UseScaledTime = useScaledTime;
		ShakeID = shakeID;
	}
}

public class ShakeInstance
{
	public float Magnitude { get; set; }
	public float MagnitudeTarget { get; set; }
	public float Duration { get; set; }
	public bool UseUnscaledTime { get; set; }
	public float Timer { get; set; }
	public bool FadingOut { get; set; }
	public string ShakeId { get; set; }
	public float FadeOutDuration { get; set; }

	//===============================================================================================
	public ShakeInstance(float magnitude, float duration, string shakeId)
	{
		Magnitude = magnitude;
		MagnitudeTarget = magnitude;
		Duration = duration;
		UseUnscaledTime = true;
		ShakeId = shakeId;
		// Fade-out time is 1.5 times Duration, kept within 0.45 to 1.25 seconds: 0.2 gives 0.45,
		// 0.5 gives 0.75 and 2 gives 1.25.
		FadeOutDuration = Mathf.Clamp(Duration * 1.5f, 0.45f, 1.25f);
	}
}

public class Shaker : MonoBehaviour
{
	private Vector2 _ShakeOffset;

	public List<ShakeInstance> ShakeList { get; set; }
	public Vector2 ShakeOffset
	{
		get
		{
			return _ShakeOffset;
		}
		set
		{
			_ShakeOffset = value;

			if (HasShakeUpdateFunction)
			{
				ShakeUpdateFunction();
			}
		}
	}
	private float Magnitude { get; set; }
	private bool IsShaking { get; set; }
	public bool ShakesEvenWhenPaused { get; set; }
	private bool HasShakeUpdateFunction { get; set; }
	private Function ShakeUpdateFunction { get; set; }
	//===============================================================================================
	private const string ROUTINE_SHAKE = "RoutineShake";

	//===============================================================================================
	public void SendShakeInstruction(ShakeInstruction shakeInstruction)
	{
		// Only magnitude, duration and ID are forwarded, and the instruction's camera-distance and
		// scaled-time flags are not read here.
		Shake(shakeInstruction.Magnitude, shakeInstruction.Duration, shakeInstruction.ShakeID);
	}

	public void SetShakeUpdateFunction(Function updateShakeFunction)
	{
		HasShakeUpdateFunction = true;
		ShakeUpdateFunction = updateShakeFunction;
	}

	public void Shake(float magnitude, float duration, string shakeId = null)
	{
		if (ShakeList == null)
		{
			ShakeList = new List<ShakeInstance>();
		}

		ShakeList.Add(new ShakeInstance(magnitude, duration, shakeId));

		if (!IsShaking)
		{
			IsShaking = true;
			// IsShaking keeps a second call from starting a parallel routine, and the routine
			// clears it once the list is empty.
			StartCoroutine(ROUTINE_SHAKE);
		}
	}

	private IEnumerator RoutineShake()
	{
		float angle = Random.Range(0f, 360f);
		Vector2 shakeOffsetTarget = Vector2.zero;
		Vector2 shakeOffsetCurrent = Vector2.zero;
		Vector2 shakeOffsetPrevious = Vector2.zero;
		float shakeTimer = 1f;

		while (ShakeList.Count > 0)
		{
			// While paused without ShakesEvenWhenPaused nothing advances, and ShakeOffset keeps
			// its last value.
			if (!Stage.IsPaused || ShakesEvenWhenPaused)
			{
				List<ShakeInstance> shakesRemoved = new List<ShakeInstance>(); ;
				float magnitude = 0f;

				foreach (ShakeInstance item in ShakeList)
				{
					// An instance with Duration 0 or less never ramps and stays at full magnitude
					// until StopShake marks it fading. This check also keeps the division below
					// off zero.
					if (item.Duration > 0f || item.FadingOut)
					{
						if (!item.FadingOut)
						{
							item.Timer = Mathf.MoveTowards(item.Timer, 1f, Time.unscaledDeltaTime / item.Duration);

							if (item.Timer == 1f)
							{
								item.FadingOut = true;
							}
						}
						else if (item.Timer > 0f)
						{
							item.Timer = Mathf.MoveTowards(item.Timer, 0f, Time.unscaledDeltaTime / item.FadeOutDuration);

							// Magnitude stays at its full target during ramp-up and only scales
							// down here, reaching 0 with Timer. The instance is removed on the
							// next frame.
							item.Magnitude = item.MagnitudeTarget * item.Timer;
						}
						else if (!shakesRemoved.Contains(item))
						{
							shakesRemoved.Add(item);
						}
					}

					if (item.Magnitude > magnitude)
					{
						magnitude = item.Magnitude;
					}
				}

				// Each swing lasts 0.03 unscaled seconds. When one finishes, the angle jumps 90 to
				// 150 degrees (wrapped below 360), and the next swing starts from the current
				// offset.
				if (shakeTimer == 1f)
				{
					angle += Random.Range(90f, 150f);

					if (angle >= 360f)
					{
						angle -= 360f;
					}

					shakeTimer = 0f;
					shakeOffsetPrevious = shakeOffsetCurrent;
					shakeOffsetTarget = Quaternion.AngleAxis(angle, Vector3.forward) * Vector2.up;
				}

				shakeTimer = Mathf.MoveTowards(shakeTimer, 1f, Time.unscaledDeltaTime / 0.03f);

				shakeOffsetCurrent = Vector2.Lerp(shakeOffsetPrevious, shakeOffsetTarget, shakeTimer);

				// Removal waits until after the loop, because removing from ShakeList while
				// enumerating it would throw.
				if (shakesRemoved.Count > 0)
				{
					foreach (ShakeInstance item in shakesRemoved)
					{
						ShakeList.Remove(item);
					}
				}

				// The offset is scaled by half the strongest magnitude, so a magnitude of 2 gives
				// a length of at most 1.
				ShakeOffset = (shakeOffsetCurrent * magnitude * 0.5f);
			}

			yield return null;
		}

		IsShaking = false;
	}

	public void StopShake(string id)
	{
		if (ShakeList != null && ShakeList.Count > 0)
		{
			foreach (ShakeInstance item in ShakeList)
			{
				// This only requests a fade; the coroutine removes the instance once its timer
				// reaches 0. A null id matches nothing.
				if (item.ShakeId != null && item.ShakeId == id)
				{
					item.FadingOut = true;
				}
			}
		}
	}
}
