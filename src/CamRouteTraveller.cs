/*
 * Drives a camera along a route spline, turning the base traveller's per-step position, rotation
 * and node progress into camera framing data. Each UpdateCam call blends the camera settings of
 * the current and next node, stores them in CamRouteData, and returns the position with a rotation
 * adjusted by the X and Z angle offsets. Public methods arm distance-based transitions (slowing
 * down, returning to action, switching to remote control, changing offset), and UpdateCam advances
 * them from the distance it is given. Coroutines ease the angle offsets, speeds and secret-area or
 * room data over time, and they pause whenever Stage.CanUpdate is false.
 */
using System.Collections;
using UnityEngine;

public class CamRouteTraveller : RouteTraveller
{
    private const float SlowDownDistanceAllowance = 0.025f;
    
    protected override bool IsCamera => true;

    /// <summary>
    /// Rebuilt on every UpdateCam call from the current and next node, so a value set from outside
    /// lasts only until the next update.
    /// </summary>
    public CamRouteData CamRouteData { get; set; }

    /// <summary>
    /// Start and end of the offset blend armed by ChangeOffset; each new call starts from the
    /// previous target, so successive changes chain without a jump.
    /// </summary>
    private Vector2 FromOffsetV2 { get; set; }
    private Vector2 TargetOffsetV2 { get; set; }
    
    /// <summary>
    /// Set by SlowDown: the distance where braking begins and the reciprocal of the braking length,
    /// so (distance - StopFromDistance) * StopDistanceMultiplier runs from 0 to 1 over that length.
    /// </summary>
    private float StopFromDistance { get; set; }
    private float StopDistanceMultiplier { get; set; }
    
    /// <summary>
    /// Written by UpdateCam while IsStopping, by the speed-up coroutine and by the instant stop and
    /// start methods; 1 is normal speed and 0 is halted.
    /// </summary>
    public float SpeedMultiplier { get; set; }
    public bool IsStopping { get; set; }
    /// <summary>
    /// Distance the camera is clamped to while stopping, equal to the braking start plus its
    /// length.
    /// </summary>
    public float DistanceLimit { get; set; }
    
    private bool IsChangingOffset { get; set; }
    /// <summary>
    /// Node Id whose span carries the offset blend; reaching any node with a higher Id ends it.
    /// </summary>
    private int ChangeOffsetFromNode { get; set; }

    //Change route angle
    private float RouteAngleOffsetX { get; set; }
    /// <summary>
    /// Degrees. UpdateCam yaws the returned rotation by the X value about up. It uses the Z value
    /// twice: to roll the node camera rotation about forward, and, negated, to pitch the returned
    /// rotation about right.
    /// </summary>
    private float RouteAngleOffsetZ { get; set; }

    // Change between Editor Control and Remote Control Distance

    public float RemoteControlRouteDistanceWeight { get; set; }
    /// <summary>
    /// Blend endpoints for RemoteControlRouteDistanceWeight; the start is whatever weight was
    /// current when ChangeToRemoteControl was called, so a change armed mid-blend continues from
    /// there.
    /// </summary>
    private float RemoteControlRouteDistanceWeightStart { get; set; }
    private float RemoteControlRouteDistanceWeightTarget { get; set; }
    public float RemoteControlCamRouteSpeed { get; set; }
    
    private bool IsChangingRemoteControl { get; set; }
    /// <summary>
    /// Same distance-driven scheme as stopping: a start distance, the reciprocal of the change
    /// length, and the distance at which the weight snaps to its target.
    /// </summary>
    private float RemoteControlChangeFromDistance { get; set; }
    private float RemoteControlChangeMultiplier { get; set; }
    private float RemoteControlChangeDistanceLimit { get; set; }

    /// <summary>
    /// Coroutines started by these names can be stopped by the same names; StopCoroutine with a
    /// string only finds coroutines that were started with a string.
    /// </summary>
    private const string ROUTINE_SPEED_UP = "RoutineSpeedUp";
    private const string ROUTINE_CHANGE_REMOTE_CONTROL_SPEED = "RoutineChangeRemoteControlSpeed";

