/*
 * Drives a hovering enemy's life cycle, from setup through entry, grounded waiting, take-off, free
 * flight with timed aerial shots, death and pool reuse. VGuardSetup places and orients it, either
 * from the EnemyToken or from explicit values, and registers one HP phase for grounded guards.
 * When the guard first enters view, BeginEntryActions picks one path: fly-in, grounded wait, or
 * normal flight. Spline-path spawns hand over to flight at the path's end, and grounded guards
 * hand over through TakeOff, either by distance or through SetPhase. In flight, RoutineFly moves
 * the target offset and smooths pitch each fixed step, while RoutineAerialFire fires whenever the
 * shot timer wraps. UnregisterPooled clears the per-life state so that GoPooled and the next entry
 * start fresh.
 */
using System.Collections;
using UnityEngine;

public class VGuard : Character
{
    /// <summary>
    /// Set to Attacking by StartChargeUp, which blocks retargeting in RoutineFly and turning in
    /// RoutineGrounded while it holds.
    /// </summary>
    protected enum VGuardAttackStatus
    {
        NotAttacking,
        Attacking,
    }

    /// <summary>
    /// Pairs a speed multiplier target with a change duration; the constructor only copies both
    /// values.
    /// </summary>
    protected struct ChangeSpeedData
    {
        #region Members

        public float SpeedMultiplierTarget;
        public float ChangeDuration;

        #endregion //Members

        public ChangeSpeedData(float speedMultiplierTarget, float changeDuration)
        {
            SpeedMultiplierTarget = speedMultiplierTarget;
            ChangeDuration = changeDuration;
        }
    }

    /// <summary>
    /// Chooses how RoutineFly starts: Normal begins the aerial-fire loop at once, while FlyIn first
    /// runs FFM.StartFlyIn and starts firing in FinishedFlyingIn.
    /// </summary>
    protected enum VGuardEntryMode
    {
        Normal,
        FlyIn,
    }

    #region Editor Settings

    /// <summary>
    /// UpdateLate indexes entries 0 and 1 of both arm arrays, so each must hold at least two
    /// transforms.
    /// </summary>
    [SerializeField] protected Transform[] LeftArmArray = null;
    [SerializeField] protected Transform[] RightArmArray = null;
    [SerializeField] private ParticleSystem DownwardThrusterPTFX = null;
    [SerializeField] protected Transform Turret2 = null;
    [SerializeField] private ParticleSystem BitsExplosionPTFX = null;

    [SerializeField] protected EnemySplineMovementModule SplineMovementModule = null;
    [SerializeField] protected FreeFlightModule FFM = null;
    [SerializeField] private DamageCollider DamageCollider = null;

    /// <summary>
    /// Every entry is played by StartChargeUp and stopped on unregister; StartChargeUp iterates it
    /// without a null check.
    /// </summary>
    [SerializeField] protected ChargeUpFX[] ChargeUpArray = null;
    [SerializeField] protected float AerialFireIntervalMin = 2.4f;
    [SerializeField] protected float AerialFireIntervalMax = 3.2f;
    [SerializeField] protected float AerialFireChargeDuration = 0.55f;

    [SerializeField] private SoundData[] EntranceSoundArray = null;
    [SerializeField] private SoundData[] DeathSoundArray = null;
    [SerializeField] private FrozenFallModule FrozenFallModule = null;

    #endregion // Editor Settings

    /// <summary>
    /// Line-of-sight range used for aerial aiming and for the take-off turn check.
    /// </summary>
    const float SightDistance = 16f;

    /// <summary>
    /// SmoothDampAngle velocity state for RotAngle; UnregisterPooled zeroes it so a reused guard
    /// does not inherit old momentum.
    /// </summary>
    float RotAngleVelRef;
    protected const float RotDuration = 0.4f;
    float ArmAimAngleVelocityRef;
    /// <summary>
    /// Smoothing time for ArmAimAngle in UpdateLate.
    /// </summary>
    const float ArmAimTime = 0.25f;

    #region Properties

    /// <summary>
    /// Probability in [0,1] compared against Random.value; 0.4 plays the entrance sound on about
    /// four of every ten calls.
    /// </summary>
    protected virtual float EntranceSoundChance => 0.4f;
    /// <summary>
    /// When true, freezing kills the guard outright and a frozen death becomes a frozen fall; when
    /// false, freezing is passed to FFM.Freeze.
    /// </summary>
    protected virtual bool FreezeFalls => true;
    protected override bool DropItemOnExplode => false;
    protected virtual float TurnDuration { get { return 0.35f; } }
    /// <summary>
    /// Minimum horizontal distance from the flight target before RoutineFly turns the guard around,
    /// which stops it flipping back and forth near the target.
    /// </summary>
    protected virtual float TurnDistanceLimit { get { return 0.25f; } }
    /// <summary>
    /// Pitch limits passed to EnemyControl when aiming at the target in UpdateRotAngleToTarget.
    /// </summary>
    protected virtual float BodyPitchAngleLimitUpper { get { return 40f; } }
    protected virtual float BodyPitchAngleLimitLower { get { return -40f; } }

    protected Vector3 Turret2Point => Turret2.transform.position;
    protected Vector3 Turret2Dir => Turret2.transform.forward;

    protected MovementBarricade Barricade { get; set; }

