/*
 * Drives the player character: it holds HP, energy and boost fuel behind clamping setters that
 * push every change to the HUD, moves a 2D route-space Position that is mapped onto a 3D
 * Position3D, and resolves terrain, screen-edge and crush contacts. On each physics step while
 * PlayerControl.PlayerDeath.IsVisible is true, UpdateMovement integrates Velocity into Position
 * and projects it to 3D. UpdateCollisions then corrects Position3D with capsule casts and
 * depenetration and copies the result back into Position, and only after that is the rigidbody
 * moved. Per-frame timers in UpdateNonFixed regenerate energy, recover temporary slowdowns and
 * decay wind and crush-contact windows. Automatic rules and manual input share turning through
 * AutoTurnTargetDir and ManualTurnTargetDir, and ManualTurnOn decides which of the two reaches
 * TurnModule. Initiate has to run first, because it builds the directional cast table and sets the
 * speed, acceleration and skin width that movement and collision read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Player : Character
{
    #region Declarations
    public override bool IsPlayer { get { return true; } }
    /// <summary>
    /// HP is clamped to [0, HPMax] using the HPMax from before this write. A drop also lowers
    /// HPMax, so bonus HP above the module base is lost permanently once it is hit.
    /// </summary>
    public override int HP
    {
        get { return _HP; }
        set
        {
            // Passed to both the HUD and the module manager so they can tell a hit apart from a
            // heal or refill. Both are notified on every write, even when the value is unchanged.
            bool hpDropped = false;
            var newHp = Mathf.Clamp(value, 0, HPMax);
            if (newHp < _HP)
            {
                hpDropped = true;

                // Shrinks the cap only while the ship holds HP above ModuleManager.BaseHP.
                // Example: BaseHP 3, HPMax 5, HP 5, hit to 4 gives HPMax = Clamp(4, 3, 4) = 4. The
                // lower bound keeps the cap from falling under the base.
                if(_HP > ModuleManager.BaseHP)
                {
                    HPMax = Mathf.Clamp(newHp, ModuleManager.BaseHP, newHp);
                }
            }
            _HP = newHp;
            PlayerHUD.UpdateHP(newHp, hpDropped);
            ModuleManager.UpdateHP(newHp, hpDropped);
        }
    }
    int _Energy;
    public int Energy
    {
        get { return _Energy; }
        // Clamped to [0, EnergyMax]. Either unlimited-energy flag pins the value at the maximum
        // whatever was assigned. Spending energy restarts the regeneration delay, so regeneration
        // pauses 0.3 s after the last spend before the 0.15 s ticks in UpdateNonFixed resume.
        // Increases leave the delay alone.
        set
        {
            bool decreaseBarColour = false;
            var newEnergy = Mathf.Clamp(value, 0, EnergyMax);

            if (Stage.UnlimitedEnergyOn || BuffManager.UnlimitedEnergyOn)
            {
                newEnergy = EnergyMax;
            }

            // Example: EnergyMax 100, Energy 100, spend 20 gives 80, the HUD shows a decreasing
            // bar, and the cooldown is reset to 0.3 s.
            if (newEnergy < _Energy && newEnergy < EnergyMax)
            {
                decreaseBarColour = true;
                EnergyPassiveRestorationCD = EnergyStartPassiveRestorationTimeLimit;
            }

            _Energy = newEnergy;
            PlayerHUD.UpdateEnergy(newEnergy, EnergyMax, decreaseBarColour);
        }
    }

    public int EnergyMax;
    /// <summary>
    /// Delays passive regeneration exactly as spending energy would, without changing Energy, so a
    /// stream of weak attacks holds regeneration off.
    /// </summary>
    public void UsedWeakAttack()
    {
        EnergyPassiveRestorationCD = EnergyStartPassiveRestorationTimeLimit;
    }
    int _Fuel;
    /// <summary>
    /// Seconds. The first is the pause after energy is spent and the second is the spacing between
    /// regeneration ticks. Both are also passed elsewhere in this class as animation blend
    /// durations.
    /// </summary>
    const float EnergyStartPassiveRestorationTimeLimit = 0.3f, EnergyPassiveRestorationInterval = 0.15f;
    /// <summary>
    /// Counted down in UpdateNonFixed. Reaching zero triggers one regeneration tick and restarts
    /// the countdown at EnergyPassiveRestorationInterval.
    /// </summary>
    float EnergyPassiveRestorationCD { get; set; }

    FuelStateType _FuelState;
    /// <summary>
    /// Acts only on a real change of state, so the boost bar is not refreshed and the ready effect
    /// is not replayed on every fuel write.
    /// </summary>
    FuelStateType FuelState
    {
        get { return _FuelState; }
        set
        {
            if (_FuelState != value)
            {
                PlayerHUD.BoostBar.SetFuelLevel(value);

                //SOUND + FLASH ON BOOST READY
                if (_FuelState == FuelStateType.NotEnough)
                {
                    // The boost-ready flash fires only when leaving NotEnough, so moving between
                    // EnoughToBoost and Full stays silent.
                    if (value == FuelStateType.EnoughToBoost || value == FuelStateType.Full)
                    {
                        PlayerFX.BoostIsReady();
                    }
                }

                _FuelState = value;
            }
        }
    }
    public enum FuelStateType
    {
        Full, EnoughToBoost, NotEnough
    }
    public int Fuel
    {
        get { return _Fuel; }
        // Fuel is clamped to [0, FuelMax] and pinned at FuelMax under unlimited boost, then
        // classified. Full is checked first, so a full tank reports Full even if FuelMax were
        // below the boost cost. Example: FuelMax 100, BoostFuelCost 30. A value of 100 is Full, 45
        // is EnoughToBoost and 20 is NotEnough, and going from 20 to 45 plays the ready effect.
        set
        {
            _Fuel = Mathf.Clamp(value, 0, FuelMax);

            if (Stage.UnlimitedBoostOn)
            {
                _Fuel = FuelMax;
            }

            if (_Fuel == FuelMax)
            {
                FuelState = FuelStateType.Full;
            }
            else if (_Fuel >= ModuleManager.BoostFuelCost)
            {
                FuelState = FuelStateType.EnoughToBoost;
            }
            else
            {
                FuelState = FuelStateType.NotEnough;
            }

            PlayerHUD.BoostBar.UpdateFuel(_Fuel, FuelMax);
        }
    }
    public int FuelMax;

    public PlayerControl PlayerControl;

    //MOVEMENT
    const float BaseSpeed = 10, SlashSpeed = 5, AccBase = 120, TemporarySpeedRecoverySpeed = 2;
    public const float AccSlashing = 40, AccGrabbed = 40;

    protected PlayerHUD PlayerHUD { get { return Stage.PlayerHUD; } }
    public Vector2 InputDir { get; set; }
    /// <summary>
    /// When set, ReceiveDirectionalInput forwards raw input here and zeroes InputDir, so the ship
    /// stops steering itself while something else consumes the stick.
    /// </summary>
    public FunctionVector2 DirectionalInputFunction { get; set; }
    /// <summary>
    /// Set below 1 by SetTemporarySpeedMultiplier and eased back to 1 in UpdateNonFixed after its
    /// wait time. It multiplies the final step velocity together with SpeedMultiplier.
    /// </summary>
    float TemporarySpeedMultiplier { get; set; }
    public float SpeedMultiplier { get; set; }
    float Speed { get; set; }
    float Acc { get; set; }
    float TemporarySpeedRecoveryWaitTime { get; set; }

    public PlayerWeaponManager WeaponManager;
    public PlayerModuleManager ModuleManager;
    public PlayerBuffManager BuffManager;

    Character FacingTarget { get; set; }
    public Vector2 DirFollow { get; set; }
    int _FacingDir;
    /// <summary>
    /// Compared against 1 elsewhere: 1 means facing along MainRouteRight, and the helpers below
    /// treat any other value as facing the opposite way.
    /// </summary>
    public override int FacingDir { get { return _FacingDir; } set { _FacingDir = value; } }
    public Vector2 FacingDirFixedCamera { get { return Vector2.right * FacingDir; } }
    public Vector3 FacingDirV3 { get { return FacingDir == 1 ? MainRouteRight : -MainRouteRight; } }
    /// <summary>
    /// SlashForwardDir comes from the melee weapon, with 1 when none is equipped, so a slash can
    /// point the result opposite to the facing direction.
    /// </summary>
    public Vector3 FacingDirV3Slash { get { return FacingDirV3 * SlashForwardDir; } }
    public Quaternion FacingDirRot { get { return FacingDir == 1 ? MainRouteData.RotationRight : MainRouteData.RotationLeft; } }
    #endregion

    #region Energy / Orbs = HP
    [SerializeField]
    public PlayerOrbiterController OrbiterController;
    #endregion
    #region Collision
    [SerializeField]
    public PlayerFX PlayerFX;
    [SerializeField]
    public SwordLocker SwordLocker;
    [SerializeField]
    GameObject TestOrb;

    [SerializeField]
    SoundData GrabbedSound;
    [SerializeField]
    public Transform PersonalEnergyBarPointTrans;

    [SerializeField]
    CapsuleCollider CapsuleCollider;
    [SerializeField]
    DamageCollider SmashedAgainstWallDamage;
    /// <summary>
    /// SmoothDamp velocity state for PitchAxis. It must persist between frames for the damping to
    /// stay continuous.
    /// </summary>
    float PitchAxisVelRef;
    /// <summary>
    /// PitchAxisChangeTime is in seconds and doubles as the default duration of every
    /// TurnModule.Turn here. PitchAxisAngleLimit is the pitch in degrees reached at full vertical
    /// input while boosting.
    /// </summary>
    const float PitchAxisChangeTime = 0.2f, PitchAxisAngleLimit = 15f;
    /// <summary>
    /// Degrees between a flattened hit normal and route up: below 45 counts as floor, 45 to 135 as
    /// wall, above 135 as ceiling.
    /// </summary>
    const float SurfaceAngleHigh = 135f, SurfaceAngleLow = 45f;

    readonly List<RaycastHit> m_contacts = new List<RaycastHit>();
    /// <summary>
    /// Fixed buffer for OverlapCapsuleNonAlloc, so at most five overlapping colliders, including
    /// the player's own, are depenetrated per step.
    /// </summary>
    readonly Collider[] m_overlaps = new Collider[5];
    /// <summary>
    /// ScreenBoundaryLimit pulls the playable area in from the screen edges. The width and height
    /// are how far past a clamped edge the ship must be pushed, while a wall holds it from the
    /// other side, before it counts as crushed by the screen.
    /// </summary>
    const float ScreenBoundaryLimit = 0.5f, ScreenCollisionWidth = 0.5f, ScreenCollisionHeight = 0.5f;

    const int MaxSweepSteps = 5;
    /// <summary>
    /// Gap left between the capsule and a surface after a cast correction on the vertical casts.
    /// Initiate sets it to SkinWidthSlow, and the sideways casts use SkinWidthSideways instead.
    /// </summary>
    public float SkinWidth;
    const float CollisionDirThreshold = 0.7f;
    public float SkinWidthSlow = 0.08f;  // To be used to help overcome some of the small issues that can pop up with capsulecasting for some reason
    public float SkinWidthFast = 0.2f;  // To be used to help overcome some of the small issues that can pop up with capsulecasting for some reason
    public float SkinWidthSideways = 0.1f;  // To be used to help overcome some of the small issues that can pop up with capsulecasting for some reason
    /// <summary>
    /// The lower end of every cast capsule is raised by this amount relative to the body.
    /// </summary>
    public float StepOffset = 0.3f;
    float[] SurfaceCollisionOffsetX { get; set; }
    float[] SurfaceCollisionOffsetY { get; set; }
    /// <summary>
    /// Each is set to CrushableSurfaceCheckCooldown when a crushable wall is hit on that side and
    /// counted down in UpdateNonFixed. While positive, that side still counts as touched for crush
    /// checks, so walls met on different steps within 0.1 s can still crush.
    /// </summary>
    float TimeSinceTouchingCrushableSurfaceLeft { get; set; }
    float TimeSinceTouchingCrushableSurfaceRight { get; set; }
    const float CrushableSurfaceCheckCooldown = 0.1f;

    int _AttachedEnemies = 0;
    public int AttachedEnemies
    {
        get { return _AttachedEnemies; }
        // The grabbed routine starts only on the transition from zero to a positive count, so
        // repeated grabs while already held do not stack sound loops.
        set
        {
            bool startLoop = false;
            if (value > 0 && _AttachedEnemies == 0)
            {
                startLoop = true;
            }
            _AttachedEnemies = value;

            if (startLoop)
            {
                StartCoroutine(RoutineGrabbed());
            }
        }
    }
    SoundLooper GrabbedSoundLoop { get; set; }

    const float SwordSwingImpactSpeed = 0.07f;
    /// <summary>
    /// Seconds during which another push against an obstacle by the screen applies smash damage
    /// instead of the first-hit effect.
    /// </summary>
    const float FirstWallCollisionTimeLimit = 6;
    CamStage CamStage { get { return RunnerStage.CamStage; } }
    #endregion

    public Vector3 TrueVelocity
    {
        // World-space velocity including the camera's travel along the route. Example: route speed
        // 8 and Velocity.x -3 give 5 units per second along MainRouteRight.
        get { return MainRouteRight * (RunnerStage.CamRouteData.Speed + Velocity.x + VelocityExtra.x) + MainRouteUp * (Velocity.y + VelocityExtra.y); }
    }

    #region Screen Scroll Movement
    /// <summary>
    /// Dead zone around CamStage.ScreenOffsetTarget: the target moves only when Position leaves
    /// ±1.9 horizontally or ±1.4 vertically.
    /// </summary>
    const float ScreenScrollThresholdX = 1.9f, ScreenScrollThresholdY = 1.4f;
    #endregion

    Vector3 Velocity3D { get; set; }

    #region Ram Weight
    /// <summary>
    /// Blends movement from normal control toward boost ram behaviour. When boost is inactive it
    /// decays at 2.5 per second, so a weight of 1 returns to 0 in 0.4 s.
    /// </summary>
    public float RamControlWeight { get; set; }
    #endregion

    /// <summary>
    /// Grows while IsReverseThrusting. UpdateBoundaryCollision resets it when reverse thrust is off
    /// and restores the normal engine once it reaches 0.5 s.
    /// </summary>
    public float ReverseThrustCounter { get; set; }
    public bool IsReverseThrusting { get; set; }

    /// <summary>
    /// Yaw in degrees added to the base 90 in UpdateRotation, written by TurnModuleUpdate and by
    /// RoutineTurnToFaceAnyDirection.
    /// </summary>
    float FacingDirSwivel { get; set; }
    float PitchAxis { get; set; }
    public float PitchAxisTarget { get; set; }
    /// <summary>
    /// Pitch target used whenever boost is off. ForceBasePitch snaps to it with no easing.
    /// </summary>
    public float BasePitchAxis { get; set; }

    #region OLD COLLISION
    RayCastData[] RayCastArray { get; set; }
    #endregion

    public float BoundaryXBackward { get; set; }
    #region New Collision
    public float DistanceFromScreenCentreX { get; set; }
    public float DistanceFromScreenCentreY { get; set; }
    #endregion

    #region Headbanging
    /// <summary>
    /// Invoked from animation event 100 in AE_AnimEvent.
    /// </summary>
    public Function HeadbangFunction { get; set; }
    #endregion

    #region Electroburst
    public bool IsElectrobursting { get; set; }
    #endregion

    #region Wind Inputs
    public Vector2 WindDir { get; set; }
    /// <summary>
    /// Decays at 30 per second in UpdateNonFixed. While positive it pulls Velocity toward WindDir *
    /// WindPressure in UpdateMovement.
    /// </summary>
    float WindPressure { get; set; }
    #endregion

    #region Abilities
    public override bool IsSlashing { get { return WeaponManager.MeleeWeapon.IsSwinging; } }
    public int SlashForwardDir
    {
        get
        {
            if (WeaponManager.MeleeWeapon)
            {
                return WeaponManager.MeleeWeapon.SlashForwardDir;
            }
            return 1;
        }
    }
    public WA_Boost BoostAction { get { return WeaponManager.BoostAction;} }
    #endregion

    #region Assistants
    public bool AssistantsAreEnabled { get; set; }
    AngelOfDestruction AngelOfDestruction { get; set; }
    FlameShield FlameShield { get; set; }
    #endregion

    #region Liquid
    PooledPTFX WaterWadePTFX { get; set; }
    PooledPTFX WaterWadeHighSpeedPTFX { get; set; }
    #endregion

    /// <summary>
    /// Coroutine started and stopped by name, so it must match the RoutineSwordSwingSpeed method
    /// name exactly.
    /// </summary>
    readonly string ROUTINE_SWORD_SWING_SPEED = "RoutineSwordSwingSpeed";

    YieldInstruction YieldRestoreSwingSpeed { get; set; }

    float FirstWallCollisionCounter { get; set; }

    /// <summary>
    /// ManualTurnOn mirrors Stage.ManualTurnOn. AutoTurnTargetDir is where the automatic rules want
    /// to face, and ManualTurnTargetDir is where the player last chose to face. UpdateFixed steers
    /// toward the manual one only in manual mode, and the automatic one is applied directly when
    /// manual mode is off.
    /// </summary>
    bool ManualTurnOn { get; set; }
    int AutoTurnTargetDir { get; set; }
    int ManualTurnTargetDir { get; set; }
    #region Initiation
    public override void Initiate(RunnerStage runnerStage)
    {
        // The order matters: HPBase is set before ModuleManager.InitiateFirst, and CollisionRadius
        // is read from the capsule before base.Initiate and before the cast table below, which
        // uses it.
        ManualTurnOn = Stage.ManualTurnOn;
        AutoTurnTargetDir = 1;
        ManualTurnTargetDir = 1;

        HPBase = runnerStage.CurrentGameData.PlayerBaseHP;

        ModuleManager.InitiateFirst();

        YieldRestoreSwingSpeed = new WaitForSeconds(0.08f);
        CollisionRadius = CapsuleCollider.radius;

        base.Initiate(runnerStage);

        // One capsule cast per route direction. Vector3.Angle only returns 0 to 180, so the
        // ceiling window of 135 to 225 means above 135 and the floor window of -45 to 45 means
        // below 45. Only the two sideways casts can trigger a boost wall impact.
        RayCastArray = new RayCastData[]
            {
            new RayCastData(Vector3.up, HardCollisionDirType.Up, true, 1, CollisionHeightHalf + 0.05f, CollisionRadius - 0.05f, SurfaceAngleHigh, 225, false),
            new RayCastData(Vector3.down, HardCollisionDirType.Down, true, -1, CollisionHeightHalf + 0.05f, CollisionRadius - 0.05f, -SurfaceAngleLow, SurfaceAngleLow, false),

            new RayCastData(Vector3.right, HardCollisionDirType.Right, false, 1, CollisionRadius, CollisionHeightHalf, SurfaceAngleLow, SurfaceAngleHigh, true),
            new RayCastData(Vector3.left, HardCollisionDirType.Left, false, -1, CollisionRadius, CollisionHeightHalf, SurfaceAngleLow, SurfaceAngleHigh, true),
            };

        WeaponManager.Initiate();
        ModuleManager.Initiate();
        // Assigned through the setters after the managers initiate, so the HUD bars, fuel state
        // and regeneration delay are refreshed with full values.
        Energy = EnergyMax;
        Fuel = FuelMax;
        SpeedMultiplier = 1; TemporarySpeedMultiplier = 1;
        SkinWidth = SkinWidthSlow;
        SetMovementSpeed(PlayerMovementSpeedType.Normal);
        SwivelAngle = 90;
        Acc = AccBase;
        SurfaceCollisionOffsetX = new float[] { -CollisionRadius, CollisionRadius };
        SurfaceCollisionOffsetY = new float[]
        {
            CollisionLower + CrushableSurfaceCheckCooldown,
            CollisionUpper - CrushableSurfaceCheckCooldown
        };
        PlayerFX.Initiate();
        PlayerFX.SetEngineMode(EngineMode.NormalSpeed);

        // A route already in high-speed mode starts the ship in Fast flight with the high-speed
        // engine effect suppressed.
        if (RunnerStage.MainRouteTraveller.RouteCurrent.HighSpeedModeOn)
        {
            PlayerFX.SuppressHighSpeedOnFX = true;
            PlayerControl.FlightMode = FlightMode.Fast;
        }

        // Detached so the orb no longer moves with the player's transform.
        TestOrb.transform.SetParent(null);
        OrbiterController.Initiate();
    }
    public void ReturnFromPauseMenu()
    {
        // Reacts only if the manual-turn setting changed while paused. Switching to automatic
        // turns toward the automatic target unless an automatic movement mode is running.
        // Switching to manual copies the automatic target into the manual one, so the ship does
        // not flip on resume.
        if (ManualTurnOn != Stage.ManualTurnOn)
        {
            ManualTurnOn = Stage.ManualTurnOn;
            if (!ManualTurnOn)
            {
                if (PlayerControl.AutoMovementMode == AutoMovmentMode.Off)
                {
                    TurnModule.Turn(AutoTurnTargetDir, PitchAxisChangeTime);
                }
            }
            else
            {
                ManualTurnTargetDir = AutoTurnTargetDir;
            }
        }
    }
    public void ReturnFromNewWeaponSequence()
    {
        // Resets both turn targets to right before turning, so neither mode turns back right after
        // the sequence ends.
        ManualTurnTargetDir = 1;
        AutoTurnTargetDir = 1;
        TurnModule.Turn(1, 0.4f, 0f, true, true);
        RestoreAnimationState(EnergyStartPassiveRestorationTimeLimit);
        EnableAssistants(true);
    }
    public void SetMovementSpeed(PlayerMovementSpeedType speedType)
    {
        // Enum values other than these two leave Speed unchanged.
        switch (speedType)
        {
            case PlayerMovementSpeedType.Normal:
                Speed = BaseSpeed;
                break;
            case PlayerMovementSpeedType.Slow:
                Speed = SlashSpeed;
                break;
        }
    }
    public void SetCameraPosition(Vector2 pos)
    {
        // Only the 2D route position changes here. Position3D follows on the next UpdatePosition3D
        // call, which UpdateMovement and UpdateFixedAuto make.
        Position = pos;
    }
    #endregion

    public void RestoreRB()
    {
        // Recreates the rigidbody only if it is missing. It is kinematic with gravity off because
        // MovePosition and MoveRotation drive it, and interpolated to smooth rendering between
        // physics steps.
        if(RB == null)
        {
            RB = gameObject.AddComponent<Rigidbody>();
            RB.interpolation = RigidbodyInterpolation.Interpolate;
            RB.isKinematic = true;
            RB.useGravity = false;
        }
    }
    #region Update
    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        // Recovery first waits out TemporarySpeedRecoveryWaitTime, then rises at 2 per second.
        // Example: a multiplier of 0.4 with a 0.5 s delay stays at 0.4 for 0.5 s and reaches 1 0.3
        // s later.
        if (TemporarySpeedMultiplier < 1)
        {
            if (Mathf.Approximately(TemporarySpeedRecoveryWaitTime, 0))
            {
                TemporarySpeedMultiplier = Mathf.MoveTowards(TemporarySpeedMultiplier, 1, TemporarySpeedRecoverySpeed * Time.deltaTime);
            }
            else
            {
                TemporarySpeedRecoveryWaitTime = Mathf.MoveTowards(TemporarySpeedRecoveryWaitTime, 0, Time.deltaTime);
            }
        }

        PitchAxis = Mathf.SmoothDamp(PitchAxis, PitchAxisTarget, ref PitchAxisVelRef, PitchAxisChangeTime);

        // Example: with EnergyPassiveRestorationAmount 2, regeneration adds about 13 energy per
        // second once the post-spend delay has elapsed. Adding through the setter does not reset
        // the countdown, because only decreases do.
        EnergyPassiveRestorationCD = Mathf.MoveTowards(EnergyPassiveRestorationCD, 0, Time.deltaTime);
        if (Mathf.Approximately(EnergyPassiveRestorationCD, 0))
        {
            Energy += ModuleManager.EnergyPassiveRestorationAmount;
            EnergyPassiveRestorationCD = EnergyPassiveRestorationInterval;
        }

        if (FirstWallCollisionCounter > 0)
        {
            FirstWallCollisionCounter -= Time.deltaTime;
        }

        if(WindPressure > 0)
        {
            // Example: a pressure of 15 fades to zero in 0.5 s.
            WindPressure = Mathf.MoveTowards(WindPressure, 0, Time.deltaTime * 30);
        }

        if (IsAlive)
        {
            WeaponManager.UpdateNonFixed();
        }

        if (IsReverseThrusting)
        {
            ReverseThrustCounter += Time.deltaTime;
        }

        if(TimeSinceTouchingCrushableSurfaceLeft > 0)
        {
            TimeSinceTouchingCrushableSurfaceLeft = Mathf.MoveTowards(TimeSinceTouchingCrushableSurfaceLeft, 0, Time.deltaTime);
        }
        if (TimeSinceTouchingCrushableSurfaceRight > 0)
        {
            TimeSinceTouchingCrushableSurfaceRight = Mathf.MoveTowards(TimeSinceTouchingCrushableSurfaceRight, 0, Time.deltaTime);
        }

        UpdateAnimatorValues();
    }
    public override void UpdateFixed()
    {
        // The order matters: movement integrates Position and projects it to 3D, collisions then
        // correct Position3D and write it back, and the rigidbody is moved last so it receives the
        // corrected position.
        if (PlayerControl.PlayerDeath.IsVisible)
        {
            UpdateMovement();
            UpdateCollisions();

            if (IsAlive)
            {
                PlayerFX.UpdateKickUpDust();
            }

            WeaponManager.UpdatedFixed();

            RB.MovePosition(Position3D);
        }

        // The manual turn runs even when the body is hidden, but only when no turn is in progress,
        // input is enabled and boost is inactive, so a pending manual flip waits until those hold.
        if (ManualTurnOn && ManualTurnTargetDir != FacingDir && !TurnModule.IsTurning && PlayerControl.InputOn && !BoostAction.IsActive)
        {
            TurnModule.Turn(ManualTurnTargetDir, PitchAxisChangeTime);
        }

        // Knockback decays at 17.5 units per second. Example: a shove of 6 is gone in about 0.34
        // s. Vector2.MoveTowards keeps only the x and y components.
        if(VelocityExtra != Vector3.zero)
        {
            VelocityExtra = Vector2.MoveTowards(VelocityExtra, Vector2.zero, Time.deltaTime * 17.5f);
        }
    }
    /// <summary>
    /// For externally scripted motion: the 2D Position is authoritative and is projected to 3D,
    /// with no collision pass.
    /// </summary>
    public void UpdateFixedAuto()
    {
        UpdateScreenScroll();
        UpdatePosition3D();
        RB.MovePosition(Position3D);
        UpdateRotation();
        PlayerFX.UpdateKickUpDust();
    }
    /// <summary>
    /// The reverse of UpdateFixedAuto: Position3D is authoritative, and the 2D position is derived
    /// from it before the screen scroll is updated.
    /// </summary>
    public void UpdateFixedFreeMovement()
    {
        SetPosition2DFromPosition3D();
        UpdateScreenScroll();
        RB.MovePosition(Position3D);
        PlayerFX.UpdateKickUpDust();
        UpdateRotation();
    }
    /// <summary>
    /// Collisions correct Position3D first, so the derived 2D position and the rigidbody both get
    /// the corrected value.
    /// </summary>
    public void UpdateFixedFreeMovementWithCollision()
    {
        UpdateCollisions();
        UpdateFixedFreeMovement();
    }
    void LateUpdate()
    {
        if (Stage.CanUpdate)
        {
            WeaponManager.UpdateLate();
        }
    }
    #endregion

    #region Movement

    public void RestoreMovementAfterTakingOff()
    {
        // Velocity is zeroed and the 2D position re-derived from the 3D one, so leftover velocity
        // from before take-off does not carry over.
        PlayerFX.ReturnToNormalEngine();
        EnableAssistants(true);
        IsInvulnerable = false;
        SetPosition2DFromPosition3D();
        Velocity = Vector3.zero;
    }
    public void RestoreMovementAfterEnteringSecretArea()
    {
        IsInvulnerable = false;
        SetPosition2DFromPosition3D();
        Velocity = Vector3.zero;
        PlayerControl.AutoMovementMode = AutoMovmentMode.Off;
    }
    void UpdateMovement()
    {
        // Acceleration and top speed blend toward the module's ram values by RamControlWeight.
        // Example: Acc 120, VerticalAcc 60 and weight 0.5 give 90.
        float accTotal = Mathf.Lerp(Acc, ModuleManager.VerticalAcc, RamControlWeight);
        float speedTotal = Mathf.Lerp(Speed, ModuleManager.VerticalSpeed, RamControlWeight);

        Velocity = Vector2.MoveTowards(Velocity, InputDir * speedTotal, Time.deltaTime * accTotal);
        if(WindPressure > 0)
        {
            // Moving against the wind adds half the opposing component to the lerp rate. Example:
            // Velocity (-4, 0), WindDir (1, 0) and pressure 10 give a dot product of -4, an extra
            // force of 2 and a rate of deltaTime * 12.
            var windDot = Vector3.Dot(Velocity, WindDir);
            float addForce = 0;
            if(windDot < 0)
            {
                addForce = windDot * -0.5f;
            }
            Velocity = Vector3.Lerp(Velocity, WindDir * WindPressure, Time.deltaTime * (WindPressure + addForce));
        }

        // DirFollow is a smoothed direction for the animator only. It follows the input, or a
        // direction forced by PlayerFX, at rate 10.
        if (PlayerFX.UsesPlayerDirFromInput)
        {
            DirFollow = Vector2.Lerp(DirFollow, InputDir, Time.deltaTime * BaseSpeed);
        }
        else
        {
            DirFollow = Vector2.Lerp(DirFollow, PlayerFX.ForcedPlayerDir, Time.deltaTime * BaseSpeed);
        }

        if(WeaponManager.BoostAction.IsActive == false)
        {
            RamControlWeight = Mathf.MoveTowards(RamControlWeight, 0, Time.deltaTime * 2.5f);
        }

        // The camera's ram speed is scaled by the same weight, so the camera and the ship fade out
        // of a ram together.
        RunnerStage.CamRamSpeed = BoostAction.RamSpeed * BoostAction.CamVelDecimal * RamControlWeight;

        var velTotal = Velocity + VelocityExtra;
        float velXreference = velTotal.x;
        float shipSpeed = BoostAction.RamSpeed * BoostAction.ShipVelDecimal * FacingDir;
        // During a ram the horizontal velocity blends toward a fixed ship ram speed in the facing
        // direction. Vertical velocity is never blended.
        Vector3 velReference = new Vector2(Mathf.Lerp(velXreference, shipSpeed, RamControlWeight), velTotal.y);

        // Only the Off and On boost states set a pitch target, and other states keep the last one.
        // While On, full upward input tilts by -15 degrees.
        if (BoostAction.BoostState == BoostStateType.Off)
        {
            PitchAxisTarget = BasePitchAxis;
        }
        else if(BoostAction.BoostState == BoostStateType.On)
        {
            PitchAxisTarget = InputDir.y * -PitchAxisAngleLimit;
        }

        // While slashing, horizontal velocity is discarded and the x position slides toward the
        // slash target at 11 units per second.
        if(BoostAction.BoostState == BoostStateType.Slashing)
        {
            velReference.x = 0;
            var posXref = Position.x;
            posXref = Mathf.MoveTowards(posXref, BoostAction.PlayerSlashTargetX, Time.deltaTime * 11);
            Position = new Vector3(posXref, Position.y, Position.z);
        }

        var velocityTotal = velReference * SpeedMultiplier * TemporarySpeedMultiplier;

        Position = Position + velocityTotal * Time.deltaTime;

        UpdateScreenScroll();
        UpdatePosition3D();
        // Step velocity in world space including the camera's motion. UpdateCollisions takes its
        // cast distance from this.
        Velocity3D = MainRouteRight * velocityTotal.x + MainRouteUp * velocityTotal.y + RunnerStage.CameraVelocity;
        UpdateRotation();
    }
    /// <summary>
    /// Runs four directional capsule casts, snapping Position3D so a matching SurfaceCollider sits
    /// a skin width away, then pushes out of any remaining overlaps and checks for crushing. The
    /// castDir argument is overwritten for each direction, while distance lengthens every cast. Any
    /// correction is copied back into the 2D Position.
    /// </summary>
    CapsuleColliderReturnData UpdateKinematicCollision(Vector3 castDir, float distance)
    {
        m_contacts.Clear();

        RaycastHit hit;
        int eSize;

        bool wasCrushed = false;

        bool upperCollision = false;
        bool lowerCollision = false;
        bool leftCollision = false;
        bool rightCollision = false;

        // Distance from the capsule's centre to the centres of its end spheres. Example: height 2
        // and radius 0.5 give 0.5.
        float collisionBotalBias = (CapsuleCollider.height * 0.5f - CollisionRadius);
        Vector3 topPoint, bottompoint;

        bool corrected = false;

        bool canCheckCrush = false;
        bool checkCrush = false;

        for (int i = 0; i < RayCastArray.Length; i++)
        {
            var rayCastArrayRef = RayCastArray[i];
            float skinWidth = SkinWidth;

            if(rayCastArrayRef.CollisionDir == HardCollisionDirType.Left || rayCastArrayRef.CollisionDir == HardCollisionDirType.Right)
            {
                skinWidth = SkinWidthSideways;
            }

            castDir = MainRouteRight * rayCastArrayRef.Dir2D.x + MainRouteUp * rayCastArrayRef.Dir2D.y;

            // The cast starts one radius behind the body, against the cast direction, so surfaces
            // already touching are still hit. The extra radius on the cast distance compensates.
            topPoint = Position3D + CapsuleCollider.center - castDir * CapsuleCollider.radius;

            bottompoint = topPoint - MainRouteUp * (collisionBotalBias - StepOffset);

            if (Physics.CapsuleCast(topPoint + MainRouteUp * collisionBotalBias, bottompoint, CollisionRadius, castDir, out hit,
               distance + CollisionRadius, ReferenceHolder.LayerMaskTerrainPlayer))
            {
                // The normal is flattened against route forward before measuring its angle to
                // route up, so depth tilt does not change the floor, wall or ceiling
                // classification.
                float angle = Vector3.Angle(RunnerStage.GetFlattenedZDir(hit.normal, MainRouteForward), MainRouteUp);
                SurfaceCollider surface = hit.collider.GetComponent<SurfaceCollider>();
                // Hits without a SurfaceCollider, or outside this direction's angle window, are
                // ignored in the cast pass. Overlaps are still resolved below.
                if (surface && angle > rayCastArrayRef.CollisionAngleLowerLimit && angle < rayCastArrayRef.CollisionAngleUpperLimit)
                {
                    // Example: hit.distance 0.8, radius 0.5 and skin 0.08 move the body 0.22 along
                    // the cast. A hit closer than radius plus skin gives a negative value and
                    // pushes the body back.
                    float dist = hit.distance - CollisionRadius - skinWidth;

                    Position3D = Position3D + castDir * dist;

                    // Vertical contacts with a crushable surface allow a vertical crush this step.
                    // Sideways crushable contacts allow a sideways crush and refresh that side's
                    // 0.1 s window.
                    switch (rayCastArrayRef.CollisionDir)
                    {
                        case HardCollisionDirType.Up:
                            {
                                upperCollision = true;

                                if (surface.CanCrush)
                                {
                                    checkCrush = true;
                                }

                                break;
                            }
                        case HardCollisionDirType.Down:
                            {
                                lowerCollision = true;

                                if (surface.CanCrush)
                                {
                                    checkCrush = true;
                                }

                                break;
                            }
                        case HardCollisionDirType.Left:
                            {
                                leftCollision = true;

                                if (surface.CanCrush)
                                {
                                    canCheckCrush = true;
                                    TimeSinceTouchingCrushableSurfaceLeft = CrushableSurfaceCheckCooldown;
                                }

                                break;
                            }
                        case HardCollisionDirType.Right:
                            {
                                rightCollision = true;

                                if (surface.CanCrush)
                                {
                                    canCheckCrush = true;
                                    TimeSinceTouchingCrushableSurfaceRight = CrushableSurfaceCheckCooldown;
                                }

                                break;
                            }
                    }

                    // A ram impact needs the sideways cast that points the way the ship faces, an
                    // active boost with positive ram speed, and a collider on the Terrain layer.
                    if (rayCastArrayRef.CanBoostCrash && rayCastArrayRef.DirInt == FacingDir && BoostAction.IsActive && BoostAction.RamSpeed > 0)
                    {
                        if(hit.collider.gameObject.layer == Constants.Layers.Terrain)
                        {
                            BoostAction.RamWallImpact();
                        }
                    }

                    corrected = true;
                }
            }
        }

        // The overlap capsule is centred on the already corrected Position3D and uses the player's
        // own collider and rotation for ComputePenetration. The player's own collider is skipped.
        topPoint = Position3D + MainRouteUp * collisionBotalBias;
        bottompoint = Position3D - MainRouteUp * collisionBotalBias;
        eSize = Physics.OverlapCapsuleNonAlloc(topPoint, bottompoint, CapsuleCollider.radius, m_overlaps, ReferenceHolder.LayerMaskTerrainPlayer);

        if (eSize > 0)
        {
            for (int i = 0; i < eSize; i++)
            {
                if (m_overlaps[i].transform == transform)
                    continue;

                if (Physics.ComputePenetration(CapsuleCollider, Position3D, transform.rotation, m_overlaps[i], m_overlaps[i].transform.position, m_overlaps[i].transform.rotation,
                                                    out Vector3 direction, out float penetrationDistance))
                {

                    corrected = true;
                    // Each overlap pushes out by its penetration plus SkinWidthSideways, applied
                    // one after another in overlap order.
                    Position3D = Position3D + direction * (penetrationDistance + SkinWidthSideways);

                }
            }
        }

        if (corrected)
        {
            SetPosition2DFromPosition3D();
        }

        // Sideways crushing needs both sides touched, where a side still in its 0.1 s window
        // counts, and at least one crushable side. Vertical crushing needs ceiling and floor hits
        // in this same step, with one of them crushable. Example: a crushable right wall touched
        // 0.05 s ago plus a plain left wall now counts as crushed.
        if (leftCollision || rightCollision || upperCollision || lowerCollision)
        {
            if(TimeSinceTouchingCrushableSurfaceRight > 0)
            {
                canCheckCrush = true;
                rightCollision = true;
            }
            if (TimeSinceTouchingCrushableSurfaceLeft > 0)
            {
                canCheckCrush = true;
                leftCollision = true;
            }

            if (canCheckCrush && leftCollision && rightCollision)
            {
                wasCrushed = true;
                Debug.Log("was crushed sideways");
            }
            if (checkCrush && upperCollision && lowerCollision)
            {
                wasCrushed = true;
                Debug.Log("was crushed vertical");
            }
        }

        return new CapsuleColliderReturnData(wasCrushed, upperCollision, lowerCollision, leftCollision, rightCollision);
    }
    public void CancelBoostWeight()
    {
        RamControlWeight = 0;
    }
    #endregion

    public override void UpdateRotation()
    {
        // Composed as route rotation, then yaw of 90 plus the swivel, then pitch about the local
        // right axis.
        Rotation = RunnerStage.MainRouteData.Rotation *
            Quaternion.AngleAxis(90 + FacingDirSwivel, Vector3.up) *
            Quaternion.AngleAxis(PitchAxis, Vector3.right);


        RB.MoveRotation(Rotation);
    }
    public void ForceBasePitch(float basePitch)
    {
        // All three pitch values are set so SmoothDamp has nothing left to ease toward.
        BasePitchAxis = basePitch;
        PitchAxisTarget = basePitch;
        PitchAxis = basePitch;
        UpdateRotation();
    }

    void UpdateScreenScroll()
    {
        CamExtensionData extensionDataRef = CamStage.ExtensionData;

        #region Horizontal
        // Horizontal screen offset is proportional to the distance from centre over radius + 9.5 -
        // 0.5, clamped to ±1. Example: radius 2 and distance 5.5 give 5.5 / 11 = 0.5 and an offset
        // of centre + 1. A zero radius centres the offset.
        DistanceFromScreenCentreX = Position.x - extensionDataRef.ScreenPercentXCentre - extensionDataRef.ScreenXCentre;

        if (extensionDataRef.ScreenPercentXRadius != 0)
        {
            float xPercentage = Mathf.Clamp(DistanceFromScreenCentreX / (extensionDataRef.ScreenPercentXRadius + 9.5f - ScreenBoundaryLimit), -1, 1);
            CamStage.ScreenPercentOffsetTarget.x = extensionDataRef.ScreenPercentXCentre + extensionDataRef.ScreenPercentXRadius * xPercentage;
        }
        else
        {
            CamStage.ScreenPercentOffsetTarget.x = 0;
        }
        #endregion
        #region Vertical
        DistanceFromScreenCentreY =  Position.y - extensionDataRef.ScreenPercentYCentre - extensionDataRef.ScreenYCentre;

        if (extensionDataRef.ScreenPercentYRadius != 0)
        {
            // Same proportion vertically with base 5.34375, but this ratio has no clamp, so it
            // scales linearly with the distance.
            float yPercentage =  DistanceFromScreenCentreY / (extensionDataRef.ScreenPercentYRadius + 5.34375f - ScreenBoundaryLimit);
            CamStage.ScreenPercentOffsetTarget.y = extensionDataRef.ScreenPercentYCentre + extensionDataRef.ScreenPercentYRadius * yPercentage;
        }
        else
        {
            CamStage.ScreenPercentOffsetTarget.y = 0;
        }
        #endregion

        #region Ram Turning
        // Drags the camera target just enough to keep Position inside the dead zone. Example:
        // target x 0 and Position.x 2.5 move the target to 0.6.
        if(Position.x > CamStage.ScreenOffsetTarget.x + ScreenScrollThresholdX)
        {
            CamStage.ScreenOffsetTarget.x = Position.x - ScreenScrollThresholdX;
        }
        else if (Position.x < CamStage.ScreenOffsetTarget.x - ScreenScrollThresholdX)
        {
            CamStage.ScreenOffsetTarget.x = Position.x + ScreenScrollThresholdX;
        }

        if (Position.y > CamStage.ScreenOffsetTarget.y + ScreenScrollThresholdY)
        {
            CamStage.ScreenOffsetTarget.y = Position.y - ScreenScrollThresholdY;
        }
        else if (Position.y < CamStage.ScreenOffsetTarget.y - ScreenScrollThresholdY)
        {
            CamStage.ScreenOffsetTarget.y = Position.y + ScreenScrollThresholdY;
        }
        #endregion
    }

    void UpdatePosition3D()
    {
        Position3D = RunnerStage.GetPosition3D(Position);
    }
    #region Grab

    IEnumerator RoutineGrabbed()
    {
        // The looper is created once and reused, so later grabs fade the same loop back in.
        if (GrabbedSoundLoop == null)
        {
            GrabbedSoundLoop = RunnerStage.CreateSoundLooper(GrabbedSound, transform, false, true);
        }

        GrabbedSoundLoop.FadeIn(0.15f);

        // Polled every frame, and the fade-out follows once AttachedEnemies returns to zero.
        while(AttachedEnemies > 0)
        {
            yield return null;
        }

        if(GrabbedSoundLoop != null)
        {
            GrabbedSoundLoop.FadeOut(0.2f);
        }
    }

    #endregion

    #region Collision Checks
    void UpdateCollisions(bool includeBoundaryCollisions = true)
    {
        // The cast distance is this step's world travel. A crush kills with an explosion attack
        // type and skips boundary handling entirely.
        CapsuleColliderReturnData collisionData = UpdateKinematicCollision(Velocity3D.normalized, Velocity3D.magnitude * Time.deltaTime);

        if (collisionData.WasCrushed)
        {
            DamageData damageData = new DamageData();
            damageData.AttackType = AttackType.Explosion;
            Kill(damageData);
        }
        else if (includeBoundaryCollisions)
        {
            UpdateBoundaryCollision(collisionData.CollisionUpper, collisionData.CollisionLower, collisionData.CollisionLeft, collisionData.CollisionRight);
        }
    }
    void UpdateBoundaryCollision(bool upperCollision, bool lowerCollision, bool leftCollision, bool rightCollision)
    {
        CamExtensionData extensionDataRef = RunnerStage.CamStage.ExtensionData;

        CamScrollDir cameraScrollDir = CamScrollDir.Right;
        // The scroll direction comes from the camera axis: y above 0.5 means Up, below -0.5 means
        // Down, and anything else means Right.
        if (RunnerStage.CameraAxisDir.y > 0.5f)
        {
            cameraScrollDir = CamScrollDir.Up;
        }
        else if (RunnerStage.CameraAxisDir.y < -0.5f)
        {
            cameraScrollDir = CamScrollDir.Down;
        }

        // Example: with every extension zero the limits are x 9.0 and -9.0 and y ±4.84375, with
        // 9.5 and 5.34375 as the base half-extents before the 0.5 inset.
        float boundaryXForward = 9.5f + extensionDataRef.ExtensionForward + extensionDataRef.ExtensionPercentForward + CamStage.MovementExtensionUpper.x - ScreenBoundaryLimit;
        BoundaryXBackward = -9.5f - extensionDataRef.ExtensionBackward - extensionDataRef.ExtensionPercentBackward - CamStage.MovementExtensionLower.x + ScreenBoundaryLimit;
        float boundaryYUpper = 5.34375f + extensionDataRef.ExtensionUpper + extensionDataRef.ExtensionPercentUpper + CamStage.MovementExtensionUpper.y - ScreenBoundaryLimit;
        float boundaryYLower = -5.34375f - extensionDataRef.ExtensionLower - extensionDataRef.ExtensionPercentLower - CamStage.MovementExtensionLower.y + ScreenBoundaryLimit;

        bool crushedByScreen = false;
        bool pushedAgainstObstacle = false;

        if (Position.x > boundaryXForward)
        {
            float positionXBeforeClamp = Position.x;
            Position = new Vector2(boundaryXForward, Position.y);

            // Only velocity pointing out of the screen is zeroed, so moving back inward keeps its
            // speed.
            if (Velocity.x >= 0)
            {
                Velocity = new Vector2(0, Velocity.y);
            }

            // A wall on the left together with the screen edge on the right crushes only if the
            // pre-clamp position reached ScreenCollisionWidth past the edge. Example: edge 9,
            // pre-clamp 9.6 and threshold 9.5 mean crushed.
            if (leftCollision)
            {
                boundaryXForward += ScreenCollisionWidth;
                if (positionXBeforeClamp >= boundaryXForward)
                {
                    crushedByScreen = true;
                }
            }
        }
        else if (Position.x <= BoundaryXBackward)
        {
            Position = new Vector2(BoundaryXBackward, Position.y);

            if (Velocity.x <= 0)
            {
                Velocity = new Vector2(0, Velocity.y);
            }

            // Pinned at the back edge by an obstacle ahead counts as a push only in Standard
            // flight with the camera scrolling right.
            if (rightCollision && PlayerControl.FlightMode == FlightMode.Standard && cameraScrollDir == CamScrollDir.Right)
            {
                pushedAgainstObstacle = true;
            }
        }

        if (Position.y > boundaryYUpper)
        {
            if (Velocity.y >= 0)
            {
                Velocity = new Vector2(Velocity.x, 0);
            }

            // While scrolling down, a floor under the ship at the top edge is a push rather than a
            // crush. Otherwise the crush test uses the unclamped position against the enlarged
            // limit, and that enlarged limit is also what Position is clamped to afterward.
            if (lowerCollision)
            {
                if (cameraScrollDir == CamScrollDir.Down)
                {
                    pushedAgainstObstacle = true;
                }
                else
                {
                    boundaryYUpper += ScreenCollisionHeight;
                    if (Position.y >= boundaryYUpper)
                    {
                        crushedByScreen = true;
                    }
                }
            }

            Position = new Vector2(Position.x, boundaryYUpper);
        }
        else if (Position.y <= boundaryYLower)
        {
            float positionYBeforeClamp = Position.y;
            Position = new Vector2(Position.x, boundaryYLower);

            if (Velocity.y <= 0)
            {
                Velocity = new Vector2(Velocity.x, 0);
            }

            if (upperCollision)
            {
                if (cameraScrollDir == CamScrollDir.Up)
                {
                    pushedAgainstObstacle = true;
                }
                else
                {
                    boundaryYLower -= ScreenCollisionHeight;
                    if (positionYBeforeClamp <= boundaryYLower)
                    {
                        crushedByScreen = true;
                    }
                }
            }
        }

        // A push needs a camera speed above 0.2. Without a push, the counter resets when not
        // reverse thrusting, and after 0.5 s of reverse thrust the normal engine is restored.
        if (pushedAgainstObstacle && RunnerStage.CamSpeed > 0.2f)
        {
            ScreenPushedAgainstObstacle();
        }
        else if (!IsReverseThrusting)
        {
            ReverseThrustCounter = 0;
        }
        else if (ReverseThrustCounter >= 0.5f)
        {
            PlayerFX.ReturnToNormalEngine();
        }

        if (crushedByScreen)
        {
            Kill(new DamageData());
        }
    }
    public void ScreenPushedAgainstObstacle()
    {
        // Ignored while reverse thrusting. Otherwise camera forward weight is zeroed, a push
        // within 6 s of the previous one deals smash damage while a first push plays the effect,
        // and every push restarts the 6 s window.
        if (!IsReverseThrusting)
        {
            RunnerStage.CamForwardWeight = 0;

            if (FirstWallCollisionCounter > 0)
            {
                SmashedAgainstWallDamage.Collision(HitColliders[0], CentralPoint, MainRouteRight);
            }
            else
            {
                PlayerFX.FirstWallCollisionPTFX.Go(RunnerStage, true);
            }

            FirstWallCollisionCounter = FirstWallCollisionTimeLimit;

            if (IsAlive)
            {
                PlayerFX.SetEngineMode(EngineMode.Reverse);
            }
        }
    }
    protected override void OnTriggerEnter(Collider col)
    {
        base.OnTriggerEnter(col);

        // A pickup is collected and ends the handling at once, so a collider carrying several
        // trigger components is treated only as a pickup.
        ItemPickup itemPickup = col.GetComponent<ItemPickup>();
        if (itemPickup)
        {
            itemPickup.Collect();
            return;
        }

        AreaTriggerBase areaTrigger = col.GetComponent<AreaTriggerBase>();
        if (areaTrigger)
        {
            // Area triggers fire only while no automatic movement runs and only for the area
            // currently active, so a trigger is not fired again during the auto-move it started.
            if (PlayerControl.AutoMovementMode == AutoMovmentMode.Off && areaTrigger.RouteConnected.Area == RunnerStage.AreaCurrent)
            {
                areaTrigger.TriggerArea(RunnerStage, RunnerStage.MainRouteTraveller, transform.position);

                if (!areaTrigger.IsWarp)
                {
                    PlayerControl.PlayerAutoMovement.EnterRoomArea(areaTrigger);
                }
                else
                {
                    PlayerControl.PlayerAutoMovement.EnterWarp(areaTrigger);
                }
            }
        }
        else
        {
            // Event and grab triggers are checked only for colliders without an area trigger, and
            // an event trigger returns before the grab check.
            EventTrigger eventTrigger = col.GetComponent<EventTrigger>();
            if (eventTrigger)
            {
                eventTrigger.Trigger(RunnerStage);
                return;
            }

            EnemyGrabTrigger enemyGrabTrigger = col.GetComponent<EnemyGrabTrigger>();
            if (enemyGrabTrigger)
            {
                enemyGrabTrigger.GrabbedFunction.Invoke();
            }
        }
    }
    #endregion

    #region Liquid Effects
    public void FlightModeChanged()
    {
        // Disconnecting and reconnecting swaps the wade effect to the one matching the new flight
        // mode.
        if (ConnectedLiquid != null)
        {
            ConnectedToLiquid(false);
            ConnectedToLiquid(true);
        }
    }
    protected override void ConnectedToLiquid(bool com)
    {
        // Effects are instantiated once and reused. Fast and Cutscene flight use the high-speed
        // wade, and every connect starts a new follow routine.
        if (com)
        {
            if (PlayerControl.FlightMode == FlightMode.Fast || PlayerControl.FlightMode == FlightMode.Cutscene)
            {
                if (WaterWadeHighSpeedPTFX == null)
                {
                    WaterWadeHighSpeedPTFX = Instantiate(ReferenceHolder.WaterWadeHighSpeedObj).GetComponent<PooledPTFX>();
                }
                WaterWadeHighSpeedPTFX.Go(RunnerStage, true);
            }
            else
            {
                if (WaterWadePTFX == null)
                {
                    GameObject wadeObj = ReferenceHolder.WaterWadeRedObj;
                    WaterWadePTFX = Instantiate(wadeObj).GetComponent<PooledPTFX>();
                }
                WaterWadePTFX.Go(RunnerStage, true);
            }

            StartCoroutine(RoutineLiquidUpdate());
        }
        else
        {
            if (WaterWadeHighSpeedPTFX != null)
            {
                WaterWadeHighSpeedPTFX.Stop(0.2f);
            }
            if (WaterWadePTFX != null)
            {
                WaterWadePTFX.Stop(0.2f);
            }
        }
    }
    IEnumerator RoutineLiquidUpdate()
    {
        // Keeps the wade effects at the ship's x and z, on the liquid's surface height, facing
        // route right. It ends when the liquid disconnects or the player dies, and holds still
        // while the stage cannot update.
        while (ConnectedLiquid != null && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                Vector3 wadePosition = new Vector3(transform.position.x, ConnectedLiquid.transform.position.y, transform.position.z);

                if (WaterWadeHighSpeedPTFX != null)
                {
                    WaterWadeHighSpeedPTFX.transform.position = wadePosition;
                    WaterWadeHighSpeedPTFX.transform.rotation = RunnerStage.MainRouteData.RotationRight;
                }
                if (WaterWadePTFX != null)
                {
                    WaterWadePTFX.transform.position = wadePosition;
                    WaterWadePTFX.transform.rotation = RunnerStage.MainRouteData.RotationRight;
                }
            }
            yield return null;
        }
    }
    #endregion

    #region Targetting Enemies
    public void AddFacingTarget(Character followTarget, float turnDistanceLimit = 0.5f)
    {
        // Takes effect only when no target is held, so another target, or null, is ignored until
        // RemoveFacingTarget clears the current one.
        if(FacingTarget == null && FacingTarget != followTarget)
        {
            FacingTarget = followTarget;
            StartCoroutine(RoutineFaceTarget(turnDistanceLimit));
        }
    }
    bool HasFacingTargetDirection { get; set; }
    int FacingTargetDirection { get; set; }
    public void AddFacingTargetDirection(int targetDirection)
    {
        // The direction is updated on every call, but only one routine is started, so later calls
        // just retarget it.
        FacingTargetDirection = targetDirection;
        if (!HasFacingTargetDirection)
        {
            HasFacingTargetDirection = true;
            StartCoroutine(RoutineFaceTargetDirection());
        }
    }
    public void RemoveFacingTarget(bool andTurn = true)
    {
        // Clearing both fields ends both facing routines on their next loop check. With andTurn
        // the automatic target returns to right, and the ship turns only in automatic mode.
        FacingTarget = null;
        HasFacingTargetDirection = false;
        if (andTurn)
        {
            AutoTurnTargetDir = 1;
            if (!ManualTurnOn)
            {
                TurnModule.Turn(1, PitchAxisChangeTime);
            }
        }
        else if(ManualTurnOn)
        {
            AutoTurnTargetDir = 1;
        }
    }
    public void ForceFacingDirAndSetRotation(int dir)
    {
        // Both targets are set so neither mode turns back afterward, and the rigidbody receives
        // Rotation at once.
        AutoTurnTargetDir = dir;
        ManualTurnTargetDir = dir;
        TurnModule.ForceTurn(dir);
        RB.MoveRotation(Rotation);
    }
    IEnumerator RoutineFaceTarget(float turnDistanceLimit)
    {
        // Turning pauses during boost and sword lock. turnDistanceLimit is a hysteresis band.
        // Example: facing right at x 3 with a target at 2.4 and limit 0.5 turns left, because 3 is
        // above 2.9, while a target at 2.6 does not.
        while (IsAlive && FacingTarget != null)
        {
            if (Stage.CanUpdate && !BoostAction.IsActive && !IsSwordLocking)
            {
                if(FacingDir == 1)
                {
                    if (AxisPosition.x > FacingTarget.AxisPosition.x + turnDistanceLimit)
                    {
                        AutoTurnTargetDir = -1;

                        if (!ManualTurnOn)
                        {
                            TurnModule.Turn(-1, PitchAxisChangeTime);
                        }
                    }
                }
                else
                {
                    if(AxisPosition.x < FacingTarget.AxisPosition.x - turnDistanceLimit)
                    {
                        AutoTurnTargetDir = 1;

                        if (!ManualTurnOn)
                        {
                            TurnModule.Turn(1, PitchAxisChangeTime);
                        }
                    }
                }
            }
            yield return null;
        }
    }
    IEnumerator RoutineFaceTargetDirection()
    {
        while (IsAlive && HasFacingTargetDirection)
        {
            // In manual mode only the automatic target is recorded, and the ship does not turn.
            if (Stage.CanUpdate && !BoostAction.IsActive && !IsSwordLocking && FacingDir != FacingTargetDirection)
            {
                AutoTurnTargetDir = FacingTargetDirection;
                if (!ManualTurnOn)
                {
                    TurnModule.Turn(FacingTargetDirection, PitchAxisChangeTime);
                }
            }
            yield return null;
        }
    }
    public void AutoTurn(int targetDir)
    {
        AutoTurnTargetDir = targetDir;
        // Does not interrupt a turn in progress, unlike AutoTurnOverride, which calls Turn
        // whenever manual mode is off.
        if (!TurnModule.IsTurning && !ManualTurnOn)
        {
            TurnModule.Turn(targetDir, PitchAxisChangeTime);
        }
    }
    public void AutoMovementStarted()
    {
        AutoTurnTargetDir = 1;
        ManualTurnTargetDir = 1;
        // In automatic mode no turn is issued here, only the targets reset.
        if (ManualTurnOn && FacingDir == -1)
        {
            TurnModule.Turn(1, PitchAxisChangeTime);
        }
    }
    public void AutoTurnOverride(int targetDir)
    {
        AutoTurnTargetDir = targetDir;
        if (!ManualTurnOn)
        {
            TurnModule.Turn(targetDir, PitchAxisChangeTime);
        }
    }
    public override void TurnModuleUpdate(float turnAngle)
    {
        // Callback from TurnModule with the current turn angle. It feeds the yaw used by
        // UpdateRotation and the orbiters.
        FacingDirSwivel = turnAngle;

        OrbiterController.UpdateTurnAngle(turnAngle);
    }
    public void ManualTurnPressed()
    {
        if(PlayerControl.FlightMode == FlightMode.Standard)
        {
            // Only in Standard flight. The flip is relative to the current facing, and UpdateFixed
            // performs the actual turn.
            ManualTurnTargetDir = -FacingDir;
        }
    }
    public void TurnToFaceAnyDirection(float turnAngleTarget, float duration)
    {
        StartCoroutine(RoutineTurnToFaceAnyDirection(turnAngleTarget, duration));
    }
    IEnumerator RoutineTurnToFaceAnyDirection(float turnAngleTarget, float duration)
    {
        float timer = 0;
        float startAngle = FacingDirSwivel;

        while(timer < 1)
        {
            if (Stage.CanUpdate)
            {
                // Eased over duration seconds, one step per fixed update, with the timer frozen
                // while the stage cannot update. A zero duration makes the step infinite, so the
                // turn completes in one step.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                var easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                FacingDirSwivel = Mathf.Lerp(startAngle, turnAngleTarget, easeValue);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion

    #region Animation
    public void RestoreAnimationState(float duration = 0.2f)
    {
        PlayAnim(Constants.AnimationStates.Fly, duration);
    }
    public override void UpdateAnimatorValues()
    {
        // DirX is multiplied by FacingDir so the animator sees input relative to the way the ship
        // faces.
        Animator.SetFloat("DirX", DirFollow.x * FacingDir);
        Animator.SetFloat("DirY", DirFollow.y);
    }
    public override void AE_AnimEvent(int i)
    {
        base.AE_AnimEvent(i);
        if(i == 100)
        {
            if(HeadbangFunction != null)
            {
                HeadbangFunction.Invoke();
            }
        }
    }
    #endregion

    #region New

    public void SetFlightMode(FlightMode newFlightMode)
    {
        // Cutscene flight forces the boost engine. Other modes return to the normal engine only
        // from normal, high-speed or boost engine modes, so other engine modes are kept.
        if (newFlightMode == FlightMode.Cutscene)
        {
            DirFollow = Vector2.right;
            PlayerFX.SetEngineMode(EngineMode.Boost);
        }
        else if (PlayerFX.EngineMode == EngineMode.NormalSpeed || PlayerFX.EngineMode == EngineMode.HighSpeed || PlayerFX.EngineMode == EngineMode.Boost)
        {
            PlayerFX.ReturnToNormalEngine();
        }

        // Any non-standard flight mode resets both turn targets and faces the ship right.
        if (newFlightMode != FlightMode.Standard)
        {
            AutoTurnTargetDir = 1;
            ManualTurnTargetDir = 1;

            if (FacingDir == -1)
            {
                TurnModule.Turn(1, PitchAxisChangeTime);
            }
        }
    }
    IEnumerator RoutineSlowDownAfterHighSpeed()
    {
        // Weapon fire is blocked for 2 s while the slow-down animation plays.
        WeaponManager.CancelAllWeaponActions();
        PlayAnim(Constants.AnimationStates.Mech.SlowDown, PitchAxisChangeTime);
        WeaponManager.CanFireWeapons = false;

        yield return new WaitForSeconds(2f);
        WeaponManager.CanFireWeapons = true;
        RestoreAnimationState(EnergyStartPassiveRestorationTimeLimit);
    }
    #endregion

    public void ReceiveDirectionalInput(Vector2 dir)
    {
        if(DirectionalInputFunction == null)
        {
            InputDir = dir;
            return;
        }

        InputDir = Vector2.zero;
        DirectionalInputFunction.Invoke(dir);
    }
    public void SetTemporarySpeedMultiplier(float newTemporarySpeedMult, float recoveryTimeDelay)
    {
        TemporarySpeedMultiplier = newTemporarySpeedMult;
        TemporarySpeedRecoveryWaitTime = recoveryTimeDelay;
    }
    public override void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength)
    {
        WeaponManager.MeleeWeapon.ClashInternal();
        // Knockback of 3 per clash strength in the opponent's facing direction. Example: strength
        // 2 and opponent facing -1 subtract 6 from VelocityExtra.x.
        VelocityExtra += Vector3.right * opponentFacingDir * clashStrength * 3;

        int split;
        if (isCritical)
        {
            split = 5;
        }
        else
        {
            split = 1;
        }

        RunnerStage.SpawnEnergyOrbsInCone(split, WeaponManager.MeleeWeapon.EnergyYield, clashPoint);
    }
    #region AE Events

    public override void AE_AttackFinished(int i)
    {
        // Event indices below 10 belong to the melee action and 10 or above to the boost action.
        if(i < 10)
        {
            WeaponManager.MeleeAction.AE_AttackFinished(i);
            return;
        }

        WeaponManager.BoostAction.AE_AttackFinished(i);
    }
    public override void AE_AttackHit(int i)
    {
        WeaponManager.MeleeAction.AE_AttackHit(i);
    }
    public override void AE_ReadyForNextAttack(int i)
    {
        WeaponManager.MeleeAction.AE_ReadyForNextAttack(i);
    }
    public override void AE_ReadyForNextAttackSlow(int i)
    {
        WeaponManager.MeleeAction.AE_ReadyForNextAttackSlow(i);
    }
    public override void AE_ReadyForNextAttackFast(int i)
    {
        WeaponManager.MeleeAction.AE_ReadyForNextAttackFast(i);
    }
    
    public override void AE_SlashStart(int i)
    {
        if(i < 10)
        {
            WeaponManager.MeleeAction.AE_SlashStart(i);
            return;
        }

        WeaponManager.BoostAction.AE_SlashStart(i);
    }
    public override void AE_SlashFinish(int i)
    {
        if(i < 10)
        {
            WeaponManager.MeleeAction.AE_SlashFinish(i);
            return;
        }

        WeaponManager.BoostAction.AE_SlashFinish(i);
    }
    #endregion

    public void MeleeAttackHitToughTarget(Vector3 hitPoint)
    {
        float force = 6;
        Vector3 axisPosHit = RunnerStage.GetAxisPos(hitPoint, MainRouteUp, MainRouteRight);
        bool shovedBack = false;

        // The shove applies only when the hit point is ahead of the ship. It overwrites the
        // horizontal knockback with 6 against the facing direction, and UpdateFixed decays it.
        if (FacingDir == 1)
        {
            if (AxisPosition.x < axisPosHit.x)
            {
                shovedBack = true;
            }
        }
        else
        {
            if (AxisPosition.x > axisPosHit.x)
            {
                shovedBack = true;
            }
        }

        if (shovedBack)
        {
            VelocityExtra = new Vector2(FacingDir * -force, VelocityExtra.y);
        }
    }
    public void HitEnemyWithMeleeWeapon()
    {
        // Stopping by name first restarts the slowdown, so consecutive hits extend the pause
        // instead of stacking.
        StopCoroutine(ROUTINE_SWORD_SWING_SPEED);
        StartCoroutine(ROUTINE_SWORD_SWING_SPEED);
    }
    IEnumerator RoutineSwordSwingSpeed()
    {
        // The attack animation slows to 0.07 for 0.08 s, then returns to the weapon's base speed.
        Animator.SetFloat("AttackSpeed", SwordSwingImpactSpeed);
        yield return YieldRestoreSwingSpeed;
        Animator.SetFloat("AttackSpeed", WeaponManager.MeleeWeapon.BaseAttackSpeed);
    }
    #region Sword Grab
    public override void BecomeGrabbed()
    {
        WeaponManager.CancelAllWeaponActions();
        PlayAnim(Constants.AnimationStates.Mech.SwordLockLose, EnergyPassiveRestorationInterval);
        // Control passes to an external driver: automatic movement without the rigidbody,
        // colliders and assistants off.
        PlayerControl.AutoMovementMode = AutoMovmentMode.NoRigidbody;
        EnableAllColliders(false);
        EnableAssistants(false);
    }
    public void EscapedFromGrab()
    {
        Velocity = Vector3.zero;
        // Both positions are resynced from the transform, because the grab moved the body outside
        // normal movement.
        Position3D = transform.position;
        SetPosition2DFromPosition3D();
        RestoreAnimationState(0.2f);
        PlayerControl.AutoMovementMode = AutoMovmentMode.Off;
        EnableAllColliders(true);
        EnableAssistants(true);
        BoostAction.StartCriticalSlash(1);
        RunnerStage.DramaticSlowDown(0.6f);
    }
    #endregion

    #region Sword Lock
    bool IsSwordLocking { get; set; }
    public override void StartSwordLock(float weight)
    {
        WeaponManager.CancelAllWeaponActions();
        IsSwordLocking = true;
        EnableAssistants(false);
        // The timer is cancelled before the flag is set, so no running invulnerability routine can
        // clear it during the lock. It is cleared 0.65 s after the lock ends.
        CancelInvulnerability();
        IsInvulnerable = true;
        base.StartSwordLock(weight);
        PlayerControl.AutoMovementMode = AutoMovmentMode.FreeMovementNoAutoTurn;
    }
    public override MeleeWeapon GetMeleeWeaponForSwordLock
    {
        get
        {
            return WeaponManager.MeleeWeapon;
        }
    }
    public override void UpdateSwordLock(float weight)
    {
        UpdateRotation();
    }
    public override void FinishSwordLock(bool win)
    {
        base.FinishSwordLock(win);
        IsSwordLocking = false;
        // The route position is recomputed from where the lock left the body in 3D.
        Position = RunnerStage.GetCamConnectedPosition(Position3D);
        EnableAssistants(true);
        if (win)
        {
            StartCoroutine(RoutineRestoreControlAfterWinningSwordLock(1));
        }
        else
        {
            // On a loss the shake magnitude doubles as the wait in seconds, so control returns
            // after 3.1 s instead of 1 s.
            float shakeMagnitude = 3.1f;
            MeshFX.Shaker.Shake(0.08f, shakeMagnitude);
            StartCoroutine(RoutineRestoreControlAfterWinningSwordLock(shakeMagnitude));
        }

        StartCoroutine(RoutineRestoreInvulnerabilityAfterSwordLock());
    }
    IEnumerator RoutineRestoreInvulnerabilityAfterSwordLock()
    {
        yield return new WaitForSeconds(0.65f);
        IsInvulnerable = false;
    }
    IEnumerator RoutineRestoreControlAfterWinningSwordLock(float time)
    {
        yield return new WaitForSeconds(time);

        if(IsAlive)
        {
            PlayerControl.RestoreControlAfterSwordLock();
        }
    }
        #endregion

    public void TakeOff()
    {
        RestoreAnimationState(0.3f);
        DirFollow = Vector2.up;
        RunnerStage.ShakeCamera(0.08f, 0.2f);
        PlayerFX.TakeOff();
    }
    public void StartLanding()
    {
        AutoTurnTargetDir = 1;
        ManualTurnTargetDir = 1;

        // Both turn targets are reset so the ship faces right while landing.
        if (FacingDir == -1)
        {
            TurnModule.Turn(1, PitchAxisChangeTime);
        }
        PlayerFX.SetEngineMode(EngineMode.Off);
        EnableAssistants(false);
    }
    public void TouchedLandingPad()
    {
        // Refilled through the setters so the HUD updates. Raising HP is not a drop, so HPMax is
        // left alone.
        HP = HPMax;
        Energy = EnergyMax;
        Fuel = FuelMax;
    }

    #region Wind
    public void SetWindPressure(float windPressure, Vector2 windDir)
    {
        WindPressure = windPressure;
        WindDir = windDir;
    }
    #endregion

    protected override void SetVisibility(bool isVisible)
    {
        base.SetVisibility(isVisible);
        PlayerFX.SetVisibility(isVisible);
        SetWeaponVisibility(isVisible);
    }
    public void SetWeaponVisibility(bool isVisible)
    {
        WeaponManager.DestroyerWeapon.IsVisible = isVisible;
        WeaponManager.MeleeWeapon.IsVisible = isVisible;
        WeaponManager.AuxiliaryAction.SetVisibility(isVisible);
    }
    #region Power Up
    public void PowerUp()
    {
        // Guarded by the saved flag, so repeated pickups do not power up twice.
        if (!CurrentGameData.IsPoweredUp)
        {
            CurrentGameData.IsPoweredUp = true;
            OrbiterController.EnsureAtLeastOneOribter(true);
            WeaponManager.DestroyerAction.PowerUp();
        }
    }
    #endregion

    #region Assistants
    public void EnableAssistants(bool com)
    {
        // No-op when the state already matches, so appear and hide effects never repeat. The flame
        // shield is toggled only when powered up, and the destroyer auras are enabled only when
        // powered up but disabled whatever the state.
        if(AssistantsAreEnabled != com)
        {
            AssistantsAreEnabled = com;
            OrbiterController.ExpandAllOrbiters(com);

            if (AngelOfDestruction != null)
            {
                if (com)
                {
                    AngelOfDestruction.Appear();
                }
                else
                {
                    AngelOfDestruction.Hide();
                }
            }
            if (CurrentGameData.IsPoweredUp)
            {
                ActivateFlameShield(com, false);
            }
            
            switch(CurrentGameData.EquippedDestroyer)
            {
                case DestroyerType.BringerOfMayhem:
                {
                        if (com)
                        {
                            if (CurrentGameData.IsPoweredUp)
                            {
                                PlayerFX.EnableBoMAura(true);
                            }
                        }
                        else
                        {
                            PlayerFX.EnableBoMAura(false);
                        }
                    break;
                }

                case DestroyerType.SoulEater:
                    {
                        if (com)
                        {
                            if (CurrentGameData.IsPoweredUp)
                            {
                                PlayerFX.EnableVisceraAura(true);
                            }
                        }
                        else
                        {
                            PlayerFX.EnableVisceraAura(false);
                        }
                        break;
                    }
            }
        }
    }

    public void SpawnAngelOfDestruction(GameObject angelOfDestructionObj)
    {
        // Only one angel exists at a time, and further spawns are ignored until
        // RemoveAngelOfDestruction clears it.
        if(AngelOfDestruction == null)
        {
            AngelOfDestruction = Instantiate(angelOfDestructionObj).GetComponent<AngelOfDestruction>();
            AngelOfDestruction.Initiate(RunnerStage, this);
        }
    }
    public void SetAngelOfDestructionRank(int rank)
    {
        if (AngelOfDestruction != null)
        {
            AngelOfDestruction.UpdateRank(rank);
        }
    }
    public void PowerUpAngelOfDestruction()
    {
        if (AngelOfDestruction != null)
        {
            AngelOfDestruction.PowerUp(true);
        }
    }
    public void RemoveAngelOfDestruction()
    {
        if (AngelOfDestruction != null)
        {
            AngelOfDestruction.Remove();
            AngelOfDestruction = null;
        }
    }

    public void SpawnFlameShield(GameObject flameShieldObj)
    {
        // Parented to the player so the shield moves with it.
        FlameShield = Instantiate(flameShieldObj, transform).GetComponent<FlameShield>();
        FlameShield.Initiate(RunnerStage);
    }
    public void ActivateFlameShield(bool com, bool renewShield)
    {
        if(FlameShield != null)
        {
            if (com)
            {
                // Activation also needs the powered-up state, while deactivation always goes
                // through.
                if (CurrentGameData.IsPoweredUp)
                {
                    FlameShield.Activate(true, renewShield);
                }
            }
            else
            {
                FlameShield.Activate(false, false);
            }
        }
    }
    public bool FlameShieldCanBeRenewed
    {
        // True only for an existing, active shield that has taken at least one hit.
        get { return FlameShield != null && FlameShield.IsActive ? (FlameShield.HitsTaken > 0) : false; }
    }
    public void RenewFlameShield()
    {
        if(FlameShield != null)
        {
            FlameShield.RenewShield();
        }
    }
    const int FlameShieldProjectileKillHPMax = 50;
    public void RemoveFlameShield()
    {
        if(FlameShield != null)
        {
            FlameShield.Kill();
            FlameShield = null;
        }
    }
    #endregion

    #region Hit

    public override void Explode(Vector3 explodePoint)
    {
        // The explosion point is not used, and parts explode with a default DamageData.
        ExplodeParts(new DamageData(), false);
    }
    public override HitResultType Hit(DamageData damageData)
    {
        bool createOrbOnFlameShieldHit = false;

        // Any positive non-instant damage counts as one hit point, and invisibility makes it zero.
        // Example: a 25-damage projectile costs 1 HP, or nothing with an active flame shield.
        if (damageData.FinalDamage > 0 && damageData.AttackType != AttackType.InstantKill)
        {
            damageData.FinalDamage = 1;

            if (!IsVisible)
            {
                damageData.FinalDamage = 0;
            }

            // The shield absorbs projectiles, homing missiles and lightning, taking shield damage
            // and reporting success. Flamethrower damage is absorbed with no shield damage and
            // still reports Fail.
            if (FlameShield != null && FlameShield.IsActive)
            {
                switch (damageData.AttackType)
                {
                    case AttackType.Projectile:
                    case AttackType.HomingMissile:
                    case AttackType.Lightning:
                        {
                            createOrbOnFlameShieldHit = true;
                            damageData.FinalDamage = 0;
                            FlameShield.DamageShield();
                            break;
                        }
                    case AttackType.Flamethrower:
                        {
                            damageData.FinalDamage = 0;
                            break;
                        }
                }
            }

            // Electrobursting turns a lightning hit into 140 energy instead of damage.
            if(IsElectrobursting && damageData.AttackType == AttackType.Lightning)
            {
                damageData.FinalDamage = 0;
                Energy += 140;
            }
        }
        else if(damageData.AttackType == AttackType.InstantKill)
        {
            damageData.FinalDamage = HPMax;
        }

        HitResultType hitResult = HitResultType.Fail;

        if (damageData.FinalDamage > 0)
        {
            // Stage invulnerability blocks HP loss except for instant kills. DamageTaken and the
            // HP check still run, so a blocked hit plays its non-lethal reaction.
            if(!Stage.InvulnerabilityOn || (Stage.InvulnerabilityOn && damageData.AttackType == AttackType.InstantKill))
            {
                HP -= damageData.FinalDamage;
                
            }

            DamageTaken(damageData);

            if (HP > 0)
            {
                NonLethalDamageTaken(damageData);
            }
            else
            {
                Kill(damageData);
            }

            hitResult = HitResultType.Success;
        }

        // Status effects apply whenever the player survives, even when the damage was absorbed.
        if(IsAlive && damageData.StatusEffect != AttackStatusEffect.None)
        {
            PlayerFX.InflictStatus(damageData.StatusEffect);
        }

        if (createOrbOnFlameShieldHit)
        {
            hitResult = HitResultType.Success;
        }

        return hitResult;
    }
    

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        RunnerStage.ApplyHitStop(new HitStopData(0.05f, 0.12f, 0.1f));
        MeshFX.DamageFlash(3);
        base.NonLethalDamageTaken(damageData);
        SoundPlayer.PlaySound(CommonSounds.GetPlayerMechHurtSound);
        MeshFX.Shaker.Shake(0.025f * 5, 0.3f);
        PlayerFX.DamagePTFX.Go(RunnerStage, true);
        PlayerFX.DamageLightning.Go();
        CurrentGameData.DamageTakenCurrentStage = true;
        // Timed invulnerability after each survived hit, with its length taken from the modules.
        StartInvulnerability(ModuleManager.InvulnerabilityDuration);
    }

    const string ROUTINE_INVULNERABLE = "RoutineInvulnerable";
    public void StartInvulnerability(float duration)
    {
        // Restarting by name means a new hit resets the timer instead of adding a second one. The
        // string must match RoutineInvulnerable.
        IsInvulnerable = true;
        StopCoroutine(ROUTINE_INVULNERABLE);
        StartCoroutine(ROUTINE_INVULNERABLE, duration);
    }
    public void MakePermanentlyInvulnerable()
    {
        // The timer is cancelled first so no pending routine can clear the flag later.
        CancelInvulnerability();
        IsInvulnerable = true;
    }
    IEnumerator RoutineInvulnerable(float duration)
    {
        yield return new WaitForSeconds(duration);
        CancelInvulnerability();
    }
    public void CancelInvulnerability()
    {
        PlayerFX.DamageLightning.Stop();
        PlayerFX.AfterBoostLightning.Stop();
        MeshFX.StopDamageFlash();
        IsInvulnerable = false;

        StopCoroutine(ROUTINE_INVULNERABLE);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        CancelInvulnerability();
        PlayerFX.PlayerDied();
        PitchAxisTarget = 0;

        // Goes through ReceiveDirectionalInput, so an installed DirectionalInputFunction receives
        // the zero instead of InputDir being set.
        ReceiveDirectionalInput(Vector2.zero);
        OrbiterController.PlayerDied();
        MeshFX.StopDamageFlash();

        WeaponManager.PlayerDied();
        ModuleManager.PlayerDied();

        PlayerControl.PlayerDeath.DeathGo(damageData);

        RemoveAngelOfDestruction();

        CurrentGameData.DamageTakenCurrentStage = true;
        CurrentGameData.IsPoweredUp = false;
        CurrentGameData.DeathCount++;

        // The achievement fires only when the death counter first reaches 1. The save runs last,
        // after the game data changes above.
        if(CurrentGameData.DeathCount == 1)
        {
            RunnerStage.AchievementManager.UnlockAchievement(AchievementType.FIRST_DEATH);
        }

        RunnerStage.GameSaver.SaveGame(SaveType.EquipmentOnly);
    }



    #endregion


    enum CamScrollDir
    {
        Right, Up, Down
    }



    /// <summary>
    /// Per-direction cast settings built in Initiate. Dir2D is in route space, DirInt is compared
    /// with FacingDir for ram impacts, and the angle limits are in degrees against the flattened
    /// normal.
    /// </summary>
    struct RayCastData
    {
        public bool IsVertical;
        public int DirInt;

        public Vector3 Dir2D;

        public float RayLength;
        public float CollisionRadius;
        public float CollisionAngleLowerLimit, CollisionAngleUpperLimit;

        public bool CanBoostCrash;
        public HardCollisionDirType CollisionDir;

        public RayCastData(Vector3 dir2D, HardCollisionDirType collisionDir, bool isVertical, int dirInt, float rayLength,
                            float collisionRadius, float collisionAngleLowerLimit, float collisionAngleUpperLimit, bool canBoostCrash)
        {
            Dir2D = dir2D;
            DirInt = dirInt;
            IsVertical = isVertical;
            CollisionRadius = collisionRadius;
            RayLength = rayLength;


            CollisionDir = collisionDir;
            CollisionAngleLowerLimit = collisionAngleLowerLimit;
            CollisionAngleUpperLimit = collisionAngleUpperLimit;
            CanBoostCrash = canBoostCrash;
        }

    }
    struct SphereCastData
    {
        public Vector3 Dir2D;
        public float RayLength;
        public bool CanBoostCrash;
        public HardCollisionDirType HardCollisionDir;

        public SphereCastData(Vector3 dir2D, float rayLength, HardCollisionDirType hardCollisionDir, bool canBoostCrash)
        {
            Dir2D = dir2D;
            RayLength = rayLength;
            HardCollisionDir = hardCollisionDir;
            CanBoostCrash = canBoostCrash;
        }
    }

    enum HardCollisionDirType
    {
        None, Up, Down, Left, Right
    }
    struct SphereCollisionData
    {
        public bool Collided;
        public Vector2 CollisionDir;
        public bool WasCrushed;

        public SphereCollisionData(bool collided, Vector3 collisionDir, bool wasCrushed)
        {
            Collided = collided;
            CollisionDir = collisionDir;
            WasCrushed = wasCrushed;
        }
    }
    /// <summary>
    /// Result of one collision pass. The side flags also include sides credited by a recent
    /// crushable contact, not only contacts from this step.
    /// </summary>
    struct CapsuleColliderReturnData
    {
        public bool CollisionUpper;
        public bool CollisionLower;
        public bool CollisionLeft;
        public bool CollisionRight;

        public bool WasCrushed;

        public CapsuleColliderReturnData(bool wasCrushed, bool collisionUpper, bool collisionLower, bool collisionLeft, bool collisionRight)
        {
            WasCrushed = wasCrushed;
            CollisionUpper = collisionUpper;
            CollisionLower = collisionLower;
            CollisionLeft = collisionLeft;
            CollisionRight = collisionRight;
        }
    }
}