    // Return to action
    private float _ReturnToActionWeight;
    public float ReturnToActionWeight
    { 
        get => _ReturnToActionWeight;
        set => _ReturnToActionWeight = value;
    }
    
    /// <summary>
    /// Set by ReturnToAction; the weight begins rising once the distance passes this value.
    /// </summary>
    public float ReturnToActionStartDistance { get; set; }
    private const float ReturnToActionIncreaseSpeedDistance = 2f;
    private float ReturnToNormalSpeedStartDistance { get; set; } // Starts normalizing cam speed to normal 
    private float ReturnToNormalSpeedEndDistance { get; set; } // Normal
    private float ReturnToNormalSpeedChangeDistance { get; set; } // Distance to normalize
    /// <summary>
    /// Reciprocal of ReturnToNormalSpeedChangeDistance, so the weight falls from 1 to 0 across that
    /// distance.
    /// </summary>
    private float ReturnToNormalSpeedDistanceMultiplier { get; set; }
    /// <summary>
    /// Set to 0.5 in Initiate, so the weight rises from 0 to 1 over two units past
    /// ReturnToActionStartDistance.
    /// </summary>
    private float ReturnToActionIncreaseSpeedDistanceMultiplier { get; set; }
    private bool IsReturningToAction { get; set; }

    public bool IsInRooms { get; set; }
    public bool IsChangingToSecretArea { get; set; }
    /// <summary>
    /// 0 outside the secret area and 1 inside; the enter and exit coroutines ease it between the
    /// two.
    /// </summary>
    public float SecretAreaWeight { get; set; }


    public override void Initiate(RouteSpline initialRoute)
    {
        base.Initiate(initialRoute);
        // Starts at full speed; the return-to-action rise rate is fixed here rather than passed
        // in.
        SpeedMultiplier = 1f;
        ReturnToActionIncreaseSpeedDistanceMultiplier = 0.5f;
    }

