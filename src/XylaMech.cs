using System.Collections;
using UnityEngine;

/// <summary>
/// Xyla's mech, the player's ally. The stage events place it at scene points and fly it between
/// them, hold it on screen, have it follow the player or land in the hangar. Against Hern it flies
/// in to attack while the player protects it, and in the outer city battle its damage is reported
/// to the battle manager.
/// </summary>
public class XylaMech : Character
{
    private enum XylaMovementType
    {
        None,
        FlyingTo,
        HoldingScreenPos,
        FollowingPlayer
    }

    public ResistanceFighterManager ResistanceFighterManager { get; set; }

    public Vector3 FlightPos { get; set; }

    /// <summary>
    /// The route-axis position the mech eases to after SetPosition2D, then holds on screen.
    /// </summary>
    public Vector3 TargetScreenPos { get; set; }

    public bool XylaIsAttacking { get; set; }

    public bool XylaHasFailed { get; set; }

    private XylaMovementType MovementType { get; set; }

    private float FollowDuration { get; set; }

    private Vector3 FlyStartPos { get; set; }

    private Vector3 FlyTargetPos { get; set; }

    private float FlyDuration { get; set; }

    private float FlyTimer { get; set; }

    private Function FlyReachedFunction { get; set; }

    private Hern Hern { get; set; }

    private bool IsInOuterCityBattle { get; set; }

    private TherionBattleManager TherionBattleManager { get { return RunnerStage.TherionBattleManager; } }

    private Vector3 VelRef;

    private const float FollowDurationBase = 1.5f;
    private const float HernFlightDuration = 1.5f;
    private const float LandingDuration = 3f;
    private const float DefeatDelay = 1.5f;

