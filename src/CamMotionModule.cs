/*
 * Holds one camera motion channel: current values and targets for position, rotation, depth along
 * the view axis and field of view. Each value is eased toward its target with SmoothDamp when the
 * owner calls UpdatePosition, UpdateDistance and UpdateFov. Depth and FOV also carry multipliers,
 * which a coroutine can tween using unscaled time. The Rotation setter recomputes the cached axis
 * vectors and the final rotation, including an optional offset. Initiate copies FovTarget,
 * DepthZTarget and RotationTarget into the current values, so those targets need to be set before
 * it runs.
 */
using System.Collections;
using UnityEngine;

public struct CamDistanceData
{
    public float DistanceTarget;
    public float FovTarget;
    public float YOffsetTarget;
    public float ChangeDuration;

    public CamDistanceData(float distanceTarget, float fovTarget, float yOffsetTarget, float changeDuration)
    {
        DistanceTarget = distanceTarget;
        FovTarget = fovTarget;
        YOffsetTarget = yOffsetTarget;
        ChangeDuration = changeDuration;
    }
}

public class CamMotionModule : MonoBehaviour
{
	string Name { get; set; }

	public Vector3 Position { get; set; }

	Vector3 _PositionTarget;
	public Vector3 PositionTarget
	{
		get { return _PositionTarget; }
		set
        {
            _PositionTarget = value;
        }
	}

	/// <summary>
	/// Carries SmoothDamp's velocity from frame to frame; the Force methods leave it unchanged.
	/// </summary>
	Vector3 PositionVelocity;

	Quaternion _Rotation;
	public Quaternion Rotation
	{
		get { return _Rotation; }
		set {
			_Rotation = value;
            // The route axes are cached on every rotation change, so readers get the camera's
            // right, up and forward vectors without recomputing them.
            RouteRight = value * Vector3.right;
			RouteUp = value * Vector3.up;
			RouteForward = value * Vector3.forward;
			if (UseRotationOffset) {
				// The offset is multiplied on the right, so it is applied in the local frame of
				// the base rotation.
				RotationFinal = value * RotationOffset;
			} else {
				RotationFinal = value;
			}
		}
    }

    public Quaternion RotationFinal { get; set; }

    public Vector3 RouteRight { get; set; }

    public Vector3 RouteUp { get; set; }

	public Vector3 RouteForward { get; set; }

	public Quaternion RotationTarget { get; set; }

	public bool UseRotationOffset { get; set; }

	public Quaternion RotationOffset { get; set; }

	/// <summary>
	/// ForceRotation resets this to the all-zero quaternion so that a snap carries no leftover
	/// rotational velocity.
	/// </summary>
	Quaternion RotationVelocity;

	public float DepthZ { get; set; }
	float DepthZMultiplier { get; set; }
	float DepthZMultiplierTarget { get; set; }
	public float DepthZTarget { get; set; }
	float DepthZVelocity;
	float DepthZMultiplierVelocity;
    const string ROUTINE_CHANGE_Z_AND_FOV_MULTIPLIER = "RoutineChangeZAndFOVMultiplier";

    float FovMultiplier { get; set; }
	float FovMultiplierTarget { get; set; }
	public float Fov { get; set; }
	public float FovTarget { get; set; }
	float FovVelocity;
	float FovMultiplierVelocity;

    /// <summary>
    /// Parameters for one multiplier tween: end values for both multipliers, its length in seconds
    /// and its easing curve.
    /// </summary>
    struct ZAndFOVMultiplierData
    {
        public float ZMultiplier;
        public float FOVMultiplier;
        public float Duration;
        public EaseType EaseType;

        public ZAndFOVMultiplierData(float zMultiplier, float fovMultiplier, float duration, EaseType easeType)
        {
            ZMultiplier = zMultiplier;
            FOVMultiplier = fovMultiplier;
            Duration = duration;
            EaseType = easeType;
        }
    }

    CamStage Parent { get; set; }

	public float PositionAndRotationChangeDuration { get; set; }
	public float DepthAndFoVChangeTime { get; set; }
	public float MultiplierChangeTime { get; set; }

	public void Initiate(CamStage camStage, string name)
	{
		Parent = camStage;
		Name = name;

		// Multipliers start at 1, so depth and FOV equal their base values. The current values are
		// copied from the targets and the rotation snaps, so the first update has nothing to ease.
		DepthZMultiplier = 1;
		DepthZMultiplierTarget = 1;

		FovMultiplier = 1;
		FovMultiplierTarget = 1;

		Fov = FovTarget;

		DepthZ = DepthZTarget;

		RotationOffset = Quaternion.identity;

		ForceRotationToTarget();
	}

	public void ForceRotationToTarget()
	{
		ForceRotation(RotationTarget);
	}

	public void ForceRotation(Quaternion rot)
	{
		Rotation = rot;
		RotationVelocity = new Quaternion ();
	}

	public void ForceRotationAndTarget(Quaternion rot)
	{
		RotationTarget = rot;
		ForceRotation(rot);
	}

