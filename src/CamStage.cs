/*
 * Drives the stage camera by blending two CamMotionModule instances: a main module that follows
 * the runner's route position with smoothed screen offsets and a small tilt toward the player, and
 * a cinematic module aimed at landing pads, repair bays, found weapons or CamTargetPoint data.
 * Initiate must run first; it stores the player, through which every route and camera value is
 * read, and adds both modules. Each fixed update computes the main pose and moves through RB to a
 * pose blended toward the cinematic one by CameraWeight, while the non-fixed update blends field
 * of view the same way. Coroutines ease CameraWeight between 0 and 1 and, while CameraMode is
 * Cinematic, step the cinematic module.
 */
using System.Collections;
using UnityEngine;

public class CamStage : CamBase {
    #region Variables, Properties
    /// <summary>
    /// Set true by Initiate; both update methods do nothing until then.
    /// </summary>
    private bool IsActive { get; set; }

    private Player Player { get; set; }
    /// <summary>
    /// Read through Player, so it is only usable after Initiate assigns Player.
    /// </summary>
    private RunnerStage RunnerStage { get { return Player.RunnerStage; } }

    /// <summary>
    /// Requested offset in route right/up units; written from outside, then clamped in place each
    /// fixed update to the current extension limits and followed by ScreenOffsetFollow.
    /// </summary>
    [HideInInspector] public Vector2 ScreenOffsetTarget;
    private Vector2 ScreenOffsetFollow { get; set; }

    /// <summary>
    /// Kept as a field rather than a property because SmoothDamp takes it by ref, and C# cannot
    /// pass a property by ref; it carries the damping velocity between calls.
    /// </summary>
    private Vector2 ScreenOffsetVelocity;

    /// <summary>
    /// Second offset layer that is smoothed but, unlike ScreenOffsetTarget, never clamped; the two
    /// followed values are summed into ScreenOffsetV2.
    /// </summary>
    [HideInInspector] public Vector2 ScreenPercentOffsetTarget;
    private Vector2 ScreenPercentOffsetFollow { get; set; }

    private Vector2 ScreenPercentOffsetVelocity;


    /// <summary>
    /// ScreenOffsetV2 is the summed 2D offset; ScreenOffsetV3 is the same offset laid along the
    /// main route's right and up directions, added to the camera position and to the default focus
    /// point.
    /// </summary>
    public Vector2 ScreenOffsetV2 { get; set; }
    public Vector3 ScreenOffsetV3 { get; set; }


    public Quaternion BaseOrientation { get; set; }

    public RouteData MainRouteData {
        get { return RunnerStage.MainRouteTraveller.RouteData; }
    }
    public CamRouteData CamRouteData {
        get { return RunnerStage.CamRouteData; }
    }
    public CamExtensionData ExtensionData { get; set; }
    public CamExtensionData ExtensionDataMain { get; set; }
    public CamExtensionData ExtensionDataSecret { get; set; }

    /// <summary>
    /// Fixed offset from the route data laid on the route's axes; for PositionOffset (1, 2) it is
    /// one unit along RightDir plus two along UpDir.
    /// </summary>
    private Vector3 PositionOffset {
        get {
            return (MainRouteData.RightDir * CamRouteData.PositionOffset.x) + (MainRouteData.UpDir * CamRouteData.PositionOffset.y);
        }
    }

    public Vector3 FocusPoint { get; set; }

    public CamMotionModule MM { get; set; }
    public CamMotionModule CinematicModule { get; set; }

    /// <summary>
    /// Baseline screen half-extents added to the halved extension sums in UpdateCamFixed; the
    /// player's distance from screen centre is divided by the result to get a tilt factor, and the
    /// angle constants give degrees per unit of that factor.
    /// </summary>
    private const float GentleRotationScreenWidth = 9;
    private const float GentleRotationScreenHeight = 5;
    private const float GentleRotationScreenChangeDuration = 0.5f;
    private const float GentleRotationAngleY = 2;
    private const float GentleRotationAngleX = 1.5f;
    /// <summary>
    /// SmoothDamp velocity for the tilt, a field so it can be passed by ref.
    /// </summary>
    private Vector2 GentleRotationVelRef;
    private Vector2 GentleRotationCurrent { get; set; }

