/*
 * Moves a flying enemy along a scripted path. Spawn data supplies an ordered activity list:
 * RunActivity starts a coroutine for the current slot, and each coroutine calls ActivityFinished
 * to step to the next slot or remove the enemy. Coroutines only change the logical FlightPos,
 * Velocity and Rotation. The delegate in FixedUpdateFunction runs each physics step, adds any
 * circular wobble and pushes the result into the rigidbody. Spline setup, straight-line movement
 * and launching each set their own start position and swap that delegate, while death,
 * unregistering and pooling reset the shared state.
 */
using UnityEngine;

public class FlyingEnemy : Character
{
    #region Data Classes
    private struct FlyingEnemyRouteData
    {
        public FlyingEnemyNode[] NodeArray;
        public float TurnStartDistance;
        public float TurnFinishDistance;

        public FlyingEnemyRouteData(FlyingEnemyNode[] nodeArray, float turnStartDistance, float turnFinishDistance)
        {
            NodeArray = nodeArray;
            TurnStartDistance = turnStartDistance;
            TurnFinishDistance = turnFinishDistance;
        }
    }
    #endregion
    #region Variables
    /// <summary>
    /// These strings must match the coroutine method names exactly. EnableCircularMotion starts and
    /// stops the coroutines through the string overloads, and a string StopCoroutine only stops
    /// coroutines that were started by name.
    /// </summary>
    private const string ROUTINE_CIRCULAR_MOTION_EXPAND = "RoutineCircularMotionExpand";
    private const string ROUTINE_CIRCULAR_MOTION_CONTRACT = "RoutineCircularMotionContract";

    [SerializeField]
    private EnemySplineMovementModule SplineMovementModule;

    [SerializeField]
    protected ParticleSystem DeathPTFX;
    [SerializeField]
    private SoundData[] DeathSoundArray;
    [SerializeField]
    protected DamageCollider DamageCollider;

    [SerializeField]
    private float BaseMoveSpeed;
    [SerializeField]
    private float TopMoveSpeed;
    [SerializeField]
    private float SuperHighMoveSpeed;

    [SerializeField]
    protected FlyingEnemyBasicFireModule BasicFireModule;

    /// <summary>
    /// This is the path position before any wobble is added. The fixed-update delegates write
    /// FlightPos plus the circular offset into Position3D and the rigidbody, so coroutines should
    /// change this value and not Position3D.
    /// </summary>
    private Vector3 _FlightPos;

    /// <summary>
    /// Coroutines write this rotation. It reaches the rigidbody only through MoveRotation inside a
    /// fixed-update delegate.
    /// </summary>
    private Quaternion _Rotation;

    [SerializeField]
    private GameObject TestOrbObj;