    protected bool IsGrounded { get; set; }
    protected virtual bool ImmediatelyExplodeUponDeath => true;
    protected override bool AutoReturnToPool => false;
    protected float RotAngle { get; set; }
    protected float RotAngleTarget { get; set; }
    /// <summary>
    /// Fraction of RotAngle applied to the body while flying; 0.5 turns a 30 degree aim target into
    /// a 15 degree body pitch.
    /// </summary>
    protected virtual float BodyPitchAngleMultiplier { get { return 0.5f; } }
    /// <summary>
    /// Scales the body aim angle into ArmAimAngleTarget; a value of 0 or below leaves the arm
    /// target unchanged.
    /// </summary>
    protected virtual float ArmPitchMultplier { get { return 0.5f; } }

    /// <summary>
    /// Scales RotDuration in RoutineFly; reset to 1 on init and pooling.
    /// </summary>
    protected float RotDurationMultiplier { get; set; }

    /// <summary>
    /// Sign of the horizontal flight offset, +1 or -1, flipped with hysteresis in RoutineFly and
    /// set by TakeOff.
    /// </summary>
    int TargetSide { get; set; }

    bool IsUpsideDown { get; set; }

    protected virtual float SurfaceOffset => 0.65f;
    protected virtual bool CanChangeAngleToFaceTarget => true;
    float Speed { get; set; }
    protected Quaternion GroundRotation { get; set; }
    Quaternion CeilingRotation { get; set; }
    protected VGuardAttackStatus AttackStatus { get; set; }
    protected bool IsSplinePathSpawning { get; set; }
    protected virtual bool RotatesToFacePlayerWhilstStanding => true;
    protected override bool AutoMakeVisibleWhenRestoringFromPool => false;

    float ArmAimAngle { get; set; }
    protected float ArmAimAngleTarget { get; set; }

    LateUpdater LateUpdater { get; set; }

    protected virtual float TargetDistanceMinX => 4f;
    protected virtual float TargetDistanceMaxX => 6.5f;
    /// <summary>
    /// Registered by VGuardSetup as the single HP phase for grounded guards; crossing it makes
    /// SetPhase trigger TakeOff.
    /// </summary>
    protected virtual float TakeOffHPPercent => 0.6f;
    bool DroppingDown { get; set; }

    public override Vector3 PersonalRight { get; set; }

    protected Function FFMUpdateFunction { get; set; }

    /// <summary>
    /// The setter is empty, so assignments have no effect unless a subclass overrides it.
    /// </summary>
    protected virtual bool UseFFMToDetermineSplinePathSpeed { get { return true; } set { } }
    protected virtual float SplinePathSpeed => 0f;
    protected virtual float TakenHeavyDamageKnockbackForce => 4f;

    protected bool CanChangeScreenTargetSide { get; set; }
    protected virtual bool IsBoss { get; set; }

    /// <summary>
    /// Seconds since the flight target offset was last re-picked; FinishedFlyingIn sets it to 100
    /// so the first check afterwards re-picks at once.
    /// </summary>
    protected float DestinationTimer { get; set; }

    /// <summary>
    /// Timer read from CurrentGameData; each guard reads it through its own ShotTimerOffset, which
    /// staggers when guards fire.
    /// </summary>
    protected StageTimer ShotTimer { get; set; }
    protected float ShotTimerOffset { get; set; }

    #endregion // Properties