    /// <summary>
    /// 0 shows only the main module, 1 only the cinematic module; values between lerp position and
    /// field of view and slerp rotation.
    /// </summary>
    private float _CameraWeight;
    public float CameraWeight {
        get { return _CameraWeight; }
        set { _CameraWeight = value; }
    }

    // for cinematic cam
    private float CameraWeightTime { get; set; }

    /// <summary>
    /// FollowingPlayer enables the player tilt; Cinematic keeps RoutineUpdateLandingPadFocus
    /// running, and leaving Cinematic ends that loop on its next pass.
    /// </summary>
    private CameraMode _CameraMode;
    public CameraMode CameraMode {
        get { return _CameraMode; }
        set { _CameraMode = value; }
    }

    /// <summary>
    /// Last state applied by SetLandingPadFocusState, compared there to skip repeats.
    /// </summary>
    private LandingPadFocusState LandingPadFocusState { get; set; }
    private LandingPad LandingPad { get; set; }

    /// <summary>
    /// Bundles the shift arguments because StartCoroutine with a method name passes at most one
    /// argument.
    /// </summary>
    private struct ShiftCameraData {
        public bool ToCinematicCam;
        public float Duration;
        public Function WeightShiftedFunction;

        public ShiftCameraData(bool toCinematicCam, float duration = 0, Function weightShiftedFunction = null) {
            ToCinematicCam = toCinematicCam;
            Duration = duration;
            WeightShiftedFunction = weightShiftedFunction;
        }
    }

    /// <summary>
    /// Must match the coroutine method's name: StartCoroutine and StopCoroutine with a string look
    /// the method up by name, and StopCoroutine by string only stops routines started that way.
    /// </summary>
    private const string ROUTINE_SHIFT_TO_CINEMATIC_CAM = "RoutineShiftCameraWeight";

    public bool HasBeenInitiated { get; set; }
    private bool HasManualFocusPoint { get; set; }

    /// <summary>
    /// Movement area limits eased toward ExtensionData each fixed update; x comes from
    /// backward/forward and y from lower/upper.
    /// </summary>
    public Vector2 MovementExtensionLower { get; set; }
    public Vector2 MovementExtensionUpper { get; set; }

    #endregion



    #region Init

    /// <summary>
    /// Player must be assigned before the module setup, since CamRouteData and RunnerStage are read
    /// through it. The transform and CamDistance are then set from the main module's pose so the
    /// first frame starts where that module sits.
    /// </summary>
    public void Initiate(Player player) {
        Initiate();
        HasBeenInitiated = true;
        Player = player;
        IsActive = true;

        SetupMainModule();
        SetupLandingPadModule();

        transform.rotation = MM.Rotation;
        transform.position = MM.Position;

        CamDistance.SetFromMainCameraRotation(MM.Rotation);
        CamDistance.SetFromMainCameraPosition(MM.Position);

        FoV = MM.Fov;

        // Set here as well as in UpdateCamFixed so ExtensionData has a value before the first
        // fixed update.
        ExtensionDataMain = CamRouteData.CamExtensionData;
        ExtensionData = ExtensionDataMain;
    }


    /// <summary>
    /// Builds the route-following module with its change durations and places it at the route
    /// position plus PositionOffset, without the screen offset, which has not been computed yet.
    /// </summary>
    private void SetupMainModule() {
        MM = gameObject.AddComponent<CamMotionModule>();

        MM.DepthAndFoVChangeTime = 0.25f;
        MM.MultiplierChangeTime = 0.25f;
        MM.PositionAndRotationChangeDuration = 0.5f;
        MM.UseRotationOffset = true;

        MM.ForceDepth(CamRouteData.DepthZ);
        MM.Position = MM.GetPositionFromFocusPoint(RunnerStage.RoutePosition) + PositionOffset;
        MM.RotationTarget = RotationFromRoute;
        MM.FovTarget = CamRouteData.Fov;

        MM.Initiate(this, "Main");
    }

    /// <summary>
    /// Added with default settings; each cinematic request sets its depth, field of view and pose.
    /// </summary>
    private void SetupLandingPadModule() {
        CinematicModule = gameObject.AddComponent<CamMotionModule>();

        CinematicModule.Initiate(this, "Cinematic");
    }

    #endregion


    #region UpdateCam