    [SerializeField]
    private FlyingEnemyLaunchModule LaunchModule;
    #endregion
    #region VariablePropertis
    public override Vector3 PersonalRight { get; set; }
    /// <summary> The decimal chance of a death sound being played when this flayer dies </summary>
    protected virtual float DeathSoundChanceDecimal { get { return 0.4f; } }
    /// <summary> How far to the left and right horizontal axis this enemy will be placed when positioned in a line </summary>
    public virtual float FormationSpacingX { get { return 1.15f; } }
    /// <summary> How far to the left and right horizontal axis this enemy will be placed when positioned in a line staggered with the line before and after this enemy </summary>
    public virtual float StaggeredFormationSpacingX { get { return 1.15f; } }
    public virtual float FormationSpacingY { get { return 0.85f; } }
    /// <summary>
    /// The wobble advances at 140 degrees per second, so one full loop takes about 360 / 140 ≈ 2.57
    /// s when CircularMotionDir is ±1.
    /// </summary>
    protected virtual float CircularMotionSpeed { get { return 140f; } }
    /// <summary>
    /// Radius of the wobble before it is scaled by CircularMotionMultiplier.
    /// </summary>
    protected virtual float CircularMotionRadius { get { return 0.2f; } }
    /// <summary>
    /// Initiate copies this value into the y of CircularMotionElipse, so an override takes effect
    /// at initiation.
    /// </summary>
    protected virtual float CircularMotionElipseY { get { return 0.6f; } }
    /// <summary>
    /// Sign of the angular speed. A value of 1 or -1 picks the spin direction, and 0 freezes the
    /// angle.
    /// </summary>
    private int CircularMotionDir { get; set; }
    /// <summary> How much extra distance is given from 'Active View' when destorying the enemy </summary>
    protected virtual float DestroyOffscreenRadiusExtra { get { return 2f; } }
    /// <summary>
    /// Scales the wobble radius from 0 to 1. At 0, UpdateCircularMotion returns a zero offset,
    /// although the angle keeps advancing. The expand and contract coroutines ramp this value.
    /// </summary>
    private float CircularMotionMultiplier { get; set; }
    protected FlyingEnemyEngineMode EngineMode { get; set; }
    public override Quaternion Rotation { get { return _Rotation; } set { _Rotation = value; } }
    protected virtual float RotationSlerpSpeedWhilstFlying { get { return 7f; } }
    /// <summary> Flyers with this set to true will use circular movement when following spline movement, circular motion defined by 'FlyingEnemyCircularMotionType' </summary>
    protected virtual bool UsesCircularMotionWithFlyData { get { return false; } }
    public virtual PooledProjectileType BasicProjectileType { get { return PooledProjectileType.PlasmaOrb; } }
    private Vector2 CircularMotionElipse { get; set; }
    protected FlyingEnemySpawnData SpawnData { get; set; }
    private int ActivitySlot { get; set; }
    /// <summary>
    /// Indexes the spawn data's activity list by ActivitySlot. SpawnData must be set, which
    /// InitiateFlyerBase does, before this is read.
    /// </summary>
    protected FlyingEnemyActivityData ActivityCurrent { get { return SpawnData.ActivityList[ActivitySlot]; } }
    private bool IsFirstActivity { get { return ActivitySlot == 0; } }
    private bool IsLastActivity { get { return ActivitySlot == SpawnData.ActivityList.Count - 1; } }
    protected virtual bool RotateToFaceMovementDirection { get { return SplineMovementModule.SplineMover.RotatesToFaceDir; } }
    /// <summary>
    /// Slot 0 has no predecessor, so a default-constructed data object is returned instead of
    /// reading index -1.
    /// </summary>
    private FlyingEnemyActivityData ActivityPrevious
    {
        get
        {
            if (ActivitySlot > 0)
            {
                return SpawnData.ActivityList[ActivitySlot - 1];
            }
            else
            {
                return new FlyingEnemyActivityData();
            }
        }
    }
    /// <summary>
    /// Reading this on the last slot is out of range. RoutineFly checks IsLastActivity before it
    /// reads this.
    /// </summary>
    protected FlyingEnemyActivityData ActivityNext { get { return SpawnData.ActivityList[ActivitySlot + 1]; } }
    public SplineEnemyLeader SplineEnemyLeader { get; set; }
    public EnemySpawnPoint EnemySpawnPoint { get; set; }
    public Vector3 FlightPos { get { return _FlightPos; } set { _FlightPos = value; } }
    /// <summary> A Vector2 storing the angle of when this enemy is off the screen, (x = horizontal movement, y = up/down), if this DOT has been reached then destory this enemy </summary>
    private Vector2 DestroyOffScreenDOT { get; set; }
    private EnemySpawnTrigger EnemySpawnTrigger { get; set; }
    protected float CamSwivel { get; set; }
    private float CircularMotionAngle { get; set; }
    private Vector2 FormationOffset { get; set; }
    private Vector2 FormationOffsetVertical { get; set; }
    private bool ConnectedToCamera { get; set; }
    protected float MoveSpeed { get; set; }
    /// <summary>
    /// The spawn trigger shares one speed across its group, so members that turn in together move
    /// at the same rate.
    /// </summary>
    protected float UnitedMoveSpeed { get { return EnemySpawnTrigger.MoveSpeed; } }
    protected Quaternion TargetRotation { get; set; }
    #endregion
    #region Initiation
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // The x of the ellipse is fixed at 1, so only the vertical axis of the wobble is squashed
        // or stretched.
        CircularMotionElipse = new Vector2(1f, CircularMotionElipseY);
    }
    /// <summary>
    /// Interpolation is off while the enemy is placed and turned back on at the end, so the jump
    /// from its old pooled position to the spawn point is not smoothed over frames.
    /// </summary>
    public virtual void InitiateFlyer(RunnerStage runnerStage, FlyingEnemySpawnData spawnData, EnemySpawnTrigger enemySpawnTrigger)
    {
        RB.interpolation = RigidbodyInterpolation.None;

        if (!IsPooled)
        {
            EnemyControl.InitiateEnemyControl(runnerStage, null);
        }
        InitiateFlyerBase(runnerStage, spawnData, enemySpawnTrigger);

        SetEngineModeFromSpeedType(spawnData.SpeedType);
        MoveSpeed = GetSpeedFromSpeedType(spawnData.SpeedType);

        FormationOffset = spawnData.FormationOffset;
        // This keeps only the vertical part of the formation offset. It is used for destinations
        // before a Wait and at the end of the route, so the group closes its horizontal spread
        // there.
        FormationOffsetVertical = new Vector2(0f, FormationOffset.y);


        // FacingDir is reset to -1 first, so a spawn facing of 1 is reached by flipping.
        // InverseFormationOffset then sets FacingDir to 1 and mirrors the x offset, so (0.5, 0.2)
        // becomes (-0.5, 0.2).
        FacingDir = -1;
        if (spawnData.FacingDir == 1)
        {
            InverseFormationOffset();
        }
        // A depth of 0 keeps the current DepthZ, which RestoreFromPool resets to 0. A depth of 2
        // gives 2 × 5 = 10 world units.
        if (spawnData.DepthZ != 0)
        {
            DepthZ = GetDepthFromInt(spawnData.DepthZ);
        }
        Position3D = GetWorldPositionFromScreenPoint(spawnData.SpawnPos, FormationOffset, true, DepthZ, true);
        if (spawnData.IntroOffset != 0)
        {
            // Pushes the start back against the facing direction. With FacingDir 1 and IntroOffset
            // 3, the enemy starts 3 units along -PersonalRight and flies in from there.
            Position3D = Position3D + (PersonalRight * spawnData.IntroOffset * -FacingDir);
        }
        FlightPos = Position3D;

        SwivelAngle = GetSwivelAngleTargetFromFacingDir(FacingDir, false);

        // Runs the flight delegate once, so Position3D and the rigidbody match FlightPos before
        // the transform is set and the first activity starts.
        FixedUpdateFunction();

        transform.position = Position3D;
        RunActivity();

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }
    /// <summary>
    /// Holds the setup shared by both flyer initiations: the spawn trigger link, firing permission,
    /// wobble parameters, faded or normal colour by depth, and the route axes. It ends by
    /// installing UpdateCameraFlightMovement as the fixed-update delegate.
    /// </summary>
    protected virtual void InitiateFlyerBase(RunnerStage runnerStage, FlyingEnemySpawnData spawnData, EnemySpawnTrigger enemySpawnTrigger)
    {
        Rotation = Quaternion.identity;

        EnemySpawnTrigger = enemySpawnTrigger;

        CanFire = spawnData.CanFire;

        if (!UsesCircularMotionWithFlyData)
        {
            // Enemies without spline wobble start with it fully off. Others start at full radius,
            // and EnableCircularMotion can ramp it later.
            CircularMotionMultiplier = 0f;
        }
        else
        {
            CircularMotionMultiplier = 1f;
        }
        CircularMotionDir = spawnData.CircularMotionDir;
        CircularMotionAngle = spawnData.CircularMotionAngleOffset;

        SpawnData = spawnData;

        if (spawnData.DepthZ > 0)
        {
            MeshFX.SetFlyingEnemyColourToFaded();
        }
        else
        {
            MeshFX.ResetFlyingEnemyColour();
        }

        PersonalForward = MainRouteForward;
        PersonalRight = MainRouteRight;
        PersonalUp = MainRouteUp;
        CamSwivel = MainRouteData.SwivelAngle;

        FixedUpdateFunction = UpdateCameraFlightMovement;
    }
    /// <summary>
    /// Unlike InitiateFlyer, this neither positions the enemy nor starts an activity. It also takes
    /// the spawn facing directly, without mirroring the formation offset, so the caller must place
    /// the enemy and drive it.
    /// </summary>
    public virtual void InitiateSingularFlyer(RunnerStage runnerStage, FlyingEnemySpawnData spawnData, EnemySpawnTrigger enemySpawnTrigger)
    {
        if (!IsPooled)
        {
            EnemyControl.InitiateEnemyControl(runnerStage, null);
            EnemyControl.enabled = true;
        }
        InitiateFlyerBase(runnerStage, spawnData, enemySpawnTrigger);
        FacingDir = spawnData.FacingDir;

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }
    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        RB.interpolation = RigidbodyInterpolation.None;
    }
    /// <summary>
    /// Clearing the delegate makes UpdateFixed do nothing until one of the initiation or movement
    /// setups installs a new one.
    /// </summary>
    public override void RestoreFromPool()
    {
        base.RestoreFromPool();
        DepthZ = 0f;
        IsLaunching = false;
        FixedUpdateFunction = null;
        PersonalRight = MainRouteRight;
    }
    private float GetDepthFromInt(int depthInt)
    {
        // Converts a depth step to world units: 1 gives 5, 2 gives 10.
        return (depthInt * 5f);
    }
    public float GetSpeedFromSpeedType(FlyingEnemySpeedType speedType)
    {
        switch (speedType)
        {
            case FlyingEnemySpeedType.Normal:
                return (BaseMoveSpeed);
            case FlyingEnemySpeedType.HighSpeed:
                return (TopMoveSpeed);
            case FlyingEnemySpeedType.SuperHighSpeed:
                return (SuperHighMoveSpeed);
            // Any speed type not listed yields 0, which stalls any speed ramp that targets it.
            default:
                return (0f);
        }
    }
    /// <summary>
    /// FlightPos is zeroed, and the spline module receives UpdateCircularMotion as a callback, so
    /// the wobble is taken from there. When a connected route is given, its traveller is started
    /// and advanced to the stored distance, and the route's own axes replace the main-route axes.
    /// </summary>
    public void SetupSplineMovement(SplinePath path, RouteConnected routeConnected, float speed, float sideOffset, float distanceAlongPath, bool usingFormation, int circularMotionDir, float circularMotionMultiplier, bool canFire)
    {
        FlightPos = Vector3.zero;
        if (routeConnected == null)
        {
            PersonalForward = MainRouteForward;
            PersonalRight = MainRouteRight;
            PersonalUp = MainRouteUp;
        }
        else
        {
            routeConnected.RouteTraveller.Initiate(routeConnected.RouteSpline);
            routeConnected.RouteTraveller.UpdateRoutePosition(routeConnected.DistanceAlongRoute);
            RouteData routeData = routeConnected.RouteTraveller.RouteData;
            PersonalForward = routeData.ForwardDir;
            PersonalRight = routeData.RightDir;
            PersonalUp = routeData.UpDir;
        }

        // A random start angle puts spline followers out of phase, so a group does not wobble in
        // step.
        CircularMotionAngle = Random.Range(0f, 360f);
        CircularMotionDir = circularMotionDir;
        CircularMotionMultiplier = circularMotionMultiplier;

        SplineMovementModule.SetupSplineMovement(this, path, speed, sideOffset, distanceAlongPath, usingFormation, UpdateCircularMotion, true);

        if (canFire && BasicFireModule != null)
        {
            BasicFireModule.Go();
        }
    }
    #endregion
    #region Updates
    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        UpdateRotation();
    }
    /// <summary>
    /// The delegate runs only while the enemy is alive, so a dead enemy's rigidbody is no longer
    /// moved by this class.
    /// </summary>
    public override void UpdateFixed()
    {
        base.UpdateFixed();
        if (IsAlive)
        {
            if (FixedUpdateFunction != null)
            {
                FixedUpdateFunction();
            }
        }
    }
    public override void UpdateRotation()
    {
        // The swivel angle is written to the swivel transform's local Y only when
        // ConnectedToCamera is true; otherwise the swivel is left as it is.
        if (ConnectedToCamera)
        {
            SwivelTrans.localEulerAngles = new Vector3(0, SwivelAngle, 0);
        }
    }
    #endregion
    #region Activities
    /// <summary>
    /// Each case except Attack starts a coroutine that ends by calling ActivityFinished, or by
    /// chaining into RoutineTurn or RoutineFly. TurnInto first flies to the turn point, while
    /// TurnOutOf turns at once. The base RunAttackAction is empty, so without an override the chain
    /// stops at an Attack entry.
    /// </summary>
    protected void RunActivity()
    {
        switch (ActivityCurrent.ActivityType)
        {
            case FlyingEnemyActivityType.Move:

                StartCoroutine(RoutineFly(ActivityCurrent));

                // CanFire is cleared after the fire module starts, so firing begins at most once
                // for each spawn, on the first Move at camera depth.
                if (Mathf.Approximately(DepthZ, 0f)) // Fire if on the same depth as the camera
                {
                    if (BasicFireModule != null && CanFire)
                    {
                        CanFire = false;
                        BasicFireModule.Go();
                    }
                }

                break;

            case FlyingEnemyActivityType.TurnInto:

                StartCoroutine(RoutineTurnToPosition(ActivityCurrent));
                break;

            case FlyingEnemyActivityType.TurnOutOf:

                StartCoroutine(RoutineTurn(ActivityCurrent));
                break;

            case FlyingEnemyActivityType.Wait:

                SetEngineMode(FlyingEnemyEngineMode.Off);
                StartCoroutine(RoutineWait(ActivityCurrent));
                break;

            case FlyingEnemyActivityType.Attack:

                RunAttackAction(ActivityCurrent.AttackType, ActivityPrevious);
                break;
        }
    }
    protected void ActivityFinished()
    {
        // Advances to the next slot and runs it. After the last slot the enemy is removed.
        if (ActivitySlot < SpawnData.ActivityList.Count - 1)
        {
            ActivitySlot += 1;
            RunActivity();
        }
        else
        {
            RemoveInstantly();
        }
    }
    /// <summary>
    /// Adds the wobble offset to the path position and moves the rigidbody there. Rotation is
    /// applied only when the enemy turns to face its movement, and only when the quaternion's x
    /// component is not NaN.
    /// </summary>
    protected virtual void UpdateCameraFlightMovement()
    {
        Vector3 targetPos = FlightPos;

        Vector3 circularMotionPos = UpdateCircularMotion();
        targetPos = FlightPos + circularMotionPos;
        Position3D = targetPos;

        RB.MovePosition(targetPos);
        if (RotateToFaceMovementDirection == true)
        {
            if (float.IsNaN(Rotation.x) == false)
            {
                RB.MoveRotation(Rotation);
            }
        }
    }
    private Vector3 UpdateCircularMotion()
    {
        // Advances and wraps the angle into [0, 360). For example, 355 + 140 × 1 × 0.05 = 362
        // wraps to 2. One wrap is enough while a single step stays under 360 degrees.
        CircularMotionAngle = CircularMotionAngle + (CircularMotionSpeed * CircularMotionDir * Time.deltaTime);
        if (CircularMotionAngle >= 360f)
        {
            CircularMotionAngle -= 360f;
        }
        else if (CircularMotionAngle < 0f)
        {
            CircularMotionAngle += 360f;
        }
        Vector3 circularMotionPos = Vector3.zero;
        // The oval point is scaled by radius × multiplier and the ellipse, then laid on the
        // enemy's right and up axes, so the wobble always sits in the screen-facing plane.
        if (CircularMotionMultiplier > 0f)
        {
            // Vertical Circular Motion
            Vector2 circularMotionPoint = Calculations.GetPointAroundOval(CircularMotionRadius * CircularMotionMultiplier,
                CircularMotionAngle, CircularMotionElipse);

            circularMotionPos = (PersonalRight * circularMotionPoint.x) + (PersonalUp * circularMotionPoint.y);
        }
        return circularMotionPos;
    }
    #endregion
    #region Movements
    /// <summary>
    /// RoutineFly picks one of these from whether the activity changes depth, turns, or both.
    /// </summary>
    private enum FlyerMoveType
    {
        Move,
        ChangeDepth,
        Turn,
        ChangeDepthAndTurn,
    }
    /// <summary>
    /// Flies toward an activity's screen point, which may be offset by the camera's motion.
    /// Depending on the move type it also changes depth and swings round. The loop counts two
    /// completion points: passing the target horizontally and finishing the turn or depth progress.
    /// A plain Move starts at one point, so passing the target alone is enough.
    /// </summary>
    private System.Collections.IEnumerator RoutineFly(FlyingEnemyActivityData activityData)
    {
        FlyerMoveType moveType = FlyerMoveType.Move;
        // The first and last flags are taken once here, because ActivityFinished changes
        // ActivitySlot while the coroutine chain continues.
        bool isFirstActivity = IsFirstActivity;
        bool isLastActivity = IsLastActivity;
        bool changeDepth = false;
        float targetDepth = GetDepthFromInt(activityData.DepthZ);

        Vector2 targetScreenPoint = new Vector2(activityData.ScreenPointX, activityData.ScreenPointY) + SpawnData.OverallOffset;

        Vector3 destination = Vector3.zero;
        if (isLastActivity == false)
        {
            if (ActivityNext.ActivityType == FlyingEnemyActivityType.Wait)
            {
                destination = GetWorldPositionFromScreenPoint(targetScreenPoint, FormationOffsetVertical, true, DepthZ);
            }
            else
            {
                destination = GetWorldPositionFromScreenPoint(targetScreenPoint, FormationOffset, true, DepthZ);
            }
        }
        else
        {
            destination = GetWorldPositionFromScreenPoint(targetScreenPoint, FormationOffsetVertical, true, DepthZ);
        }

        // The direction is fixed at the start. Only MoveSpeed ramps during the loop, and
        // targetVelocity is rebuilt from this same direction.
        Vector3 dir = Calculations.GetDirBetween2Vectors(FlightPos, destination);

        float targetMoveSpeed = GetSpeedFromSpeedType(activityData.SpeedType);

        Vector3 targetVelocity = dir * MoveSpeed;

        // The facing angle is the camera swivel plus 90 degrees toward FacingDir. With a swivel of
        // 0 and FacingDir -1, the target is -90 degrees around PersonalUp.
        TargetRotation = Quaternion.AngleAxis(CamSwivel + (90 * FacingDir), PersonalUp);
        // MoveSpeed changes by 5 units/s each second: ramping from 4 to 8 takes 0.8 s.
        float acc = 5f; // Velocity Acceleration when changing destination

        // The first activity snaps velocity and rotation to their targets, so the enemy does not
        // ramp up from rest at spawn.
        if (isFirstActivity == true)
        {
            Velocity = targetVelocity;
            Rotation = TargetRotation;
        }

        Vector3 startVelocity = Velocity;

        Vector2 offscreenDestroyPos = Vector2.zero;
        if (isLastActivity == true)
        {
            // For the final activity the off-screen bounds are computed once, from DepthZ at this
            // moment.
            offscreenDestroyPos = GetOffScreenDestroyDOT();
        }

        SetEngineModeFromSpeedType(activityData.SpeedType);
        Vector3 worldPos = GetWorldPositionFromScreenPoint(targetScreenPoint, Vector2.zero, true, DepthZ);
        Vector3 celeingSelfPos = (worldPos - FlightPos);

        // The target is shifted by the camera's velocity, and progress is measured against that
        // shifted point. A depth change therefore finishes close to where the camera will be, not
        // where it is now.
        Vector3 targetOffsetFuture = RunnerStage.CameraVelocity;
        Vector3 predictedWorldPos = worldPos + targetOffsetFuture;
        Vector3 celeingSelfPosPredicted = (predictedWorldPos - FlightPos);
        float normalDotXSelf = Vector3.Dot(PersonalRight * FacingDir, celeingSelfPos);

        if (DepthZ != targetDepth)
        {
            changeDepth = true;
        }
        float dotXOverallStart = Vector3.Dot(PersonalRight * FacingDir, celeingSelfPosPredicted);

        float dotX = 0f;
        float dotXOverallMultiplier = 0f;
        float progressToDotX = 0f;

        bool hasCompletedMovement = false;
        bool hasCompletedTurn = true;
        int completedMovementPoints = 1;
        int facingDir = FacingDir;

        float depthColourChangeMultiplier = 0f;
        bool depthFades = false;

        if (changeDepth == true || activityData.Turn == true)
        {
            if (changeDepth == true && activityData.Turn == true)
            {
                moveType = FlyerMoveType.ChangeDepthAndTurn;
            }
            else if (changeDepth == true && activityData.Turn == false)
            {
                moveType = FlyerMoveType.ChangeDepth;
            }
            else if (changeDepth == false && activityData.Turn == true)
            {
                moveType = FlyerMoveType.Turn;
            }

            // The multiplier turns depth into a fade value between 0 and 1. Going from depth 10 to
            // 0 gives 1 / 10, so a depth of 5 along the way becomes 0.5.
            if (changeDepth == true)
            {
                if (DepthZ > 0f)
                {
                    depthFades = true;
                    depthColourChangeMultiplier = 1f / DepthZ;
                }
                else if (targetDepth > 0f)
                {
                    depthFades = true;
                    depthColourChangeMultiplier = 1f / targetDepth;
                }
            }

            if (moveType != FlyerMoveType.Turn)
            {
                float dotXOverallEnd = 1f / normalDotXSelf;
                // Progress is (start − current) / start. With a start distance of 8 and a
                // remaining distance of 2, progress is 6 × 0.125 = 0.75 before easing. Zero and
                // NaN results are screened by the NaN checks further down.
                dotXOverallMultiplier = 1f / dotXOverallStart;
            }
            // Depth and turn moves need both completion points, so they start the count at zero.
            completedMovementPoints = 0;
            hasCompletedTurn = false;
        }


        // On the last activity the pass check is skipped. A plain Move then never reaches two
        // points, so this loop runs until IsAlive becomes false through removal.
        while (IsAlive == true && completedMovementPoints < 2)
        {
            // While the stage is paused the loop still yields each step but changes nothing.
            if (Stage.CanUpdate == true)
            {
                if (MoveSpeed != targetMoveSpeed)
                {
                    MoveSpeed = Mathf.MoveTowards(MoveSpeed, targetMoveSpeed, Time.deltaTime * acc);
                    targetVelocity = dir * MoveSpeed;
                }
                // Depth moves set Velocity by interpolation further down, so steering toward
                // targetVelocity is applied only to Move and Turn.
                if (moveType == FlyerMoveType.Move || moveType == FlyerMoveType.Turn)
                {
                    Velocity = Vector3.MoveTowards(Velocity, targetVelocity, Time.deltaTime * 10f);
                }
                FlightPos += Velocity * Time.deltaTime;

                if (Rotation != TargetRotation)
                {
                    Rotation = Quaternion.Slerp(Rotation, TargetRotation, Time.deltaTime * RotationSlerpSpeedWhilstFlying);
                }

                worldPos = GetWorldPositionFromScreenPoint(targetScreenPoint, Vector2.zero, true, DepthZ);
                celeingSelfPos = (worldPos - FlightPos);

                if (hasCompletedTurn == false)
                {
                    switch (moveType)
                    {
                        case FlyerMoveType.ChangeDepth:
                        case FlyerMoveType.ChangeDepthAndTurn:

                            celeingSelfPosPredicted = (predictedWorldPos - FlightPos);
                            dotX = Vector3.Dot(PersonalRight * facingDir, celeingSelfPosPredicted);
                            float progress = (dotXOverallStart - dotX) * dotXOverallMultiplier;
                            progressToDotX = Calculations.GetEaseValue(progress, EaseType.EaseInOutSine);

                            // Change Depth
                            float currentDepth = Mathf.Lerp(DepthZ, targetDepth, progressToDotX);
                            Vector3 depthPos = GetWorldPositionFromScreenPoint(targetScreenPoint, Vector2.zero, true, currentDepth);
                            Vector3 depthSelfPos = depthPos - FlightPos;
                            float depthDot = Vector3.Dot(PersonalForward, depthSelfPos);
                            if (float.IsNaN(depthDot) == false)
                            {
                                FlightPos += PersonalForward * depthDot;
                            }

                            // Vertical Movement
                            Velocity = Vector3.Lerp(startVelocity, targetVelocity, progressToDotX);

                            // Turn
                            if (moveType == FlyerMoveType.ChangeDepthAndTurn)
                            {
                                if (float.IsNaN(progressToDotX) == false)
                                {
                                    UpdateTurn(-facingDir, progressToDotX);
                                }
                            }

                            if (depthFades == true)
                            {
                                MeshFX.UpdateFlyingEnemyFadeColour(currentDepth * depthColourChangeMultiplier);
                            }

                            break;

                        case FlyerMoveType.Turn:

                            // A pure turn is timed, not tied to distance: progress goes from 0 to
                            // 1 in 0.8 s.
                            progressToDotX = Mathf.MoveTowards(progressToDotX, 1f, Time.deltaTime / 0.8f);
                            UpdateTurn(-facingDir, progressToDotX);
                            break;
                    }
                    // The turn or depth part counts as done once progress reaches 1.
                    if (Mathf.Approximately(progressToDotX, 1f) == true)
                    {
                        hasCompletedTurn = true;
                        completedMovementPoints += 1;
                    }
                }
                if (isLastActivity == false)
                {
                    if (hasCompletedMovement == false)
                    {
                        // A negative dot along the facing direction means the enemy has passed the
                        // target point.
                        if (Vector3.Dot(PersonalRight * facingDir, celeingSelfPos) < 0)
                        {
                            hasCompletedMovement = true;
                            completedMovementPoints += 1;
                        }
                    }
                }
                else
                {
                    // Check if camera but off screen once past
                    if (CheckIfOffScreen(offscreenDestroyPos))
                    {
                        RemoveInstantly();
                    }
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        // The depth and facing are committed only after the loop, so checks inside the loop keep
        // using the starting values.
        DepthZ = targetDepth;
        if (activityData.Turn == true)
        {
            FacingDir = -facingDir;
        }

        // The last activity does not advance, because it ends by leaving the screen.
        if (IsAlive == true && isLastActivity == false)
        {
            ActivityFinished();
        }
    }
    /// <summary>
    /// Adds progress × 180 degrees on top of the current facing: a progress of 0.5 gives a quarter
    /// turn and 1 gives a full reversal.
    /// </summary>
    private void UpdateTurn(int targetFacingDir, float progress)
    {
        TargetRotation = Quaternion.AngleAxis(CamSwivel + (90 * FacingDir) + (progress * 180), PersonalUp);
    }
    private bool CheckIfOffScreen(Vector2 offscreenDestroyPos)
    {
        // Measures the signed horizontal distance from the camera focus along the facing direction
        // and compares it with the ± x bound. The y bound is not used here.
        Vector3 groundSelf = FlightPos - RunnerStage.CamStage.FocusPoint;
        float dotX = Vector3.Dot(PersonalRight, groundSelf) * FacingDir;

        if (dotX > offscreenDestroyPos.x || dotX < -offscreenDestroyPos.x)
        {
            return true;
        }
        return false;
    }
    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        // A launched enemy is removed as soon as it leaves the active view.
        if (IsLaunching && inView == false)
        {
            RemoveInstantly();
        }
    }
    /// <summary>
    /// Flies straight along the facing direction at the group speed until the enemy passes the turn
    /// point, then starts the turn. The first group member to arrive stores the point in the spawn
    /// trigger, so later members turn at the same world position and not at a camera-relative one.
    /// </summary>
    private System.Collections.IEnumerator RoutineTurnToPosition(FlyingEnemyActivityData activityData)
    {
        Vector3 dir = PersonalRight * FacingDir;

        Velocity = dir * UnitedMoveSpeed;
        Rotation = Quaternion.LookRotation(dir);

        Vector2 targetScreenPoint = new Vector2(activityData.ScreenPointX, activityData.ScreenPointY) + SpawnData.OverallOffset;

        // Starting at infinity guarantees that the loop body runs before any real distance is
        // known.
        float dotX = Mathf.Infinity;
        Vector3 destination = Vector3.zero;
        while (IsAlive == true && dotX > 0f)
        {
            if (Stage.CanUpdate == true)
            {
                FlightPos += Velocity * Time.deltaTime;
                if (EnemySpawnTrigger.HasFoundTurnInPoint)
                {
                    destination = EnemySpawnTrigger.TurnInPoint;
                }
                else
                {
                    destination = GetWorldPositionFromScreenPoint(targetScreenPoint, Vector2.zero, true, DepthZ);
                }
                Vector3 groundPos = destination - FlightPos;
                dotX = Vector3.Dot(PersonalRight * FacingDir, groundPos);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive)
        {
            if (EnemySpawnTrigger.HasFoundTurnInPoint == false)
            {
                EnemySpawnTrigger.HasFoundTurnInPoint = true;
                EnemySpawnTrigger.TurnInPoint = destination;
            }

            StartCoroutine(RoutineTurn(activityData));
        }
    }
    /// <summary>
    /// Swings the enemy through a half circle in the horizontal plane, moving it between depths,
    /// with height eased and the fade updated. The radius is half the depth difference. From depth
    /// 0 to 10 with FacingDir 1, the spin radius is 5, the angle runs from 180 to 0 and the offset
    /// is forward × 5. The path therefore starts at startPos and ends 10 units forward.
    /// </summary>
    protected System.Collections.IEnumerator RoutineTurn(FlyingEnemyActivityData activityData)
    {
        bool turningInto = true;
        if (activityData.ActivityType == FlyingEnemyActivityType.TurnOutOf)
        {
            turningInto = false;
        }

        Vector3 startPos = FlightPos;

        Vector2 targetScreenPoint = new Vector2(activityData.ScreenPointX, activityData.ScreenPointY) + SpawnData.OverallOffset;
        Vector3 endPos = GetWorldPositionFromScreenPoint(targetScreenPoint, FormationOffsetVertical, true, GetDepthFromInt(activityData.DepthZ));
        float degreesTotal = 180f;
        float timer = 0f;
        float targetDepthZ = GetDepthFromInt(activityData.DepthZ);

        float radiusDepth = (DepthZ - targetDepthZ) * 0.5f;

        // A fade type of 1 fades in from a faded start, and 2 fades out toward a deeper target.
        // Turns between unfaded depths leave the colour alone.
        int fadeType = 0;
        if (DepthZ > 0f)
        {
            fadeType = 1;
        }
        else if (activityData.DepthZ > 0)
        {
            fadeType = 2;
        }

        float spinRadius = Mathf.Abs(radiusDepth);

        float angleStart = 0f;
        float angleEnd = 0f;
        int turnDir = 0;
        float dotZ = DepthZ - targetDepthZ;
        if (FacingDir == 1)
        {
            if (dotZ > 0)
            {
                turnDir = 1;
                angleStart = 0f;
                angleEnd = degreesTotal;
            }
            else
            {
                turnDir = -1;
                angleStart = 180f;
                angleEnd = 0f;
            }
        }
        if (FacingDir == -1)
        {
            if (dotZ > 0)
            {
                turnDir = -1;
                angleStart = 360f;
                angleEnd = degreesTotal;
            }
            else
            {
                turnDir = 1;
                angleStart = degreesTotal;
                angleEnd = 360f;
            }
        }

        // Calculate Start Distance View
        Vector3 spinRadiusOffset = PersonalForward * (-dotZ * 0.5f);

        // The height difference between start and end along PersonalUp is blended in with easing
        // during the spin.
        float alongHeightStart = Vector3.Dot(PersonalUp, startPos);
        float alongHeightEnd = Vector3.Dot(PersonalUp, endPos);
        float yChange = alongHeightEnd - alongHeightStart;

        // Speed is kept at 4 or more so the turn timer always advances.
        if (MoveSpeed < 4f)
        {
            MoveSpeed = 4f;
        }
        float startSpeed = MoveSpeed;

        float targetSpeed = GetSpeedFromSpeedType(activityData.SpeedType);

        // Set Engine Mode
        SetEngineModeFromSpeedType(activityData.SpeedType);

        // Flipping here makes FacingDir already reversed when the final velocity is set after the
        // loop.
        InverseFormationOffset();

        // Only the first member turning in asks the trigger to speed the group up; the flag stops
        // repeat requests.
        if (turningInto && EnemySpawnTrigger.HasChangedInMoveSpeedForTurningIn == false)
        {
            EnemySpawnTrigger.StartMoveIntoTurnSpeedUp(targetSpeed, degreesTotal, spinRadius);
        }

        while (IsAlive && timer < 1f)
        {
            if (Stage.CanUpdate == true)
            {
                float moveSpeed = UnitedMoveSpeed;
                if (turningInto == false)
                {
                    MoveSpeed = Mathf.Lerp(startSpeed, targetSpeed, timer);
                    moveSpeed = MoveSpeed;
                }

                // timerDec simplifies to spinRadius × π / moveSpeed, the time to cover a half
                // circle of that radius. A radius of 5 at speed 10 takes about 1.57 s.
                float circumference = degreesTotal * moveSpeed / ((spinRadius) * Mathf.PI);
                float timerDec = ((degreesTotal) / circumference);
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / timerDec);
                float timerEase = Calculations.GetEaseValue(timer, EaseType.EaseInOutQuad);

                float depthAddition = Mathf.Lerp(0f, yChange, timerEase);

                // The angle advances linearly while the height uses the eased timer, so the spin
                // keeps a constant angular rate.
                float horizontalRot = Mathf.Lerp(angleStart, angleEnd, timer);

                // Fade
                if (fadeType > 0)
                {
                    if (fadeType == 1)
                    {
                        MeshFX.UpdateFlyingEnemyFadeColour(1 - timer);
                    }
                    else
                    {
                        MeshFX.UpdateFlyingEnemyFadeColour(timer);
                    }
                }
                Quaternion spinRot = Quaternion.AngleAxis(horizontalRot, PersonalUp);
                Vector3 newDir = spinRot * (PersonalForward * spinRadius);
                Vector3 depthPos = startPos + newDir + spinRadiusOffset + (PersonalUp * depthAddition);

                FlightPos = depthPos;

                // Rotation
                Rotation = Quaternion.LookRotation(spinRot * Vector3.forward, PersonalUp)
                    * Quaternion.AngleAxis(90 * turnDir + CamSwivel, Vector3.up);

                // Velocity
                Velocity = Rotation * Vector3.forward * moveSpeed;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive == true)
        {
            // After the turn, the rotation becomes the steering target, velocity points along the
            // new facing, and depth snaps to the activity's exact depth. TurnOutOf then reuses the
            // same activity data to fly toward its screen point.
            TargetRotation = Rotation;

            if (turningInto == true)
            {
                MoveSpeed = UnitedMoveSpeed;
            }
            Velocity = PersonalRight * FacingDir * MoveSpeed;
            DepthZ = GetDepthFromInt(activityData.DepthZ);

            if (activityData.ActivityType == FlyingEnemyActivityType.TurnInto)
            {
                ActivityFinished();
            }
            else if (activityData.ActivityType == FlyingEnemyActivityType.TurnOutOf)
            {
                StartCoroutine(RoutineFly(activityData));
            }
        }
    }
    /// <summary>
    /// Hook for attack activities. It must continue the chain, for example through
    /// RunKeepUpMovement or ActivityFinished, or the enemy stays on this slot.
    /// </summary>
    protected virtual void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData)
    {

    }
    protected float GetDOTToTargetPos(FlyingEnemyActivityData activityData)
    {
        Vector2 targetScreenPoint = new Vector2(activityData.ScreenPointX, activityData.ScreenPointY) + SpawnData.OverallOffset;
        return (GetDOTToTargetPos(targetScreenPoint));
    }
    /// <summary>
    /// Returns the signed distance along PersonalRight from FlightPos to the target, including the
    /// formation offset. Positive values mean the target lies to the right, whatever the facing.
    /// </summary>
    protected float GetDOTToTargetPos(Vector2 screenPoint)
    {
        Vector3 flyToTargetPos = GetWorldPositionFromScreenPoint(screenPoint, FormationOffset, true, DepthZ) - FlightPos;
        return Vector3.Dot(PersonalRight, flyToTargetPos);
    }
    /// <summary>
    /// For the activity's duration, steers velocity toward a value proportional to the distance
    /// left: 2 units away gives 2 units/s. The enemy therefore slows as it settles on the point.
    /// </summary>
    private System.Collections.IEnumerator RoutineWait(FlyingEnemyActivityData activityData)
    {
        float timer = 0f;
        Velocity = Rotation * Vector3.forward * MoveSpeed;
        float dec = 10f;

        while (IsAlive == true && timer < 1f)
        {
            if (Stage.CanUpdate == true)
            {
                float dotX = GetDOTToTargetPos(activityData);

                Vector3 moveDir = PersonalRight * dotX;
                Velocity = Vector3.MoveTowards(Velocity, moveDir, Time.deltaTime * dec);
                // The timer reaches 1 after Duration seconds of unpaused updates.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / activityData.Duration);

                FlightPos += Velocity * Time.deltaTime;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive == true)
        {
            ActivityFinished();
        }
    }


    /// <summary>
    /// Used for relative enemies to calc values required
    /// </summary>
    protected virtual void AttemptToMatchPlayerVelocity()
    {

    }
    /// <summary>
    /// Starts the keep-up coroutine with its flag set. Clearing KeepUpActive, which death does,
    /// ends the coroutine.
    /// </summary>
    protected void RunKeepUpMovement(FlyingEnemyActivityData previousActivityData)
    {
        KeepUpActive = true;
        StartCoroutine(RoutineKeepUp(previousActivityData));
    }
    protected virtual float KeepUpAccMultiplier { get { return 0.5f; } }
    protected virtual float KeepUpAcc { get { return 10f; } }
    protected virtual float KeepUpDec { get { return 10f; } }
    protected bool KeepUpActive { get; set; }
    protected Vector3 AxisVelocity
    {
        get
        {
            // Velocity is split into main-route right and up components, and z is left at zero.
            return new Vector3(Vector3.Dot(MainRouteData.RightDir, Velocity), Vector3.Dot(MainRouteData.UpDir, Velocity));
        }
    }
    /// <summary>
    /// Matches the camera's speed plus the distance to the target, with a wobble eased in over 1.25
    /// s. Acceleration is half the camera speed clamped to [10, 100]: a camera speed of 30 gives
    /// 15.
    /// </summary>
    private System.Collections.IEnumerator RoutineKeepUp(FlyingEnemyActivityData activityData)
    {
        SetEngineMode(FlyingEnemyEngineMode.On);
        EnableCircularMotion(true, 1.25f);
        float acc = Mathf.Clamp(RunnerStage.CamSpeed * KeepUpAccMultiplier, 10f, 100f);

        while (IsAlive == true && KeepUpActive == true)
        {
            if (Stage.CanUpdate == true)
            {
                float dotX = GetDOTToTargetPos(activityData);

                Vector3 moveDir = PersonalRight * (RunnerStage.CamSpeed + dotX);
                Velocity = Vector3.MoveTowards(Velocity, moveDir, Time.deltaTime * acc);

                FlightPos += Velocity * Time.deltaTime;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (IsAlive == true)
        {
            EnableCircularMotion(false, 1f);
            ActivityFinished();
        }
    }
    /// <summary>
    /// Flips the facing and mirrors the formation x together, so the horizontal spread stays on the
    /// trailing side.
    /// </summary>
    private void InverseFormationOffset()
    {
        FacingDir = -FacingDir;
        FormationOffset = new Vector2(-FormationOffset.x, FormationOffset.y);
    }
    private Vector2 GetOffScreenDestroyDOT()
    {
        // Bounds are the fixed constants plus the active view size plus the extra radius. A depth
        // of 10 widens them by 7.5 in x and 5 in y.
        float dotX = 9.5f
            + ActiveViewSize.x + DestroyOffscreenRadiusExtra;
        float dotY = 5.34375f
            + ActiveViewSize.y + DestroyOffscreenRadiusExtra;
        if (DepthZ > 0)
        {
            dotX = dotX + (DepthZ * 0.75f);
            dotY = dotY + (DepthZ * 0.5f);
        }
        return (new Vector2(dotX, dotY));
    }
    protected void EnableCircularMotion(bool com, float duration)
    {
        // Both coroutines are stopped first, so expand and contract never fight over the
        // multiplier.
        StopCoroutine(ROUTINE_CIRCULAR_MOTION_CONTRACT);
        StopCoroutine(ROUTINE_CIRCULAR_MOTION_EXPAND);
        if (com == true)
        {
            StartCoroutine(ROUTINE_CIRCULAR_MOTION_EXPAND, duration);
        }
        else
        {
            StartCoroutine(ROUTINE_CIRCULAR_MOTION_CONTRACT, duration);
        }
    }
    private System.Collections.IEnumerator RoutineCircularMotionExpand(float duration)
    {
        // Ramps the multiplier at 1 / duration per second on render frames, not fixed steps. A
        // duration of 1.25 reaches 1 after 1.25 s.
        while (CircularMotionMultiplier < 1)
        {
            if (Stage.CanUpdate == true)
            {
                CircularMotionMultiplier = Mathf.MoveTowards(CircularMotionMultiplier, 1f, Time.deltaTime / duration);
            }
            yield return null;
        }
    }
    private System.Collections.IEnumerator RoutineCircularMotionContract(float duration)
    {

        while (CircularMotionMultiplier > 0)
        {
            if (Stage.CanUpdate == true)
            {
                CircularMotionMultiplier = Mathf.MoveTowards(CircularMotionMultiplier, 0f, Time.deltaTime / duration);
            }
            yield return null;
        }
    }
    #endregion
    #region LinearMovement
    private LineMovementData LineMovementData { get; set; }
    private Vector3 LineMovementDir { get; set; }
    /// <summary>
    /// This is 1 when the enemy moves along its direction faster than the camera, otherwise -1.
    /// Off-screen and firing checks multiply by it, so dotX always grows toward the side the enemy
    /// heads to.
    /// </summary>
    private int LinearFireDotSide { get; set; }
    protected bool CanFire { get; set; }
    private bool LineMovementSplashes { get; set; }
    private bool LineMovementAlreadySplashed { get; set; }
    private float LineMovementSplashHeight { get; set; }
    /// <summary>
    /// Places the enemy directly at startPos and sets its axes and initial velocity from the spawn
    /// type. A spawn type that is neither listed case leaves Velocity unchanged. It installs
    /// UpdateLinearMovement and computes the off-screen bounds, extended by the data's travel
    /// extension.
    /// </summary>
    public virtual void SetLinearMovement(Vector3 startPos, Vector3 dir, LineMovementData lineMovementData,
        Vector3 up, Vector3 right, Vector3 forward, bool useCircularMotion = false, bool canFire = false, bool splashes = false, float splashHeight = 0f)
    {
        Position3D = startPos;
        FlightPos = startPos;
        transform.position = startPos;

        LineMovementData = lineMovementData;
        LineMovementDir = dir;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        PersonalUp = up;
        PersonalRight = right;
        PersonalForward = forward;

        MeshFX.ResetFlyingEnemyColour();

        switch (lineMovementData.SpawnType)
        {
            case StraightLineGroupSpawnType.ConstantSpeed:
                Velocity = LineMovementDir * lineMovementData.TargetSpeed;
                break;
            case StraightLineGroupSpawnType.SpeedUp:
                Velocity = LineMovementDir * lineMovementData.StartSpeed;
                break;
        }
        Rotation = Quaternion.LookRotation(LineMovementDir, PersonalUp);
        transform.rotation = Rotation;

        CanFire = canFire;

        LineMovementSplashes = splashes;
        if (splashes == true)
        {
            LineMovementAlreadySplashed = false;
            LineMovementSplashHeight = splashHeight;
        }

        UpdateAxisPosition(PersonalRight, PersonalUp);
        FixedUpdateFunction = UpdateLinearMovement;

        if (Vector3.Dot(LineMovementDir, Velocity - RunnerStage.CameraVelocity) > 0f)
        {
            LinearFireDotSide = 1;
        }
        else
        {
            LinearFireDotSide = -1;
        }

        DestroyOffScreenDOT = GetOffScreenDestroyDOT() + lineMovementData.TravelDistanceExtension;

        if (useCircularMotion)
        {
            CircularMotionDir = RunnerStage.GetEnemyCircularMotionDir;
            EnableCircularMotion(true, 1f);
        }
    }
    private void UpdateLinearMovement()
    {
        // Integrates FlightPos, adds the wobble and moves the rigidbody, then measures the
        // camera-relative progress along the direction for the removal and firing checks.
        FlightPos += Velocity * Time.deltaTime;

        Vector3 targetPos = FlightPos + UpdateCircularMotion();
        Position3D = targetPos;
        RB.MovePosition(targetPos);
        RB.MoveRotation(Rotation);

        Vector3 ground = FlightPos - RunnerStage.CamStage.FocusPoint;
        float dotX = Vector3.Dot(LineMovementDir, ground) * LinearFireDotSide;

        if(LineMovementData.SpawnType == StraightLineGroupSpawnType.SpeedUp)
        {
            Velocity = Vector3.MoveTowards(Velocity, LineMovementDir * LineMovementData.TargetSpeed, Time.deltaTime * LineMovementData.Acc);
        }

        // Mostly upward movers are bounded by the y limit on both sides. Once, when FlightPos
        // comes within 0.65 below the splash height, they also create a splash at that height.
        // Other movers are removed only past the far x limit.
        if (LineMovementDir.y >= 0.5f)
        {
            if (LineMovementSplashes == true && LineMovementAlreadySplashed == false)
            {
                if (FlightPos.y >= LineMovementSplashHeight - 0.65f)
                {
                    LineMovementAlreadySplashed = true;
                    RunnerStage.CreatePooledPTFX(PooledPTFXType.JellyEmergeSplash, new Vector3(transform.position.x, LineMovementSplashHeight, transform.position.z), 
                        Quaternion.Euler(270, 0, 180));
                }
            }

            if (dotX > DestroyOffScreenDOT.y || dotX < -DestroyOffScreenDOT.y)
            {
                RemoveInstantly();
            }
        }
        else
        {
            if (dotX > DestroyOffScreenDOT.x)
            {
                RemoveInstantly();
            }
        }
        
        if (CanFire == true && BasicFireModule != null)
        {
            bool fires = false;
            // Fires a single shot. Movers heading ahead fire once dotX exceeds -7, and movers
            // falling behind fire while dotX is under 10.
            if (LinearFireDotSide == 1)
            {
                if (dotX > -7f)
                {
                    fires = true;
                }
            }
            else
            {
                if (dotX < 10f)
                {
                    fires = true;
                }
            }
            if (fires == true)
            {
                BasicFireModule.Fire();
                CanFire = false;
            }
        }
    }
    public void CircleUpwards(float angleTarget, float duration)
    {
        // The y bound is raised by 20 so the upward arc does not trigger removal.
        DestroyOffScreenDOT = DestroyOffScreenDOT + (Vector2.up * 20);
        StartCoroutine(RoutineCircleUpwards(angleTarget, duration));
    }
    /// <summary>
    /// Over the duration, rotates the direction about PersonalForward up to angleTarget and raises
    /// the speed to 1.2 times its start value, so 10 becomes 12. After the timer ends it keeps
    /// applying the final angle and speed for as long as the enemy lives.
    /// </summary>
    private System.Collections.IEnumerator RoutineCircleUpwards(float angleTarget, float duration)
    {
        float timer = 0f;

        Vector3 baseDir = Velocity.normalized;
        float speedStart = Velocity.magnitude;
        float targetSpeed = speedStart * 1.2f;

        while (IsAlive == true)
        {
            if (Stage.CanUpdate == true)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float timerEase = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                float angle = Mathf.Lerp(0f , angleTarget, timerEase);
                LineMovementDir = Quaternion.AngleAxis(angle, PersonalForward) * baseDir;
                Rotation = Quaternion.LookRotation(LineMovementDir, PersonalUp);

                float speed = Mathf.Lerp(speedStart, targetSpeed, timer);
                Velocity = (Rotation * Vector3.forward) * speed;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion
    #region Engine
    private void SetEngineModeFromSpeedType(FlyingEnemySpeedType speedType)
    {
        // Speed types not listed leave the engine mode unchanged.
        switch (speedType)
        {
            case FlyingEnemySpeedType.Normal:
                SetEngineMode(FlyingEnemyEngineMode.On);
                break;

            case FlyingEnemySpeedType.HighSpeed:
            case FlyingEnemySpeedType.SuperHighSpeed:
                SetEngineMode(FlyingEnemyEngineMode.HighSpeed);
                break;
        }
    }
    protected virtual void SetEngineMode(FlyingEnemyEngineMode engineMode)
    {

    }
    #endregion
    #region Registration
    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
        // The damage collider follows the same on/off state as the other colliders.
        if (DamageCollider != null)
        {
            DamageCollider.gameObject.SetActive(com);
        }
    }
    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();
        // The engine is turned off, and the enemy leaves its leader's list. The spawn point link
        // is cleared only when that point's list contained this enemy.
        SetEngineMode(FlyingEnemyEngineMode.Off);

        if (SplineEnemyLeader != null)
        {
            SplineEnemyLeader.EnemyList.Remove(this);
        }
        if(EnemySpawnPoint != null)
        {
            if (EnemySpawnPoint.SpawnList.Contains(this))
            {
                EnemySpawnPoint.SpawnList.Remove(this);
                EnemySpawnPoint = null;
            }
        }
    }
    protected override void UnregisterPooled()
    {
        SplineMovementModule.ResetSplineMovement();
        // Slot 0 is restored so that a reused enemy starts at its first activity.
        ActivitySlot = 0;
        IsVisible = false;
        base.UnregisterPooled();
    }
    #endregion
    #region Launch
    public bool IsMain { get; set; }
    public GameObject ItemDropObj { get; set; }
    private bool IsLaunching { get; set; }
    /// <summary>
    /// The enemy teleports to the launch transform with interpolation off, takes the main-route
    /// axes and hands motion to the launch module. IsLaunching makes leaving the view remove it.
    /// </summary>
    public void LaunchModuleGo(Transform launchTrans, int facingDir, float launchSpeed)
    {
        IsLaunching = true;
        RB.interpolation = RigidbodyInterpolation.None;
        PersonalUp = MainRouteUp;
        PersonalForward = MainRouteForward;
        PersonalRight = MainRouteRight;
        FlightPos = launchTrans.transform.position;
        Position3D = launchTrans.transform.position;
        Rotation = launchTrans.transform.rotation;
        transform.position = Position3D;
        transform.rotation = Rotation;

        UpdateAxisPosition(PersonalRight, PersonalUp);

        LaunchModule.Go(launchTrans, facingDir, launchSpeed);

        FixedUpdateFunction = LaunchModuleFixedUpdate;

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }
    private void LaunchModuleFixedUpdate()
    {
        // Integrates whatever Velocity holds, with no wobble, and applies the position and
        // rotation directly.
        FlightPos += Velocity * Time.deltaTime;
        Position3D = FlightPos;
        RB.MovePosition(FlightPos);
        RB.MoveRotation(Rotation);
    }
    #endregion
    #region Destroy
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        MeshFX.StopDamageFlash();
        // Clearing this ends any running keep-up coroutine.
        KeepUpActive = false;

        if (ItemDropObj != null)
        {
            RunnerStage.SpawnPooledItem(ItemDropObj.GetComponent<PooledItemReference>().ItemType,
                null, CentralPoint, transform.rotation, Vector2.zero, FindScreenType.On);
        }

        if (DeathSound != null)
        {
            SoundPlayer.PlaySound(DeathSound, GorePoint);
        }
        if (DeathSoundArray != null)
        {
            if (DeathSoundArray.Length > 0)
            {
                // Random.value lies in [0, 1], so with the default 0.4 about 40% of deaths add a
                // random sound. The integer Random.Range excludes its upper bound, so every index
                // can be picked.
                if (Random.value <= DeathSoundChanceDecimal)
                {
                    SoundPlayer.PlaySound(DeathSoundArray[Random.Range(0, DeathSoundArray.Length)], transform.position);
                }
            }
        }

        RunnerStage.CreatePooledPTFX(PooledDeathPTFX.PooledPTFX, transform.position, Quaternion.identity);
    }
    #endregion
}
