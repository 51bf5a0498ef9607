/*
 * Runs a boss enemy that flies alongside the stage route, cycling through attacks until it dies.
 * Spawn does one-time setup on first use: four orbitals, the engine sound loop and the shield
 * generator's death hook. ET_Go starts the fight. RoutineUpdateMovement then places the body every
 * fixed step from the route position plus a side offset, PositionOffset and a small circular
 * OrbitOffset. RunNextActivity picks front-arm volleys, orbital beam cycles or eye launchers, and
 * on every fourth call a dive. Each of those routines calls RunNextActivity when it ends, so the
 * attacks form one chain. Death kills tracked shots and then either fires the death event triggers
 * or, in boss rush, explodes directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyQueen : Character
{
    //SERIALIZEDS
    [SerializeField]
    Transform RotatorTrans;

    /// <summary>
    /// Prefab instantiated four times under RotatorTrans by SetupArms.
    /// </summary>
    [SerializeField]
    GameObject OrbitalObj;

    [SerializeField]
    GameObject EyeAttackChargeUpObj;

    [SerializeField]
    DestructibleTerrain BurstThroughAsteroid;

    /// <summary>
    /// Active only during the boost phase of a dive (EnableDive), and switched off on death.
    /// </summary>
    [SerializeField]
    Collider RamCollider;

    [SerializeField]
    PooledPTFX JetEnginePTFX;

    [SerializeField]
    ParticleSystem RamPTFX;

    [SerializeField]
    PooledPTFX NeckSprayPTFX;

    [SerializeField]
    PooledPTFX DeathContinuousExplosionPTFX;

    /// <summary>
    /// GetFrontArm reads entries 0 and 1 directly, so this list needs at least two arms.
    /// </summary>
    [SerializeField]
    List<JellyQueenFrontArm> FrontArmList;

    /// <summary>
    /// Eye turrets used by the side launchers; the starting slot depends on FacingDir and then
    /// alternates.
    /// </summary>
    [SerializeField]
    ChargeUpFX[] EyeChargeUpArray;

    [SerializeField]
    LookingEye[] LookingEyeArray;

    [SerializeField]
    SoundData EntranceSound;

    /// <summary>
    /// Indexed by animation events through AE_PlaySound; the dive plays slot 0 and the activity
    /// roars play slot 1.
    /// </summary>
    [SerializeField]
    SoundData[] RoarSoundArray;

    /// <summary>
    /// Both jaw bones get an extra rotation added in UpdateLate on top of their animated pose.
    /// </summary>
    [SerializeField]
    Transform JawBoneUpper;

    [SerializeField]
    Transform JawBoneLower;

    [SerializeField]
    SoundData RotatorSound;

    [SerializeField]
    SoundData StartEngineSound;

    [SerializeField]
    SoundData EngineSound;

    [SerializeField]
    SoundData BoostSound;

    [SerializeField]
    ParticleSystem ShieldHitPTFX;

    [SerializeField]
    Collider BodyTerrainCollider;

    /// <summary>
    /// Told to start its mining-base explosion once the boss has exploded outside boss rush.
    /// </summary>
    [SerializeField]
    JellyQueenChaser Chaser;

    [SerializeField]
    public DynamicBone TailDynamicBone;

    [SerializeField]
    Transform ItemSpawnPointTrans;

    /// <summary>
    /// Fired after a dive if the shield generator is still alive; it may be left unassigned, so it
    /// is null-checked.
    /// </summary>
    [SerializeField]
    TextTrigger ShieldStillActiveTextTrigger;

    [SerializeField]
    EventTrigger DeathTrigger1;

    [SerializeField]
    EventTrigger DeathTrigger2;

    /// <summary>
    /// Shown when the fight starts and hidden again 0.75 s after the explosion; it may be
    /// unassigned.
    /// </summary>
    [SerializeField]
    GameObject WallToHide;

    /// <summary>
    /// Created only on the first Spawn and faded in and out by EnableEngine.
    /// </summary>
    SoundLooper EngineSoundLoop { get; set; }

    //NON SERIALIZED
    const string ENGINE_SHAKE_ID = "SLAYER_ENGINE";
    /// <summary>
    /// Extra orbital offset per unit of extension: UpdateOrbitalPos uses 2 + 1.75 × extension, so 2
    /// when folded and 3.75 when fully extended.
    /// </summary>
    const float OrbitalOffsetY = 1.75f; 
    const float SideOffsetBase = -6f;
    /// <summary>
    /// Degrees per second for the body's small circular drift, so one full circle takes 6 s.
    /// </summary>
    const float OrbitSpeed = 60;
    const float OrbitDistanceBase = 1f;
    /// <summary>
    /// Units per second by which OrbitDistanceMultiplier approaches its target, so changing it from
    /// 0 to 1 takes 2 s.
    /// </summary>
    const float OrbitAcc = 0.5f;
    /// <summary>
    /// Camera route speed used once the fight starts.
    /// </summary>
    const float ScrollSpeedDefault = 2.25f;
    const string ROUTINE_UPDATE_MOVEMENT = "RoutineUpdateMovement";

    /// <summary>
    /// Intro is only the starting value; RunActivity has cases just for the other two, and
    /// RunNextActivity moves on from Intro.
    /// </summary>
    enum JellyQueenActivityType
    {
        Intro,
        FrontArmsFire,
        OrbitalsFire
    }

    //ORBITALS
    float OrbitalExtensionCurrent { get; set; }

    float OrbitalRotatorAngleCurrent { get; set; }

    List<JellyQueenOrbital> OrbitalList { get; set; }

    /// <summary>
    /// Homing shots still in flight. It is created in ET_Go, ShotDestroyed prunes it, and death
    /// kills whatever is left.
    /// </summary>
    List<Entity> ShotList { get; set; }

    /// <summary>
    /// While true, RoutineExtendOrbitals keeps looping; clearing it ends that loop early.
    /// </summary>
    bool IsExtendingOrbitals { get; set; }

    bool OrbitalsAreRotating { get; set; }

    /// <summary>
    /// Animated offset from the route position; MoveTo eases it and UpdatePosition3D adds it in.
    /// </summary>
    public Vector3 PositionOffset { get; set; }

    Vector3 StartPoint { get; set; }

    /// <summary>
    /// Sideways distance along PersonalRight; the dive sweeps it across the screen.
    /// </summary>
    float SideOffsetX { get; set; }

    float OrbitAngle { get; set; }
    
    /// <summary>
    /// Radius scale of the circular drift. It is eased toward OrbitDistanceMultiplierTarget, and 0
    /// stops the drift.
    /// </summary>
    float OrbitDistanceMultiplier { get; set; }

    public float OrbitDistanceMultiplierTarget { get; set; }

    JellyQueenActivityType ActivityType { get; set; }

    /// <summary>
    /// Set per difficulty in ET_Go; any difficulty value not listed there leaves it unchanged.
    /// </summary>
    float OrbitalChargeUpDuration { get; set; }

    /// <summary>
    /// Rate in units per second at which UpdateNonFixed moves the camera route speed toward
    /// AutoScrollSpeedTarget.
    /// </summary>
    float ScrollSpeedAcc { get; set; }
    float AutoScrollSpeedTarget { get; set; }

    /// <summary>
    /// Set for the whole of RoutineDive; RoutineDeath waits until it clears before triggering death
    /// events.
    /// </summary>
    bool IsDiving { get; set; }

    /// <summary>
    /// Counts RunNextActivity calls; it reaches 4 on every fourth call, which triggers a dive and
    /// resets it to 0.
    /// </summary>
    int ActionCount { get; set; }

    /// <summary>
    /// Added to the yaw in UpdateRotation; boss rush sets it to -90 so the boss faces differently
    /// there.
    /// </summary>
    float SwivelOffset { get; set; }

    /// <summary>
    /// Relies on the shield generator being the first body part; SetupArms appends the orbitals
    /// after it.
    /// </summary>
    BodyPart ShieldGenerator
    {
        get
        {
            return BodyPartList[0];
        }
    }

    public Vector3 OrbitOffset { get; set; }

    /// <summary>
    /// Added on every Spawn and destroyed in Deactivate, so each spawn has exactly one driving
    /// UpdateLate.
    /// </summary>
    LateUpdater LateUpdater { get; set; }

    bool WasAlreadySetup { get; set; }

    /// <summary>
    /// Either 0 (closed) or 1 (open); JawOpenAngle is smoothed toward it every frame.
    /// </summary>
    float JawOpenAngleTarget { get; set; }
    float JawOpenAngle { get; set; }
    const float JawUpperAngleMultiplier = 0.4f;
    const float JawOpenMaxAngle = 30f;
    /// <summary>
    /// Small extra jaw wobble in degrees, at most 4, and scaled by how far the jaw is open.
    /// </summary>
    float JawVibrationAngle { get; set; }
    const float JawVibrationMaxAngle = 4f;

    /// <summary>
    /// Animation and tail physics stay off until the boss is spawned.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        Animator.enabled = false;
        TailDynamicBone.enabled = false;
    }

    /// <summary>
    /// Turns animation back on and rebuilds its per-spawn state; the parts that persist are built
    /// only once.
    /// </summary>
    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        Animator.enabled = true;
        TailDynamicBone.enabled = true;

        // Routes the late update into UpdateLate so jaw and arm tweaks apply after the Animator
        // has posed the bones.
        LateUpdater = gameObject.AddComponent<LateUpdater>();
        LateUpdater.LateUpdateFunction = this.UpdateLate;

        StartPoint = transform.position;

        PersonalUp = Vector3.up;
        PersonalRight = Vector3.right;
        PersonalForward = Vector3.forward;

        // Orbitals, engine loop and arm setup survive between spawns, so building them again would
        // duplicate the orbitals and body parts.
        if (!WasAlreadySetup)
        {
            EngineSoundLoop = RunnerStage.CreateSoundLooper(EngineSound, transform, true, true, false);
            ShieldGenerator.EntityDeathFunction = this.ShieldGeneratorDestroyed;
            SetupArms();
            WasAlreadySetup = true;
        }

        // Jaw and eye updates run for as long as EnemyControl stays active, and the routine is
        // restarted on each spawn.
        StartCoroutine(RoutineUpdateEyesAndJaw());

        _IsVisible = true;
        IsVisible = false;
        SwivelAngle = 0f;
        UpdateRotation();
        // Starts the orbital rotator at 45°; RoutineGo later adds -45° to bring it to 0°, and each
        // dive adds +45° and then -45° again.
        SetRotatorAngle(45f);
    }

    /// <summary>
    /// Undoes Spawn's per-spawn work: it removes the LateUpdater and turns off interpolation, tail
    /// physics and animation.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();

        if (LateUpdater != null)
        {
            Destroy(LateUpdater);
            LateUpdater = null;
        }

        RB.interpolation = RigidbodyInterpolation.None;
        TailDynamicBone.enabled = false;
        Animator.enabled = false;
    }

    #region INITIATE

    /// <summary>
    /// Creates four orbitals under RotatorTrans at 0°, 90°, 180° and 270° around Z, and registers
    /// each as a body part. It then places them at the current extension, which is 0 on first
    /// setup, giving an offset of 2, and folds the front arms instantly.
    /// </summary>
    void SetupArms()
    {
        const float angleSteps = 90f;

        OrbitalList = new List<JellyQueenOrbital>();
        for (int i = 0; i < 4; i++)
        {
            JellyQueenOrbital orbital = Instantiate(OrbitalObj, RotatorTrans).GetComponent<JellyQueenOrbital>();
            orbital.name = OrbitalObj.name + " " + i;
            orbital.transform.localEulerAngles = new Vector3(0f, 0f, i * angleSteps);
            orbital.Parent = this;
            orbital.Initiate(RunnerStage);

            BodyPartList.Add(orbital);
            OrbitalList.Add(orbital);
        }

        UpdateOrbitalPos(OrbitalExtensionCurrent);

        foreach(JellyQueenFrontArm frontArm in FrontArmList)
        {
            frontArm.FoldUp(true, 0f);
        }
    }

    #endregion INITIATE

    /// <summary>
    /// Aligns the boss's own axes with the main route so offsets and turns follow the track
    /// direction.
    /// </summary>
    public void SetUpRightForward()
    {
        PersonalRight = MainRouteRight;
        PersonalUp = MainRouteUp;
        PersonalForward = MainRouteForward;
    }

    /// <summary>
    /// Event-trigger entry that starts the fight. It sets difficulty timing, places the boss 8 back
    /// and 17 to the right, eases that offset to zero over 4.5 s, takes control of the camera
    /// scroll, enables colliders and projectile pools, and launches RoutineGo.
    /// </summary>
    public void ET_Go()
    {
        if (!RunnerStage.IsBossRush)
        {
            SoundPlayer.MusicController.PlayBossMusic();
        }
        else
        {
            SwivelOffset = -90f;
        }

        // Shorter orbital charge time on harder difficulties: 1 s on Easy, 0.7 s on Normal and 0.5
        // s on Hard.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                OrbitalChargeUpDuration = 1f;
                break;

            case DifficultyType.Normal:
                OrbitalChargeUpDuration = 0.7f;
                break;

            case DifficultyType.Hard:
                OrbitalChargeUpDuration = 0.5f;
                break;
        }

        foreach (ChargeUpFX chargeUp in EyeChargeUpArray)
        {
            chargeUp.BaseInitiate(RunnerStage);
        }
        EyesLookAtTarget(LookState.LookingAtTarget);

        ShotList = new List<Entity>();

        if(WallToHide != null)
        {
            WallToHide.gameObject.SetActive(true);
        }

        SetUpRightForward();

        StartOrbitalAiming();

        Animator.SetFloat("FlySpeed", 1f);

        // Entry offset; MoveTo below eases it to zero, so the boss glides in from behind and to
        // the side.
        PositionOffset = PersonalForward * -8 + PersonalRight * 17;
        UpdatePosition3D();
        // Places the transform directly so the first physics step starts at the entry point
        // instead of sweeping from the spawn position.
        transform.position = Position3D;

        float duration = 4.5f;
        TurnModule.Turn(-1, duration, 0f, false, false);
        // Side offset used while the boss flies normally; each dive sweeps it across and then
        // returns it to ±6.
        SideOffsetX = 6;

        StartMovementUpdate(true);

        MoveTo(Vector3.zero, duration, EaseType.EaseOutSine);

        // Sets the scroll speed and applies it at once, so UpdateNonFixed has nothing to ease at
        // the start.
        SetAutoScrollSpeedTargetAndAcc(ScrollSpeedDefault, 0.8f);
        RunnerStage.RemoteControlCamRouteSpeed = AutoScrollSpeedTarget;
        RunnerStage.ChangeToRemoteControl(true, 1.5f);

        IsVisible = true;
        EnableAllColliders(true);

        // Homing projectile pools used by the eye launchers; the shown code removes them only on
        // the boss-rush explosion path.
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.PurpleHomingPlasma, true);
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.BigPurpleHomingPlasma, true);

        int orbitalIndex = 0;
        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.EnableAllColliders(true);

            // Each orbital's circular motion starts a quarter turn after the previous one,
            // matching their 90° layout.
            orbital.StartCircularMovement(orbitalIndex * 90f);
            orbitalIndex++;
        }

        StartCoroutine(RoutineGo());

        ShieldGenerator.BodyPartAddMiniHealthBar();
        // Interpolation smooths the MovePosition calls made in fixed steps by
        // RoutineUpdateMovement.
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    /// <summary>
    /// Event-trigger hook that slows the scroll to a stop; from 2.25 at 0.65 per second this takes
    /// about 3.5 s.
    /// </summary>
    public void ET_SlowDown()
    {
        SetAutoScrollSpeedTargetAndAcc(0f, 0.65f);
    }

    public void SetAutoScrollSpeedTargetAndAcc(float scrollSpeedTarget, float scrollSpeedAcc)
    {
        AutoScrollSpeedTarget = scrollSpeedTarget;
        ScrollSpeedAcc = scrollSpeedAcc;
    }


    public void StartOrbitalAiming()
    {
        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.StartAimRoutine();
        }
    }

    /// <summary>
    /// Starting by name is what allows StopCoroutine with the same string to end the movement loop
    /// in Explode.
    /// </summary>
    public void StartMovementUpdate(bool com)
    {
        const string METHOD_NAME = "RoutineUpdateMovement";

        if (com)
        {
            StartCoroutine(METHOD_NAME);
        }
        else
        {
            StopCoroutine(METHOD_NAME);
        }
    }

    /// <summary>
    /// Only eases PositionOffset; the actual body movement comes from RoutineUpdateMovement reading
    /// it.
    /// </summary>
    public void MoveTo(Vector3 destination, float duration, EaseType easeType)
    {
        StartCoroutine(RoutineMoveTo(destination, duration, easeType));
    }

    /// <summary>
    /// The timer goes from 0 to 1 at deltaTime/duration per step; a zero duration divides to
    /// infinity and finishes in one step. Steps where Stage.CanUpdate is false do not advance it.
    /// </summary>
    IEnumerator RoutineMoveTo(Vector3 destination, float duration, EaseType easeType)
    {
        Vector3 startPos = PositionOffset;

        float timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float timerEase = Calculations.GetEaseValue(timer, easeType);
                PositionOffset = Vector3.Lerp(startPos, destination, timerEase);
            }

            // Steps in fixed time so the offset changes in step with the movement loop that
            // applies it.
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Endless loop that places the rigidbody each fixed step; only StartMovementUpdate(false)
    /// stops it.
    /// </summary>
    IEnumerator RoutineUpdateMovement()
    {
        while (true)
        {
            if (Stage.CanUpdate)
            {
                UpdateOrbit();
                UpdatePosition3D();
                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Sum of the route position, the side offset along PersonalRight, the eased PositionOffset and
    /// the orbit drift. For example, a route at the origin with SideOffsetX 6, zero offsets and
    /// Right along +X gives (6,0,0).
    /// </summary>
    void UpdatePosition3D()
    {
        Position3D = RunnerStage.RoutePosition + PersonalRight * SideOffsetX + PositionOffset + OrbitOffset;
    }

    /// <summary>
    /// Advances the drift angle at 60°/s and eases the radius scale toward its target. It turns the
    /// circle point into an offset in the PersonalRight/PersonalUp plane; with the multiplier at 1
    /// the radius is 1 unit, and at 0 the offset shrinks to nothing.
    /// </summary>
    public void UpdateOrbit()
    {
        if(OrbitDistanceMultiplier != OrbitDistanceMultiplierTarget)
        {
            OrbitDistanceMultiplier = Mathf.MoveTowards(OrbitDistanceMultiplier, OrbitDistanceMultiplierTarget, Time.deltaTime * OrbitAcc);
        }

        OrbitAngle += Time.deltaTime * OrbitSpeed;
        // Wraps the angle to stay below 360° so it does not grow without limit.
        if (OrbitAngle >= 360f)
        {
            OrbitAngle -= 360f;
        }

        Vector2 circlePoint = Calculations.GetPointAroundCircle(OrbitDistanceBase * OrbitDistanceMultiplier, OrbitAngle);
        OrbitOffset = PersonalRight * circlePoint.x + PersonalUp * circlePoint.y;
    }

    /// <summary>
    /// Opening sequence: a roar after 3 s, a 4 s wait, then orbitals and arms deploy over 1 s while
    /// the boss bar appears. After 1 s the shield generator is highlighted for 2 s, and 1 s later
    /// the first activity starts.
    /// </summary>
    IEnumerator RoutineGo()
    {
        BigRoar(3f);
        yield return new WaitForSeconds(4f);

        float deployDuration = 1f;
        ExtendOrbitals(1f, deployDuration);
        AddToRotatorAngle(-45f, deployDuration);
        OrbitDistanceMultiplierTarget = OrbitDistanceBase;

        foreach (JellyQueenFrontArm frontArm in FrontArmList)
        {
            frontArm.FoldUp(false, deployDuration);
        }

        AddBossBar(BossType.JellyQueen, false);
        RunnerStage.ActivateXylasRage(true);

        yield return new WaitForSeconds(1f);

        RunnerStage.ShowPointOfInterest(ShieldGenerator.CentralPointTrans, 2f);

        yield return new WaitForSeconds(1f);

        RunNextActivity();
    }

    /// <summary>
    /// Chooses what happens after each activity. The counter goes up before the check, so calls 1
    /// to 3 run attacks and call 4 dives and resets it to 0. The dive does not change ActivityType,
    /// so after it the alternation resumes where it left off. Nothing happens once the boss is
    /// dead.
    /// </summary>
    void RunNextActivity()
    {
        if (IsAlive)
        {
            ActionCount++;

            if (ActionCount == 4)
            {
                ActionCount = 0;
                StartDive();

                return;
            }

            switch (ActivityType)
            {
                // Intro only leads to the first front-arm attack and is never selected again.
                case JellyQueenActivityType.Intro:
                    RunActivity(JellyQueenActivityType.FrontArmsFire);
                    break;

                case JellyQueenActivityType.FrontArmsFire:
                    SmallRoar(0f, 1);
                    RunActivity(JellyQueenActivityType.OrbitalsFire);
                    break;

                case JellyQueenActivityType.OrbitalsFire:
                    SmallRoar(0f, 1);
                    // With no front arm left, three eye shots fire instead. ActivityType is set by
                    // hand so the next call goes back to orbitals, and the launcher routine itself
                    // calls RunNextActivity afterwards.
                    if (CanFireFrontArms)
                    {
                        RunActivity(JellyQueenActivityType.FrontArmsFire);
                    }
                    else
                    {
                        ActivityType = JellyQueenActivityType.FrontArmsFire;
                        FireSideLaunchers(3, true);
                    }

                    break;
            }
        }
    }

    bool CanFireOrbitals
    {
        get
        {
            int total = 0;
            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                if (orbital.IsAlive)
                {
                    total++;
                }
            }

            if (total >= 2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Counts living orbitals; RoutineOrbitalsFire uses it to decide how many extra eye shots to
    /// add.
    /// </summary>
    int GetAliveOrbitalTotal
    {
        get
        {
            int total = 0;
            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                if (orbital.IsAlive)
                {
                    total++;
                }
            }

            return total;
        }
    }

    /// <summary>
    /// True as soon as any front arm is alive; false for an empty list.
    /// </summary>
    bool CanFireFrontArms
    {
        get
        {
            foreach (JellyQueenFrontArm frontArm in FrontArmList)
            {
                if (frontArm.IsAlive)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Records the activity first so RunNextActivity can pick the next one; Intro matches no case
    /// and starts nothing.
    /// </summary>
    void RunActivity(JellyQueenActivityType activityType)
    {
        ActivityType = activityType;

        switch (activityType)
        {
            case JellyQueenActivityType.FrontArmsFire:
                StartCoroutine(RoutineFrontArmsFire(true));
                break;

            case JellyQueenActivityType.OrbitalsFire:
                StartCoroutine(RoutineOrbitalsFire());
                break;
        }
    }

    /// <summary>
    /// Moves the camera's scroll speed toward the target by ScrollSpeedAcc per second, e.g. from
    /// 2.25 to 0 at 0.65 in about 3.5 s.
    /// </summary>
    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (RunnerStage.RemoteControlCamRouteSpeed != AutoScrollSpeedTarget)
        {
            RunnerStage.RemoteControlCamRouteSpeed = Mathf.MoveTowards(RunnerStage.RemoteControlCamRouteSpeed, AutoScrollSpeedTarget, Time.deltaTime * ScrollSpeedAcc);
        }
    }

    /// <summary>
    /// Adds jaw rotation on top of the animated pose. At full open with no wobble the lower jaw
    /// turns -30° and the upper +12° (30 × 0.4). The wobble closes the lower jaw slightly and opens
    /// the upper by the same amount.
    /// </summary>
    public override void UpdateLate()
    {
        foreach(JellyQueenFrontArm frontArm in FrontArmList)
        {
            frontArm.UpdateArmAngle();
        }

        float jawOpenAngle = JawOpenAngle * JawOpenMaxAngle - JawVibrationAngle;
        float jawOpenAngleUpper = jawOpenAngle * JawUpperAngleMultiplier + JawVibrationAngle;
        JawBoneLower.transform.localEulerAngles += new Vector3(0f, 0f, -jawOpenAngle);
        JawBoneUpper.transform.localEulerAngles += new Vector3(0f, 0f, jawOpenAngleUpper);
    }

    /// <summary>
    /// A zero duration applies the swivel instantly and also sets transform.rotation, so the new
    /// facing shows without waiting for the physics step.
    /// </summary>
    public void RotateSwivelAngle(float swivelTarget, float duration, EaseType easeType = EaseType.EaseInOutSine)
    {
        if (!Mathf.Approximately(0f, duration))
        {
            StartCoroutine(RoutineChangeSwivel(swivelTarget, duration, easeType));
        }
        else
        {
            TurnModuleUpdate(swivelTarget);
            transform.rotation = Rotation;
        }
    }

    /// <summary>
    /// LerpAngle takes the shortest way around, so going from 350° to 10° turns 20° instead of
    /// 340°.
    /// </summary>
    IEnumerator RoutineChangeSwivel(float swivelTarget, float duration, EaseType easeType)
    {
        float swivelStart = SwivelAngle;

        float timer = 0f;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float timeEase = Calculations.GetEaseValue(timer, easeType);
                TurnModuleUpdate(Mathf.LerpAngle(swivelStart, swivelTarget, timeEase));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public override void TurnModuleUpdate(float turnAngle)
    {
        SwivelAngle = turnAngle;
        UpdateRotation();
    }

    /// <summary>
    /// Yaw about world up computed as 180 - SwivelAngle + SwivelOffset; with swivel 0 and offset
    /// -90 (boss rush) the result is 90°.
    /// </summary>
    public override void UpdateRotation()
    {
        Rotation = Quaternion.AngleAxis(-SwivelAngle + 180f + SwivelOffset, Vector3.up);
        RB.MoveRotation(Rotation);
    }

    public override void AE_PlaySound(int i)
    {
        SoundPlayer.PlaySound(RoarSoundArray[i]);
    }

    public void EyesLookAtTarget(LookState lookState)
    {
        foreach (LookingEye lookingEye in LookingEyeArray)
        {
            lookingEye.SetLookState(lookState);
        }
    }

    public void OpenJaws()
    {
        JawOpenAngleTarget = 1f;
    }

    public void CloseJaws()
    {
        JawOpenAngleTarget = 0f;
    }

    /// <summary>
    /// Every frame the eyes track the player and the jaw eases open or shut with a SmoothDamp of
    /// about 0.25 s. A wobble value runs 0→1→0 in 0.1 s per half and is multiplied by the jaw
    /// opening, so a closed jaw never vibrates and a fully open one shakes by up to 4°.
    /// </summary>
    IEnumerator RoutineUpdateEyesAndJaw()
    {
        float jawOpenVelocityRef = 0f;
        float jawOpenDuration = 0.25f;
        int jawVibrationDir = 1;
        float jawVibration = 0f;
        float jawVibrationDuration = 0.1f;

        while (EnemyControl.IsActive)
        {
            if (Stage.CanUpdate)
            {
                foreach(LookingEye eye in LookingEyeArray)
                {
                    eye.UpdateLooking(RunnerStage.Player.CentralPoint);
                }

                if (jawVibrationDir == 1)
                {
                    jawVibration = Mathf.MoveTowards(jawVibration, 1f, Time.deltaTime / jawVibrationDuration);
                    if (Mathf.Approximately(jawVibration, 1f))
                    {
                        jawVibrationDir = -1;
                    }
                }
                else
                {
                    jawVibration = Mathf.MoveTowards(jawVibration, 0f, Time.deltaTime / jawVibrationDuration);
                    if (Mathf.Approximately(jawVibration, 0f))
                    {
                        jawVibrationDir = 1;
                    }
                }

                JawOpenAngle = Mathf.SmoothDamp(JawOpenAngle, JawOpenAngleTarget, ref jawOpenVelocityRef, jawOpenDuration);
                JawVibrationAngle = JawOpenAngle * jawVibration * JawVibrationMaxAngle;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Turning on fades the engine loop in over 0.15 s with a short camera shake and start sound;
    /// turning off fades it out over 0.5 s.
    /// </summary>
    public void EnableEngine(bool com)
    {
        if (com)
        {
            EngineSoundLoop.FadeIn(0.15f);
            RunnerStage.ShakeCamera(0.175f, 0.3f, transform.position);
            SoundPlayer.PlaySound(StartEngineSound, transform.position);
        }
        else
        {
            EngineSoundLoop.FadeOut(0.5f);
        }
    }


    /// <summary>
    /// Counts living front arms; 2 means both are alive, which decides the volley size and whether
    /// the second arm fires.
    /// </summary>
    int GetAliveFrontArmTotal
    {
        get
        {
            int total = 0;
            foreach (JellyQueenFrontArm frontArm in FrontArmList)
            {
                if (frontArm.IsAlive)
                {
                    total++;
                }
            }

            return total;
        }
    }

    /// <summary>
    /// For the first volley, arm 0 is used if alive and arm 1 otherwise. For the second volley only
    /// arm 1 counts, since it is only asked for when both arms were alive. A null result means no
    /// arm can fire.
    /// </summary>
    JellyQueenFrontArm GetFrontArm(bool firstArm)
    {
        if (firstArm)
        {
            if (FrontArmList[0].IsAlive)
            {
                return FrontArmList[0];
            }
            else if (FrontArmList[1].IsAlive)
            {
                return FrontArmList[1];
            }
            else
            {
                return null;
            }
        }
        else
        {
            if (FrontArmList[1].IsAlive)
            {
                return FrontArmList[1];
            }

            return null;
        }
    }

    /// <summary>
    /// One arm extends and aims, charges, fires, waits for the volley to finish and folds back. If
    /// both arms are still alive after the first volley, the second arm runs the same routine;
    /// otherwise the chain continues. With no usable arm, the next activity is chosen at once.
    /// </summary>
    IEnumerator RoutineFrontArmsFire(bool firstArm)
    {
        JellyQueenFrontArm frontArm = GetFrontArm(firstArm);

        if (frontArm != null)
        {
            frontArm.ExtendAndAim(true, FacingDir);
        }
        else
        {
            RunNextActivity();
            yield break;
        }

        float animDelay = 1f;
        // Hard skips 0.4 s of the aiming delay.
        if (CurrentGameData.DifficultyLevel == DifficultyType.Hard)
        {
            animDelay = 0.6f;
        }

        yield return new WaitForSeconds(animDelay);

        frontArm.EnableChargeUp(true);

        yield return new WaitForSeconds(0.6f);

        // Checked after the charge, since an arm may have died meanwhile. Three shots fire while
        // both live, five once only one remains.
        if (GetAliveFrontArmTotal == 2)
        {
            frontArm.FireVolley(3);
        }
        else
        {
            frontArm.FireVolley(5);
        }
        
        // Waits for the arm to report the volley finished before it retracts.
        while (frontArm.IsFiring)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.3f);

        frontArm.ExtendAndAim(false, FacingDir);

        if (firstArm)
        {
            if (GetAliveFrontArmTotal == 2)
            {
                StartCoroutine(RoutineFrontArmsFire(false));
            }
            else
            {
                RunNextActivity();
            }
        }
        else
        {
            RunNextActivity();
        }
    }

    #region ORBITALS  

    /// <summary>
    /// A zero duration applies the extension immediately and skips the follow-up vibration.
    /// </summary>
    public void ExtendOrbitals(float extensionTarget, float duration)
    {
        if (!Mathf.Approximately(duration, 0f))
        {
            StartCoroutine(RoutineExtendOrbitals(extensionTarget, duration));
        }
        else
        {
            OrbitalExtensionCurrent = extensionTarget;
            UpdateOrbitalPos(OrbitalExtensionCurrent);
        }
    }

    /// <summary>
    /// Linear change of the extension each frame from its current value. Afterwards a short
    /// vibration plays, even when the loop was cut short by clearing IsExtendingOrbitals.
    /// </summary>
    IEnumerator RoutineExtendOrbitals(float extensionTarget, float duration)
    {
        IsExtendingOrbitals = true;

        float timer = 0f;
        float startExtension = OrbitalExtensionCurrent;
        while (timer < 1f && IsExtendingOrbitals)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                OrbitalExtensionCurrent = Mathf.Lerp(startExtension, extensionTarget, timer);
                UpdateOrbitalPos(OrbitalExtensionCurrent);
            }

            yield return null;
        }

        StartCoroutine(RoutineVibrateOrbitals());

        IsExtendingOrbitals = false;
    }

    /// <summary>
    /// Moves all orbitals to one shared offset, e.g. extension 1 gives 2 + 1.75 = 3.75 and
    /// extension 0 gives 2.
    /// </summary>
    void UpdateOrbitalPos(float orbitalExtensionCurrent)
    {
        float orbitOffsetY = 2f + OrbitalOffsetY * orbitalExtensionCurrent;

        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.ChangeOffsetPosition(orbitOffsetY);
        }
    }

    /// <summary>
    /// Adds a fading jitter to the extension. The envelope drops from 1 to 0 over 0.4 s while a
    /// wave swings between -1 and 1 at 30 units/s, one swing about every 0.067 s. The first peak
    /// adds up to 0.15 extension, about 0.26 units of offset.
    /// </summary>
    IEnumerator RoutineVibrateOrbitals()
    {
        float overalTimer = 1f;
        float overallDuration = JawUpperAngleMultiplier;

        float vibrateTimer = 0f;
        int vibrateDir = 1;
        float vibrateSpeed = JawOpenMaxAngle;
        float vibrateVolume = 0.15f;

        while (overalTimer > 0f)
        {
            if (Stage.CanUpdate)
            {
                overalTimer = Mathf.MoveTowards(overalTimer, 0f, Time.deltaTime / overallDuration);

                vibrateTimer = Mathf.MoveTowards(vibrateTimer, vibrateDir, Time.deltaTime * vibrateSpeed);
                if (Mathf.Approximately(vibrateTimer, vibrateDir))
                {
                    vibrateDir = -vibrateDir;
                }

                float extendanceToBeApplied = overalTimer * vibrateVolume * vibrateTimer;
                UpdateOrbitalPos(OrbitalExtensionCurrent + extendanceToBeApplied);
            }

            yield return null;
        }
    }

    #region ROTATION
    /// <summary>
    /// Clearing OrbitalsAreRotating ends any RoutineRotateOrbitals loop on its next frame, so the
    /// fixed angle is not overwritten.
    /// </summary>
    public void SetRotatorAngle(float rotatorAngleCurrent)
    {
        OrbitalRotatorAngleCurrent = rotatorAngleCurrent;
        OrbitalsAreRotating = false;
        UpdateRotatorAngle();
    }

    public void AddToRotatorAngle(float amountToAdd, float duration)
    {
        StartCoroutine(RoutineAddToRotatorAngle(amountToAdd, duration));
    }

    /// <summary>
    /// Eases from the angle captured at the start, so adding 90° over 1 s from 0° ends exactly at
    /// 90°; the rotator sound plays once at the start.
    /// </summary>
    IEnumerator RoutineAddToRotatorAngle(float amountToAdd, float duration)
    {
        SoundPlayer.PlaySound(RotatorSound, transform.position);

        float timer = 0f;
        float startAngle = OrbitalRotatorAngleCurrent;
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                float angleToAdd = timerEased * amountToAdd;
                OrbitalRotatorAngleCurrent = startAngle + angleToAdd;
                UpdateRotatorAngle();
            }

            yield return null;
        }
    }

    void UpdateRotatorAngle()
    {
        RotatorTrans.transform.localEulerAngles = new Vector3(0f, 0f, OrbitalRotatorAngleCurrent);
    }

    public void SetAngleOfAllorbitalElbows(float targetAngle, float duration, EaseType easeType)
    {
        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.ChangeElbowAngle(targetAngle, duration, easeType);
        }
    }

    public void StartRotatingOrbitals(float rotSpeedTarget)
    {
        StartCoroutine(RoutineRotateOrbitals(rotSpeedTarget));
    }

    /// <summary>
    /// Accelerates at 10°/s² up to the target speed and wraps at 360° for positive speeds; it runs
    /// until SetRotatorAngle clears the flag.
    /// </summary>
    IEnumerator RoutineRotateOrbitals(float rotSpeedTarget)
    {
        OrbitalsAreRotating = true;

        float rotSpeed = 0f;
        float rotAcc = 10f;
        while (OrbitalsAreRotating)
        {
            if (Stage.CanUpdate)
            {
                rotSpeed = Mathf.MoveTowards(rotSpeed, rotSpeedTarget, Time.deltaTime * rotAcc);
                OrbitalRotatorAngleCurrent += rotSpeed * Time.deltaTime;
                if (OrbitalRotatorAngleCurrent >= 360f)
                {
                    OrbitalRotatorAngleCurrent -= 360f;
                }

                UpdateRotatorAngle();
            }

            yield return null;
        }
    }

    #endregion ROTATION

    #region FIRING

    /// <summary>
    /// Two beam cycles. In each, orbitals aim for 2.1 s, extra eye shots fire if two or fewer
    /// orbitals live, and all orbitals charge for the difficulty's time and fire. Beams last 0.85
    /// s, the arms reset after 0.3 s, the rotator turns a quarter, and a 0.4 s pause follows. After
    /// 0.7 s more the next activity runs; on Normal each cycle takes about 4.35 s.
    /// </summary>
    IEnumerator RoutineOrbitalsFire()
    {
        for (int cycleCount = 2; cycleCount > 0; cycleCount--)
        {
            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                orbital.BeginAiming();
            }

            yield return new WaitForSeconds(2.1f);

            int aliveOrbitalTotal = GetAliveOrbitalTotal;
            // Fewer living orbitals means more eye shots: 2 alive gives 1, 1 gives 2 and 0 gives
            // 3, with Hard adding one more.
            if(aliveOrbitalTotal <= 2)
            {
                int side = 0;
                switch (aliveOrbitalTotal)
                {
                    case 0:
                        side = 3;
                        break;
                    case 1:
                        side = 2;
                        break;
                    case 2:
                        side = 1;
                        break;
                }

                if(CurrentGameData.DifficultyLevel == DifficultyType.Hard)
                {
                    side++;
                }

                // Passes false so the launchers do not start another activity; this routine keeps
                // control of the chain.
                FireSideLaunchers(side, false); 
            }

            //Orbitals that aren't Alive will still count for the timings though because they can respawn
            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                orbital.EnableChargeUp(true);
            }

            yield return new WaitForSeconds(OrbitalChargeUpDuration);

            FireAllOrbitals();

            yield return new WaitForSeconds(0.85f);

            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                orbital.StopBeam();
            }

            yield return new WaitForSeconds(0.3f);

            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                orbital.ResetDir();
            }

            if (IsAlive)
            {
                // A quarter turn matches the 90° spacing from SetupArms, so each orbital moves
                // into its neighbour's slot before the next cycle.
                AddToRotatorAngle(90f, 1f);
            }

            yield return new WaitForSeconds(JawUpperAngleMultiplier);
        }

        yield return new WaitForSeconds(0.7f);

        if (IsAlive)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// Every orbital fires, including dead ones. Only the first living orbital in list order gets
    /// friendlyAim true; all others get false.
    /// </summary>
    void FireAllOrbitals()
    {
        int orbitalCount = 0;

        bool friendlyAimHasBeenSetUp = false;

        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            bool friendlyAim = false;
            if (orbital.IsAlive && !friendlyAimHasBeenSetUp)
            {
                friendlyAim = true;
                friendlyAimHasBeenSetUp = true;
            }

            orbital.FireBeam(friendlyAim);
            orbitalCount++;
        }
    }

    /// <summary>
    /// Charge-and-fire used from outside the activity chain. A fireDuration of zero leaves the
    /// beams running until something else stops them.
    /// </summary>
    public void ManualBeamFire(float chargeDuration, float fireDuration)
    {
        StartCoroutine(RoutineManualBeamFire(chargeDuration, fireDuration));
    }

    IEnumerator RoutineManualBeamFire(float chargeDuration, float fireDuration)
    {
        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.EnableChargeUp(true);
            orbital.FireAimBeam();
        }

        yield return new WaitForSeconds(chargeDuration);

        FireAllOrbitals();

        if (!Mathf.Approximately(fireDuration, 0f))
        {
            yield return new WaitForSeconds(fireDuration);

            foreach (JellyQueenOrbital orbital in OrbitalList)
            {
                orbital.StopBeam();
            }
        }
    }
    #endregion FIRING

    #endregion ORBITALS

    #region DIVE

    /// <summary>
    /// Collapses the drift, folds orbitals and arms and turns the rotator by 45° over 0.5 s, then
    /// starts the dive; a dead boss does nothing.
    /// </summary>
    void StartDive()
    {
        if (IsAlive)
        {
            float duration = 0.5f;
            OrbitDistanceMultiplierTarget = 0f;
            AddToRotatorAngle(45f, duration);
            ExtendOrbitals(0f, duration);
            foreach (JellyQueenFrontArm frontArm in FrontArmList)
            {
                frontArm.FoldUp(true, duration);
            }

            StartCoroutine(RoutineDive());
        }
    }

    /// <summary>
    /// Three phases. The boss first pulls back to the far side, then boosts across while the
    /// cinematic camera swings 90° and the boss and player turn, then eases back into position.
    /// With FacingDir 1 the side offset goes from 6 to -12 over 1.7 s, to 14 over 2.4 s and to 6
    /// over 2.5 s; FacingDir -1 mirrors these values.
    /// </summary>
    IEnumerator RoutineDive()
    {
        IsDiving = true;

        int state = 0;
        float timer = 0f;
        float timerEased = 0f;
        float duration = 1.7f;

        float startX = SideOffsetX;

        // Captured once, because the turn partway through flips FacingDir and every target below
        // must use the starting side.
        int facingDir = FacingDir;
        float sideOffsetBase = SideOffsetBase * facingDir;
        float targetX = sideOffsetBase + 6 * -facingDir;

        bool hasTurned = false;
        bool hasExtendedArms = false;

        PlayAnimForced(Constants.AnimationStates.Enemy.Roar, 0.1f);
        SoundPlayer.PlaySound(RoarSoundArray[0]);

        // The camera starts 45° to one side of the route view and sweeps to 45° on the other
        // during the boost.
        float camAngleStart = 45f * -facingDir;
        float camAngleEnd = 45f * facingDir;

        CamStage camStage = RunnerStage.CamStage;
        camStage.ShiftWeightToCinematicCam(true, duration);
        CamMotionModule cineCamModule = camStage.CinematicModule;
        Quaternion camRotation = camStage.CamRouteData.ViewRotation * Quaternion.AngleAxis(camAngleStart, Vector3.up);
        cineCamModule.ForceFOV(40f);
        cineCamModule.ForceRotationAndTarget(camRotation);
        cineCamModule.ForceDepth(15f);
        cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position));

        bool hasPlayedBoostSound = false;

        while (state < 3)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        if (timer < 1f)
                        {
                            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                            timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                            SideOffsetX = Mathf.Lerp(startX, targetX, timerEased);
                        }
                        else
                        {
                            //start acc, enable triggers
                            state++;

                            timer = 0f;
                            timerEased = 0f;
                            duration = 2.4f;

                            startX = targetX;
                            targetX = sideOffsetBase - 20 * -facingDir;

                            RunnerStage.ShakeCamera(0.2f, 0f, ENGINE_SHAKE_ID);

                            ChangeAnimatorVariable("FlySpeed", 3f, 1f);

                            EnableEngine(true);

                            // The ram collider turns on only while the boss lives; a dead boss
                            // still flies the path without hitting.
                            if (IsAlive)
                            {
                                EnableDive(true);
                            }
                        }
                        break;

                    case 1:

                        if (timer < 1f)
                        {
                            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                            timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutQuad);
                    
                            if(!hasPlayedBoostSound && timerEased >= 0.15f)
                            {
                                hasPlayedBoostSound = true;

                                SoundPlayer.PlaySound(BoostSound, transform.position);
                            }

                            float angle = Mathf.Lerp(camAngleStart, camAngleEnd, timerEased);
                            camRotation = camStage.CamRouteData.ViewRotation * Quaternion.AngleAxis(angle, Vector3.up);
                            cineCamModule.ForceRotationAndTarget(camRotation);

                            // At 75% of the eased boost the ram, engine and shake stop. The boss
                            // turns to face the other way over 1.5 s and the player is turned to
                            // match.
                            if (!hasTurned && timerEased > 0.75f)
                            {
                                EnableDive(false);
                                EnableEngine(false);
                                RunnerStage.StopCameraShake(ENGINE_SHAKE_ID);

                                hasTurned = true;

                                TurnModule.Turn(-facingDir, 1.5f, 0f, false, false);
                                RunnerStage.Player.AutoTurn(facingDir);
                            }

                            SideOffsetX = Mathf.Lerp(startX, targetX, timerEased);
                        }
                        else
                        {
                            //Slow down

                            state++;

                            timer = 0f;
                            timerEased = 0f;
                            duration = 2.5f;

                            startX = targetX;
                            targetX = SideOffsetBase * -facingDir;

                            camStage.ShiftWeightToCinematicCam(false, duration);

                            ChangeAnimatorVariable("FlySpeed", 1f, 1.5f);

                            // Shows a hint after the dive if the shield generator survived it.
                            if (ShieldGenerator.IsAlive && ShieldStillActiveTextTrigger != null)
                            {
                                ShieldStillActiveTextTrigger.Trigger(RunnerStage);
                            }
                        }
                        break;

                    case 2:
                        if (timer < 1f)
                        {
                            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                            timerEased = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                            SideOffsetX = Mathf.Lerp(startX, targetX, timerEased);

                            // Halfway back, orbitals and arms start redeploying over 1.25 s,
                            // undoing the +45° rotator turn from StartDive.
                            if (!hasExtendedArms && timer >= 0.5f)
                            {
                                float extendDuration = 1.25f;
                                hasExtendedArms = true;
                                ExtendOrbitals(1f, extendDuration);
                                AddToRotatorAngle(-45f, extendDuration);

                                // If the boss died mid-dive, death has already set the target to
                                // 0, so the drift stays collapsed.
                                if (IsAlive)
                                {
                                    OrbitDistanceMultiplierTarget = OrbitDistanceBase;
                                }

                                foreach (JellyQueenFrontArm frontArm in FrontArmList)
                                {
                                    frontArm.FoldUp(false, extendDuration);
                                }
                            }
                        }
                        else
                        {
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }

            // The camera is pinned to the route point every step, even while updates are paused,
            // so it cannot drift from the focus.
            cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position));
            yield return RunnerStage.YieldFixedUpdate;
        }

        IsDiving = false;
        if (IsAlive)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// The ram collider and its particles go on and off together.
    /// </summary>
    public void EnableDive(bool com)
    {
        RamCollider.gameObject.SetActive(com);
        if (com)
        {
            RamPTFX.Play();
        }
        else
        {
            RamPTFX.Stop();
        }
    }

    #endregion DIVE

    #region ROARING

    /// <summary>
    /// After the delay, if still alive, the jaws open with the entrance sound and shake and close 2
    /// s later.
    /// </summary>
    public void BigRoar(float delay)
    {
        StartCoroutine(RoutineBigRoar(delay));
    }

    IEnumerator RoutineBigRoar(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (IsAlive)
        {
            OpenJaws();

            PlayEntrySound();

            yield return new WaitForSeconds(2f);

            CloseJaws();
        }
    }

    public void PlayEntrySound()
    {
        RunnerStage.ShakeCamera(0.1f, OrbitalOffsetY);
        SoundPlayer.PlaySound(EntranceSound);
    }

    /// <summary>
    /// Like BigRoar but with a smaller shake, a chosen roar slot and only 1 s of open jaws.
    /// </summary>
    public void SmallRoar(float delay, int soundSlot)
    {
        StartCoroutine(RoutineSmallRoar(delay, soundSlot));
    }

    IEnumerator RoutineSmallRoar(float delay, int soundSlot)
    {
        yield return new WaitForSeconds(delay);

        if (IsAlive)
        {
            OpenJaws();

            RunnerStage.ShakeCamera(0.08f, 0.7f);
            SoundPlayer.PlaySound(RoarSoundArray[soundSlot]);

            yield return new WaitForSeconds(1f);

            CloseJaws();
        }
    }

    #endregion ROARING

    void FireSideLaunchers(int launchTotal, bool runNextActivityAtEnd)
    {
        StartCoroutine(RoutineFireSideLaunchers(launchTotal, runNextActivityAtEnd));
    }

    /// <summary>
    /// After 0.7 s the eye turrets alternate, one shot every 0.35 s. The first slot is 1 when
    /// FacingDir is 1 and 0 otherwise, so three shots facing right use slots 1, 0, 1 with two eyes.
    /// It stops early if the boss dies, and chains the next activity 1.3 s later only when asked.
    /// </summary>
    IEnumerator RoutineFireSideLaunchers(int launchTotal, bool runNextActivityAtEnd)
    {
        yield return new WaitForSeconds(0.7f);

        WaitForSeconds fireInterval = new WaitForSeconds(0.35f);
        

        int eyeSideSlot = 0;
        if(FacingDir == 1)
        {
            eyeSideSlot = 1;
        }

        while (launchTotal > 0 && IsAlive)
        {
            ChargeUpFX turret = EyeChargeUpArray[eyeSideSlot];
            turret.Play(); //Plays fire sound already              
            StartCoroutine(RoutineEyeShot(turret));

            launchTotal--;

            eyeSideSlot++;
            if (eyeSideSlot == EyeChargeUpArray.Length)
            {
                eyeSideSlot = 0;
            }

            yield return fireInterval;
        }

        if (runNextActivityAtEnd)
        {
            yield return new WaitForSeconds(1.3f);
            RunNextActivity();
        }
    }

    /// <summary>
    /// The projectile leaves 0.4 s after the turret effect starts. It is tracked in ShotList only
    /// if the pool returned a live shot, so death can clear it.
    /// </summary>
    IEnumerator RoutineEyeShot(ChargeUpFX turret)
    {
        yield return new WaitForSeconds(0.4f);

        if (IsAlive)
        {
            Transform turretTrans = turret.transform;

            Projectile purpleShot = RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma, turretTrans.position, turretTrans.forward, PersonalForward, turretTrans, AttackerType.Enemy, 1f, true, 1f);

            if(purpleShot != null && purpleShot.IsAlive)
            {
                purpleShot.EntityUnregisteredFunction = this.ShotDestroyed;
                ShotList.Add(purpleShot);
            }
        }
    }

    /// <summary>
    /// Removal keeps ShotList limited to shots still in flight, which the kill loop on death
    /// depends on.
    /// </summary>
    void ShotDestroyed(Entity shot)
    {
        if (ShotList.Contains(shot))
        {
            ShotList.Remove(shot);
        }
    }

    public override void AttackWasBlocked(DamageData damageData)
    {
        ShieldHitPTFX.Play();
    }

    /// <summary>
    /// Dropping the first hit collider's defence to 0 makes the main body damageable once the
    /// shield generator is gone, and a message announces it.
    /// </summary>
    void ShieldGeneratorDestroyed(Entity entity)
    {
        if (IsAlive)
        {
            HitColliders[0].DefenceLevel = 0; //So weapons can destroy it
            RunnerStage.UISystem.TextManager.ShowMessage("MSG_ShieldDown", true, TextAnchor.UpperCenter);
        }
    }

    #region DEATH

    /// <summary>
    /// Starts the death effects and collapses the body parts and drift, then hands the timing to
    /// RoutineDeath.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        SoundPlayer.PlaySound(DeathSound);
        RunnerStage.CreateFlashFade(FaderColour.White, JawUpperAngleMultiplier, 0.15f);

        RamPTFX.Stop();
        RamCollider.gameObject.SetActive(false);
        DeathContinuousExplosionPTFX.Go(RunnerStage, true);
        PlayAnimForced(Constants.AnimationStates.Death, JawUpperAngleMultiplier);
        NeckSprayPTFX.Go(RunnerStage, true);

        foreach (BodyPart bodyPart in BodyPartList)
        {
            bodyPart.ParentDestroyedDeactivate();
        }

        RunnerStage.StopCameraShake(ENGINE_SHAKE_ID);

        OrbitDistanceMultiplierTarget = 0f;

        StartCoroutine(RoutineDeath());

        // Each Kill must unregister the shot through ShotDestroyed, which removes it from
        // ShotList; that removal is what lets this loop end.
        while (ShotList.Count > 0)
        {
            ShotList[0].Kill(default(DamageData));
        }
    }

    /// <summary>
    /// Waits 2 s and then for any dive to finish, so the death events never interrupt the dive's
    /// camera work. It then triggers the story event or, in boss rush, explodes directly.
    /// </summary>
    IEnumerator RoutineDeath()
    {
        yield return new WaitForSeconds(2f);

        while (IsDiving)
        {
            yield return null;
        }

        CloseJaws();

        if(!RunnerStage.IsBossRush)
        {
            DeathTrigger1.Trigger(RunnerStage);
        }
        else
        {
            StartCoroutine(RoutineBossRushExplode());
        }
    }

    /// <summary>
    /// Boss-rush ending: explode after 1 s, then 1.5 s later hand control back and drop the
    /// projectile pools added in ET_Go.
    /// </summary>
    IEnumerator RoutineBossRushExplode()
    {
        yield return new WaitForSeconds(1f);

        Explode(GorePoint);

        yield return new WaitForSeconds(1.5f);

        RunnerStage.Player.AutoTurn(1);
        RunnerStage.ChangeToRemoteControl(false, 1.3f);

        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.PurpleHomingPlasma);
        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.BigPurpleHomingPlasma);

    }

    /// <summary>
    /// Event-trigger hook for the non-boss-rush ending to set off the explosion.
    /// </summary>
    public void ET_Explode()
    {
        Explode(GorePoint);
    }

    /// <summary>
    /// Hides the body and sends the orbitals flying. It then removes every body part and empties
    /// the part, orbital and arm lists, so code that later loops over them finds nothing. Movement
    /// stops here.
    /// </summary>
    public override void Explode(Vector3 explodePoint)
    {
        base.Explode(explodePoint);

        RunnerStage.ActivateXylasRage(false);
        ExplodingPartManager.Explode(RunnerStage, explodePoint, default(DamageData), false);
        MeshFX.MeshList[0].Renderer.enabled = false;

        DeathContinuousExplosionPTFX.Stop(0.2f);
        RunnerStage.BossExplode(CentralPoint);
        NeckSprayPTFX.Stop(0.2f);

        EnemyControl.Activate(false, SpawnType.Instant);
        foreach (JellyQueenOrbital orbital in OrbitalList)
        {
            orbital.BlowAway();
        }

        foreach (BodyPart bodyPart in BodyPartList)
        {
            bodyPart.Remove();
        }

        // Moves the remaining body collider to the default layer so it stops acting in its earlier
        // role.
        BodyTerrainCollider.gameObject.layer = Constants.Layers.Default;

        BodyPartList.Clear();
        OrbitalList.Clear();
        FrontArmList.Clear();

        StartMovementUpdate(false);

        if (!RunnerStage.IsBossRush)
        {
            StartCoroutine(RoutineSpawnWeapon());

            // Only Easy drops a vigor orb; other difficulties get nothing extra here.
            switch (DifficultyLevel)
            {
                case DifficultyType.Easy:
                    RunnerStage.SpawnPooledItem(PooledItemType.VigorOrb, null, CentralPoint, Quaternion.identity, Vector3.zero, FindScreenType.Off, false, ItemMovementType.Static, 0);
                    break;
            }

            RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_JELLY_QUEEN);
        }
    }

    /// <summary>
    /// After 0.75 s the wall is hidden, the chaser starts its explosion and the second death event
    /// fires.
    /// </summary>
    IEnumerator RoutineSpawnWeapon()
    {
        yield return new WaitForSeconds(0.75f);

        if (WallToHide != null)
        {
            WallToHide.gameObject.SetActive(false);
        }
        Chaser.StartMiningBaseExplosion();

        DeathTrigger2.Trigger(RunnerStage);
    }

    /// <summary>
    /// Event-trigger hook that turns the player back to facing right and ends the camera's remote
    /// control over 1 s.
    /// </summary>
    public void ET_SetCityOnFire()
    {
        RunnerStage.Player.AutoTurn(1);
        RunnerStage.ChangeToRemoteControl(false, 1f);
    }

    /// <summary>
    /// Endless cinematic move. The camera rolls from 0° to 90° about its forward axis over 5 s
    /// while the route is rolled to match. A vertical offset climbs with speed rising at 8 per
    /// second² up to 15 units per second; nothing in this routine stops it.
    /// </summary>
    IEnumerator RoutineMoveCamera()
    {
        //Rotate cam around
        CamStage camStage = RunnerStage.CamStage;
        camStage.ShiftWeightToCinematicCam(true, 1f);
        CamMotionModule cineCamModule = camStage.CinematicModule;
        float camAngleStart = 0f;
        float camAngleEnd = 90f;
        Quaternion camRotation = camStage.CamRouteData.ViewRotation;
        cineCamModule.ForceFOV(40f);
        cineCamModule.ForceRotationAndTarget(camRotation);
        cineCamModule.ForceDepth(15f);
        cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position));

        float timer = 0f;
        float duration = 5f;

        RunnerStage.MainRouteTraveller.ChangeRouteAngleOffsetZ(90f, duration, EaseType.EaseInOutSine);

        float y = 0f;
        float ySpeed = 0f;
        float ySpeedTarget = 15f;
        float yAcc = 8f;
        while (true)
        {
            if (Stage.CanUpdate)
            {
                ySpeed = Mathf.MoveTowards(ySpeed, ySpeedTarget, Time.deltaTime * yAcc);
                y += ySpeed * Time.deltaTime;

                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float timerEase = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                float lerpedAngle = Mathf.Lerp(camAngleStart, camAngleEnd, timerEase);
                camRotation = camStage.CamRouteData.ViewRotation * Quaternion.AngleAxis(lerpedAngle, Vector3.forward);
                cineCamModule.ForceRotationAndTarget(camRotation);
                RunnerStage.MainRouteTraveller.PosOffsetV3 = new Vector3(0f, y, 0f);
                cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion DEATH
}