    /// <summary>
    /// Updates the main module's field of view each call; the cinematic module's is updated by
    /// RoutineUpdateLandingPadFocus. The Approximately check skips the lerp when only the main
    /// camera is shown.
    /// </summary>
    public override void UpdateCamNonFixed() {
        if (IsActive) {
            MM.UpdateFov();
            if (Mathf.Approximately(CameraWeight, 0)) {
                FoV = MM.Fov;
            }
            else {
                FoV = Mathf.Lerp(MM.Fov, CinematicModule.Fov, CameraWeight);
            }

            // A manual focus point holds until RemoveManualFocusPoint; otherwise the focus tracks
            // the route position plus the current screen offset.
            if (!HasManualFocusPoint) {
                FocusPoint = RunnerStage.RoutePosition + ScreenOffsetV3;
            }
        }
    }

    public void AddManualFocusPoint(Vector3 focusPoint) {
        HasManualFocusPoint = true;
        FocusPoint = focusPoint;
    }

    public void RemoveManualFocusPoint() {
        HasManualFocusPoint = false;
    }


    /// <summary>
    /// Order matters: extension data is resolved first because the tilt divisors, the offset clamp
    /// and the movement limits all read it, and the main pose is finished before it is blended with
    /// the cinematic module.
    /// </summary>
    public override void UpdateCamFixed() {
        if (IsActive) {
            ExtensionDataMain = CamRouteData.CamExtensionData;

            ExtensionData = ExtensionDataMain;

            float secretAreaWeight = RunnerStage.MainRouteTraveller.SecretAreaWeight;
            // Blends every extension field by the secret area weight; at 0.25 each value is three
            // quarters main and one quarter secret. At 0 the main data is used as is.
            if (secretAreaWeight > 0) {
                ExtensionData = new CamExtensionData(
                    Vector2.Lerp(ExtensionDataMain.ViewOffset, ExtensionDataSecret.ViewOffset, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionUpper, ExtensionDataSecret.ExtensionUpper, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionLower, ExtensionDataSecret.ExtensionLower, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionForward, ExtensionDataSecret.ExtensionForward, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionBackward, ExtensionDataSecret.ExtensionBackward, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionPercentUpper, ExtensionDataSecret.ExtensionPercentUpper, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionPercentLower, ExtensionDataSecret.ExtensionPercentLower, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionPercentForward, ExtensionDataSecret.ExtensionPercentForward, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.ExtensionPercentBackward, ExtensionDataSecret.ExtensionPercentBackward, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.MovementAreaExtensionUpper, ExtensionDataSecret.MovementAreaExtensionUpper, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.MovementAreaExtensionLower, ExtensionDataSecret.MovementAreaExtensionLower, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.MovementAreaExtensionForward, ExtensionDataSecret.MovementAreaExtensionForward, secretAreaWeight),
                    Mathf.Lerp(ExtensionDataMain.MovementAreaExtensionBackward, ExtensionDataSecret.MovementAreaExtensionBackward, secretAreaWeight));
            }

            // With all extensions zero the width is 9, so a player 4.5 units right of centre gives
            // 0.5, which after damping becomes a turn of -0.75 degrees about the up axis (x is
            // negated and scaled by 1.5).
            float gentleRotationScreenWidthRead = (((ExtensionData.ExtensionForward + ExtensionData.ExtensionBackward +
                ExtensionData.ExtensionPercentForward + ExtensionData.ExtensionPercentBackward) * 0.5f) + GentleRotationScreenWidth);

            float gentleRotationXInverse = 1 / gentleRotationScreenWidthRead;

            // Same for height: with zero extensions, 2.5 units above centre gives 0.5, a 1 degree
            // turn about the right axis.
            float gentleRotationScreenHeightRead = (((ExtensionData.ExtensionUpper + ExtensionData.ExtensionLower +
                ExtensionData.ExtensionPercentUpper + ExtensionData.ExtensionPercentLower) * 0.5f) + GentleRotationScreenHeight);

            float gentleRotationYInverse = 1 / gentleRotationScreenHeightRead;

            float gentleRotationX = Player.DistanceFromScreenCentreX * gentleRotationXInverse;
            float gentleRotationY = Player.DistanceFromScreenCentreY * gentleRotationYInverse;

            // Outside FollowingPlayer the tilt target is zero, so the tilt damps back to none over
            // about half a second rather than snapping.
            if (CameraMode != CameraMode.FollowingPlayer) {
                gentleRotationX = 0;
                gentleRotationY = 0;
            }

            GentleRotationCurrent = Vector2.SmoothDamp(GentleRotationCurrent, new Vector2(-gentleRotationX, gentleRotationY),
                ref GentleRotationVelRef, GentleRotationScreenChangeDuration);

            MM.RotationTarget = RotationFromRoute;

            // Written back to the public field, so later reads see the clamped value; with
            // ExtensionBackward 2 and ExtensionForward 3, an x of 5 becomes 3 and -4 becomes -2.
            ScreenOffsetTarget = new Vector2(Mathf.Clamp(ScreenOffsetTarget.x, -ExtensionData.ExtensionBackward, ExtensionData.ExtensionForward),
                Mathf.Clamp(ScreenOffsetTarget.y, -ExtensionData.ExtensionLower, ExtensionData.ExtensionUpper));

            float screenOffsetChangeDurationX = 0.2f;
            float screenOffsetChangeDurationY = 0.2f;

            ScreenOffsetFollow = Vector2.SmoothDamp(ScreenOffsetFollow, ScreenOffsetTarget,
                ref ScreenOffsetVelocity, screenOffsetChangeDurationX);
            ScreenPercentOffsetFollow = Vector2.SmoothDamp(ScreenPercentOffsetFollow, ScreenPercentOffsetTarget,
                ref ScreenPercentOffsetVelocity, screenOffsetChangeDurationY);

            ScreenOffsetV2 = ScreenPercentOffsetFollow + ScreenOffsetFollow;
            ScreenOffsetV3 = (ScreenOffsetV2.x * MainRouteData.RightDir) + (ScreenOffsetV2.y * MainRouteData.UpDir);

            MM.DepthZTarget = CamRouteData.DepthZ;
            MM.FovTarget = CamRouteData.Fov;
            MM.RotationOffset = Quaternion.AngleAxis(GentleRotationCurrent.y * GentleRotationAngleY, Vector3.right) *
                                Quaternion.AngleAxis(GentleRotationCurrent.x * GentleRotationAngleX, Vector3.up);
            // Faster camera speed shortens the distance smoothing: CamSpeed 2 or less gives 0.5 s,
            // 7 gives 0.3 s, and 9.5 or more gives the 0.2 s floor.
            float changeDuration = Mathf.Clamp(0.5f - (RunnerStage.CamSpeed - 2) * 0.04f, 0.2f, 0.5f);
            MM.UpdateDistance(changeDuration);
            // Same placement as in SetupMainModule, now with the smoothed screen offset added.
            MM.Position = MM.GetPositionFromFocusPoint(RunnerStage.RoutePosition) + ScreenOffsetV3 + PositionOffset;

            // Shake is laid along the main module's final right and up axes and added after
            // blending, so it applies at any weight; rotation is not shaken.
            Vector3 camShakeOffset = ((MM.RotationFinal * Vector3.right) * Shaker.ShakeOffset.x) + ((MM.RotationFinal * Vector3.up) * Shaker.ShakeOffset.y);

            if (Mathf.Approximately(CameraWeight, 0)) {
                MovePosition(MM.Position + camShakeOffset);
                MoveRotation(MM.RotationFinal);
            }
            else {
                Vector3 weightedPosition = Vector3.Lerp(MM.Position, CinematicModule.Position, CameraWeight);
                Quaternion weightedRotation = Quaternion.Slerp(MM.RotationFinal, CinematicModule.Rotation, CameraWeight);

                MovePosition(weightedPosition + camShakeOffset);
                MoveRotation(weightedRotation);
            }


            // Moves 2 × deltaTime of the remaining gap per call, e.g. 4% at a 0.02 s step, so the
            // limits approach their targets without snapping.
            float movementExtensionCoef = Time.deltaTime * 2;
            MovementExtensionLower = Vector2.Lerp(MovementExtensionLower,
                new Vector2(ExtensionData.MovementAreaExtensionBackward, ExtensionData.MovementAreaExtensionLower), movementExtensionCoef);
            MovementExtensionUpper = Vector2.Lerp(MovementExtensionUpper,
                new Vector2(ExtensionData.MovementAreaExtensionForward, ExtensionData.MovementAreaExtensionUpper), movementExtensionCoef);
        }
    }