    protected override CamUpdateData UpdateCam(float distanceAlongRoute, float nodeProgress, RouteSplineNode nodeCurrent, RouteSplineNode nodeNext, Vector3 pos, Quaternion rot)
    {
            
        // Example: SlowDown(10, 4) gives StopFromDistance 10, multiplier 0.25 and limit 14. At
        // distance 12 endProgress is 0.5 and speed is 1 minus EaseInExpo of 0.5, reaching 0 at 14.
        // The distance is also clamped to 14, and that clamped value is what the returned data
        // carries.
        if (IsStopping)
        {
            float endProgress = Mathf.Clamp((distanceAlongRoute - StopFromDistance) * StopDistanceMultiplier, 0f, 1f);
            float curve = 1f - Calculations.GetEaseValue(endProgress, EaseType.EaseInExpo);
            SpeedMultiplier = curve;
            distanceAlongRoute = Mathf.Clamp(distanceAlongRoute, 0f, DistanceLimit);
        }

        // Example: ReturnToAction(20, 30, 5). Between 20 and 30 the weight climbs 0.5 per unit,
        // reaching 1 at 22 and holding there. Past 30 it falls as (5 - (distance - 30)) * 0.2, so
        // it is 0.6 at 32. At 35 or beyond it is forced to 0 and the phase ends.
        if (IsReturningToAction)
        {
            if (distanceAlongRoute > ReturnToNormalSpeedStartDistance)
            {
                float fromDistance = distanceAlongRoute - ReturnToNormalSpeedStartDistance;
                ReturnToActionWeight = Mathf.Clamp((ReturnToNormalSpeedChangeDistance - fromDistance) * ReturnToNormalSpeedDistanceMultiplier, 0f, 1f);

                if (distanceAlongRoute >= ReturnToNormalSpeedEndDistance)
                {
                    ReturnToActionWeight = 0f;
                    IsReturningToAction = false;
                }
            }
            else if (distanceAlongRoute > ReturnToActionStartDistance)
            {
                ReturnToActionWeight = Mathf.Clamp((distanceAlongRoute - ReturnToActionStartDistance) * ReturnToActionIncreaseSpeedDistanceMultiplier, 0f, 1f);
            }
        }

        // Example: switching on at start 50 over 10 units from weight 0 gives 0.5 at 55. Once the
        // distance reaches 60 the weight snaps to its target and the change stops being applied.
        if (IsChangingRemoteControl)
        {
            float progress = Mathf.Clamp((distanceAlongRoute - RemoteControlChangeFromDistance) * RemoteControlChangeMultiplier, 0f, 1f);
            float value = Mathf.Lerp(RemoteControlRouteDistanceWeightStart, RemoteControlRouteDistanceWeightTarget, progress);
            RemoteControlRouteDistanceWeight = value;
            if (distanceAlongRoute >= RemoteControlChangeDistanceLimit)
            {
                RemoteControlRouteDistanceWeight = RemoteControlRouteDistanceWeightTarget;
                IsChangingRemoteControl = false;
            }
        }
            
        // Blends only across the node whose Id equals ChangeOffsetFromNode, eased by progress
        // through it. On a later node the target is applied once and the flag cleared; on an
        // earlier node the offset written is zero. The 2D offset becomes a 3D one along the route
        // rotation's right and up axes, stored in the inherited PosOffsetV3.
        if (IsChangingOffset)
        {
            Vector2 offset = Vector2.zero;
            if (nodeCurrent.Id == ChangeOffsetFromNode)
            {
                offset = Vector2.Lerp(FromOffsetV2, TargetOffsetV2, Calculations.GetEaseValue(nodeProgress, EaseType.EaseInOutSine));
            }
            else if(nodeCurrent.Id > ChangeOffsetFromNode)
            {
                offset = TargetOffsetV2;
                IsChangingOffset = false;
            }
            PosOffsetV3 = rot * Vector3.right * offset.x + rot * Vector3.up * offset.y;
        }

        float angleOffsetX = RouteAngleOffsetX;
        float angleOffsetZ = RouteAngleOffsetZ;
            
        // Each camera setting is a linear blend between the current and next node by nodeProgress,
        // so values change continuously across the span and equal the next node's when progress
        // reaches 1.
        float camDepthZ = Mathf.Lerp(nodeCurrent.CamDepthZ, nodeNext.CamDepthZ, nodeProgress);
        float camFov = Mathf.Lerp(nodeCurrent.CamFov, nodeNext.CamFov, nodeProgress);
        Vector2 camPositionOffset = Vector2.Lerp(nodeCurrent.CamPositionOffset, nodeNext.CamPositionOffset, nodeProgress);
        Vector2 camViewOffset = Vector2.Lerp(nodeCurrent.CamViewOffset, nodeNext.CamViewOffset, nodeProgress);
        float camSpeed = Mathf.Lerp(nodeCurrent.CamSpeed, nodeNext.CamSpeed, nodeProgress);

        float nodeExtensionUpper = Mathf.Lerp(nodeCurrent.ScreenExtensionUpper, nodeNext.ScreenExtensionUpper, nodeProgress);
        float nodeExtensionLower = Mathf.Lerp(nodeCurrent.ScreenExtensionLower, nodeNext.ScreenExtensionLower, nodeProgress);
        float nodeExtensionForward = Mathf.Lerp(nodeCurrent.ScreenExtensionForward, nodeNext.ScreenExtensionForward, nodeProgress);
        float nodeExtensionBackward = Mathf.Lerp(nodeCurrent.ScreenExtensionBackward, nodeNext.ScreenExtensionBackward, nodeProgress);
        
        float nodeExtensionPercentUpper = Mathf.Lerp(nodeCurrent.ScreenExtensionPercentUpper, nodeNext.ScreenExtensionPercentUpper, nodeProgress);
        float nodeExtensionPercentLower = Mathf.Lerp(nodeCurrent.ScreenExtensionPercentLower, nodeNext.ScreenExtensionPercentLower, nodeProgress);
        float nodeExtensionPercentForward = Mathf.Lerp(nodeCurrent.ScreenExtensionPercentForward, nodeNext.ScreenExtensionPercentForward, nodeProgress);
        float nodeExtensionPercentBackward = Mathf.Lerp(nodeCurrent.ScreenExtensionPercentBackward, nodeNext.ScreenExtensionPercentBackward, nodeProgress);
            
        float movementAreaExtensionUpper = Mathf.Lerp(nodeCurrent.MovementAreaExtensionUpper, nodeNext.MovementAreaExtensionUpper, nodeProgress);
        float movementAreaExtensionLower = Mathf.Lerp(nodeCurrent.MovementAreaExtensionLower, nodeNext.MovementAreaExtensionLower, nodeProgress);
        float movementAreaExtensionForward = Mathf.Lerp(nodeCurrent.MovementAreaExtensionForward, nodeNext.MovementAreaExtensionForward, nodeProgress);
        float movementAreaExtensionBackward = Mathf.Lerp(nodeCurrent.MovementAreaExtensionBackward, nodeNext.MovementAreaExtensionBackward, nodeProgress);
            
        // The Z offset rolls the interpolated node camera rotation about its forward axis before
        // it is stored in CamRouteData.
        Quaternion camRotationOffset = Quaternion.AngleAxis(angleOffsetZ, Vector3.forward);
        Quaternion nodeCamRotation = Quaternion.Slerp(nodeCurrent.RotationCamera, nodeNext.RotationCamera, nodeProgress) * camRotationOffset;
        Quaternion nodeBaseRotation = Quaternion.Slerp(nodeCurrent.RotationBase, nodeNext.RotationBase, nodeProgress);
        
        CamRouteData = new CamRouteData(camPositionOffset, camViewOffset, camSpeed, nodeBaseRotation, nodeCamRotation, camDepthZ, camFov, nodeExtensionUpper, nodeExtensionLower, nodeExtensionForward, 
            nodeExtensionBackward, nodeExtensionPercentUpper, nodeExtensionPercentLower, nodeExtensionPercentForward, nodeExtensionPercentBackward, movementAreaExtensionUpper, 
            movementAreaExtensionLower, movementAreaExtensionForward, movementAreaExtensionBackward);
        
        // The returned route rotation is yawed by the X offset, then pitched by the negated Z
        // offset; the order matters because quaternion multiplication is not commutative.
        Quaternion angleOffsetXRotation = Quaternion.AngleAxis(angleOffsetX, Vector3.up);
        
        rot *= angleOffsetXRotation;
        rot *= Quaternion.AngleAxis(-angleOffsetZ, Vector3.right);

        CamUpdateData camUpdateData = new CamUpdateData(pos, rot, distanceAlongRoute);
        return camUpdateData;
    }