    /// <summary>
    /// Where the mech keeps to while following: 3 units behind the player and 2 above, on the
    /// route's axes.
    /// </summary>
    private static readonly Vector2 PlayerFollowOffset = new Vector2(-3f, 2f);

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        FollowDuration = FollowDurationBase;
        FlightPos = transform.position;
        StartCoroutine(RoutineMovement());
    }

    #region Placing

    public override void SetPosition3D(Vector3 pos)
    {
        base.SetPosition3D(pos);
        FlightPos = pos;
    }

    /// <summary>
    /// pos is on the route's axes, like TargetScreenPos; the mech then eases to TargetScreenPos and
    /// keeps its place on screen as the camera moves.
    /// </summary>
    public override void SetPosition2D(Vector3 pos)
    {
        Position = pos;
        SetPosition3D(RunnerStage.GetPosition3D(pos));
        VelRef = Vector3.zero;
        MovementType = XylaMovementType.HoldingScreenPos;
        PlayAnim(Constants.AnimationStates.Fly);
    }

    public void SetToFlightPointStart(Transform flightPoint)
    {
        MovementType = XylaMovementType.None;
        SetPosition3D(flightPoint.position);
        PlayAnim(Constants.AnimationStates.Fly);
    }

    public void SetToLandingPoint(Transform landingPoint)
    {
        MovementType = XylaMovementType.None;
        SetPosition3D(landingPoint.position);
        PlayAnim(Constants.AnimationStates.Mech.LandLoop);
    }

    #endregion

    #region Flying

    /// <summary>
    /// Flies to targetPos in duration seconds, easing in and out. A turnDir of 1 or -1 turns the
    /// mech to face that way first; 0 keeps its facing.
    /// </summary>
    public void FlyTo(Vector3 targetPos, float duration, int turnDir, Function reachedFunction = null)
    {
        if (turnDir != 0)
        {
            TurnModule.Turn(turnDir);
        }
        FlyStartPos = FlightPos;
        FlyTargetPos = targetPos;
        FlyDuration = duration;
        FlyTimer = 0f;
        FlyReachedFunction = reachedFunction;
        MovementType = XylaMovementType.FlyingTo;
        PlayAnim(Constants.AnimationStates.Fly, 0.2f);
    }

    /// <summary>
    /// Flies to the event's second object over the event's time, then removes the mech.
    /// </summary>
    public void FlyAway(EventMessage eventMessage)
    {
        FlyTo(eventMessage.Object2.transform.position, eventMessage.Time, 0, RemoveInstantly);
    }

    public void LandAtPoint(Transform landingPoint)
    {
        FlyTo(landingPoint.position, LandingDuration, 0, Landed);
    }

    private void Landed()
    {
        PlayAnim(Constants.AnimationStates.Mech.Land, 0.15f);
    }

    /// <summary>
    /// Arrival at the gate runs the manager's first event.
    /// </summary>
    public void ReachedFrontOfGate()
    {
        ResistanceFighterManager.TriggerEvent(0);
    }

    public void StartPlayerFollow(bool com)
    {
        if (com)
        {
            VelRef = Vector3.zero;
            MovementType = XylaMovementType.FollowingPlayer;
        }
        else if (MovementType == XylaMovementType.FollowingPlayer)
        {
            MovementType = XylaMovementType.None;
        }
    }

    public void ChangeFollowDuration(float followDuration)
    {
        FollowDuration = followDuration;
    }

    /// <summary>
    /// One movement runs at a time, set by MovementType; the arrival function of a flight runs
    /// after the mech has been moved onto its target.
    /// </summary>
    IEnumerator RoutineMovement()
    {
        while (true)
        {
            if (Stage.CanUpdate && MovementType != XylaMovementType.None)
            {
                bool reachedTarget = false;

                switch (MovementType)
                {
                    case XylaMovementType.FlyingTo:
                        FlyTimer = Mathf.MoveTowards(FlyTimer, 1f, Time.deltaTime / FlyDuration);
                        FlightPos = Vector3.Lerp(FlyStartPos, FlyTargetPos, Calculations.GetEaseValue(FlyTimer, EaseType.EaseInOutSine));
                        reachedTarget = FlyTimer >= 1f;
                        break;

                    case XylaMovementType.HoldingScreenPos:
                        Position = Vector3.SmoothDamp(Position, TargetScreenPos, ref VelRef, FollowDuration);
                        FlightPos = RunnerStage.GetPosition3D(Position);
                        break;

                    case XylaMovementType.FollowingPlayer:
                        Vector3 wantedFlightPos = RunnerStage.Player.Position3D + MainRouteRight * PlayerFollowOffset.x + MainRouteUp * PlayerFollowOffset.y;
                        FlightPos = Vector3.SmoothDamp(FlightPos, wantedFlightPos, ref VelRef, FollowDuration);
                        // The camera's movement is added so the mech keeps pace while the
                        // smoothing catches up.
                        FlightPos += RunnerStage.CameraVelocity * Time.deltaTime;
                        break;
                }

                Position3D = FlightPos;
                RB.MovePosition(Position3D);

                if (reachedTarget)
                {
                    MovementType = XylaMovementType.None;
                    if (FlyReachedFunction != null)
                    {
                        Function reachedFunction = FlyReachedFunction;
                        FlyReachedFunction = null;
                        reachedFunction();
                    }
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public override void TurnModuleUpdate(float turnAngle)
    {
        SwivelTrans.localEulerAngles = new Vector3(0f, -turnAngle, 0f);
    }

    /// <summary>
    /// Faces dir with the swivel turned there at once.
    /// </summary>
    public override void ForceFacingDir(int dir)
    {
        base.ForceFacingDir(dir);
        TurnModuleUpdate(GetSwivelAngleTargetFromFacingDir(dir, true));
    }

    /// <summary>
    /// A grabbing enemy moves the mech from here on, so its own movement stops.
    /// </summary>
    public override void BecomeGrabbed()
    {
        base.BecomeGrabbed();
        MovementType = XylaMovementType.None;
    }

    #endregion

    #region Hern

    /// <summary>
    /// Flies in to attack Hern. Hern's shots home on the mech while it attacks, and a hit then
    /// counts as Xyla failing.
    /// </summary>
    public void SetToHernAttackPoint(Hern hern, Vector3 attackPoint)
    {
        Hern = hern;
        XylaHasFailed = false;
        FlyTo(attackPoint, HernFlightDuration, 0, ReachedHernAttackPoint);
    }

    private void ReachedHernAttackPoint()
    {
        XylaIsAttacking = true;
    }

    public void HernFinishedBigPlasmaBall()
    {
        XylaIsAttacking = false;
        FlyTo(Hern.GetXylaEscapePoint, HernFlightDuration, 0);
    }

    #endregion

    #region Outer City Battle

    /// <summary>
    /// The mech stands landed and can now be hit; the battle manager hears of its damage.
    /// </summary>
    public void OuterCityBattleSetup()
    {
        IsInOuterCityBattle = true;
        EnableAllColliders(true);
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        if (XylaIsAttacking)
        {
            XylaIsAttacking = false;
            XylaHasFailed = true;
        }

        if (IsInOuterCityBattle)
        {
            TherionBattleManager.XylaTookDamage = true;
            TherionBattleManager.XylaMechDamaged(0);
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (IsInOuterCityBattle)
        {
            StartCoroutine(RoutineOuterCityDefeat());
        }
    }

    /// <summary>
    /// Control is taken from the player at once; the mech explodes and the run is lost after
    /// DefeatDelay seconds.
    /// </summary>
    IEnumerator RoutineOuterCityDefeat()
    {
        TherionBattleManager.XylaMechDamaged(1);
        yield return new WaitForSeconds(DefeatDelay);
        Explode();
        TherionBattleManager.XylaMechDamaged(2);
    }

    #endregion
}