    /// <summary>
    /// Moves through RB and records the same pose in CamDistance, so CamDistance tracks each
    /// commanded pose.
    /// </summary>
    private void MovePosition(Vector3 pos) {
        RB.MovePosition(pos);
        CamDistance.SetFromMainCameraPosition(pos);
    }

    private void MoveRotation(Quaternion rot) {
        RB.MoveRotation(rot);
        CamDistance.SetFromMainCameraRotation(rot);
    }
    #endregion


    #region Landing

    /// <summary>
    /// Points the cinematic module at the pad and starts its update loop. Unless instant, the
    /// weight eases in over 1.85 s while a coroutine moves the route to the pad after the same
    /// time, and the menu opens once the timed shift ends.
    /// </summary>
    public void FixateOnLandingPad(LandingPad landingPad, bool instant = false) {
        LandingPad = landingPad;

        CinematicModule.ForceDepth(11.5f);
        CinematicModule.ForceFOV(40f);
        CinematicModule.SetAllChangeDurations(0.25f);
        SetLandingPadFocusState(global::LandingPadFocusState.Centralised, true);

        StartCinematicCamUpdate();

        float waitDuration = 0;
        if (!instant) {
            waitDuration = 1.85f;
            StartCoroutine(RoutineChangeRouteFromLandingPad(landingPad, waitDuration));
        }
        ShiftWeightToCinematicCam(true, waitDuration, WeightFullyShiftedToLandingPad);
    }

