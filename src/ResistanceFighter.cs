/*
 * Drives a flying Character through three behaviours: in the wall stage it hovers near the player
 * while tracing an oval, in the fortress stage it crosses the screen and may drop one bomb, and it
 * can also fly a scripted overhead path. Each setup method moves the body straight to its start
 * point with Rigidbody interpolation switched off, turns interpolation back on and starts the
 * jets. Motion either comes in per frame through UpdateFighterMovement or runs in coroutines that
 * only advance while Stage.CanUpdate is true. After a non-lethal hit the fighter is invulnerable
 * for one second, and on death it plays explosions and is destroyed four seconds later.
 */
using UnityEngine;

public class ResistanceFighter : Character
{
    #region SERIALIZED FIELDS

    [SerializeField] private CircularMotionModule CircularMotionModule;
    [SerializeField] private ChargeUpFX ChargeUp;
    [SerializeField] private ParticleSystem[] JetArray;
    [SerializeField] private ParticleSystem ExplodingBitsPTFX;

    #endregion

    #region PROPERTIES

    public int Id { get; set; }
    private Vector3 FlightPos { get; set; }
    private Vector2 CircularElipse { get; set; }
    private Vector2 SidewaysElipse { get; set; }
    private float CircleRadiusMultiplier { get; set; }
    private float KeepUpDuration { get; set; }
    private float TargetYOffset { get; set; }
    private bool IsFlyingAway { get; set; }
    private float FlyAwayXOffset { get; set; }
    public float AngleOffset { get; set; }
    private bool FortressStageHasBeenSetup { get; set; }

    #endregion


    private float CircularMovementWeight { get; set; }

    /// <summary>
    /// Base oval radius in world units, before CircleRadiusMultiplier scales it.
    /// </summary>
    private const float CircleRadius = 2.0f;
    private const float SidewaysRadius = 2.0f;
    private Vector3 VelRef;

    /// <summary>
    /// Fortress-stage spawn and removal positions along PersonalRight, relative to the route or
    /// runner: a fighter starts at ScreenStartX plus its offset and is removed once it is more than
    /// ScreenEndX ahead of the runner.
    /// </summary>
    private const float ScreenStartX = -21.0f;
    private const float ScreenEndX = 24.0f;

    //WallStage
    private float VelX { get; set; }
    private float VelY { get; set; }
    /// <summary>
    /// Starts the fighter 4 units past the left half-width of the screen at height y and converts
    /// that 2D point to world space. TargetYOffset keeps y as the height above the player that
    /// UpdateFighterMovement aims for.
    /// </summary>
    public void WallStageFighterSetup(int id, float y, float keepUpDuration, float angleOffset)
    {
        Id = id;
        KeepUpDuration = keepUpDuration;
        AngleOffset = angleOffset;
        RB.interpolation = RigidbodyInterpolation.None;
        Position = new Vector3(-RunnerStage.ScreenController.ScreenSizeHalf.x - 4.0f, y);
        Position3D = RunnerStage.GetPosition3D(Position);
        FlightPos = Position3D;
        TargetYOffset = y;
        transform.position = Position3D;
        PersonalForward = MainRouteData.ForwardDir;
        PersonalUp = MainRouteData.UpDir;
        PersonalRight = MainRouteData.RightDir;
        Rotation = MainRouteData.RotationRight;
        transform.rotation = Rotation;
        CircularElipse = new Vector2(0.5f, 1.0f);
        SidewaysElipse = new Vector2(1.0f, 0.15f);
        CircleRadiusMultiplier = 1.0f;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        ChargeUp.BaseInitiate(RunnerStage);
        ActivateJets(true);
    }

    //FortressStage
    private void FortressStageFighterSetupInitial()
    {
        PersonalForward = Vector3.forward;
        PersonalUp = Vector3.up;
        PersonalRight = Vector3.right;
        // The fighter faces along PersonalRight, which is the direction RoutineFortressFlight
        // moves it.
        Rotation = Quaternion.LookRotation(PersonalRight);
        transform.rotation = Rotation;
    }

    public void FortressStageFighterSetup(Vector3 offset, bool canBomb, float bombX, float centreY)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        if (!FortressStageHasBeenSetup)
        {
            FortressStageFighterSetupInitial();
        }

