/*
 * Passes each call on to every eye in its list. StartLooking runs a per-frame coroutine that
 * updates each eye toward its own LookTarget until StopLooking clears the flag. The Add, Set and
 * Update methods forward directly with no state of their own.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LookingEyeManager : MonoBehaviour
{
#region Variables

	[SerializeField]
	private List<LookingEye> LookingEyeList;

	private bool IsLooking { get; set; }

#endregion

#region Add Targets

	public void AddCentralTargetsToEyes()
	{
		foreach (LookingEye lookingEye in this.LookingEyeList)
		{
			lookingEye.AddCentralFacingTarget();
		}
	}

#endregion

#region Set Targets

	public void SetLookTarget(GameObject lookTarget)
	{
		foreach (LookingEye lookingEye in this.LookingEyeList)
		{
			lookingEye.SetLookTarget(lookTarget);
		}
	}

	public void SetLookState(LookState lookState)
	{
		foreach (LookingEye lookingEye in this.LookingEyeList)
		{
			lookingEye.SetLookState(lookState);
		}
	}

#endregion

#region Update

	public void UpdateLooking(Vector3 target)
	{
		foreach (LookingEye lookingEye in this.LookingEyeList)
		{
			lookingEye.UpdateLooking(target);
		}
	}

	public void UpdateLooking()
	{
		foreach (LookingEye lookingEye in this.LookingEyeList)
		{
			lookingEye.UpdateLooking();
		}
	}

#endregion

#region Start

	public void StartLooking()
	{
		this.IsLooking = true;
		StartCoroutine(RoutineStartLooking());
	}

	public void StopLooking()
	{
		this.IsLooking = false;
	}

	private IEnumerator RoutineStartLooking()
	{
		// StopLooking takes effect at this check on the next frame.
		while (this.IsLooking)
		{
			// While Stage.CanUpdate is false, the eyes hold still but the loop keeps running.
			if (Stage.CanUpdate)
			{
				foreach (LookingEye lookingEye in this.LookingEyeList)
				{
					// This uses the parameterless overload, so every eye needs a LookTarget before
					// StartLooking.
					lookingEye.UpdateLooking();
				}
			}
			yield return null;
		}
	}

#endregion
}
