/*
 * Moves the player along scripted paths that bypass normal control: landing and take-off, gliding
 * into secret rooms and warps, a debug lift-off, moves to a point or along a line, and a dash for
 * the dragon battle. Most moves are coroutines that yield on RunnerStage.YieldFixedUpdate and only
 * advance while Stage.CanUpdate is true, writing the Player's position, velocity and DirFollow on
 * each step. The three open-ended movement routines are started by string name, so
 * StopAllMovementCoroutines can cancel them by name before another starts; they loop until they
 * are stopped. IsMovementEventMoving and MovementType are shared between routines and decide the
 * starting velocity and how StopMoveTo reconnects the player.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Parameters for MoveToDestination and MoveToAxisDestination. DestinationObj gives the target in
/// 3D; the axis routine falls back to Destination2D when DestinationObj is null.
/// </summary>
public struct PlayerMoveToDestinationData
{
    public GameObject DestinationObj;
    public Vector2 Destination2D;

    public MovementEventSpeedType SpeedType;
    public MovementEventAxisType AxisType;

    public Function ReachedDestinationFunction;

    public bool UseMinimumMovementDuration;

    public PlayerMoveToDestinationData(GameObject destinationObj, Vector2 destination2D, MovementEventSpeedType speedType, MovementEventAxisType axisType, Function reachedDestinationFunction, bool useMinimumMovementDuration)
    {
        this.DestinationObj = destinationObj;
        this.Destination2D = destination2D;

        this.SpeedType = speedType;
        this.AxisType = axisType;

        this.ReachedDestinationFunction = reachedDestinationFunction;

        this.UseMinimumMovementDuration = useMinimumMovementDuration;
    }
}

/// <summary>
/// Parameters for MoveInStraightLine: a direction angle, the target speed, the acceleration, and an
/// optional object whose passing fires the callback once.
/// </summary>
public struct PlayerMoveInStraightLineData
{
    public float MovementDirAngle;

    public MovementEventSpeedType SpeedType;
    public MovementEventAccelerationType AccType;

    public GameObject MovePastObj;
    public Function MovedPastDestinationFunction;

    public PlayerMoveInStraightLineData(float movementDirAngle, MovementEventSpeedType speedType, MovementEventAccelerationType accType, GameObject movePastObj, Function movedPastDestinationFunction)
    {
        this.MovementDirAngle = movementDirAngle;

        this.SpeedType = speedType;
        this.AccType = accType;

        this.MovePastObj = movePastObj;
        this.MovedPastDestinationFunction = movedPastDestinationFunction;
    }
}

public class PlayerAutoMovement : MonoBehaviour {
    [SerializeField]
    private Player Player;
    [SerializeField]
    private PlayerControl PlayerControl;
    [SerializeField]
    private PooledPTFX LandedPTFX;
    private PlayerFX PlayerFX { get { return this.Player.PlayerFX; } }
    private RunnerStage RunnerStage { get { return this.Player.RunnerStage; } }

    /// <summary>
    /// The names must match the routine method names exactly, because StopCoroutine(string) only
    /// stops coroutines that were started with the string overload of StartCoroutine.
    /// </summary>
    private const string ROUTINE_MOVE_TO_DESTINATION = "RoutineMoveToDestination";
    private const string ROUTINE_MOVE_TO_AXIS_DESTINATION = "RoutineMoveToAxisDestination";
    private const string ROUTINE_MOVE_IN_STRAIGHT_LINE = "RoutineMoveInStraightLine";

    private enum PlayerAutoMovementType { Move3D, MoveAxis }
    /// <summary>
    /// Set by whichever move routine last began; StopMoveTo reads it to decide whether the 2D
    /// position must be rebuilt from the 3D one.
    /// </summary>
    private PlayerAutoMovementType MovementType { get; set; }

    /// <summary>
    /// True while a scripted move is running, so a following move starts from Player.Velocity
    /// rather than Player.TrueVelocity.
    /// </summary>
    private bool IsMovementEventMoving { get; set; }

    #region Landing and Taking Off
    private struct LandData
    {
        public Vector3 LandPoint;
        public Vector3 LandUp;

        public LandData(Vector3 landPoint, Vector3 landUp)
        {
            this.LandPoint = landPoint;
            this.LandUp = landUp;
        }
    }

    /// <summary>
    /// Height above the pad's origin, measured along the pad's up vector, at which the player comes
    /// to rest.
    /// </summary>
    private const float LandingPadOffsetY = 1.7f;
    public const float StandingOffsetY = 1f;

    /// <summary>
    /// Invulnerability is cancelled first and then set directly, presumably so that a running
    /// invulnerability timer cannot switch it off partway through the landing.
    /// </summary>
    public void StartLanding(LandingPad landingPad)
    {
        this.Player.CancelInvulnerability();
        this.Player.IsInvulnerable = true;
        this.StartCoroutine(RoutineLand(new LandData(landingPad.transform.position, landingPad.transform.up), LandingPadOffsetY));
        this.RunnerStage.CamStage.FixateOnLandingPad(landingPad, false);
    }

    public void StartLandingAtRepairBay(Vector3 landingPoint)
    {
        this.StartCoroutine(RoutineLand(new LandData(landingPoint, Vector3.up), StandingOffsetY));
    }

    /// <summary>
    /// Offsets along the surface normal, not along world Y. For example, a pad at (0,0,0) tilted so
    /// that up is (0,0.8,0.6) gives (0,1.36,1.02) with the 1.7 offset.
    /// </summary>
    private Vector3 GetLandingPoint(LandData landData, float landingOffsetY)
    {
        return (landData.LandPoint + landData.LandUp * landingOffsetY);
    }

    /// <summary>
    /// Snaps to the pad with no animation. The facing is the route rotation turned 90° about up,
    /// which is the same rotation RoutineTakeOff eases back to.
    /// </summary>
    public void ConnectToLandingPad(LandingPad landingPad)
    {
        LandData landingData = new LandData(landingPad.transform.position, landingPad.transform.up);
        this.Player.Position3D = GetLandingPoint(landingData, LandingPadOffsetY);
        this.Player.transform.position = this.Player.Position3D;
        this.transform.rotation = (this.RunnerStage.MainRouteTraveller.RouteData.Rotation * Quaternion.AngleAxis(90f, Vector3.up));
    }

    /// <summary>
    /// Flies from the current position to the landing point over a fixed duration, adding a hop
    /// that peaks mid-way, then plays the landed effect.
    /// </summary>
    private IEnumerator RoutineLand (LandData landData, float landingOffsetY)
    {
        // Only the name-started movement routines are stopped here; any other coroutine on this
        // component keeps running.
        this.StopAllMovementCoroutines();

        RunnerStage runnerStage = this.Player.RunnerStage;

        Vector3 startPos = this.Player.Position3D;
        Vector3 landPoint = GetLandingPoint(landData, landingOffsetY);

        float height = 1.4f;
        float timer = 0f;
        float vertDistSpeed = 2f;

        // Duration grows with the drop height plus the hop. Starting at y=10 over a point at y=1.7
        // gives 10-1.7+1.4=9.7, so 9.7/2=4.85 s. Anything below 1 s is clamped up to 1 s.
        float startHeight = startPos.y-landPoint.y+height;
        float duration = Mathf.Clamp((startHeight/vertDistSpeed), 1f, float.MaxValue);

        float playAnimCounter = 0f;
        // The land animation starts 0.45 s before touchdown. With the 4.85 s example that is at
        // 4.4 s; with the 1 s minimum it is at 0.55 s.
        float playAnimTime = duration - 0.45f;
        bool hasPlayedAnimation = false;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards (timer, 1f, (Time.deltaTime/duration));

                if(!hasPlayedAnimation)
                {
                    playAnimCounter += Time.deltaTime;
                    if (playAnimCounter >= playAnimTime)
                    {
                        this.Player.PlayAnim(Constants.AnimationStates.Mech.Land, 0.15f);
                        hasPlayedAnimation = true;
                    }
                }

                Vector3 posLerp = Vector3.Lerp(startPos, landPoint, timer);
                // Linear height plus a parabolic bump: with u=|0.5-timer|/0.5, the bump is
                // height*(1-u²). That is 0 at timer 0 and 1, and the full 1.4 at timer 0.5.
                float posY = startPos.y+(landPoint.y-startPos.y)*timer + height*(1f-(Mathf.Abs(0.5f-timer)/0.5f)*(Mathf.Abs(0.5f-timer)/0.5f));
                // The vertical tilt follows the absolute height, clamped to ±1, so it is not the
                // rate of climb.
                Vector2 dirFollow = new Vector2(0f, (Mathf.Clamp(posY, -1f, 1f)));

                this.Player.DirFollow = Vector2.Lerp(this.Player.DirFollow, dirFollow, (Time.deltaTime * 2f));
                this.Player.Position3D = new Vector3(posLerp.x, posY, posLerp.z);
            }
            yield return runnerStage.YieldFixedUpdate;
        }

        this.LandedPTFX.Go(this.RunnerStage, true);
    }

    public void TakeOff(float takeOffHeight, bool takeOffFromLandingPad)
    {
        this.RunnerStage.CamStage.ReturnFromLandingPad(2f, takeOffFromLandingPad);
        this.StartCoroutine(RoutineTakeOff(takeOffHeight));
    }

    private IEnumerator RoutineTakeOff(float takeOffHeight)
    {
        // The target keeps the player's position flattened along the route's forward direction and
        // raised by takeOffHeight, so take-off is mostly vertical.
        Vector3 takeOffPoint = this.RunnerStage.GetFlattenedZPosition(this.Player.Position3D, this.RunnerStage.MainRouteData.ForwardDir) + Vector3.up*takeOffHeight;
        bool hasTakenOff = false;

        Quaternion rot = this.transform.rotation;
        float takeOffTime = 0.7f;
        Vector3 velocityRef = Vector3.zero;
        bool jetsOn = true;

        while(!hasTakenOff)
        {
            if (Stage.CanUpdate)
            {
                this.Player.DirFollow = Vector2.Lerp(this.Player.DirFollow, Vector2.zero, (Time.deltaTime*2f));

                // With a smooth time of 0.7 the position approaches asymptotically, so the loop
                // ends on distance thresholds rather than on time.
                this.Player.Position3D = Vector3.SmoothDamp(this.Player.Position3D, takeOffPoint, ref velocityRef, takeOffTime);

                Quaternion finalRot = this.RunnerStage.MainRouteTraveller.RouteData.Rotation * Quaternion.AngleAxis(90f, Vector3.up);
                rot = Quaternion.Slerp(rot, finalRot, Time.deltaTime*3f);
                this.Player.RB.MoveRotation(rot);

                float distToPoint = Vector3.Distance(this.Player.Position3D, takeOffPoint);

                // The engines switch off once the player is within 0.6 units. Control is handed
                // back at 0.25 units, so the jets cut just before arrival.
                if (distToPoint < 0.6f)
                {
                    if (jetsOn)
                    {
                        this.PlayerFX.SetEngineMode(EngineMode.Off);
                        jetsOn = false;
                    }

                    if(distToPoint < 0.25f)
                    {
                        hasTakenOff = true;
                        this.PlayerControl.TakeOffFinished();
                    }
                }
            }
            yield return this.RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion

	#region Enter Secret Area
	/// <summary>
	/// Glides the player toward the secret area's arrival target, or toward its exit target when
	/// leaving. RoutineSecretDestination then ends the glide after TransitionDuration, whether or
	/// not the target was reached.
	/// </summary>
	public void EnterRoomArea(AreaTriggerBase areaTrigger)
    {
        this.PlayerControl.AutoMovementMode = AutoMovmentMode.FreeMovementNoAutoTurn;

        this.Player.IsInvulnerable = true;
        this.RunnerStage.MainRouteTraveller.StopInstantly();

        GameObject destinationObj = areaTrigger.ArrivalTarget;
        if (areaTrigger.Exiting)
        {
            destinationObj = areaTrigger.ExitTarget;
        }

        this.StartCoroutine(RoutineSecretDestination(areaTrigger));
        this.MoveToDestination(new PlayerMoveToDestinationData(destinationObj, Vector2.zero, MovementEventSpeedType.Fast, areaTrigger.AxisType, null, false));
    }

    private IEnumerator RoutineSecretDestination(AreaTriggerBase areaTrigger)
    {
        // WaitForSeconds uses scaled time and ignores Stage.CanUpdate, so this timer keeps
        // counting while the move routine it cancels is paused.
        yield return new WaitForSeconds(areaTrigger.TransitionDuration);

        // Works only because MoveToDestination starts that routine by name.
        this.StopCoroutine(ROUTINE_MOVE_TO_DESTINATION);

        this.IsMovementEventMoving = false;
        
        areaTrigger.RestoreSecretAreaCollision();
        this.PlayerControl.Player.RestoreMovementAfterEnteringSecretArea();
    }

    /// <summary>
    /// Eased glide over exactly TransitionDuration. Axis X keeps the start height, Y keeps the
    /// start x and z, and any other axis type moves in full 3D.
    /// </summary>
    private IEnumerator RoutineMoveToSecretAreaDestination (SecretAreaTrigger secretAreaTrigger)
    {
        float timer = 0f;
        Vector3 posStart = this.Player.Position3D;
        Vector3 destination = secretAreaTrigger.ArrivalTarget.transform.position;
        if (secretAreaTrigger.Exiting)
        {
            destination = secretAreaTrigger.ExitTarget.transform.position;
        }

        switch (secretAreaTrigger.AxisType)
        {
            case MovementEventAxisType.X:
                destination.y = posStart.y;
                break;
            case MovementEventAxisType.Y:
                destination.x = posStart.x;
                destination.z = posStart.z;
                break;
        }

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                // timer goes from 0 to 1 over TransitionDuration seconds; with a duration of 2,
                // each step adds deltaTime/2.
                timer = Mathf.MoveTowards(timer, 1f, (Time.deltaTime/secretAreaTrigger.TransitionDuration));

                float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                this.Player.Position3D = Vector3.Lerp(posStart, destination, easeValue);
                this.Player.SetPosition2DFromPosition3D();
            }
            yield return this.RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion

    #region Enter Warps
    /// <summary>
    /// Set by RoutineWarp before the fade starts, and read by RoutineWarpOut when the fade
    /// completes, so it must be assigned first.
    /// </summary>
    private WarpPortalTrigger WarpTrigger { get; set; }

    /// <summary>
    /// Timeline: glide toward the portal, white fade-in after 0.65 s lasting 0.5 s, then
    /// RoutineWarpOut swaps the room, fades back out, and returns control 0.4 s later.
    /// </summary>
    public void EnterWarp(AreaTriggerBase areaTrigger)
    {
        this.PlayerControl.AutoMovementMode = AutoMovmentMode.FreeMovement;

        this.Player.IsInvulnerable = true;
        this.RunnerStage.MainRouteTraveller.StopInstantly();

        this.StartCoroutine(RoutineWarp(areaTrigger));
        this.MoveToDestination(new PlayerMoveToDestinationData(areaTrigger.gameObject, Vector2.zero, MovementEventSpeedType.Normal, areaTrigger.AxisType, null, false));
    }

    private IEnumerator RoutineWarp(AreaTriggerBase areaTrigger)
    {
        this.WarpTrigger = areaTrigger.GetComponent<WarpPortalTrigger>();

        yield return new WaitForSeconds(0.65f);

        // The last argument is the callback the fader invokes when the fade to full white ends,
        // which continues the sequence in WarpFadeFinished.
        this.RunnerStage.UISystem.CreateFader(new FaderData(FaderColour.White, 0f, 1f, 0.5f, true, this.WarpFadeFinished));
    }

    private void WarpFadeFinished (Fader fader)
    {
        this.StartCoroutine(RoutineWarpOut(fader));
    }

    private IEnumerator RoutineWarpOut(Fader fader)
    {
        this.WarpTrigger.WarpLoopPTFX.Stop(0.2f);

        if(this.WarpTrigger.Mood != null)
        {
            this.RunnerStage.MoodManager.SetInitialMood(this.WarpTrigger.Mood);
        }
        this.WarpTrigger.EnterRoom(this.WarpTrigger.IsInWarp, this.RunnerStage);

        CamRouteTraveller camTraveller = RunnerStage.MainRouteTraveller;
        // IsInWarp chooses the route and its distance: the arrival distance on entry, or the exit
        // distance with different flags on the way back.
        if (this.WarpTrigger.IsInWarp)
        {
            camTraveller.ChangeToSecretArea(this.RunnerStage, 0f, this.WarpTrigger.ArrivalRouteDistance, false, false);
        }
        else
        {
            camTraveller.ChangeToSecretArea(this.RunnerStage, 0f, this.WarpTrigger.ExitRouteDistance, true, true);
        }
        
        // This runs while the screen is fully white, so the player can be teleported without a
        // visible jump.
        this.StopAllMovementCoroutines();
        this.Player.BoostAction.CancelAction();
        this.Player.BoostAction.HardStop();
        this.Player.CancelBoostWeight();
        // The player is placed at ExitTarget on both branches of the IsInWarp check above.
        this.Player.SetPosition3D(this.WarpTrigger.ExitTarget.transform.position);

        yield return new WaitForSeconds(0.2f);

        fader.Fade(new FaderData(FaderColour.White, 1f, 0f, 0.5f, true));
        // The 2D position is rebuilt only after the camera route has changed and 0.2 s has passed.
        this.Player.SetPosition2DFromPosition3D();

        yield return new WaitForSeconds(0.2f);

        this.PlayerControl.AutoMovementMode = AutoMovmentMode.Off;
        this.Player.IsInvulnerable = false;
    }
    #endregion

    #region Debug
    public void FlyStraightUpAuto(float flightHeightLimit)
    {
        this.Player.WeaponManager.CancelAllWeaponActions();
        this.Player.RestoreAnimationState(0.3f);
        this.PlayerFX.SetEngineMode(EngineMode.LiftOff);
        this.StartCoroutine(RoutineFlyStraightUp(flightHeightLimit));
    }

    /// <summary>
    /// Two phases: state 0 brakes to a stop for 0.35 s while levelling the tilt, then state 1
    /// accelerates upward at 8 units/s² to a cap of 18, which takes 2.25 s. The loop ends once the
    /// 3D height reaches flightHeightLimit.
    /// </summary>
    private IEnumerator RoutineFlyStraightUp(float flightHeightLimit)
    {
        int state = 0;
        float counter = 0f;
        Vector2 upwardVelMax = new Vector2(0f, 18f);
        float upwardAcc = 8f;

        while(this.Player.Position3D.y < flightHeightLimit)
        {
            if(Stage.CanUpdate)
            {
                counter += Time.deltaTime;

                switch(state)
                {
                    case 0:
                        this.Player.Velocity = Vector3.MoveTowards(this.Player.Velocity, Vector3.zero, (Time.deltaTime*20f));
                        this.Player.DirFollow = Vector2.Lerp(this.Player.DirFollow, Vector2.zero, (Time.deltaTime * 2f));

                        if (counter >= 0.35f)
                        {
                            state++;
                            counter = 0f;
                        }
                        break;
                    case 1:
                        this.Player.Velocity = Vector2.MoveTowards(this.Player.Velocity, upwardVelMax, (Time.deltaTime * upwardAcc));
                        this.Player.DirFollow = Vector2.Lerp(this.Player.DirFollow, Vector2.up, (Time.deltaTime * 3f));
                        break;
                }
            }
            this.Player.Position += this.Player.Velocity*Time.deltaTime;
            yield return this.RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion

    #region New Menu Movement
    /// <summary>
    /// Cancels boost and any running move, then glides to the destination object. The routine never
    /// finishes on its own, so StopMoveTo or another move must end it.
    /// </summary>
    public void MoveToDestination(PlayerMoveToDestinationData moveToDestinationData)
    {
        this.StopAllMovementCoroutines();

        // Because this flag is set before the routine's first step, RoutineMoveToDestination
        // always starts from Player.Velocity when it is started from here.
        this.IsMovementEventMoving = true;

        this.Player.BoostAction.CancelAction();
        this.Player.BoostAction.HardStop();
        this.Player.CancelBoostWeight();

        this.StartCoroutine(ROUTINE_MOVE_TO_DESTINATION, moveToDestinationData);
    }

    public void StopMoveToWithDelay (float delay)
    {
        // A delay within float tolerance of zero stops at once instead of waiting a frame in a
        // coroutine.
        if (Mathf.Approximately(0f, delay))
        {
            this.StopMoveTo();
        }
        else
        {
            StartCoroutine(RoutineStopMoveTo(delay));
        }
    }

    private IEnumerator RoutineStopMoveTo(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.StopMoveTo();
    }

    public void StopMoveTo()
    {
        this.StopAllMovementCoroutines();

        this.Player.PlayerControl.AutoMovementMode = AutoMovmentMode.Off;

        // After a 3D move the 2D position is out of date, so it is recomputed from the 3D position
        // relative to the camera route. Axis moves already write Position directly.
        if (MovementType == PlayerAutoMovementType.Move3D)
        {
            this.Player.Position = this.RunnerStage.GetCamConnectedPosition(Player.Position3D);
        }
    }

    private void StopAllMovementCoroutines()
    {
        this.StopCoroutine(ROUTINE_MOVE_IN_STRAIGHT_LINE);
        this.StopCoroutine(ROUTINE_MOVE_TO_AXIS_DESTINATION);
        this.StopCoroutine(ROUTINE_MOVE_TO_DESTINATION);
    }

    /// <summary>
    /// Uses SmoothDamp toward a fixed target, which is taken once at the start, so a moving
    /// DestinationObj is not tracked. The callback fires once when the player is within 0.5 units.
    /// </summary>
    private IEnumerator RoutineMoveToDestination(PlayerMoveToDestinationData moveToDestinationData)
    {
        MovementType = PlayerAutoMovementType.Move3D;

        // Seeding SmoothDamp with the current velocity carries momentum into the glide instead of
        // starting from rest.
        Vector3 velRef = Player.TrueVelocity;
        if (IsMovementEventMoving)
        {
            velRef = Player.Velocity;
        }
        IsMovementEventMoving = true;
        bool isMoving = true;

        Vector3 targetPos = moveToDestinationData.DestinationObj.transform.position;

        switch (moveToDestinationData.AxisType)
        {
            // Axis X ignores the target's height and Y ignores its x and z, so the move runs along
            // a single axis; other axis types use the full target.
            case MovementEventAxisType.X:
                targetPos.y = this.Player.Position3D.y;
                break;
            case MovementEventAxisType.Y:
                targetPos.x = this.Player.Position3D.x;
                targetPos.z = this.Player.Position3D.z;
                break;
        }

        float distToDest = Vector3.Distance(Player.Position3D, targetPos);
        // Used as SmoothDamp's smooth time, so it is only an approximate travel time. For example,
        // 30 units at Fast (15) gives 2 s; 3 units gives 0.2 s, which the optional clamp raises to
        // 0.6 s. Zero distance gives 0.
        float duration = distToDest/GetSpeedFromType(moveToDestinationData.SpeedType);

        if (moveToDestinationData.UseMinimumMovementDuration)
        {
            duration = Mathf.Clamp(duration, 0.6f, 10f);
        }

        bool reachedDestination = false;

        while (isMoving)
        {
            if (Stage.CanUpdate)
            {
                Player.Position3D = Vector3.SmoothDamp(Player.Position3D, targetPos, ref velRef, duration);
                Player.Velocity = velRef;

                Player.DirFollow = Vector3.MoveTowards(Player.DirFollow, Vector2.zero, (Time.deltaTime * 5f));

                if(!reachedDestination)
                {
                    if(Vector3.Distance(Player.Position3D, targetPos) < 0.5f)
                    {
                        reachedDestination = true;
                        if (moveToDestinationData.ReachedDestinationFunction != null)
                        {
                            moveToDestinationData.ReachedDestinationFunction();
                        }         
                    }
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void MoveToAxisDestination(PlayerMoveToDestinationData moveToDestinationData)
    {
        this.StopAllMovementCoroutines();
        this.Player.CancelBoostWeight();
        this.StartCoroutine(ROUTINE_MOVE_TO_AXIS_DESTINATION, moveToDestinationData);
    }

    /// <summary>
    /// The 2D counterpart of RoutineMoveToDestination: it moves Player.Position, taking the target
    /// from Destination2D or from the object's position flattened along the route forward. It tilts
    /// toward the direction of travel until it arrives, then levels out.
    /// </summary>
    private IEnumerator RoutineMoveToAxisDestination(PlayerMoveToDestinationData moveToDestinationData)
    {
        MovementType = PlayerAutoMovementType.MoveAxis;

        // Always starts from Player.Velocity; IsMovementEventMoving is not read here.
        Vector3 velRef = Player.Velocity;
        bool isMoving = true;

        Vector3 targetPos = moveToDestinationData.Destination2D;
        if(moveToDestinationData.DestinationObj != null)
        {
            targetPos = RunnerStage.GetFlattenedZPosition(moveToDestinationData.DestinationObj.transform.position, Player.MainRouteForward);
        }

        switch(moveToDestinationData.AxisType)
        {
            case MovementEventAxisType.X:
                targetPos.y = this.Player.Position.y;
                break;
            case MovementEventAxisType.Y:
                targetPos.x = this.Player.Position.x;
                targetPos.z = this.Player.Position.z;
                break;
        }

        float distToDest = Vector3.Distance(Player.Position, targetPos);
        float duration = distToDest/GetSpeedFromType(moveToDestinationData.SpeedType);

        if (moveToDestinationData.UseMinimumMovementDuration)
        {
            duration = Mathf.Clamp(duration, 0.6f, 10f);
        }

        bool reachedDestination = false;

        while (isMoving)
        {
            if (Stage.CanUpdate)
            {
                Player.Position = Vector3.SmoothDamp(Player.Position, targetPos, ref velRef, duration);
                Player.Velocity = velRef;

                if(!reachedDestination)
                {
                    if(Vector3.Distance(Player.Position, targetPos) < 0.5f)
                    {
                        reachedDestination = true;
                        if (moveToDestinationData.ReachedDestinationFunction != null)
                        {
                            moveToDestinationData.ReachedDestinationFunction();
                        }
                    }
                    else
                    {
                        // The tilt follows the travel direction only in Standard flight mode;
                        // other modes leave DirFollow alone on this branch.
                        if (PlayerControl.FlightMode == FlightMode.Standard)
                        {
                            Player.DirFollow = Vector3.MoveTowards(Player.DirFollow, Player.Velocity.normalized, (Time.deltaTime * 2f));
                        }
                    }
                }
                else
                {
                    if (PlayerControl.FlightMode == FlightMode.Standard)
                    {
                        Player.DirFollow = Vector3.MoveTowards(Player.DirFollow, Vector2.zero, (Time.deltaTime * 2f));
                    }
                }

                if(PlayerControl.FlightMode == FlightMode.Fast || PlayerControl.FlightMode == FlightMode.Fast)
                {
                    Player.DirFollow = Vector3.MoveTowards(Vector2.right, Vector3.zero, (Time.deltaTime * 2f));
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void MoveInStraightLine(PlayerMoveInStraightLineData moveInStraightLineData)
    {
        this.StopAllMovementCoroutines();
        this.Player.CancelBoostWeight();
        this.StartCoroutine(ROUTINE_MOVE_IN_STRAIGHT_LINE, moveInStraightLineData);
    }

    /// <summary>
    /// Accelerates along a direction set by an angle around the route's forward axis, with no end
    /// point. An optional object fires the callback once the player has gone past it.
    /// </summary>
    private IEnumerator RoutineMoveInStraightLine(PlayerMoveInStraightLineData moveInStraightLineData)
    {
        Vector3 velStart = this.Player.TrueVelocity;
        if(this.IsMovementEventMoving)
        {
            velStart = this.Player.Velocity;
        }

        // The initial speed is capped at 2.5 units/s in its original direction; a speed of 5
        // becomes half the vector.
        float velStartMaxDist = 2.5f;
        if (velStart.magnitude > velStartMaxDist)
        {
            velStart = velStart.normalized * velStartMaxDist;
        }
        this.Player.Velocity = velStart;

        // An angle of 0 moves along the route's up direction. The negated angle turns it clockwise
        // about forward, so 90 points to the side.
        Vector3 dir = Quaternion.AngleAxis(-moveInStraightLineData.MovementDirAngle, this.Player.MainRouteForward)*this.Player.MainRouteUp;
        // The same rotation applied in screen space for the tilt: 90 turns (0,1) into (1,0).
        Vector2 dir2D = Quaternion.AngleAxis(-moveInStraightLineData.MovementDirAngle, Vector3.forward)*Vector2.up;

        Vector3 targetSpeed = dir*this.GetSpeedFromType(moveInStraightLineData.SpeedType);
        float acc = this.GetAccFromType(moveInStraightLineData.AccType);

        bool isMoving = true;
        bool hasPassedDestination = false;

        while (isMoving)
        {
            if (Stage.CanUpdate)
            {
                this.Player.Velocity = Vector3.MoveTowards(this.Player.Velocity, targetSpeed, Time.deltaTime*acc);
                this.Player.DirFollow = Vector3.MoveTowards(this.Player.DirFollow, dir2D, Time.deltaTime*5f);

                this.Player.Position3D += this.Player.Velocity*Time.deltaTime;

                if(!hasPassedDestination && moveInStraightLineData.MovePastObj != null)
                {
                    Vector3 diff = moveInStraightLineData.MovePastObj.transform.position - this.Player.Position3D;

                    // A negative dot product means the object now lies behind the player along the
                    // direction of travel, which counts as having passed it.
                    if(Vector3.Dot(dir, diff) < 0f)
                    {
                        hasPassedDestination = true;
                        moveInStraightLineData.MovedPastDestinationFunction();
                    }
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Normal and any unlisted type fall through to 10 units/s.
    /// </summary>
    private float GetSpeedFromType (MovementEventSpeedType speedType)
    {
        switch(speedType)
        {
            case MovementEventSpeedType.Fast:
                return 15f;
            case MovementEventSpeedType.Slow:
                return 5f;
            case MovementEventSpeedType.VerySlow:
                return 2.5f;
            default:
                return 10f;
        }
    }

    /// <summary>
    /// Acceleration in units/s² used by MoveInStraightLine; Normal and any unlisted type give 10.
    /// </summary>
    private float GetAccFromType (MovementEventAccelerationType accType)
    {
        switch (accType)
        {
            case MovementEventAccelerationType.Fast:
                return 20f;
            case MovementEventAccelerationType.Slow:
                return 5f;
            default:
                return 10f;
        }
    }
    #endregion

    #region Verse Kingdoom
    public void VK_SetToStartPoint (Vector3 startPoint)
    {
        this.Player.SetPosition3D(startPoint);
        // Facing along +X with facing direction 1, after which free movement is enabled from rest.
        this.Player.Rotation = Quaternion.Euler(0f, 90f, 0f);
        this.Player.transform.rotation = this.Player.Rotation;
        this.Player.ForceFacingDir(1);

        this.PlayerControl.AutoMovementMode = AutoMovmentMode.CompletelyFree;
        this.Player.Velocity = Vector3.zero;
    }

    public void VK_ReadyBlade ()
    {
        RunnerStage.SoundPlayer.PlaySound(RunnerStage.SoundPlayer.CommonSounds.LightWhirSounds[2]);
        Player.PlayAnim(Constants.AnimationStates.Mech.ReadySword, 0f);
    }

    /// <summary>
    /// These angles are editable in the Inspector and combine into the final tilt of the dash in
    /// RoutineDashToStabPoint.
    /// </summary>
    [SerializeField]
    private float TestAngleY_0 = -90f;
    [SerializeField]
    private float TestAngleY_1 = 270f;
    [SerializeField]
    private float TestAngleX = 90f;
    public void VK_DashToStabPoint(DragonBattleManager battleManager, Vector3 stabPoint, float duration)
    {
        Player.PlayerControl.FlightMode = FlightMode.Cutscene;
        StartCoroutine(RoutineDashToStabPoint(battleManager, stabPoint, duration));
    }

    /// <summary>
    /// Lerps from the start to stabPoint over the given duration and slerps the rotation toward the
    /// combined tilt by the same timer. The stab fires once at 93% of the dash; for example, with a
    /// 0.5 s dash that is about 0.465 s in.
    /// </summary>
    private IEnumerator RoutineDashToStabPoint(DragonBattleManager battleManager, Vector3 stabPoint, float duration)
    {
        float dashTimer = 0f;

        Player.PlayAnim(Constants.AnimationStates.Mech.Dash, 0.1f);

        Vector3 startPoint = Player.Position3D;
        Quaternion baseRotation = Player.Rotation;

        bool hasStabbed = false;

        // Never exits by itself. After the dash completes it keeps holding the final rotation each
        // step until the coroutine is stopped or the object is disabled.
        while (true)
        {
            if (Stage.CanUpdate)
            {
                if (dashTimer < 1f)
                {
                    dashTimer = Mathf.MoveTowards(dashTimer, 1f, Time.deltaTime/duration);
                    Player.Position3D = Vector3.Lerp(startPoint, stabPoint, dashTimer);
                    Player.RB.MovePosition(Player.Position3D);

                    if(!hasStabbed && dashTimer >= 0.93f)
                    {
                        // Cutscene flight mode is cleared at the moment of the stab, not at the
                        // end of the dash.
                        Player.PlayerControl.FlightMode = FlightMode.Standard;
                        hasStabbed = true;
                        Player.PlayAnim(Constants.AnimationStates.Mech.Stab, 0.1f);
                        battleManager.StabbedVroll();
                    }
                }

                Quaternion tilt = Quaternion.AngleAxis(TestAngleY_0, Player.MainRouteUp) * Quaternion.AngleAxis(TestAngleY_1, Vector3.up) * Quaternion.AngleAxis(TestAngleX, Vector3.right);
                Quaternion checkRot = Quaternion.AngleAxis(battleManager.RouteAngleY, this.Player.MainRouteForward) * tilt;
                this.Player.Rotation = Quaternion.Slerp(baseRotation, checkRot, dashTimer);
                Player.RB.MoveRotation(Player.Rotation);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    #endregion
}