    /// <summary>
    /// The timer only advances while Stage.CanUpdate, so a pause delays the route change by the
    /// paused time.
    /// </summary>
    IEnumerator RoutineChangeRouteFromLandingPad(LandingPad landingPad, float shiftDuration) {
        float timer = 0;
        while (timer < shiftDuration) {
            if (Stage.CanUpdate) {
                timer += Time.deltaTime;
            }
            yield return null;
        }
        RunnerStage.SetRouteToDistanceFromLandingPadOrNewWeapon(landingPad.LandingPadToken.GetDistanceAlongRoute,
            landingPad.LandingPadToken.RouteSpline);
    }

    /// <summary>
    /// The focus is raised 0.4 units and viewed from the route rotation pitched -17 degrees about
    /// its local x. Instant snaps the weight; otherwise it eases over 4 s with 0.25 s change
    /// durations.
    /// </summary>
    public void FixateOnRepairBayPoint(Vector3 fixationPoint, bool instant = false) {
        StartCinematicCamUpdate();

        CinematicModule.ForceDepth(2.5f);
        CinematicModule.ForceFOV(55f);

        fixationPoint += Vector3.up * 0.4f;

        Quaternion focusRotation = CamRouteData.ViewRotation * Quaternion.AngleAxis(-17, Vector3.right);
        CinematicModule.ForceRotationAndTarget(focusRotation);
        CinematicModule.ForcePosition(CinematicModule.GetPositionFromFocusPoint(fixationPoint));

        if (!instant) {
            CinematicModule.SetAllChangeDurations(0.25f);
            ShiftWeightToCinematicCam(true, duration: 4);
        }
        else {
            ShiftWeightToCinematicCam(true);
        }
    }

    /// <summary>
    /// Uses whatever pose the cinematic module already holds.
    /// </summary>
    public void FixateOnBattlePointInstantly() {
        StartCinematicCamUpdate();

        ShiftWeightToCinematicCam(true);
    }

    /// <summary>
    /// With useLandingPad and a stored pad, the route distance and spline are restored from the
    /// pad's token before the weight eases back.
    /// </summary>
    public void ReturnFromLandingPad(float duration, bool useLandingPad) {
        if (useLandingPad) {
            if (LandingPad != null) {
                RunnerStage.DistanceAlongRoute = LandingPad.LandingPadToken.GetDistanceAlongRoute;
                RunnerStage.MainRouteTraveller.RouteCurrent = LandingPad.LandingPadToken.RouteSpline;
            }
        }
        ShiftWeightToCinematicCam(false, duration);
    }

    /// <summary>
    /// Zeroes targets, followed values and SmoothDamp velocities together; a leftover velocity
    /// would carry the offset away from zero after the reset.
    /// </summary>
    public void ResetCameraOffsets() {
        ScreenOffsetFollow = Vector2.zero;
        ScreenOffsetTarget = Vector2.zero;
        ScreenOffsetVelocity = Vector2.zero;

        ScreenPercentOffsetFollow = Vector2.zero;
        ScreenPercentOffsetTarget = Vector2.zero;
        ScreenPercentOffsetVelocity = Vector2.zero;
    }