    void ChangeZAndFOVMultiplier(ZAndFOVMultiplierData data)
    {
        // The tween is stopped by name before restarting, so at most one multiplier tween runs.
        // The new tween starts from the values the old one left.
        StopCoroutine(ROUTINE_CHANGE_Z_AND_FOV_MULTIPLIER);
        StartCoroutine(ROUTINE_CHANGE_Z_AND_FOV_MULTIPLIER, data);
    }

    IEnumerator RoutineChangeZAndFOVMultiplier(ZAndFOVMultiplierData data)
    {
        float timer = 0;
        float zMultStart = DepthZMultiplier;
        float fovMultStart = FovMultiplier;
        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                // Unscaled time keeps the tween at real-time speed whatever Time.timeScale is, but
                // the tween still pauses while Stage.CanUpdate is false.
                timer = Mathf.MoveTowards(timer, 1, Time.unscaledDeltaTime / data.Duration);
                float timeValue = Calculations.GetEaseValue(timer, data.EaseType);

                DepthZMultiplier = Mathf.Lerp(zMultStart, data.ZMultiplier, timeValue);
                FovMultiplier = Mathf.Lerp(fovMultStart, data.FOVMultiplier, timeValue);
            }
            yield return null;
        }
    }

    public Vector3 GetPositionFromFocusPoint(Vector3 focusPoint)
	{
		// Backs away from the focus point along the final view direction. For example, with
		// forward (0, 0, 1), DepthZ 10 and multiplier 1.5, a focus at the origin gives (0, 0,
		// -15).
		return (focusPoint - (RotationFinal * Vector3.forward) * (DepthZ * DepthZMultiplier));
	}

	public Vector3 GetPositionFromFocusPointUsingRotationTarget(Vector3 focusPoint)
	{
		// Gives the position the camera will settle at, using the target rotation and target
		// depth, while still using the current depth multiplier.
		return (focusPoint - (RotationTarget * Vector3.forward) * (DepthZTarget * DepthZMultiplier));
	}

	public void UpdatePosition()
	{
		// The change duration is SmoothDamp's smooth time, roughly how long the approach takes,
		// not an exact end time.
		Position = Vector3.SmoothDamp (Position, PositionTarget, ref PositionVelocity, PositionAndRotationChangeDuration);
	}

	public void ForceDepth(float depth)
	{
		// Like ForcePosition and ForceFOV, this sets the value and its target together so later
		// updates have nothing to ease toward.
		DepthZ = depth;
		DepthZTarget = depth;
	}

	public void ForcePosition(Vector3 pos)
	{
		Position = pos;
		PositionTarget = pos;
	}

	public void ForceFOV(float fov)
	{
		Fov = fov;
		FovTarget = fov;
	}

	public void SetAllChangeDurations(float newChangeDuration)
	{
		PositionAndRotationChangeDuration = newChangeDuration;
		DepthAndFoVChangeTime = newChangeDuration;
		MultiplierChangeTime = newChangeDuration;
	}

	public void UpdateDistance(float rotChangeDuration)
	{
		// The rotation smooth time is passed in by the caller instead of being read from
		// PositionAndRotationChangeDuration.
		DepthZ			 = Mathf.SmoothDamp(DepthZ, DepthZTarget, ref DepthZVelocity, DepthAndFoVChangeTime);
		DepthZMultiplier = Mathf.SmoothDamp(DepthZMultiplier, DepthZMultiplierTarget, ref DepthZMultiplierVelocity, MultiplierChangeTime);
		Rotation		 = QuaternionUtil.SmoothDamp(Rotation, RotationTarget, ref RotationVelocity, rotChangeDuration);
	}

	public float UpdateFov()
	{
		Fov				= Mathf.SmoothDamp (Fov, FovTarget, ref FovVelocity, DepthAndFoVChangeTime);
		FovMultiplier	= Mathf.SmoothDamp(FovMultiplier, FovMultiplierTarget, ref FovMultiplierVelocity, MultiplierChangeTime);
		// Returns the effective FOV while Fov itself stays unmultiplied. For example, Fov 60 with
		// a multiplier of 1.1 gives 66.
		return Fov * FovMultiplier;
	}
}

/// <summary>
/// One camera pose: a focus point, the depth to back away from it, a rotation, an FOV and a blend
/// time. The second constructor copies these from a CamTargetPoint.
/// </summary>
public struct CamTargetPointData
{
    public float FOV;
    public float Depth;
    public float ChangeDuration;

    public Vector3 FocusPoint;
    public Quaternion Rotation;

    public CamTargetPointData(Vector3 focusPoint, float depth, Quaternion rot, float fov, float changeDuration)
    {
        FocusPoint = focusPoint;
        Depth = depth;
        Rotation = rot;
        FOV = fov;
        ChangeDuration = changeDuration;
    }

    public CamTargetPointData(CamTargetPoint camTargetPoint)
    {
        FocusPoint = camTargetPoint.FocusPoint;
        Depth = camTargetPoint.Depth;
        Rotation = camTargetPoint.Rotation;
        FOV = camTargetPoint.FOV;
        ChangeDuration = camTargetPoint.ChangeDuration;
    }
}