        IsVisible = true;
        // The start point is the route position at height centreY, shifted by ScreenStartX along
        // PersonalRight. For example, an offset.x of 3 puts the fighter 18 units to the left of
        // the route position, and offset.y and offset.z space fighters vertically and in depth.
        FlightPos = new Vector3(RunnerStage.RoutePosition.x, centreY, RunnerStage.RoutePosition.z) + PersonalRight * (offset.x + ScreenStartX) + PersonalForward * offset.z + PersonalUp * offset.y;
        Position3D = FlightPos;
        transform.position = Position3D;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        ActivateJets(true);

        StartCoroutine(RoutineFortressFlight(canBomb, bombX));
    }

    /// <summary>
    /// The owner calls this every frame with a shared angle. The target is TargetYOffset above the
    /// player and 1 unit toward -PersonalRight, and it is never allowed below world y 3.
    /// </summary>
    public void UpdateFighterMovement(float angle, float sidewaysAngle)
    {
        Vector3 wantedFlightPos = RunnerStage.Player.Position3D + PersonalUp * TargetYOffset - PersonalRight * 1.0f;
        if (wantedFlightPos.y < 3.0f) wantedFlightPos.y = 3.0f;
        if (!IsFlyingAway)
        {
            // Limits the target to at most 1 unit past the route position in world x, so the
            // fighter cannot pass the runner.
            if (wantedFlightPos.x > RunnerStage.RoutePosition.x + 1.0f)
            {
                wantedFlightPos.x = RunnerStage.RoutePosition.x + 1.0f;
            }
        }
        else
        {
            // While flying away, the target moves right by an offset that grows 10 units per
            // second, so it is 10 units after one second. At the same time the oval shrinks by 0.5
            // per second and collapses from 1 to 0 in two seconds.
            FlyAwayXOffset += 10.0f * Time.deltaTime;
            wantedFlightPos += PersonalRight * FlyAwayXOffset;
            CircleRadiusMultiplier = Mathf.MoveTowards(CircleRadiusMultiplier, 0.0f, Time.deltaTime / 2.0f);
        }

        // SmoothDamp uses KeepUpDuration as its smooth time, so the fighter lags behind the
        // target. Adding the camera's motion afterwards stops that lag from building up as the
        // camera travels.
        FlightPos = Vector3.SmoothDamp(FlightPos, wantedFlightPos, ref VelRef, KeepUpDuration);

        FlightPos += RunnerStage.CameraVelocity * Time.deltaTime;

        // AngleOffset shifts each fighter's phase on the oval, so fighters given the same angle
        // spread out. The oval point is applied along PersonalRight and PersonalUp on top of
        // FlightPos.
        Vector2 curvePos = Calculations.GetPointAroundOval(CircleRadius, angle + AngleOffset, CircularElipse) * CircleRadiusMultiplier;

        Position3D = FlightPos + PersonalRight * curvePos.x + PersonalUp * curvePos.y;
        RB.MovePosition(Position3D);
    }

    public void FlyAway()
    {
        IsFlyingAway = true;
    }

    public void StartFiring()
    {
        StartCoroutine(RoutineFire());
    }

    /// <summary>
    /// Charges for 0.7 seconds of updated time, then fires lasers 0.15 seconds apart along
    /// PersonalRight, three in total, from TurretPoint as flattened by
    /// RunnerStage.GetFlattenedZPosition.
    /// </summary>
    private System.Collections.IEnumerator RoutineFire()
    {
        float timer = 0.0f;
        int state = 0;
        int volleyTotal = 3;
        int volleyCount = 0;
        float volleyInterval = 0.15f;

        ChargeUp.Play();

        while (IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    case 0://Charging up
                        {
                            if (timer >= 0.7f)
                            {
                                ChargeUp.Stop();
                                // Setting the timer past volleyInterval makes the first shot fire
                                // on the next updated frame instead of waiting 0.15 seconds.
                                timer = 10.0f;
                                state++;
                            }
                        }
                        break;

                    case 1://Firing volleys
                        {
                            if (timer >= volleyInterval)
                            {
                                timer = 0.0f;
                                Vector3 wantedPointHoriz = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);

                                RunnerStage.FirePooledProjectile(PooledProjectileType.ResistanceFighterLaser, wantedPointHoriz, PersonalRight, PersonalForward, Turret, AttackerType.Player, 20.0f, true, 1.0f);

                                volleyCount++;
                                if (volleyCount == volleyTotal)
                                {
                                    state++;
                                }
                            }
                        }
                        break;

                    case 2://Stop charge and stop
                        {

                        }
                        break;
                }
            }

            yield return null;
        }

        // Also stops the charge effect when the loop exits because the fighter died during the
        // charge.
        ChargeUp.Stop();
    }

    public void FlyOverhead(Vector3 pos, Quaternion rotStart, Quaternion rotEnd)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        FlightPos = pos;
        Position3D = pos;
        transform.position = pos;
        Rotation = rotStart;
        transform.rotation = rotStart;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        ActivateJets(true);

        StartCoroutine(RoutineFlyOverhead(rotEnd));
    }

    /// <summary>
    /// Flies forward at 18 units per second while turning toward rotEnd at 27 degrees per second,
    /// so a 90 degree turn finishes after about 3.3 seconds. After 150 units, about 8.3 seconds of
    /// updated time, the fighter is removed.
    /// </summary>
    private System.Collections.IEnumerator RoutineFlyOverhead(Quaternion rotEnd)
    {
        float distanceFromStart = 0.0f;
        float speed = 18.0f;

        while (distanceFromStart < 150.0f)
        {
            if (Stage.CanUpdate)
            {
                Rotation = Quaternion.RotateTowards(Rotation, rotEnd, Time.deltaTime * 27.0f);
                Vector3 postMove = Rotation * Vector3.forward * speed;
                FlightPos += postMove * Time.deltaTime;
                distanceFromStart += speed * Time.deltaTime;
                RB.MovePosition(FlightPos);
                RB.MoveRotation(Rotation);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        RemoveInstantly();
    }

    //Fortress
    private System.Collections.IEnumerator RoutineFortressFlight(bool canBomb, float bombX)
    {
        // Moves right at a constant 19 units per second. A bomb is tried only once, when the
        // fighter's axis x gets more than bombX ahead of the runner's; if the pool returns null,
        // no bomb falls and there is no retry. Once the fighter is more than ScreenEndX ahead of
        // the runner, it is removed.
        Vector3 velocity = PersonalRight * 19.0f;

        bool hasDroppedBomb = false;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                FlightPos += velocity * Time.deltaTime;
                Position3D = FlightPos;
                RB.MovePosition(Position3D);
                // Runs before the bomb and removal checks below, which read AxisPosition.
                UpdateAxisPosition(PersonalRight, PersonalUp);

                if (canBomb && !hasDroppedBomb && AxisPosition.x - RunnerStage.AxisPosition.x > bombX)
                {
                    hasDroppedBomb = true;
                    ResistanceFighterBomb bomb = RunnerStage.ResistanceManagerFortress.GetBomb();
                    if (bomb != null)
                    {
                        bomb.Launch(CentralPoint, PersonalRight);
                    }
                }

                if (AxisPosition.x > RunnerStage.AxisPosition.x + ScreenEndX)
                {
                    RemoveInstantly();
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    private void ActivateJets(bool com)
    {
        for (int i = 0; i < JetArray.Length; i++)
        {
            if (com)
            {
                JetArray[i].Play();
            }
            else
            {
                JetArray[i].Stop();
            }
        }
    }

    public override void RemoveInstantly()
    {
        base.RemoveInstantly();
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);
        // A non-lethal hit makes the fighter invulnerable for one second.
        IsInvulnerable = true;
        StartCoroutine(RoutineInvulnerable());
    }

    private System.Collections.IEnumerator RoutineInvulnerable()
    {
        yield return new WaitForSeconds(1.0f);
        IsInvulnerable = false;
    }

    /// <summary>
    /// After the base unregistration, hides the fighter and stops every jet particle system.
    /// </summary>
    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();
        IsVisible = false;
        ActivateJets(false);
    }

    /// <summary>
    /// Destroy is delayed 4 seconds, which gives ExplodingBitsPTFX time to play on this object.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        ExplodeParts(damageData, false);
        ExplodingBitsPTFX.Play();
        Explode();
        Destroy(gameObject, 4.0f);
    }
}