    public void ChangeRouteAngleOffsetX(float angleOffsetX, float duration, EaseType easeType = EaseType.EaseInOutSine)
    {
        // A near-zero duration applies the angle at once, which also keeps the coroutine from
        // dividing by zero in its step.
        if (!Mathf.Approximately(duration, 0f))
        {
            StartCoroutine(RoutineChangeRouteAngleOffsetX(angleOffsetX, duration, easeType));
            return;
        }

        RouteAngleOffsetX = angleOffsetX;
    }
    
    /// <summary>
    /// Advances a 0-to-1 timer by deltaTime / duration each fixed step, so duration 2 takes two
    /// seconds of unpaused time, easing from the angle held at the start. Paused steps still yield
    /// but do not advance.
    /// </summary>
    private IEnumerator RoutineChangeRouteAngleOffsetX(float targetAngleOffsetX, float duration, EaseType easeType)
    {
        YieldInstruction fixedUpdate = new WaitForFixedUpdate();
        float timer = 0f;

        float startAngle = RouteAngleOffsetX;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float t = Calculations.GetEaseValue(timer, easeType);
                RouteAngleOffsetX = Mathf.Lerp(startAngle, targetAngleOffsetX, t);
            }

            yield return fixedUpdate;
        }
    }

    /// <summary>
    /// Z counterpart of ChangeRouteAngleOffsetX, with the same instant path for a near-zero
    /// duration.
    /// </summary>
    public void ChangeRouteAngleOffsetZ(float angleOffsetZ, float duration, EaseType easeType = EaseType.EaseInOutSine)
    {
        if (!Mathf.Approximately(duration, 0f))
        {
            StartCoroutine(RoutineChangeRouteAngleOffsetZ(angleOffsetZ, duration, easeType));
            return;
        }

        RouteAngleOffsetZ = angleOffsetZ;
    }

    /// <summary>
    /// Same timing as the X routine, writing RouteAngleOffsetZ.
    /// </summary>
    private IEnumerator RoutineChangeRouteAngleOffsetZ(float targetAngleOffsetZ, float duration, EaseType easeType)
    {
        YieldInstruction fixedUpdate = new WaitForFixedUpdate();
        float timer = 0f;

        float startAngle = RouteAngleOffsetZ;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float t = Calculations.GetEaseValue(timer, easeType);
                RouteAngleOffsetZ = Mathf.Lerp(startAngle, targetAngleOffsetZ, t);
            }

            yield return fixedUpdate;
        }
    }

    /// <summary>
    /// A true com targets weight 1 and sets the remote speed; false targets 0 and leaves the speed
    /// unchanged. UpdateCam performs the blend as the distance moves from startDistance to
    /// startDistance + changeDistance.
    /// </summary>
    public void ChangeToRemoteControl(bool com, float speed, float startDistance, float changeDistance)
    {
        IsChangingRemoteControl = true;

        RemoteControlRouteDistanceWeightStart = RemoteControlRouteDistanceWeight;

        if(com)
        {
            RemoteControlRouteDistanceWeightTarget = 1f;
            RemoteControlCamRouteSpeed = speed;
        }
        else
        {
            RemoteControlRouteDistanceWeightTarget = 0f;
        }

        RemoteControlChangeFromDistance = startDistance;
        RemoteControlChangeMultiplier = 1f / changeDistance;
        RemoteControlChangeDistanceLimit = startDistance + changeDistance;
    }

    public void ChangeRemoteControlSpeed(float speed, float changeDuration)
    {
        // Stops any running speed change by name before starting the new one, so only the latest
        // target applies. Speed and duration are packed into one float array because the string
        // form of StartCoroutine passes a single argument.
        StopCoroutine(ROUTINE_CHANGE_REMOTE_CONTROL_SPEED);
        StartCoroutine(ROUTINE_CHANGE_REMOTE_CONTROL_SPEED, new float[2] { speed, changeDuration });
    }

    /// <summary>
    /// Index 0 is the target speed and index 1 the duration. The blend is linear and steps once per
    /// rendered frame from the speed held at the start; duration 0.5 reaches the target after half
    /// a second of unpaused time.
    /// </summary>
    private IEnumerator RoutineChangeRemoteControlSpeed(float[] valueArray)
    {
        float timer = 0f;
        float speedStart = RemoteControlCamRouteSpeed;
        while (timer < 1f)
        {
            if(Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / valueArray[1]);
                RemoteControlCamRouteSpeed = Mathf.Lerp(speedStart, valueArray[0], timer);
            }
            yield return null;
        }
    }

    public void SlowDown(float slowDownStartDistance, float slowDownDistance)
    {
        // Only arms the braking; SpeedMultiplier is untouched until UpdateCam sees the camera pass
        // slowDownStartDistance.
        IsStopping = true;
        StopFromDistance = slowDownStartDistance;
        StopDistanceMultiplier = 1f / slowDownDistance;
        DistanceLimit = slowDownStartDistance + slowDownDistance;
    }

    public void ChangeOffset(int node, Vector2 offset)
    {
        FromOffsetV2 = TargetOffsetV2;
        IsChangingOffset = true;
        ChangeOffsetFromNode = node;
        TargetOffsetV2 = offset;
    }

    public void SpeedUp(float speedUpDuration = 1.5f)
    {
        // Clearing IsStopping first keeps UpdateCam from overwriting the multiplier while the
        // coroutine raises it; it is started by name so StopInstantly can cancel it.
        IsStopping = false;
        StartCoroutine(ROUTINE_SPEED_UP, speedUpDuration);
    }

    public void StopInstantly()
    {
        // Cancels a running speed-up so it cannot raise the multiplier back from 0.
        StopCoroutine(ROUTINE_SPEED_UP);
        IsStopping = false;
        SpeedMultiplier = 0f;
    }

    public void SpeedUpInstant()
    {
        IsStopping = false;
        SpeedMultiplier = 1f;
    }

    /// <summary>
    /// Rises linearly at 1/duration per second from the current multiplier, so from 0 the default
    /// 1.5 takes 1.5 seconds; the final line sets exactly 1.
    /// </summary>
    private IEnumerator RoutineSpeedUp(float duration)
    {
        YieldInstruction fixedUpdate = new WaitForFixedUpdate();

        while (SpeedMultiplier < 1f)
        {
            if (Stage.CanUpdate)
            {
                SpeedMultiplier = Mathf.MoveTowards(SpeedMultiplier, 1f, Time.deltaTime / duration);
            }
            yield return fixedUpdate;
        }
        
        SpeedMultiplier = 1f;
    }

    // Called to make weights start 
    public void ReturnToAction(float landingPadDistance, float startReturningDistance, float returnToNormalDistance)
    {
        // If startReturningDistance is not beyond landingPadDistance, the rising branch in
        // UpdateCam never runs and only the fall applies.
        IsReturningToAction = true;
        ReturnToActionWeight = 0f;
        ReturnToActionStartDistance = landingPadDistance;
        ReturnToNormalSpeedStartDistance = startReturningDistance;
        ReturnToNormalSpeedChangeDistance = returnToNormalDistance;
        ReturnToNormalSpeedEndDistance = startReturningDistance + ReturnToNormalSpeedChangeDistance;
        ReturnToNormalSpeedDistanceMultiplier = 1f / ReturnToNormalSpeedChangeDistance;
    }

    public void ChangeToSecretArea(RunnerStage runnerStage, float duration, float distanceAlongRoute, bool exiting, bool speedUpOnExit)
    {
        // A positive duration eases the weight and moves runnerStage.DistanceAlongRoute over time,
        // while zero or negative snaps both at once. IsChangingToSecretArea is raised only on the
        // timed path, and the coroutine clears it at its end.
        if (duration > 0f)
        {
            IsChangingToSecretArea = true;
            if (!exiting)
            {
                StartCoroutine(RoutineEnterSecretArea(duration, runnerStage, distanceAlongRoute));
            }
            else
            {
                StartCoroutine(RoutineExitSecretArea(duration, runnerStage, distanceAlongRoute, speedUpOnExit));
            }
        }
        else
        {
            if (!exiting)
            {
                SecretAreaWeight = 1f;
            
                runnerStage.DistanceAlongRoute = distanceAlongRoute;
            }
            else
            {
                SecretAreaWeight = 0f;
            
                runnerStage.DistanceAlongRoute = distanceAlongRoute;
                if (speedUpOnExit)
                {
                    SpeedUp(0.5f);
                }
            }
        }
    }

    /// <summary>
    /// Moves the stage distance from its value at the start toward the target by the eased weight,
    /// so both arrive together; steps once per rendered frame.
    /// </summary>
    private IEnumerator RoutineEnterSecretArea(float duration, RunnerStage runnerStage, float distanceAlongRoute)
    {
        float distanceStart = runnerStage.DistanceAlongRoute;
        float timer = 0f;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                SecretAreaWeight = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                runnerStage.DistanceAlongRoute = Mathf.Lerp(distanceStart, distanceAlongRoute, SecretAreaWeight);
            }
            yield return null;
        }

        IsChangingToSecretArea = false;
    }

    /// <summary>
    /// Mirrors the entry routine: the weight eases from 1 down to 0 while the distance travels
    /// toward the target by 1 minus that weight. The optional speed-up starts only after the
    /// transition completes.
    /// </summary>
    private IEnumerator RoutineExitSecretArea(float duration, RunnerStage runnerStage, float distanceAlongRoute, bool speedUpOnExit)
    {
        float distanceStart = runnerStage.DistanceAlongRoute;
        float timer = 0f;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                SecretAreaWeight = Calculations.GetEaseValue(1f - timer, EaseType.EaseInOutSine);

                runnerStage.DistanceAlongRoute = Mathf.Lerp(distanceStart, distanceAlongRoute, 1f - SecretAreaWeight);
            }
            
            yield return null;
        }

        if (speedUpOnExit)
        {
            SpeedUp(0.5f);
        }

        IsChangingToSecretArea = false;
    }

    public void EnterRoomArea(CamExtensionData camExtensionData, RunnerStage runnerStage, float duration, float distanceAlongRoute, bool exiting, 
        bool exitRoomSeries, bool speedUpOnExit)
    {
        // The first call enters the room series and switches to the secret area. Later calls move
        // to the new room unless both exiting and exitRoomSeries are true, which leaves the series
        // and the secret area. Entry never speeds up; exit passes speedUpOnExit through.
        if (!IsInRooms)
        {
            IsInRooms = true;
            runnerStage.CamStage.ExtensionDataSecret = camExtensionData;
            ChangeToSecretArea(runnerStage, duration, distanceAlongRoute, false, false);
        }
        else
        {
            if (!exiting || (exiting && !exitRoomSeries))
            {
                StartCoroutine(RoutineTransitionToNewRoom(camExtensionData, runnerStage, duration, exiting));
            }
            else
            {
                IsInRooms = false;
                ChangeToSecretArea(runnerStage, duration, distanceAlongRoute, true, speedUpOnExit);
            }
        }
    }

    private IEnumerator RoutineTransitionToNewRoom(CamExtensionData newCamExtension, RunnerStage runnerStage, float duration, bool exiting)
    {
        float timer = 0f;

        // The start values are read once before the loop, so each step blends from the room being
        // left even though ExtensionDataSecret is replaced every step. The view offset and the
        // four movement-area values are written as zero, not blended.
        CamExtensionData prevExt = runnerStage.CamStage.ExtensionDataSecret;
        CamExtensionData previousCamExtensionCopy = new CamExtensionData(prevExt.ViewOffset, prevExt.ExtensionUpper, prevExt.ExtensionLower,
            prevExt.ExtensionForward, prevExt.ExtensionBackward, prevExt.ExtensionPercentUpper, prevExt.ExtensionPercentLower, prevExt.ExtensionPercentForward, prevExt.ExtensionPercentBackward, 
            prevExt.MovementAreaExtensionUpper, prevExt.MovementAreaExtensionLower, prevExt.MovementAreaExtensionForward, prevExt.MovementAreaExtensionBackward);

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float lerp = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                float nextPercentUpper = newCamExtension.ExtensionPercentUpper;
                float nextPercentLower = newCamExtension.ExtensionPercentLower;
                float nextPercentForward = newCamExtension.ExtensionPercentForward;
                float nextPercentBackward = newCamExtension.ExtensionPercentBackward;
                float nextExtUpper = newCamExtension.ExtensionUpper;
                float nextExtLower = newCamExtension.ExtensionLower;
                float nextExtForward = newCamExtension.ExtensionForward;
                float nextExtBackward = newCamExtension.ExtensionBackward;


                runnerStage.CamStage.ExtensionDataSecret = new CamExtensionData(
                    Vector2.zero,
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionUpper, nextExtUpper, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionLower, nextExtLower, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionForward, nextExtForward, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionBackward, nextExtBackward, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionPercentUpper, nextPercentUpper, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionPercentLower, nextPercentLower, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionPercentForward, nextPercentForward, lerp),
                    Mathf.Lerp(previousCamExtensionCopy.ExtensionPercentBackward, nextPercentBackward, lerp),
                    0f, 0f, 0f, 0f);
            }

            yield return null;
        }
    }
}
