/*
 * Drives a multi-segment ship enemy through phases that are started from outside: an entrance
 * fly-by, a chase along the main route that slows to a stop at an end point, a core battle, and a
 * fall into the ocean once the core explodes. ActivityStatus is the shared state. UpdateNonFixed
 * forwards frame updates to the segments and core only in Chase, CoreBattle and Docked, and the
 * entrance and chase coroutines run only while the status stays in their phase. Each movement
 * coroutine writes FlightPos and Position3D and moves the rigidbody with MovePosition. It yields
 * RunnerStage.YieldFixedUpdate each pass and skips all work while Stage.CanUpdate is false.
 * Segments and core are initiated in Spawn, and a Docked ship spawns straight away in Initiate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Megaship : Character
{
    //Fields
    [SerializeField]
    MegashipType MSType;

    /// <summary>
    /// The ship snaps to this position and rotation in ET_Entrance. RoutineChase also measures
    /// progress toward the slow-down and end points along this transform's forward.
    /// </summary>
    [SerializeField]
    Transform EntranceStartPointTrans;
    [SerializeField]
    Transform ChaseStartPointTrans;
    [SerializeField]
    Transform SlowDownPointTrans;
    [SerializeField]
    Transform EndPointTrans;

    /// <summary>
    /// The order matters: RoutineWallOverheadChase fires missiles from the last entry backward.
    /// </summary>
    [SerializeField]
    List<MegashipBlock> SegmentList;

    [SerializeField]
    MegashipCore Core;

    enum MegashipType { Ocean, FlyingAbove, Docked }
    enum MegashipActivityType { None, Entrance, Chase, CoreBattle, Death, Docked }
    MegashipActivityType ActivityStatus { get; set; }
    /// <summary>
    /// The flight path position without the wobble. The circular-motion offset is added on top of
    /// it to get Position3D, so the offset never builds up from frame to frame.
    /// </summary>
    Vector3 FlightPos { get; set; }

    //Sounds
    [SerializeField]
    SoundData EngineSound;
    [SerializeField]
    SoundData HoverSound;
    SoundLooper EngineSoundLoop { get; set; }
    SoundLooper HoverSoundLoop { get; set; }
    [SerializeField]
    SoundData FallIntoOceanSound;

    //INTERNAL
    //Ocean starting pos
    const float StartHeightOffset = 38f;
    //Chase
    public const float MoveSpeed = 2.3f;
    /// <summary>
    /// Tags the entrance camera shake so the same shake can be stopped by id later.
    /// </summary>
    const string SHAKE_ID = "MEGASHIP";

    //Entrance
    [SerializeField]
    ParticleSystem MainThrustersPTFX;

    //Flying above card
    [SerializeField]
    CircularMotionModule CircularMotionModule;

    //FALLING
    bool IsRising { get; set; }
    [SerializeField]
    PooledPTFX[] RisingPTFXArray;
    [SerializeField]
    PooledPTFX SplashPTFX;
    [SerializeField]
    PooledPTFX ExplodingPTFX;
    /// <summary>
    /// Height used to place the splash effect on the water.
    /// </summary>
    const float SeaLevel = -4.8f;

    //FUNCTIONS

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // A docked ship skips the entrance and chase. It faces the main route, spawns at once and
        // goes straight to Docked, so UpdateNonFixed starts feeding its segments right away.
        if (MSType == MegashipType.Docked)
        {
            PersonalUp = MainRouteUp;
            PersonalRight = MainRouteRight;
            PersonalForward = MainRouteForward;
            Spawn(SpawnType.Instant);
            ActivityStatus = MegashipActivityType.Docked;
            // Runs after Spawn has initiated the segments, so the docked setup is laid on top of
            // that initiation.
            foreach (MegashipBlock segment in SegmentList)
            {
                segment.SetupForDockedMegaship();
            }
        }
    }
    
    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        // Spawn passes the stage to every segment and to the core, which is optional.
        foreach(MegashipBlock segment in SegmentList)
        {
            segment.Initiate(RunnerStage);
        }

        if (Core != null)
        {
            Core.Initiate(RunnerStage);
        }
    }

    public void ET_LateStart()
    {
        // When no earlier trigger has activated the enemy, the ship starts already mid-chase and
        // lowered, instead of descending from the raised start.
        if (!EnemyControl.IsActive)
        {
            RB.interpolation = RigidbodyInterpolation.None;

            StartChasePrivate();   
            // This overwrites the chase-start FlightPos that StartChasePrivate set, moving it one
            // unit along -PersonalRight from the slow-down point.
            FlightPos = SlowDownPointTrans.transform.position - PersonalRight * 1f;
            // Passing true starts y at the target height, so there is no descent.
            StartCoroutine(RoutineChase(true));

            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        // Entrance, Death and None fall through here, so segments and core get no frame updates in
        // those states.
        switch(ActivityStatus)
        {
            case MegashipActivityType.Chase:
            case MegashipActivityType.CoreBattle:
            case MegashipActivityType.Docked:
                foreach(MegashipBlock segment in SegmentList)
                {
                    segment.UpdateNonFixed();
                }
                if (Core != null)
                {
                    Core.UpdateNonFixed();
                }
                break;
        }
    }


    //CORE
    public void CoreCameIntoView()
    { 
        // CoreBattle keeps segment updates running but ends their attacks. RoutineChase keeps
        // moving because it exits only on Death.
        ActivityStatus = MegashipActivityType.CoreBattle;
        foreach (MegashipBlock segment in SegmentList)
        {
            segment.StopActions();
        }
    }

    //ENTRANCE
    public void ET_Entrance()
    {
        // Activating also sets Entrance status, which RoutineEntranceMovement checks on every
        // pass.
        EnemyControl.Activate(true, SpawnType.Instant);
        ActivityStatus = MegashipActivityType.Entrance;

        RB.interpolation = RigidbodyInterpolation.None;

        Position3D = EntranceStartPointTrans.transform.position;
        transform.position = Position3D;
        transform.rotation = EntranceStartPointTrans.transform.rotation;

        //Sounds
        EngineSoundLoop = RunnerStage.CreateSoundLooper(EngineSound, transform, false, false, false);

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineEntranceMovement());
    }

    /// <summary>
    /// Moves straight ahead at 24 units/s until it has gone 300 units, about 12.5 s of active
    /// updates, or until the status leaves Entrance. shakeState makes each cue fire once: a shake
    /// just past 10 units, then the engine fade and shake stop past 150.
    /// </summary>
    IEnumerator RoutineEntranceMovement()
    {
        MainThrustersPTFX.Play();
        EngineSoundLoop.FadeIn(2f);

        const float moveSpeed = 24f;
        float distanceTravelled = 0f;
        const float targetDistance = 300f;
        int shakeState = 0;
        
        while (distanceTravelled < targetDistance && ActivityStatus == MegashipActivityType.Entrance)
        {
            if (Stage.CanUpdate)
            {
                float distance = moveSpeed * Time.deltaTime;
                distanceTravelled += distance;

                Position3D = Position3D + transform.forward * distance;
                RB.MovePosition(Position3D);

                switch (shakeState)
                {
                    case 0:
                        if (distanceTravelled > 10)
                        {
                            RunnerStage.ShakeCamera(0.15f, 100f, SHAKE_ID);
                            ++shakeState;
                        }
                        break;
                    case 1:
                        if (distanceTravelled > 150)
                        {
                            EngineSoundLoop.FadeOut(5f);
                            RunnerStage.StopCameraShake(SHAKE_ID);
                            ++shakeState;
                        }
                        break;
                }
            }

            // While Stage.CanUpdate is false the loop still yields but adds no distance, so pauses
            // do not shorten the flight.
            yield return RunnerStage.YieldFixedUpdate;
        }

        // The thrusters stop whichever way the loop ended: distance reached or status changed.
        MainThrustersPTFX.Stop();
    }

    //CHASE

    public void ET_StartChase()
    {
        // Unlike ET_LateStart, this starts at the raised height so RoutineChase lowers the ship
        // into place.
        StartChasePrivate();
        StartCoroutine(RoutineChase(false));
    }

    /// <summary>
    /// Shared chase setup: face the main route, enable the wobble, set Chase, fade in the hover
    /// loop, then teleport to the raised chase start with interpolation off.
    /// </summary>
    private void StartChasePrivate()
    {
        EnemyControl.Activate(true, SpawnType.Instant);

        PersonalUp = MainRouteUp;
        PersonalRight = MainRouteRight;
        PersonalForward = MainRouteForward;

        // The circular-motion offset is switched on here and added to FlightPos on every
        // RoutineChase step.
        CircularMotionModule.EnableCircularMotion(1, 0);
        ActivityStatus = MegashipActivityType.Chase;

        RB.interpolation = RigidbodyInterpolation.None;

        HoverSoundLoop = RunnerStage.CreateSoundLooper(HoverSound, transform, false, false, false);
        HoverSoundLoop.FadeIn(3.5f);

        FlightPos = ChaseStartPointTrans.transform.position + Vector3.up * StartHeightOffset;
        Position3D = FlightPos;
        transform.position = Position3D;
        transform.rotation = ChaseStartPointTrans.transform.rotation;

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    /// <summary>
    /// Uses three movement states: normal at MoveSpeed, decelerating after the slow-down point, and
    /// 2, which matches neither case and holds the ship at the end point.
    /// </summary>
    IEnumerator RoutineChase(bool startLowered)
    {
        float speed = MoveSpeed;
        Vector3 dir = transform.forward;

        // For example, without startLowered y starts 38 above the chase start and SmoothDamps down
        // to it with a smoothing time of 2 s.
        float y = ChaseStartPointTrans.transform.position.y + StartHeightOffset;
        if (startLowered)
        {
            y = ChaseStartPointTrans.transform.position.y;
        }
        float yTarget = ChaseStartPointTrans.transform.position.y;
        float yVelRef = 0f;
        const float yChangeDuration = 2;

        const int STATE_NORMAL = 0;
        const int STATE_DECELERATE = 1;
        int movementState = STATE_NORMAL;

        Vector3 pathRight = EntranceStartPointTrans.transform.forward;//For main route this will be forward
        // Scales distances between the slow-down and end points to a fraction of that stretch.
        float totalFinalDistance = Vector3.Distance(SlowDownPointTrans.transform.position, EndPointTrans.transform.position);
        float distanceMultiplier = 1f / totalFinalDistance;
        
        while (ActivityStatus != MegashipActivityType.Death)
        {
            if (Stage.CanUpdate)
            {
                switch (movementState)
                {
                    case STATE_NORMAL:
                        Vector3 slowDownDistVec = FlightPos - SlowDownPointTrans.transform.position;
                        // The value turns positive once FlightPos has passed the slow-down point
                        // along pathRight.
                        float slowDownDist = Vector3.Dot(pathRight, slowDownDistVec);

                        if (slowDownDist > 0)
                        {
                            movementState = STATE_DECELERATE;
                        }
                        break;
                    case STATE_DECELERATE:
                        Vector3 endDistVec = FlightPos - EndPointTrans.transform.position;
                        float distFromEnd = Vector3.Dot(pathRight, endDistVec);

                        // distFromEnd is negative before the end, so percentage is the share of
                        // the stretch still to go. For example, with a 20-unit stretch and 10
                        // left, it is 0.5 and speed is 1.15. With 5 left it is 0.25, giving 0.575,
                        // which is clamped up to 0.7.
                        float percentage = -(distFromEnd * distanceMultiplier);
                        speed = Mathf.Clamp(MoveSpeed * percentage, 0.7f, float.PositiveInfinity);

                        // Once past the end, the ship snaps to it and stops. State 2 skips both
                        // cases afterwards, so Core.Go runs only once.
                        if (distFromEnd > 0)
                        {
                            FlightPos = EndPointTrans.transform.position;
                            speed = 0;
                            movementState = 2;

                            Core.Go(PersonalUp, PersonalRight, PersonalForward);
                        }
                        break;
                }
                
                // dir is the forward captured at the start, so movement ignores later rotation.
                // The next lines overwrite the height each step, so vertical motion comes only
                // from SmoothDamp.
                FlightPos = FlightPos + dir * speed * Time.deltaTime;
                y = Mathf.SmoothDamp(y, yTarget, ref yVelRef, yChangeDuration);
                FlightPos = new Vector3(FlightPos.x, y, FlightPos.z);

                // The wobble is added after the path update and kept out of FlightPos.
                Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void StartWallOverheadChase()
    {
        MainThrustersPTFX.Play();
        StartCoroutine(RoutineWallOverheadChase());
    }

    /// <summary>
    /// Fades whichever engine loop was last created, by the entrance or by the wall chase.
    /// </summary>
    public void ScreenChangedAngle()
    {
        EngineSoundLoop.FadeOut(9);
    }

    /// <summary>
    /// Flies along the main route's right direction at 20 units/s with no exit condition. After 2
    /// s, stateCounter is set to 100 so the first missile batch fires on the next step. After that,
    /// one segment fires every 1 s from the last index down. With 4 segments the launches come from
    /// indices 3, 2 and 1, then the state becomes 2 and launches end.
    /// </summary>
    IEnumerator RoutineWallOverheadChase()
    {
        EngineSound.Volume = 0.85f;
        EngineSoundLoop = RunnerStage.CreateSoundLooper(EngineSound, transform, false, false, false);
        EngineSoundLoop.FadeIn(4);

        Vector3 dir = RunnerStage.MainRouteData.RightDir;

        Vector3 flightVel = dir * 20f;
        FlightPos = transform.position;
        Position3D = FlightPos;

        const int STATE_TRAVELLING = 0;
        const int STATE_LAUNCHING_MISSILES = 1;

        int state = STATE_TRAVELLING;
        float stateCounter = 0;

        int blockCurrent = SegmentList.Count - 1;

        while (true)
        {
            if (Stage.CanUpdate)
            {
                //Has started rising 
                if (IsRising)
                {
                    // Once Rise has been called, upward speed climbs at 2 units/s² toward 15,
                    // reaching it after 7.5 s. Horizontal velocity is unchanged.
                    float y = flightVel.y;
                    const float maxVel = 15f;
                    const float accel = 2f;
                    y = Mathf.MoveTowards(y, maxVel, Time.deltaTime * accel);
                    flightVel = new Vector3(flightVel.x, y, flightVel.z);
                }
                FlightPos += flightVel * Time.deltaTime;
                Position3D = FlightPos;
                RB.MovePosition(Position3D);

                stateCounter += Time.deltaTime;
                
                switch (state)
                {
                    case STATE_TRAVELLING:
                        if (stateCounter >= 2)
                        {
                            stateCounter = 100f;
                            ++state;
                        }
                        break;
                    case STATE_LAUNCHING_MISSILES:
                        if (stateCounter >= 1)
                        {
                            stateCounter = 0;
                            SegmentList[blockCurrent].LaunchMissiles();
                            --blockCurrent;
                            if (blockCurrent == 0)
                            {
                                ++state;
                            }
                        }
                        break;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    
    
    /// <summary>
    /// Sets the flag that RoutineWallOverheadChase reads and starts every rising effect with
    /// fading.
    /// </summary>
    public void Rise()
    {
        IsRising = true;

        const bool Fade = true;
        foreach (PooledPTFX ptfx in RisingPTFXArray)
        {
            ptfx.Go(RunnerStage, Fade);
        }
    }

    //Starts explosion chain reaction and sets falling state
    public void CoreExploded()
    {
        // Death ends the RoutineChase loop and stops UpdateNonFixed from forwarding updates.
        // HoverSoundLoop comes from StartChasePrivate.
        ActivityStatus = MegashipActivityType.Death;

        HoverSoundLoop.FadeOut(3f);
        this.SoundPlayer.PlaySound(FallIntoOceanSound);

        StartCoroutine(RoutineFallIntoOcean());
    }

    /// <summary>
    /// Tells each block it is falling, waits 0.75 s, then runs a 12 s timeline that counts only
    /// active updates. The cues are: shake at 1.5 s, splash at 3.6 s, exploding effect stops at 4.5
    /// s, splash stops at 7.5 s. STATE_LAST_EXPLOSIONS has no case, so nothing else fires.
    /// </summary>
    IEnumerator RoutineFallIntoOcean()
    {
        foreach (MegashipBlock block in SegmentList)
        {
            block.MegashipStartedFalling();
        }

        const float fallVelEnd = -2f;
        float timer = 0;
        const float changeDuration = 8f;
        const float targetAngle = 30f;
        
        //Give some time to view core explosion  
        yield return new WaitForSeconds(0.75f);
        CircularMotionModule.EnableCircularMotion(0, 4);

        ExplodingPTFX.Go(RunnerStage, true);

        //Secondary explosions
        float overallTimer = 0f;
        const int STATE_INITIAL_EXPLOSION = 0;
        const int STATE_TOWER_BREAK_AWAY = 1;
        const int STATE_TOWER_CRASH = 2;
        const int STATE_THRUSTERS_OFF = 3;
        const int STATE_LAST_EXPLOSIONS = 4;

        int state = STATE_INITIAL_EXPLOSION;

        while (overallTimer < 12f)
        {
            if (Stage.CanUpdate)
            {
                overallTimer += Time.deltaTime;

                switch (state)
                {
                    case STATE_INITIAL_EXPLOSION:
                        if (overallTimer >= 1.5f)
                        {
                            const float Intensity = 0.25f;
                            MeshFX.Shaker.Shake(Intensity, 0f, null);

                            state = STATE_TOWER_BREAK_AWAY;
                        }
                        break;
                    case STATE_TOWER_BREAK_AWAY:
                        if (overallTimer >= 3.6f)
                        {
                            // The splash is unparented so it survives the ship being destroyed. It
                            // sits at sea level, 46 units ahead of the ship along its forward.
                            SplashPTFX.transform.SetParent(null);
                            SplashPTFX.transform.position = new Vector3(transform.position.x, SeaLevel, transform.position.z) + (transform.forward * 46);
                            SplashPTFX.transform.localEulerAngles = new Vector3(-90, 0, 0);
                            SplashPTFX.Go(RunnerStage, true);

                            state = STATE_TOWER_CRASH;
                        }
                        break;
                    case STATE_TOWER_CRASH:
                        if (overallTimer >= 4.5f)
                        {
                            ExplodingPTFX.Stop(1.5f);
                            state = STATE_THRUSTERS_OFF;
                        }
                        break;
                    case STATE_THRUSTERS_OFF:
                        {
                            if (overallTimer >= 7.5f)
                            {
                                SplashPTFX.Stop(3f);
                                state = STATE_LAST_EXPLOSIONS;
                            }
                        }
                        break;
                }

                // The timer ramps from 0 to 1 over 8 s of active updates. Fall speed and tilt
                // scale with the eased value, up to -2 units/s, 30 degrees about x and 60 about z
                // when the ease reaches 1.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / changeDuration);

                float ease = Calculations.GetEaseValue(timer, EaseType.EaseInSine);
                float fallVel = fallVelEnd * ease;
                float angle = targetAngle * ease;

                FlightPos = FlightPos + Vector3.up * fallVel * Time.deltaTime;
                Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);
                RB.MovePosition(Position3D);
                // The rotation is set absolutely each step, not added to the previous rotation.
                RB.MoveRotation(Quaternion.Euler(angle, 0, angle * 2f));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        //Destory object and fx
        Destroy(SplashPTFX.gameObject, 3f);
        Destroy(gameObject);
    }

    //Stops all actions
    public void ET_Stop()
    {
        //Activity Status is set to none
        ActivityStatus = MegashipActivityType.None;

        //Cease all actions from segments
        foreach (MegashipBlock segment in SegmentList)
        {
            // StopActions clears each block's CanAct, which ends its shooting and mine loops. A
            // None status also ends RoutineEntranceMovement, while RoutineChase keeps running
            // until Death.
            segment.StopActions();
        }
    }

    /// <summary>
    /// Adds nothing beyond the base removal.
    /// </summary>
    public override void RemoveInstantly()
    {
        base.RemoveInstantly();
    }
}