    /// <summary>
    /// A repeated state is skipped unless forced. Without a pad the focus is (0, 10000, 0) with no
    /// lift; with one it is 1.2 units along the pad's up, plus 2.1 along its right for
    /// WeaponInventory. Any other state leaves a zero position and identity rotation. The rotation
    /// snaps, while the position is only set as a target for the update loop to ease toward.
    /// </summary>
    public void SetLandingPadFocusState(LandingPadFocusState focusState, bool forced = false) {
        if (focusState != LandingPadFocusState || forced) {
            Vector3 landingPosition = new Vector3(0, 10000, 0);
            float landingDistance = 0;
            Vector3 landingUp = Vector3.up;
            Vector3 landingRight = Vector3.right;
            if (LandingPad != null) {
                landingPosition = LandingPad.transform.position;
                landingUp = LandingPad.transform.up;
                landingRight = LandingPad.transform.right;
                landingDistance = 1.2f;
            }

            Vector3 targetPosition = Vector3.zero;
            Quaternion targetRotation = Quaternion.identity;

            LandingPadFocusState = focusState;
            switch (focusState) {
                case LandingPadFocusState.Centralised:
                    targetPosition = landingPosition + (landingUp * landingDistance);
                    targetRotation = CamRouteData.ViewRotation;

                    break;
                case LandingPadFocusState.WeaponInventory:
                    targetPosition = landingPosition + (landingUp * landingDistance) + (landingRight * 2.1f);
                    targetRotation = CamRouteData.ViewRotation;

                    break;
            }

            CinematicModule.ForceRotationAndTarget(targetRotation);
            CinematicModule.PositionTarget = CinematicModule.GetPositionFromFocusPoint(targetPosition);
        }
    }

    /// <summary>
    /// The mode check keeps a second update loop from starting while one already runs.
    /// </summary>
    public void StartCinematicCamUpdate() {
        if (CameraMode != CameraMode.Cinematic) {
            CameraMode = CameraMode.Cinematic;

            StartCoroutine(RoutineUpdateLandingPadFocus());
        }
    }

