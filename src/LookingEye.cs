/*
 * Turns an eye, each time UpdateLooking is called, toward a goal built from a fixed central
 * facing. FixedInPlace keeps the last goal. LookingAtTarget bends the central direction toward a
 * target by at most AngleLimit degrees. Any other state faces the central direction. The rotation
 * slerps toward the goal at LerpSpeed.
 */
using UnityEngine;

public class LookingEye : MonoBehaviour
{
#region Variables

	[SerializeField]
	private float AngleLimit = 90f;

	[SerializeField]
	private float LerpSpeed = 5f;

	[SerializeField]
	private Transform CentralFacingTrans;

	private LookState LookState { get; set; }
	private GameObject LookTarget { get; set; }
	private Vector3 ForwardDir { get; set; }
	private Quaternion RotGoal { get; set; }

#endregion

#region Add Targets

	/// <summary>
	/// The new object is a sibling with the eye's local pose, so it keeps the rest direction while
	/// the eye turns. It or the serialized field must be set before UpdateLooking runs.
	/// </summary>
	public void AddCentralFacingTarget()
	{
		GameObject centralDirectionObj = new GameObject(this.gameObject.name + " central direction");
		centralDirectionObj.transform.SetParent(this.transform.parent);
		this.CentralFacingTrans = centralDirectionObj.transform;
		this.CentralFacingTrans.transform.localPosition = this.transform.localPosition;
		this.CentralFacingTrans.transform.localEulerAngles = this.transform.localEulerAngles;
	}

#endregion

#region Set Targets

	public void SetLookState(LookState lookState)
	{
		this.LookState = lookState;
	}

	public void SetLookTarget(GameObject lookTarget)
	{
		this.LookTarget = lookTarget;
	}

#endregion

#region Update

	public void UpdateLooking()
	{
		// LookTarget must have been set with SetLookTarget first.
		UpdateLooking(this.LookTarget.transform.position);
	}

	public void UpdateLooking(Vector3 target)
	{
		if (this.LookState != LookState.FixedInPlace)
		{
			this.ForwardDir = this.CentralFacingTrans.transform.forward;
			if (this.LookState == LookState.LookingAtTarget)
			{
				Vector3 targetDir = Calculations.GetDirBetween2Vectors(this.transform.position, target);
				// For example, with AngleLimit 90, a target directly behind yields a direction 90
				// degrees off centre, not a full turn.
				this.ForwardDir = Vector3.RotateTowards(this.ForwardDir, targetDir, this.AngleLimit * Mathf.Deg2Rad, float.MaxValue);
			}
			this.RotGoal = Quaternion.LookRotation(this.ForwardDir);
		}
		// The Slerp runs in every state, so FixedInPlace still eases toward the last stored goal.
		this.transform.rotation = Quaternion.Slerp(this.transform.rotation, this.RotGoal, Time.deltaTime * this.LerpSpeed);
	}

#endregion
}
