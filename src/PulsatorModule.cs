/*
 * Drives a shared pulse phase for a set of Pulsator objects. Awake records each one's starting
 * local scale, and a coroutine advances one timer while Stage.CanUpdate holds, passing that timer
 * to every Pulsator each frame. Go shows the objects and starts pulsing, and Stop hides them and
 * lets the coroutine end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PulsatorModule : MonoBehaviour
{
	[SerializeField] private float PulsateDuration = 1.5f;
	[SerializeField] private bool PulsateOn = default;
	[SerializeField] private Pulsator[] PulsatorArray = default;
	//===============================================================================================
	private float Timer { get; set; }
	private bool IsVisible { get; set; }
	//===============================================================================================
	private const float TimeLimit = 2f;
	//===============================================================================================
	private void Awake()
	{
		foreach (Pulsator item in this.PulsatorArray)
		{
			// Recorded before any pulsing starts, so this is the scale the object had in the
			// scene.
			item.BaseScale = item.transform.localScale;
		}

		if (this.PulsateOn)
		{
			StartCoroutine(RoutinePulsate());
		}

		IsVisible = true;
	}

	//===============================================================================================
	public void Go()
	{
		if (!IsVisible)
		{
			foreach (Pulsator item in this.PulsatorArray)
			{
				item.gameObject.SetActive(true);
			}

			IsVisible = true;
		}

		if (!PulsateOn)
		{
			PulsateOn = true;
			StartCoroutine(RoutinePulsate());
		}
	}

	public void Stop()
	{
		if (IsVisible)
		{
			foreach (Pulsator item in this.PulsatorArray)
			{
				item.gameObject.SetActive(false);
			}

			IsVisible = false;
		}

		// The coroutine sees this at its next loop check and exits. Timer is not reset, so Go
		// resumes at the same phase.
		this.PulsateOn = false;
	}

	//===============================================================================================
	private IEnumerator RoutinePulsate()
	{
		while (this.PulsateOn)
		{
			if (Stage.CanUpdate)
			{
				// Timer wraps at TimeLimit and gains 1 per PulsateDuration seconds, so with 1.5 a
				// full cycle of 2 takes 3 seconds.
				this.Timer += Time.deltaTime / this.PulsateDuration;

				if (this.Timer >= TimeLimit)
				{
					this.Timer -= TimeLimit;
				}

				foreach (Pulsator item in this.PulsatorArray)
				{
					item.UpdateTime(this.Timer);
				}
			}

			yield return null;
		}
	}
}