    /// <summary>
    /// Snaps the module to its targets once, then eases it each fixed step until CameraMode leaves
    /// Cinematic; steps are skipped while Stage.CanUpdate is false.
    /// </summary>
    IEnumerator RoutineUpdateLandingPadFocus() {
        CinematicModule.ForceRotationToTarget();
        CinematicModule.Position = CinematicModule.PositionTarget;

        while (CameraMode == CameraMode.Cinematic) {
            if (Stage.CanUpdate) {
                CinematicModule.UpdateFov();

                CinematicModule.UpdateDistance(CinematicModule.PositionAndRotationChangeDuration);
                CinematicModule.UpdatePosition();
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Callback for the landing pad weight shift; the menu opens 0.2 s after the shift ends.
    /// </summary>
    void WeightFullyShiftedToLandingPad() {
        StartCoroutine(RoutineOpenLandingPadMenuDelay());
    }

    IEnumerator RoutineOpenLandingPadMenuDelay() {
        yield return new WaitForSeconds(0.2f);
        RunnerStage.CreateEquipmentMenuOnLandingPad();
    }
    #endregion


    #region WeaponFound

    /// <summary>
    /// Snaps the cinematic module onto the weapon at the route's view rotation, then eases the
    /// weight in over zoomInDuration.
    /// </summary>
    public void FoundNewWeapon(Vector3 weaponPosition, float zoomInDuration) {
        CinematicModule.ForceRotationAndTarget(CamRouteData.ViewRotation);

        CinematicModule.ForceDepth(11.5f);
        CinematicModule.ForceFOV(40f);
        CinematicModule.ForcePosition(CinematicModule.GetPositionFromFocusPoint(weaponPosition));
        ShiftWeightToCinematicCam(true, zoomInDuration);
    }

    /// <summary>
    /// A null token skips the route change and only eases the weight back to the main module.
    /// </summary>
    public void FoundNewWeaponFinished(ItemToken weaponItemToken, float zoomOutDuration) {
        if (weaponItemToken != null) {

            RunnerStage.SetRouteToDistanceFromLandingPadOrNewWeapon(weaponItemToken.DistanceAlongRoute,
                weaponItemToken.RouteSpline);
            RunnerStage.ContinueRouteMovement(zoomOutDuration);
        }
        ShiftWeightToCinematicCam(false, zoomOutDuration);
    }
    #endregion


    #region ShiftCamera

    /// <summary>
    /// Stops any running shift first so two never fight over the weight. Returning sets
    /// FollowingPlayer at once, ending the cinematic update loop while the weight still eases down.
    /// A positive duration eases; zero or less snaps both values. The callback is only run by the
    /// timed path, after the weight arrives.
    /// </summary>
    public void ShiftWeightToCinematicCam(bool toCinematicCam, float duration = 0, Function weightShiftedFunction = null) {
        StopCoroutine(ROUTINE_SHIFT_TO_CINEMATIC_CAM);
        if (!toCinematicCam) {
            CameraMode = CameraMode.FollowingPlayer;
        }
        if (duration > 0) {
            StartCoroutine(ROUTINE_SHIFT_TO_CINEMATIC_CAM, new ShiftCameraData(toCinematicCam, duration, weightShiftedFunction));
        }
        else {
            if (toCinematicCam) {
                CameraWeightTime = 1;
                CameraWeight = 1;
            }
            else {
                CameraWeightTime = 0;
                CameraWeight = 0;
            }
        }
    }

    /// <summary>
    /// Steps the linear time by deltaTime / Duration, e.g. 0.005 per step for a 4 s shift at 0.02
    /// s, so 200 steps; Duration is positive because only the timed path starts this. The callback
    /// runs after the last eased value is applied.
    /// </summary>
    IEnumerator RoutineShiftCameraWeight(ShiftCameraData shiftCamData) {

        bool changing = true;

        while (changing) {
            if (Stage.CanUpdate) {
                if (shiftCamData.ToCinematicCam) {
                    CameraWeightTime = Mathf.MoveTowards(CameraWeightTime, 1, (Time.deltaTime / shiftCamData.Duration));
                    if (Mathf.Approximately(CameraWeightTime, 1)) {
                        changing = false;
                    }
                }
                else {
                    CameraWeightTime = Mathf.MoveTowards(CameraWeightTime, 0, (Time.deltaTime / shiftCamData.Duration));
                    if (Mathf.Approximately(CameraWeightTime, 0)) {
                        changing = false;
                    }
                }

                float weightEaseOutValue = Calculations.GetEaseValue(CameraWeightTime, EaseType.EaseInOutSine);

                CameraWeight = weightEaseOutValue;
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        if (shiftCamData.WeightShiftedFunction != null) {
            shiftCamData.WeightShiftedFunction();
        }
    }
    #endregion


    #region OutputFocusDataToCinematicCam

    /// <summary>
    /// Wraps the scene component into data; the paired overloads below do the same.
    /// </summary>
    public void SetFromCamTargetPointDataWithUpdate(CamTargetPoint camTargetPoint) {
        SetFromCamTargetPointDataWithUpdate(new CamTargetPointData(camTargetPoint));
    }

    /// <summary>
    /// Sets targets only, so the update loop eases toward them over ChangeDuration; the weight is
    /// left as it is.
    /// </summary>
    public void SetFromCamTargetPointDataWithUpdate(CamTargetPointData camTargetPointData) {
        StartCinematicCamUpdate();

        CinematicModule.SetAllChangeDurations(camTargetPointData.ChangeDuration);
        CinematicModule.DepthZTarget = camTargetPointData.Depth;
        CinematicModule.FovTarget = camTargetPointData.FOV;
        CinematicModule.RotationTarget = camTargetPointData.Rotation;
        CinematicModule.PositionTarget = CinematicModule.GetPositionFromFocusPointUsingRotationTarget(camTargetPointData.FocusPoint);
    }

    public void SetFromCamTargetPointInstant(CamTargetPoint camTargetPoint, bool alsoShiftWeightToCinematicCamInstantly = true) {
        SetFromCamTargetPointInstant(new CamTargetPointData(camTargetPoint), alsoShiftWeightToCinematicCamInstantly);
    }

    /// <summary>
    /// Forces every value so the cinematic module jumps to the point, and by default also snaps the
    /// weight to it.
    /// </summary>
    public void SetFromCamTargetPointInstant(CamTargetPointData camTargetPointData, bool alsoShiftWeightToCinematicCamInstantly = true) {
        StartCinematicCamUpdate();

        if (alsoShiftWeightToCinematicCamInstantly) {
            ShiftWeightToCinematicCam(true);
        }
        CinematicModule.SetAllChangeDurations(camTargetPointData.ChangeDuration);
        CinematicModule.ForceDepth(camTargetPointData.Depth);
        CinematicModule.ForceFOV(camTargetPointData.FOV);
        CinematicModule.ForceRotationAndTarget(camTargetPointData.Rotation);
        CinematicModule.ForcePosition(CinematicModule.GetPositionFromFocusPointUsingRotationTarget(camTargetPointData.FocusPoint));
    }

    public void TransitionBetweenCamTargets(CamTargetPoint point1, CamTargetPoint point2, float transitionDuration, EaseType easeType = EaseType.EaseInOutSine) {
        TransitionBetweenCamTargets(new CamTargetPointData(point1), new CamTargetPointData(point2), transitionDuration, easeType);
    }

    /// <summary>
    /// Drives the cinematic module directly between two fixed points with eased forced values; the
    /// weight is not changed here.
    /// </summary>
    public void TransitionBetweenCamTargets(CamTargetPointData point1, CamTargetPointData point2, float transitionDuration, EaseType easeType = EaseType.EaseInOutSine) {
        StartCinematicCamUpdate();

        StartCoroutine(RoutineTransitionBetweenCamTargetPoints(point1, point2, transitionDuration, easeType));
    }

    IEnumerator RoutineTransitionBetweenCamTargetPoints(CamTargetPointData point1, CamTargetPointData point2,
        float transitionDuration, EaseType easeType = EaseType.EaseInOutSine) {

        float timer = 0;
        // MoveTowards makes timer land exactly on 1, ending the loop after the final values are
        // forced.
        while (timer < 1) {
            if (Stage.CanUpdate) {
                timer = Mathf.MoveTowards(timer, 1, (Time.deltaTime / transitionDuration));
                float value = Calculations.GetEaseValue(timer, easeType);

                CinematicModule.ForceDepth(Mathf.Lerp(point1.Depth, point2.Depth, value));
                CinematicModule.ForceFOV(Mathf.Lerp(point1.FOV, point2.FOV, value));
                CinematicModule.ForceRotationAndTarget(Quaternion.Slerp(point1.Rotation, point2.Rotation, value));
                CinematicModule.ForcePosition(CinematicModule.GetPositionFromFocusPointUsingRotationTarget(Vector3.Lerp(point1.FocusPoint, point2.FocusPoint, value)));
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void TransitionToCamTarget(CamTargetPointData camPoint, float transitionDuration, EaseType easeType = EaseType.EaseInOutSine) {
        StartCinematicCamUpdate();

        StartCoroutine(RoutineTransitionToCamTargetPoint(camPoint, transitionDuration, easeType));
    }

    /// <summary>
    /// Start values are the module's targets when the coroutine begins; the end position is
    /// recomputed each step from the target rotation being forced.
    /// </summary>
    IEnumerator RoutineTransitionToCamTargetPoint(CamTargetPointData camPoint, float transitionDuration, EaseType easeType = EaseType.EaseInOutSine) {

        float timer = 0;
        float startDepth = CinematicModule.DepthZTarget;
        float startFOV = CinematicModule.FovTarget;
        Quaternion startRot = CinematicModule.RotationTarget;
        Vector3 startPos = CinematicModule.PositionTarget;

        while (timer < 1) {
            if (Stage.CanUpdate) {
                timer = Mathf.MoveTowards(timer, 1, (Time.deltaTime / transitionDuration));
                float value = Calculations.GetEaseValue(timer, easeType);

                CinematicModule.ForceDepth(Mathf.Lerp(startDepth, camPoint.Depth, value));
                CinematicModule.ForceFOV(Mathf.Lerp(startFOV, camPoint.FOV, value));
                CinematicModule.ForceRotationAndTarget(Quaternion.Slerp(startRot, camPoint.Rotation, value));
                CinematicModule.ForcePosition(Vector3.Lerp(startPos, CinematicModule.GetPositionFromFocusPointUsingRotationTarget(camPoint.FocusPoint), value));
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion

    /// <summary>
    /// Base rotation for the main module; the player tilt is applied separately through
    /// RotationOffset.
    /// </summary>
    private Quaternion RotationFromRoute {
        get {
            return CamRouteData.ViewRotation;
        }
    }
}