    #region Unity, Init

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);
        InitiatePrivate();
    }

    /// <summary>
    /// Shared by Initiate and InitiatePooled: hides the guard, starts TargetSide at +1 and points
    /// FFM at the player.
    /// </summary>
    void InitiatePrivate()
    {
        IsVisible = false;
        TargetSide = 1;
        RotDurationMultiplier = 1f;
        FFM.SetTargetMode(FreeFlightTargetMode.Player);

        if (ChargeUpArray != null)
        {
            foreach (ChargeUpFX c in ChargeUpArray)
            {
                c.BaseInitiate(RunnerStage);
            }
        }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // The animator stays off until Spawn or the first entry into view turns it on.
        Animator.enabled = false;

        InitiatePrivate();

        // Only token-placed guards are set up here; others need an explicit VGuardSetup call.
        if (EnemyToken != null)
        {
            VGuardSetupFromToken();
        }
    }

    public override void GoPooled()
    {
        base.GoPooled();
        // Clears the attack state left from a previous life so retargeting and turning are not
        // blocked after reuse.
        AttackStatus = VGuardAttackStatus.NotAttacking;
        RotDurationMultiplier = 1f;
        FFM.ResetForPooledEnemy();

        if (EnemyToken != null)
        {
            VGuardSetupFromToken();
        }

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    /// <summary>
    /// Reads orientation from the token's scale signs: a negative Y scale means ceiling-mounted,
    /// and a negative Z scale means facing -1.
    /// </summary>
    void VGuardSetupFromToken()
    {
        int facingDir = 1;
        bool isUpsideDown = false;

        if (EnemyToken.transform.localScale.y < 0)
        {
            isUpsideDown = true;
        }

        if (EnemyToken.transform.localScale.z < 0)
        {
            facingDir = -1;
        }

        VGuardSetup(EnemyToken.transform.position, EnemyToken.transform.rotation, EnemyToken.Grounded, EnemyToken.Barricade, facingDir,
            isUpsideDown);
    }

    /// <summary>
    /// Sets axes, rotations, facing and FFM, and for grounded guards also the ceiling flag, the
    /// take-off phase and snapping to the surface; the grounded steps rely on the rotations set
    /// first.
    /// </summary>
    public virtual void VGuardSetup(Vector3 pos, Quaternion groundRotation, bool grounded, MovementBarricade barricade, int facingDir, bool isUpsideDown)
    {
        #region Position, orientation

        Barricade = barricade;

        if (EnemyToken != null && EnemyToken.EnemyGroup != null)
        {
            EnemyToken.EnemyGroup.SetDeathAndUnregisterFunctions(this);
        }

        // A barricade overrides both the main route axes and the passed groundRotation.
        if (Barricade != null)
        {
            PersonalUp = barricade.transform.up;
            PersonalForward = barricade.transform.forward;
            PersonalRight = barricade.transform.right;
            GroundRotation = barricade.RotationRight;
        }
        else
        {
            PersonalUp = MainRouteUp;
            PersonalForward = MainRouteForward;
            PersonalRight = MainRouteRight;
            GroundRotation = groundRotation;
        }

        GetShotTimerOffset();
        transform.position = pos;
        // Needs GroundRotation and PersonalRight set above; turns the ground orientation 180
        // degrees about the right axis to get the ceiling orientation.
        CeilingRotation = GroundRotation * Quaternion.AngleAxis(180f, PersonalRight);
        Rotation = GroundRotation;
        FacingDir = facingDir;
        // Passes FFMUpdateFunction as it stands now, so a subclass must set it before this call.
        FFM.Initiate(FFMUpdateFunction, null, barricade);

        // Sets the swivel's starting yaw to match the facing: 180 degrees for -1, 0 otherwise.
        if (facingDir == -1)
        {
            SwivelTrans.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        }
        else
        {
            SwivelTrans.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }

        IsGrounded = grounded;

        #endregion // Position, orientation

        #region Set Grounded

        if (grounded)
        {
            IsUpsideDown = isUpsideDown;

            if (IsUpsideDown)
            {
                Rotation = CeilingRotation;
            }

            AddPhases(new float[] { TakeOffHPPercent });

            // Runs after Rotation and IsUpsideDown are set, because the raycast direction depends
            // on IsUpsideDown.
            ConnectToSurface();
        }

        transform.rotation = Rotation; 

        #endregion // Set Grounded
    }

    /// <summary>
    /// Virtual, so subclasses can pick another timer; this version takes the game-wide VGuard timer
    /// and an offset from it.
    /// </summary>
    protected virtual void GetShotTimerOffset()
    {
        ShotTimer = CurrentGameData.VGuardShotTimer;
        ShotTimerOffset = ShotTimer.GetTimerOffset;
    }

    /// <summary>
    /// Marks the guard for the fly-in branch of BeginEntryActions and sets the destination ahead of
    /// time, with terrain collision off so it can descend through geometry.
    /// </summary>
    public void DropDown(FlyInDestinationData flyInDestinationData)
    {
        FFM.SetFlyInDestination(flyInDestinationData);
        FFM.EnableTerrainCollider(false);
        PlayAnim(Constants.AnimationStates.Fly);
        DroppingDown = true;
    }

    public override void Spawn(SpawnType spawnType)
    {
        Animator.enabled = true;

        // Instant and FlyIn only make the guard visible; flight itself waits for BeginEntryActions
        // on first view. SplinePath takes physics movement off and follows the token's path.
        switch (spawnType)
        {
            case SpawnType.Instant:
                IsVisible = true;
                FFM.EnableTerrainCollider(true);
                break;
            case SpawnType.SplinePath:
                IsVisible = true;
                PlayAnim(Constants.AnimationStates.Fly);
                FFM.EnableTerrainCollider(false);
                IsSplinePathSpawning = true;
                SetRBMovementMode(false);
                ConnectToSplinePath(EnemyToken.SplinePath);
                PlayEntranceSound(Random.Range(0.5f, 1f));
                break;
            case SpawnType.FlyIn:
                IsVisible = true;
                break;
            case SpawnType.Special:
                RunSpecialSpawn();
                break;
        }
    }

    protected virtual void RunSpecialSpawn() { }

    protected void PlayEntranceSound(float delay)
    {
        if (Random.value <= EntranceSoundChance)
        {
            StartCoroutine(RoutinePlayEntranceSound(delay));
        }
    }

    /// <summary>
    /// Timer runs from 0 to 1 in steps of deltaTime/delay, only while the stage updates; with delay
    /// 0.5, about 0.5 seconds of unpaused time pass before the sound. Dying first cancels the
    /// sound.
    /// </summary>
    IEnumerator RoutinePlayEntranceSound(float delay)
    {
        float timer = 0f;

        while (timer < 1f && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / delay);
            }

            yield return null;
        }

        if (IsAlive && EntranceSoundArray != null && EntranceSoundArray.Length > 0)
        {
            // Picks one clip uniformly from the array.
            SoundPlayer.PlaySound(EntranceSoundArray[Random.Range(0, EntranceSoundArray.Length)], CentralPoint);
        }
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();
        Animator.enabled = true;
        // A new LateUpdater is added on each first view and destroyed in UnregisterPooled, which
        // also resets HasComeIntoActiveViewForFirstTime so this runs again after reuse.
        LateUpdater = gameObject.AddComponent<LateUpdater>();
        LateUpdater.LateUpdateFunction = UpdateLate;
        BeginEntryActions();
    }

    /// <summary>
    /// Chooses the entry path in priority order: drop-down or fly-in first, then grounded, then
    /// plain flight unless a spline path is still in progress (that case starts flight in
    /// ReachedEndOfPath).
    /// </summary>
    protected virtual void BeginEntryActions()
    {
        IsVisible = true;

        // Spline-spawning guards keep their colliders as they are while they follow the path.
        if (IsSplinePathSpawning == false)
        {
            EnableAllColliders(true);
        }

        if (DroppingDown || (EnemyToken != null && EnemyToken.SpawnType == SpawnType.FlyIn))
        {
            FFM.EnableTerrainCollider(false);
            PlayAnim(Constants.AnimationStates.Fly);
            PlayEntranceSound(Random.Range(0.2f, 0.3f));

            if (EnemyToken != null)
            {
                // The token's destination replaces anything set earlier by DropDown.
                FFM.SetFlyInDestination(new FlyInDestinationData(EnemyToken.FlyInDestination.transform.position, EnemyToken.FlyInDestination.transform.forward, 1f));
            }

            StartFlight(VGuardEntryMode.FlyIn);
        }
        else if (IsGrounded)
        {
            StartCoroutine(RoutineGrounded());
        }
        else if (IsSplinePathSpawning == false)
        {
            PlayAnim(Constants.AnimationStates.Fly);
            StartFlight(VGuardEntryMode.Normal);
            PlayEntranceSound(Random.Range(1f, 1.5f));
        }
    }

    /// <summary>
    /// Does nothing once dead, so late callbacks cannot restart flight.
    /// </summary>
    protected void StartFlight(VGuardEntryMode entryMode)
    {
        if (IsAlive)
        {
            FFM.EnableFreeFlight(true);
            StartCoroutine(RoutineFly(entryMode));
        }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);

        if (inView == false)
        {
            // Leaving view removes a live guard, except during a spline spawn, whose path may run
            // outside the view.
            if (IsAlive && IsSplinePathSpawning == false)
            {
                RemoveInstantly();
            }
        }
    }

    public override void RemoveInstantly()
    {
        // Pooled guards are hidden and returned to the pool after two seconds of updating time,
        // instead of being destroyed.
        if (IsPooled)
        {
            IsVisible = false;
            StartCoroutine(RoutineDeactivateAfterPooledDeath());
        }

        base.RemoveInstantly();
    }

    #endregion //Unity, Init

    #region Update, Turning

    public override void UpdateLate()
    {
        // Eases the arm angle toward the target set by UpdateRotAngleToTarget, using ArmAimTime as
        // the smoothing time.
        ArmAimAngle = Mathf.SmoothDamp(ArmAimAngle, ArmAimAngleTarget, ref ArmAimAngleVelocityRef, ArmAimTime);

        // Adds half of the smoothed angle to the local Z rotation of the first two transforms of
        // each arm array.
        Vector3 armArrayRot = new Vector3(0f, 0f, ArmAimAngle * 0.5f);

        for (int i = 0; i < 2; i++)
        {
            LeftArmArray[i].transform.localEulerAngles += armArrayRot;
            RightArmArray[i].transform.localEulerAngles += armArrayRot;
        }
    }

    /// <summary>
    /// Builds a Vector2 and returns it as a Vector3, so the Z offset is always 0.
    /// </summary>
    protected virtual Vector3 GetTargetDistance => new Vector2(GetTargetDistanceX, GetTargetDistanceY);

    /// <summary>
    /// Random distance in [TargetDistanceMinX, TargetDistanceMaxX], signed by TargetSide, cut to
    /// 20% when out of hit view, plus CamSpeed; e.g. 5 with TargetSide -1 out of view gives -1 +
    /// CamSpeed.
    /// </summary>
    protected virtual float GetTargetDistanceX
    {
        get
        {
            float mul = 1.0f;

            if (InHitView == false)
            {
                mul = 0.2f;
            }

            return Random.Range(TargetDistanceMinX, TargetDistanceMaxX) * TargetSide * mul +
                   RunnerStage.CamSpeed;
        }
    }

    protected virtual float GetTargetDistanceY => Random.Range(-1.5f, 1.5f);

    public override void UpdateFixed()
    {
        base.UpdateFixed();

        if (FixedUpdateFunction != null)
        {
            FixedUpdateFunction();
        }
    }

    /// <summary>
    /// Main flight loop: it runs each fixed step while alive and updates heading, target offset and
    /// pitch. When ImmediatelyExplodeUponDeath is false, it then eases the pitch back to level for
    /// as long as the coroutine keeps running.
    /// </summary>
    IEnumerator RoutineFly(VGuardEntryMode entryMode)
    {
        if (DownwardThrusterPTFX != null)
        {
            DownwardThrusterPTFX.Play();
        }

        float targetRandomRate = 0.75f;

        FFM.TargetAxisOffset = GetTargetDistance;
        // Flight has begun, which also stops RoutineUpdateSplineMovement at its next step.
        IsSplinePathSpawning = false;

        switch (entryMode)
        {
            case VGuardEntryMode.Normal:
                StartAerialActions(true);
                break;
            case VGuardEntryMode.FlyIn:
                FFM.StartFlyIn(FinishedFlyingIn);
                break;
        }

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Turning and retargeting wait until the fly-in is over and no attack is running.
                if (FFM.FlyingIn == false && AttackStatus == VGuardAttackStatus.NotAttacking) 
                {
                    // A turn starts only when the guard faces away from the target and is more
                    // than TurnDistanceLimit from it horizontally.
                    if (TurnModule.IsTurning == false && FFM.IsFacingTarget == false)
                    {
                        if (FFM.AxisDistanceFromTargetAbs.x > TurnDistanceLimit)
                        {
                            TurnModule.Turn(-FacingDir, TurnDuration, 0f, false, false);
                        }
                    }
                    DestinationTimer += Time.deltaTime;

                    // Re-picks the target offset every 0.75 seconds of updating time.
                    if (DestinationTimer >= targetRandomRate)
                    {
                        DestinationTimer = 0f;

                        if (CanChangeScreenTargetSide)
                        {
                            // Hysteresis on the stage-to-target X distance: the side flips to -1
                            // once the distance drops below 2, and back to +1 only once it exceeds
                            // 4, so values between 2 and 4 keep the current side.
                            float XDist = RunnerStage.AxisPosition.x - EnemyControl.TargetAxisPosition.x;

                            if (TargetSide == 1)
                            {
                                if (XDist < 2f)
                                {
                                    TargetSide = -1;
                                }
                            }
                            else
                            {
                                if (XDist > 4f)
                                {
                                    TargetSide = 1;
                                }
                            }
                        }

                        FFM.TargetAxisOffset = GetTargetDistance;
                    }
                }

                // Pitch smoothing runs every step even while attacking, so the body keeps
                // following the aim target during a charge.
                RotAngle = Mathf.SmoothDampAngle(RotAngle, RotAngleTarget, ref RotAngleVelRef,
                                                 RotDuration * RotDurationMultiplier);
                UpdateRotAngle(BodyPitchAngleMultiplier);
                RB.MoveRotation(Rotation);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        // With delayed explosion, the body keeps levelling out after death; with full multiplier
        // 1, RotAngle eases toward 0.
        if (ImmediatelyExplodeUponDeath == false)
        {
            while (true) 
            {
                if (Stage.CanUpdate)
                {
                    RotAngle = Mathf.SmoothDampAngle(RotAngle, 0f, ref RotAngleVelRef, RotDuration);
                    UpdateRotAngle(1f);
                    RB.MoveRotation(Rotation);
                }

                yield return RunnerStage.YieldFixedUpdate;
            }
        }
    }

    /// <summary>
    /// Pitches GroundRotation about its local X axis by -RotAngle times the multiplier.
    /// </summary>
    protected virtual void UpdateRotAngle(float multiplier)
    {
        Rotation = GroundRotation * Quaternion.AngleAxis(-RotAngle * multiplier, Vector3.right);
    }

    /// <summary>
    /// Called by FFM when the fly-in ends: terrain collision is restored and the offset timer
    /// forced past 0.75 so a new target offset is picked on the next step.
    /// </summary>
    protected virtual void FinishedFlyingIn()
    {
        FFM.EnableTerrainCollider(true);
        FFM.ResetOutOfBoundsCounter();
        DestinationTimer = 100f;
        StartAerialActions(true);
    }

    protected virtual void StartAerialActions(bool firstTime)
    {
        StartCoroutine(RoutineAerialFire(firstTime));
    }

    /// <summary>
    /// Fires when the shared timer's counter wraps, meaning it comes out lower than the previous
    /// frame's value, while the guard has line of sight. The first value is lowered by 0.1 so the
    /// first frame cannot count as a wrap. For example, 0.95 followed by 0.02 triggers a shot.
    /// </summary>
    protected virtual IEnumerator RoutineAerialFire(bool firstTime)
    {
        float counter = ShotTimer.GetCounterFromOffset(ShotTimerOffset) - 0.1f;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Runs every frame, so aiming is updated even on frames without a shot.
                bool lineOfSight = UpdateRotAngleToTarget();
                float counterNew = ShotTimer.GetCounterFromOffset(ShotTimerOffset);

                if (counterNew < counter && lineOfSight == true)
                {
                    StartCoroutine(RoutineUnleashAerialShots());
                }
                
                counter = counterNew;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Skipped when FFM reports out of bounds. Otherwise it slows FFM, plays the charge FX, waits
    /// AerialFireChargeDuration seconds of updating time (0.55 by default), then starts the volley.
    /// Dying during the charge cancels the volley.
    /// </summary>
    IEnumerator RoutineUnleashAerialShots()
    {
        float timer = 0f;

        if (FFM.IsOutOfBounds == false && IsAlive)
        {
            bool isCharging = true;
            FFM.ChangeSpeedMultiplier(0.2f, 0.5f);
            StartChargeUp();

            while (IsAlive && isCharging)
            {
                if (Stage.CanUpdate)
                {
                    timer += Time.deltaTime;

                    if (timer >= AerialFireChargeDuration)
                    {
                        isCharging = false;
                        StartCoroutine(RoutineAerialFireVolley());
                    }
                }

                yield return null;
            }
        }
    }

    /// <summary>
    /// Sets the body and arm aim targets from the direction to the target, or resets both to 0
    /// without sight or hit view. Returns the sight result whether or not aiming is allowed.
    /// </summary>
    protected bool UpdateRotAngleToTarget()
    {
        bool hasSight = EnemyControl.HasLineOfSightToTarget(CentralPoint, SightDistance);

        if (CanChangeAngleToFaceTarget)
        {
            if (hasSight == true && InHitView == true)
            {
                Vector2 normAimToTarget = EnemyControl.DirToTargetAxisPositionWithAngleLimit(AxisPosition, BodyPitchAngleLimitUpper, BodyPitchAngleLimitLower);

                if (FacingDir == 1)
                {
                    // For facing +1, a direction angle of 60 gives a body target of 30 and, with
                    // multiplier 0.5, an arm target of 15.
                    RotAngleTarget = 90f - Calculations.GetAngle(normAimToTarget);

                    if (ArmPitchMultplier > 0f)
                    {
                        ArmAimAngleTarget = RotAngleTarget * ArmPitchMultplier;
                    }
                }
                else
                {
                    // Mirrored case: an angle of 60 gives a body target of 210 and an arm target
                    // of (60 + 90) times 0.5, which is 75.
                    float rotTargetMirrored = Calculations.GetAngle(normAimToTarget);
                    RotAngleTarget = 270f - rotTargetMirrored;

                    if (ArmPitchMultplier > 0f)
                    {
                        ArmAimAngleTarget = (rotTargetMirrored + 90f) * ArmPitchMultplier;
                    }
                }
            }
            else
            {
                RotAngleTarget = 0f;
                ArmAimAngleTarget = 0f;
            }
        }

        return hasSight;
    }

    protected virtual void StartChargeUp()
    {
        AttackStatus = VGuardAttackStatus.Attacking;

        foreach (ChargeUpFX c in ChargeUpArray)
        {
            c.Play();
        }
    }

    /// <summary>
    /// Base volley only waits one frame; subclasses provide the shots.
    /// </summary>
    protected virtual IEnumerator RoutineAerialFireVolley()
    {
        yield return null;
    }

    #endregion // Update, Turning

    #region Grounded Actions

    protected virtual void StartGroundedFire()
    {
    }

    /// <summary>
    /// Checks every 0.15 seconds while grounded. It turns to face the target when the target is
    /// more than 1 unit behind and in sight within 15 units, then takes off once the guard's lead
    /// over the stage falls below the token's SpecialF. For example, guard x 12, stage x 5 and
    /// SpecialF 8 give 7, which is below 8, so it takes off.
    /// </summary>
    protected IEnumerator RoutineGrounded()
    {
        StartGroundedFire();
        float turnDistanceLimit = 1f;

        YieldInstruction distanceCheckInterval = new WaitForSeconds(0.15f);

        while (IsAlive && IsGrounded)
        {
            if (Stage.CanUpdate)
            {
                if (AttackStatus == VGuardAttackStatus.NotAttacking && TurnModule.IsTurning == false)
                {
                    if (RotatesToFacePlayerWhilstStanding)
                    {
                        if (EnemyControl.HasLineOfSightToTarget(CentralPoint, 15.0f))
                        {
                            float distX = EnemyControl.TargetAxisPosition.x - AxisPosition.x;

                            if (FacingDir == 1)
                            {
                                if (distX < -turnDistanceLimit)
                                {
                                    TurnModule.Turn(-1, 0.2f, 0f, false, false);
                                }
                            }
                            else
                            {
                                if (distX > turnDistanceLimit)
                                {
                                    TurnModule.Turn(1, 0.2f, 0f, false, false);
                                }
                            }
                        }
                    }

                    if (TurnModule.IsTurning == false)
                    {
                        // Compares along Y instead of X for tokens placed on the Y axis.
                        if (EnemyToken.IsOnYAxis == false)
                        {
                            if ((AxisPosition.x - RunnerStage.AxisPosition.x) < EnemyToken.SpecialF)
                            {
                                TakeOff();
                            }
                        }
                        else
                        {
                            if ((AxisPosition.y - RunnerStage.AxisPosition.y) < EnemyToken.SpecialF)
                            {
                                TakeOff();
                            }
                        }
                    }
                }
            }

            yield return distanceCheckInterval;
        }
    }

    /// <summary>
    /// Turns toward the target and sets TargetSide opposite to the turn. A guard at greater X than
    /// the target turns -1 and gets TargetSide +1, so its flight offset keeps it on the side it
    /// already occupies.
    /// </summary>
    protected virtual void TakeOff()
    {
        if (IsAlive)
        {
            PlayEntranceSound(0.3f);

            float targetXDist = AxisPosition.x - EnemyControl.TargetAxisPosition.x;
            int targetSide = 1;

            if (targetXDist > 0f)
            {
                targetSide = -1;
            }

            // With a facing set, the turn needs line of sight; with FacingDir 0 it always turns,
            // slower and with a 0.5 delay.
            if (FacingDir != 0)
            {
                if (EnemyControl.HasLineOfSightToTarget(CentralPoint, SightDistance))
                {
                    TurnModule.Turn(targetSide, 0.5f, 0f, false, false);
                }
            }
            else
            {
                TurnModule.Turn(targetSide, 0.75f, 0.5f, false, false);
            }

            TargetSide = -targetSide;
            IsGrounded = false;

            PlayAnim(Constants.AnimationStates.Mech.TakeOff);
            StartCoroutine(RoutineTakeOff());
        }
    }

    /// <summary>
    /// After 0.14 seconds of updating time, switches to physics movement and pushes the guard off
    /// its surface. It then eases out of ceiling orientation and Z depth if needed, and starts
    /// normal flight.
    /// </summary>
    IEnumerator RoutineTakeOff()
    {
        float timer = 0f;

        while (IsAlive && timer < 0.14f)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
            }

            yield return null;
        }

        if (IsAlive)
        {
            Vector3 dir = PersonalUp;

            if (IsUpsideDown)
            {
                dir = -PersonalUp;
            }

            FFM.Dir = dir;
            SetRBMovementMode(true);

            // Impulse of 2 away from the surface, plus CamSpeed along the route's right axis when
            // heading for the +1 side on an X-axis route.
            Vector3 airForce = dir * 2f;

            if (TargetSide == 1 && EnemyToken.IsOnYAxis == false)
            {
                airForce += MainRouteRight * RunnerStage.CamSpeed;
            }

            RB.AddForce(airForce, ForceMode.Impulse);

            bool changeZDepth = false;
            float changeZAccelerationDuration = 0f;

            if (EnemyToken != null)
            {
                if (Mathf.Approximately(EnemyToken.OffsetZ, 0f) == false)
                {
                    changeZDepth = true;
                    const float speed = 4.5f;
                    // Depth change runs at 4.5 units per second; OffsetZ 3 gives about 0.67
                    // seconds, which also becomes the flip duration.
                    changeZAccelerationDuration = Mathf.Abs(EnemyToken.OffsetZ) / speed;
                }
            }

            if (IsAlive)
            {
                if (IsUpsideDown || changeZDepth)
                {
                    float rotationTime = 0f;
                    float rotationDuration = 0.6f;

                    if (changeZDepth)
                    {
                        rotationDuration = changeZAccelerationDuration;
                    }

                    while (rotationTime < 1f && IsAlive)
                    {
                        if (Stage.CanUpdate)
                        {
                            rotationTime = Mathf.MoveTowards(rotationTime, 1f, Time.deltaTime / rotationDuration);
                            float rotationEaseTime = Calculations.GetEaseValue(rotationTime, EaseType.EaseInOutSine);

                            if (IsUpsideDown)
                            {
                                Rotation = Quaternion.Slerp(CeilingRotation, GroundRotation, rotationEaseTime);
                            }

                            if (changeZDepth)
                            {
                                // Each step moves the guard by the gap between its current depth
                                // along PersonalForward from the route position and the eased
                                // depth target, so it reaches depth 0 when the easing reaches 1.
                                float zPosReduct = Mathf.Lerp(EnemyToken.OffsetZ, 0f, rotationEaseTime);

                                float zAxisDist = Vector3.Dot(PersonalForward, transform.position - RunnerStage.RoutePosition);

                                zAxisDist = zPosReduct - zAxisDist;

                                Vector3 dist = PersonalForward * zAxisDist;

                                RB.MovePosition(RB.position + dist);
                            }

                            RB.MoveRotation(Rotation);
                        }

                        yield return RunnerStage.YieldFixedUpdate;
                    }

                    StartFlight(VGuardEntryMode.Normal);
                }
                else
                {
                    StartFlight(VGuardEntryMode.Normal);
                }
            }
        }
    }

    /// <summary>
    /// Raycasts up to 3 units from CentralPoint toward the surface (down, or up when on the
    /// ceiling) and places the guard SurfaceOffset units from the hit point. A miss leaves the
    /// position unchanged and returns false.
    /// </summary>
    bool ConnectToSurface()
    {
        float lineLength = 3f;
        Vector3 dir = -PersonalUp;

        if (IsUpsideDown)
        {
            dir = PersonalUp;
        }

        RaycastHit rch;

        if (Physics.Raycast(CentralPoint, dir, out rch, lineLength, ReferenceHolder.LayerMaskTerrain, QueryTriggerInteraction.Ignore))
        {
            transform.position = rch.point - (dir * SurfaceOffset);
            return true;
        }

        return false;
    }

    public override void TurnModuleUpdate(float turnAngle)
    {
        // Turn angle is applied as negative yaw on the swivel, matching the 180 degree yaw
        // VGuardSetup uses for facing -1.
        SwivelTrans.transform.localEulerAngles = new Vector3(0f, -turnAngle, 0f);
    }

    #endregion // Grounded Actions

    #region On Spline Path

    /// <summary>
    /// Path speed is FFM.MaximumSpeed or SplinePathSpeed (0 by default). The end-of-path callback
    /// hands over to flight, and the update coroutine stops once IsSplinePathSpawning is cleared.
    /// </summary>
    protected void ConnectToSplinePath(EnemySplinePath splinePath)
    {
        if (UseFFMToDetermineSplinePathSpeed)
        {
            Speed = FFM.MaximumSpeed;
        }
        else
        {
            Speed = SplinePathSpeed;
        }

        SplineMovementModule.SetupSplineMovement(this, splinePath, Speed, 0f, 0f, false, null, true);
        SplineMovementModule.SplineMover.EndOfPathFunction = ReachedEndOfPath;
        StartCoroutine(RoutineUpdateSplineMovement());
    }

    IEnumerator RoutineUpdateSplineMovement()
    {
        while (IsAlive)
        {
            if (IsSplinePathSpawning)
            {
                SplineMovementModule.UpdateFixed();
            }
            else
            {
                break;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Carries the path's momentum into free flight: the heading comes from the mover's rotation,
    /// and the velocity is that heading times the mover's speed multiplier times the module speed.
    /// </summary>
    protected virtual void ReachedEndOfPath()
    {
        FFM.EnableTerrainCollider(true);
        FFM.Dir = SplineMovementModule.SplineMover.MoverData.Rotation * Vector3.forward;
        FFM.ForceVelocity(FFM.Dir * (SplineMovementModule.SplineMover.MoverData.SpeedMultiplier * SplineMovementModule.Speed), 0f, 0.5f);
        StartFlight(VGuardEntryMode.Normal);
    }

    #endregion // On Spline Path

    #region External Events

    public override void Freeze(bool freeze)
    {
        // With FreezeFalls, freezing kills by setting HP to 0 and unfreezing does nothing.
        if (FreezeFalls)
        {
            if (freeze)
            {
                HP = 0;
            }
        }
        else
        {
            FFM.Freeze(freeze);
        }
    }

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);

        // The damage collider's object is switched on and off together with the other colliders.
        if (DamageCollider != null)
        {
            DamageCollider.gameObject.SetActive(com);
        }
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        // Knockback applies only in the air and only for impact level above 0; attacks with a
        // non-default AttackType get the longer force timings.
        if (IsGrounded == false)
        {
            if (damageData.ImpactLevel > 0)
            {
                if (damageData.AttackType != default(AttackType))
                {
                    FFM.ForceVelocity(damageData.HitDir3D * TakenHeavyDamageKnockbackForce, 0.3f, RotDuration);
                }
                else
                {
                    FFM.ForceVelocity(damageData.HitDir3D * TakenHeavyDamageKnockbackForce, 0.05f, 0.075f);
                }
            }
        }
    }

    /// <summary>
    /// Ignores the phase index: any phase reached while grounded triggers take-off, and airborne
    /// guards ignore it.
    /// </summary>
    protected override void SetPhase(int phase)
    {
        if (IsGrounded)
        {
            TakeOff();
        }
    }

    #endregion // External Events

    #region Death

    protected override void RunDeathAction(DamageData damageData)
    {
        bool ffDeath = false;

        // A guard dying while Frozen switches to FrozenFall before the base death logic runs, and
        // takes the frozen-fall branch below instead of exploding.
        if (FreezeFalls)
        {
            if (BurnHandler.BurnState == BurnStateType.Frozen)
            {
                BurnHandler.BurnState = BurnStateType.FrozenFall;
                ffDeath = true;
            }
        }

        base.RunDeathAction(damageData);
        MeshFX.StopDamageFlash();

        if (DeathSoundArray != null && DeathSoundArray.Length > 0)
        {
            SoundPlayer.PlaySound(DeathSoundArray[Random.Range(0, DeathSoundArray.Length)], CentralPoint);
        }

        if (ffDeath == false)
        {
            // With ImmediatelyExplodeUponDeath false, the body is not exploded here, but pooled
            // guards still return to the pool after two seconds.
            if (ImmediatelyExplodeUponDeath)
            {
                ExplodeParts(damageData, false);
                Explode();
                DropItem(CentralPoint);
            }

            if (IsPooled)
            {
                StartCoroutine(RoutineDeactivateAfterPooledDeath());
            }
        }
        else
        {
            // Frozen-fall death: non-pooled guards are unregistered now; the guard stays visible,
            // parts explode with the frozen flag, and FrozenFallModule takes over using the
            // freeze-trigger damage data.
            if (IsPooled == false)
            {
                UnregisterPooled();
            }

            DropItem(CentralPoint);            
            IsVisible = true;
            ExplodeParts(damageData, true);
            EnemyControl.Activate(false, SpawnType.Instant);
            FrozenFallModule.Go(BurnHandler.BurnOrFreezeTriggerDamageData);
        }
    }

    /// <summary>
    /// End of a frozen fall: explodes, clears the burn state, then returns to the pool after two
    /// seconds or destroys the object.
    /// </summary>
    public override void FrozenExplosion()
    {
        ExplodePrivate();
        BurnHandler.BurnState = BurnStateType.Off;

        if (IsPooled)
        {
            HideForPooledDeath();
            StartCoroutine(RoutineDeactivateAfterPooledDeath());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    #endregion // Death

    #region Pooling

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        if (ChargeUpArray != null)
        {
            foreach (ChargeUpFX c in ChargeUpArray)
            {
                c.Stop();
            }
        }

        // Non-pooled guards release the thruster effect with a 0.5 delay; pooled guards only stop
        // it so it can be reused.
        if (DownwardThrusterPTFX != null)
        {
            if (IsPooled == false)
            {
                ReleasePTFX(DownwardThrusterPTFX, 0.5f);
            }
            else
            {
                DownwardThrusterPTFX.Stop();
            }
        }
    }

    /// <summary>
    /// Resets every per-life value (aim, pitch, spawn flags, attack state, physics and FFM) so the
    /// next GoPooled and first view start from a neutral state.
    /// </summary>
    protected override void UnregisterPooled()
    {
        base.UnregisterPooled();
        HasComeIntoActiveViewForFirstTime = false;
        ArmAimAngle = 0f;
        ArmAimAngleTarget = 0f;
        ArmAimAngleVelocityRef = 0f;
        RotAngle = 0f;
        RotAngleTarget = 0f;
        RotAngleVelRef = 0f;
        IsSplinePathSpawning = false;
        IsGrounded = false;
        DroppingDown = false;
        IsUpsideDown = false;
        AttackStatus = VGuardAttackStatus.NotAttacking;
        FFM.EnableFreeFlight(false);
        FFM.EnableTerrainCollider(false);
        RB.velocity = Vector3.zero;
        SetRBMovementMode(false);
        HideForPooledDeath();

        // Paired with the AddComponent in InActiveViewForFirstTime so each life has exactly one
        // LateUpdater.
        Destroy(LateUpdater);
    }

    #endregion // Pooling

    #region Explosions

    public override void Explode()
    {
        ExplodePrivate();
        base.Explode();
    }

    /// <summary>
    /// Plays the bits effect. A non-pooled normal guard is destroyed, while a non-pooled boss is
    /// only hidden with terrain collision off; pooled guards are left for the pool logic.
    /// </summary>
    void ExplodePrivate()
    {
        if (BitsExplosionPTFX != null)
        {
            BitsExplosionPTFX.Play();

            if (IsPooled == false)
            {
                ReleasePTFX(BitsExplosionPTFX, 4f);
            }
        }

        if (IsPooled == false)
        {
            if (IsBoss == false)
            {
                Destroy(gameObject);
            }
            else
            {
                IsVisible = false;
                FFM.EnableTerrainCollider(false);
            }
        }
    }

    #endregion // Explosions

    #region Coroutines

    /// <summary>
    /// Waits two seconds of updating time, counting only frames where the stage can update, then
    /// returns the enemy to the pool and deactivates the object.
    /// </summary>
    IEnumerator RoutineDeactivateAfterPooledDeath()
    {
        float timer = 0f;
        float duration = 2f;

        while (timer < duration)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
            }

            yield return null;
        }

        EnemyControl.ReturnToPool();
        gameObject.SetActive(false);
    }

    #endregion // Coroutines

    /// <summary>
    /// Requires MeshFX.MeshList to hold at least four entries; it sets _IsVisible directly instead
    /// of going through the IsVisible property.
    /// </summary>
    protected virtual void HideForPooledDeath()
    {
        MeshFX.MeshList[3].Renderer.enabled = false;
        _IsVisible = false;
    }
}
