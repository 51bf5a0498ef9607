/*
 * Steers a rigidbody-driven flyer each physics step toward a destination taken from the stage
 * route, the player target or a fixed world point, while easing its speed, keeping it inside
 * optional barricade bounds, steering it off other flyers and, if enabled, away from terrain.
 * Initiate must run first to cache the parent's rigidbody, stage and bounds;
 * EnableFreeFlight(true) then makes UpdateFixed the parent's fixed-update callback. UpdateFixed
 * checks bounds, picks the destination, turns Dir toward it, sets Speed and writes the rigidbody
 * velocity, then calls the optional per-step callback. Two string-named coroutines change state
 * that UpdateFixed reads: one ramps SpeedMultiplier, the other blends in a forced velocity whose
 * weight fades to zero.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeFlightModule : MonoBehaviour
{
    /// <summary>
    /// These strings go to the string overloads of StartCoroutine and StopCoroutine, so they must
    /// match the method names RoutineChangeSpeed and RoutineForcedVelocity exactly, or the
    /// coroutine will not start and a running one will not be stopped.
    /// </summary>
    private const string ROUTINE_CHANGE_SPEED = "RoutineChangeSpeed";
    private const string ROUTINE_FORCED_VELOCITY = "RoutineForcedVelocity";
    /// <summary>
    /// Seconds between the wall spherecast and the nearby-flyer scan in UpdateFixed;
    /// WallCheckCounter adds up deltaTime until it reaches this value.
    /// </summary>
    private const float WallCheckInterval = 0.2f;
    /// <summary>
    /// Seconds OutOfBoundsCounter is set to when a bound is crossed and no OutOfBoundsFunction is
    /// given; while it is above zero, IsOutOfBounds is true and the 3-unit retreat destination is
    /// kept.
    /// </summary>
    private const float OutOfBoundsDuration = 3f;

    public Character Parent;

    /// <summary>
    /// Per-second rate at which Dir moves toward the ideal direction; Dec replaces it whenever the
    /// velocity points away from the destination.
    /// </summary>
    public float Acc = 0.5f;
    public float Dec = 1f;
    /// <summary>
    /// Scaled by SpeedMultiplier and FrozenSpeedMultiplier, these two give the range used to cap
    /// the rigidbody speed.
    /// </summary>
    public float MinimumSpeed = 2f;
    public float MaximumSpeed = 5f;
    public float OtherFlyerDetectionRadius = 1f; // the radius used to detect other flying enemies (used to make sure flyers avoid overlapping)

    public float CollisionDetectionRange = 1.1f; // How far away one should detect obstacles while flying along

    public FreeFlightTurnType TurnType; // How the enemy should face themselves in-game

    public float TurnDistanceLimit = 1f; // the horizontal distance from the target beyond which this enemy should turn

    public bool UseCollisionDetection; // If the flyer should bump against some walls

    /// <summary>
    /// An offset in the target modes, but in World3D mode it is used directly as the world-space
    /// destination.
    /// </summary>
    [HideInInspector] public Vector3 TargetAxisOffset; // the offset from their target(s)
    /// <summary>
    /// A flyer only steers around flyers whose rating is equal to or higher than its own, so
    /// lower-rated flyers give way.
    /// </summary>
    public int WeightRating;
    public Collider TerrainCollider;

    private EnemyControl EnemyControl
    {
        get { return Parent.EnemyControl; }
    }

    private RunnerStage RunnerStage
    {
        get; set;
    }

    private Rigidbody RB
    {
        get; set;
    }

    private float SpeedMultiplier
    {
        get; set;
    }

    private float FrozenSpeedMultiplier
    {
        get; set;
    }

    private bool IsActive
    {
        get; set;
    }

    private MovementBarricade Barricade
    {
        get; set;
    }

    /// <summary>
    /// Copied from the barricade in Initiate and negated when the barricade's ReverseDir is set;
    /// the Y bounds are read straight from the barricade instead.
    /// </summary>
    private float BoundaryXLower
    {
        get; set;
    }

    private float BoundaryXUpper
    {
        get; set;
    }

    /// <summary>
    /// Seconds left of the retreat after leaving the bounds; it counts down only in UpdateFixed's
    /// out-of-bounds branch.
    /// </summary>
    private float OutOfBoundsCounter
    {
        get; set;
    }

    private Function FixedUpdateFunction
    {
        get;
        set;
    }

    private FunctionVector2Int OutOfBoundsFunction
    {
        get; set;
    }

    /// <summary>
    /// Reflection normal that is applied to the ideal direction while ReverseDirCounter is above
    /// zero.
    /// </summary>
    private Vector3 DirToOverlappedEnemy
    {
        get; set;
    }

    private Vector3 Destination
    {
        get; set;
    }

    /// <summary>
    /// When true, the flyer keeps tracking its target while out of bounds, and TargetSide is forced
    /// to point back into the bounds.
    /// </summary>
    public bool AlwaysInBounds
    {
        get; set;
    }

    #region Properties

    public Vector2 AxisDistanceFromTargetAbs
    {
        get; set;
    }

    public Vector2 AxisOffsetFromTargetBase
    {
        get; set;
    }

    /// <summary>
    /// Seconds left, from 0.4, of steering away from an overlapping flyer.
    /// </summary>
    private float ReverseDirCounter
    {
        get; set;
    }

    public bool IsFacingTarget
    {
        get; set;
    }

    /// <summary>
    /// 1 when the flyer is more than TurnDistanceLimit past the target on the positive axis side,
    /// -1 on the negative side; inside that band it keeps its last value.
    /// </summary>
    public int TargetSide
    {
        get; set;
    }

    public float TargetDistance
    {
        get; set;
    }

    /// <summary>
    /// Velocity dotted with the unnormalised vector to the destination, times deltaTime; only its
    /// sign is used, to choose Acc or Dec.
    /// </summary>
    public float DOTVelocityToTarget
    {
        get; set;
    }

    public FreeFlightTargetMode TargetPositionMode
    {
        get; set;
    }

    public Vector3 Dir
    {
        get; set;
    }

    public float Speed
    {
        get; set;
    }

    private Vector3 Up
    {
        get { return Parent.PersonalUp; }
    }

    private Vector3 Right
    {
        get { return Parent.PersonalRight; }
    }

    private Vector3 Forward
    {
        get { return Parent.PersonalForward; }
    }

    public bool FlyingIn
    {
        get; set;
    }

    private FlyInDestinationData FlyInDestinationData
    {
        get; set;
    }

    private Function FinishedFlyInFunction
    {
        get; set;
    }

    /// <summary>
    /// Ranges from 0 to 1: at 0 only the steering force drives the flyer, at 1 the forced velocity
    /// replaces it fully.
    /// </summary>
    private float ForcedVelocityWeight
    {
        get; set;
    }

    private Vector3 ForcedVelocity
    {
        get; set;
    }

    private float ForcedVelocityMag
    {
        get; set;
    }

    public bool FoundWallOnWayToDestination
    {
        get; set;
    }

    private int TerrainCollisionLayer
    {
        get; set;
    }

    private float WallCheckCounter
    {
        get; set;
    }

    public bool IsOutOfBounds
    {
        get { return OutOfBoundsCounter > 0; }
    }

    #endregion Properties

    #region Unity Callbacks

    /// <summary>
    /// Must be called after Parent is assigned and before EnableFreeFlight, because UpdateFixed
    /// reads RB, RunnerStage and the bounds cached here; outOfBoundsFunction, if given, takes the
    /// place of the built-in retreat.
    /// </summary>
    public void Initiate(Function fixedUpdateFunction, FunctionVector2Int outOfBoundsFunction, MovementBarricade barricade)
    {
        RB = Parent.RB;
        RunnerStage = Parent.RunnerStage;
        SpeedMultiplier = 1;
        FrozenSpeedMultiplier = 1;
        FixedUpdateFunction = fixedUpdateFunction;
        OutOfBoundsFunction = outOfBoundsFunction;
        Barricade = barricade;

        // With no barricade the X bounds stay at 0, and UpdateFixed skips all bounds checks.
        if (Barricade)
        {
            if (!Barricade.ReverseDir)
            {
                BoundaryXLower = Barricade.BoundaryXLower;
                BoundaryXUpper = Barricade.BoundaryXUpper;
            }
            else
            {
                BoundaryXLower = -Barricade.BoundaryXLower;
                BoundaryXUpper = -Barricade.BoundaryXUpper;
            }
        }


        TerrainCollisionLayer = Parent.ReferenceHolder.LayerMaskTerrain;
    }

    #endregion Unity Callbacks

    #region General

    public void ResetOutOfBoundsCounter()
    {
        OutOfBoundsCounter = 0;
    }

    /// <summary>
    /// Acts only when the state changes; disabling zeroes Dir and Speed, clears the retreat
    /// counter, makes the rigidbody kinematic and removes its constraints, but leaves the parent's
    /// fixed-update callback set, which UpdateFixed then ignores because IsActive is false.
    /// </summary>
    public void EnableFreeFlight(bool com)
    {
        if (IsActive != com)
        {
            IsActive = com;
            if (com)
            {
                Parent.SetRBMovementMode(true);
                IsFacingTarget = true;
                Parent.FixedUpdateFunction = UpdateFixed;
                Parent.SetConstraintsFromRightDir(Right);
            }
            else
            {
                Dir = Vector3.zero;
                Speed = 0;
                Parent.SetRBMovementMode(false);
                OutOfBoundsCounter = 0;
                RB.isKinematic = true;
                RB.constraints = RigidbodyConstraints.None;
            }
        }
    }

    /// <summary>
    /// Moves TerrainCollider between the FlyingEnemy and Default layers, which decides whether
    /// layer-masked physics queries on those layers can find it.
    /// </summary>
    public void EnableTerrainCollider(bool com)
    {
        if (com)
        {
            TerrainCollider.gameObject.layer = Constants.Layers.FlyingEnemy;
        }
        else
        {
            TerrainCollider.gameObject.layer = Constants.Layers.Default;
        }
    }

    /// <summary>
    /// TargetDistance is set to a large value so that it reads as far away until the next
    /// UpdateFixed measures it.
    /// </summary>
    public void SetTargetMode(FreeFlightTargetMode targetPositionMode)
    {
        TargetPositionMode = targetPositionMode;
        TargetDistance = 9999;
    }

    #endregion General

    #region Flying AI

    /// <summary>
    /// The order matters: bounds set Destination, target modes may overwrite it, steering reads it,
    /// and the callback runs last.
    /// </summary>
    public void UpdateFixed()
    {
        if (IsActive)
        {
            // Check out of bounds
            if (Barricade)
            {
                if (Barricade.UsesAxisX)
                {
                    // Past the upper X bound, the flyer either reports (1, 0) to the callback or
                    // retreats to 3 units on the -Right side of its position; this runs again
                    // every step it stays outside, so the counter keeps returning to 3 s.
                    if (Parent.AxisPosition.x > BoundaryXUpper)
                    {
                        if (OutOfBoundsFunction != null)
                        {
                            OutOfBoundsFunction.Invoke(new Vector2Int(1, 0));
                        }
                        else
                        {
                            Destination = transform.position - Right * 3;
                            OutOfBoundsCounter = OutOfBoundsDuration;
                            if (AlwaysInBounds)
                            {
                                TargetSide = -1;
                            }
                        }
                    }
                    else if (Parent.AxisPosition.x < BoundaryXLower)
                    {
                        if (OutOfBoundsFunction != null)
                        {
                            OutOfBoundsFunction.Invoke(new Vector2Int(-1, 0));
                        }
                        else
                        {
                            Destination = transform.position + Right * 3;
                            OutOfBoundsCounter = OutOfBoundsDuration;
                            if (AlwaysInBounds)
                            {
                                TargetSide = 1;
                            }
                        }
                    }
                }

                // Same pattern on Y: (0, 1) or a retreat 3 units along -Up above the upper bound,
                // and (0, -1) or +Up below the lower bound.
                if (Barricade.UsesAxisY)
                {
                    if (Parent.AxisPosition.y > Barricade.BoundaryYUpper)
                    {
                        if (OutOfBoundsFunction != null)
                        {
                            OutOfBoundsFunction.Invoke(new Vector2Int(0, 1));
                        }
                        else
                        {
                            Destination = transform.position - Up * 3;
                            OutOfBoundsCounter = OutOfBoundsDuration;
                        }
                    }
                    else if (Parent.AxisPosition.y < Barricade.BoundaryYLower)
                    {
                        if (OutOfBoundsFunction != null)
                        {
                            OutOfBoundsFunction.Invoke(new Vector2Int(0, -1));
                        }
                        else
                        {
                            Destination = transform.position + Up * 3;
                            OutOfBoundsCounter = OutOfBoundsDuration;
                        }
                    }
                }
            }

            Vector3 targetPos = Vector3.zero;
            Vector3 targetAxisPos = Vector3.zero;
            // While retreating without AlwaysInBounds, the retreat Destination is kept and the
            // stage route position serves as the target, so side and facing are still updated
            // while the counter runs down.
            if (!IsOutOfBounds || AlwaysInBounds)
            {
                switch (TargetPositionMode)
                {
                    case FreeFlightTargetMode.World:
                        targetPos = RunnerStage.RoutePosition;
                        targetAxisPos = RunnerStage.AxisPosition;
                        // Horizontally this follows the route with the offset; vertically it takes
                        // the player's height relative to the stage axis. For example, player axis
                        // y 2, stage axis y 0.5 and offset y 1 give 2.5 units above the route
                        // position.
                        Destination = targetPos + Right * TargetAxisOffset.x +
                                      Up * (EnemyControl.TargetAxisPosition.y - RunnerStage.AxisPosition.y + TargetAxisOffset.y);
                        break;

                    case FreeFlightTargetMode.Player:
                        targetPos = EnemyControl.TargetPosition3D;
                        targetAxisPos = EnemyControl.TargetAxisPosition;
                        Destination = targetPos + Right * TargetAxisOffset.x + Up * TargetAxisOffset.y;
                        break;

                    case FreeFlightTargetMode.PlayerXWorldY:
                        // x and z come from the player, y from the route position plus the
                        // camera's ScreenPercentYCentre value.
                        targetPos = new Vector3(EnemyControl.TargetPosition3D.x,
                            RunnerStage.RoutePosition.y + RunnerStage.MainRouteTraveller.CamRouteData.CamExtensionData.ScreenPercentYCentre,
                            EnemyControl.TargetPosition3D.z);
                        targetAxisPos = new Vector3(EnemyControl.TargetAxisPosition.x,
                            RunnerStage.AxisPosition.y + RunnerStage.MainRouteTraveller.CamRouteData.CamExtensionData.ScreenPercentYCentre,
                            EnemyControl.TargetAxisPosition.z);
                        Destination = targetPos + Right * TargetAxisOffset.x + Up * TargetAxisOffset.y;
                        break;

                    case FreeFlightTargetMode.World3D:
                        targetPos = TargetAxisOffset;
                        targetAxisPos = RunnerStage.GetAxisPos(TargetAxisOffset, Up, Right);
                        Destination = TargetAxisOffset;
                        break;
                }
            }
            else
            {
                {
                    targetPos = RunnerStage.RoutePosition;
                    targetAxisPos = RunnerStage.AxisPosition;
                    OutOfBoundsCounter = Mathf.MoveTowards(OutOfBoundsCounter, 0, Time.deltaTime);
                }
            }

            // A positive x here means the flyer is on the positive axis side of its target.
            AxisOffsetFromTargetBase = Parent.AxisPosition - targetAxisPos;


            AxisDistanceFromTargetAbs = new Vector2(Mathf.Abs(AxisOffsetFromTargetBase.x), Mathf.Abs(AxisOffsetFromTargetBase.y));
            // With TurnDistanceLimit 1, an x offset of 1.5 gives TargetSide 1, and IsFacingTarget
            // becomes true only if the parent faces -1; offsets between -1 and 1 leave both values
            // unchanged.
            if (AxisOffsetFromTargetBase.x > TurnDistanceLimit)
            {
                TargetSide = 1;
                if (Parent.FacingDir == -1)
                {
                    IsFacingTarget = true;
                }
                else
                {
                    IsFacingTarget = false;
                }
            }
            else if (AxisOffsetFromTargetBase.x < -TurnDistanceLimit)
            {
                TargetSide = -1;
                if (Parent.FacingDir == 1)
                {
                    IsFacingTarget = true;
                }
                else
                {
                    IsFacingTarget = false;
                }
            }

            // Recalc dirs, speeds
            Vector3 destTarget = (Destination - RB.position);
            DOTVelocityToTarget = Vector3.Dot(RB.velocity, destTarget) * Time.deltaTime;

            float acc = Acc;
            // Moving away from the destination uses Dec, which at the default values is twice Acc,
            // so the flyer turns back faster than it sets off.
            if (DOTVelocityToTarget < 0)
            {
                acc = Dec;
            }

            Vector3 idealDir = Calculations.GetDirBetween2Vectors(RB.position, Destination);
            Vector3 smartIdealDir = idealDir;

            if (ReverseDirCounter > 0)
            {
                if (Parent.InHitView)
                {
                    // While the avoidance window is open and the parent is InHitView, the ideal
                    // direction is mirrored about DirToOverlappedEnemy.
                    smartIdealDir = Vector3.Reflect(idealDir, DirToOverlappedEnemy);
                }
                ReverseDirCounter = Mathf.MoveTowards(ReverseDirCounter, 0, Time.deltaTime);
            }

            // Dir moves at most acc*deltaTime each step, so during a turn its length can drop
            // below 1; a reversal from (1,0,0) to (-1,0,0) passes through zero, and that length
            // later scales the velocity.
            Dir = Vector3.MoveTowards(Dir, smartIdealDir, Time.deltaTime * acc);

            if (UseCollisionDetection)
            {
                UpdateCollision();
            }

            TargetDistance = Vector3.Distance(RB.position, Destination);

            float maximumSpeed = MaximumSpeed * SpeedMultiplier;

            // Speed ramps toward the current maximum at 0.5 per second, whatever Acc is.
            Speed = Mathf.MoveTowards(Speed, maximumSpeed, Time.deltaTime * 0.5f);

            // Fly-in overrides Speed and Dir and needs SetFlyInDestination and StartFlyIn to have
            // run. For example, with MaximumSpeed 5, a data SpeedMultiplier 2 and distProj 1,
            // Speed is 10*Clamp(0.5,0.35,1)=5; with distProj 4 it is 10. It ends when the flyer
            // passes the plane through the destination.
            if (FlyingIn)
            {
                Vector3 flyInDestDir = FlyInDestinationData.Destination - RB.position;
                float distProj = Vector3.Dot(FlyInDestinationData.Dir, flyInDestDir);
                float flyInSpeed = MaximumSpeed * FlyInDestinationData.SpeedMultiplier;
                Speed = flyInSpeed * Mathf.Clamp(distProj * 0.5f, 0.35f, 1.0f);

                if (distProj <= 0)
                {
                    FlyingIn = false;
                    FinishedFlyInFunction.Invoke();
                }
                else
                {
                    Dir = flyInDestDir.normalized;
                }
            }

            Vector3 force = Dir * Speed;

            // Freezing scales only the floor and the cap, not maximumSpeed: with Max 5, Min 2,
            // multiplier 1 and frozen 0.3, the cap is Clamp(5, 0.6, 1.5) = 1.5, while unfrozen it
            // is 5.
            float frozenMultiplier = SpeedMultiplier * FrozenSpeedMultiplier;
            float minSpeed = MinimumSpeed * frozenMultiplier;
            float clampSpeed = MaximumSpeed * frozenMultiplier;

            if (Mathf.Approximately(ForcedVelocityWeight, 0.0f))
            {
                // The force is added as a velocity change, then the result is capped and scaled by
                // Dir.magnitude, so a short mid-turn Dir slows the flyer.
                RB.AddForce(force, ForceMode.VelocityChange);

                RB.velocity = Vector3.ClampMagnitude(RB.velocity, Mathf.Clamp(maximumSpeed, minSpeed, clampSpeed)) * Dir.magnitude;
            }
            else
            {
                // The force, the cap and the Dir-length scale are all blended by the weight. At
                // weight 1 with Max 5 and a forced magnitude of 10, the cap is Clamp(5, 2, 10) =
                // 5.
                RB.AddForce(Vector3.Lerp(force, ForcedVelocity, ForcedVelocityWeight), ForceMode.VelocityChange);

                clampSpeed = Mathf.Lerp(clampSpeed, ForcedVelocityMag, ForcedVelocityWeight);

                RB.velocity = Vector3.ClampMagnitude(RB.velocity, Mathf.Clamp(maximumSpeed, minSpeed, clampSpeed)) *
                              Mathf.Lerp(Dir.magnitude, 1.0f, ForcedVelocityWeight);
            }

            // These physics queries are throttled to one round every 0.2 s of accumulated
            // deltaTime.
            WallCheckCounter += Time.deltaTime;
            if (WallCheckCounter >= WallCheckInterval)
            {
                FoundWallOnWayToDestination = false;
                WallCheckCounter = 0;

                // A 0.5-radius cast reaching 4 units along the steering direction, trigger
                // colliders included; the flag is cleared at each scan and set only on a hit.
                if (Physics.SphereCast(RB.position, 0.5f, smartIdealDir, out RaycastHit hit, 4.0f,
                    RunnerStage.ReferenceHolder.LayerMaskTerrainEnemy, QueryTriggerInteraction.Collide))
                {
                    FoundWallOnWayToDestination = true;
                }

                Collider[] otherFlyingEnemies = Physics.OverlapSphere(RB.position, OtherFlyerDetectionRadius, RunnerStage.ReferenceHolder.LayerMaskFlyingEnemy);

                if (otherFlyingEnemies != null && otherFlyingEnemies.Length > 0)
                {
                    foreach (var otherFlyingEnemyCol in otherFlyingEnemies)
                    {
                        // Skips this flyer's own collider, which is on the same layer as the
                        // others.
                        if (otherFlyingEnemyCol != TerrainCollider)
                        {
                            var flyingModule = otherFlyingEnemyCol.GetComponent<FreeFlightModule>();
                            // Only living flyers rated equal to or higher than this one cause
                            // avoidance.
                            if (flyingModule != null && flyingModule.Parent.IsAlive && flyingModule.WeightRating >= WeightRating)
                            {
                                var otherDirToThisOne = RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(TerrainCollider.transform.position, otherFlyingEnemyCol.transform.position), Forward);
                                // The flyer reacts only when its ideal direction points largely
                                // along this direction (dot at least 0.25); every qualifying
                                // collider overwrites the normal, so the last one found wins, and
                                // the 0.4 s window restarts.
                                if (Vector3.Dot(idealDir, otherDirToThisOne) >= 0.25f)
                                {
                                    DirToOverlappedEnemy = otherDirToThisOne;

                                    ReverseDirCounter = 0.4f;
                                }
                            }
                        }
                    }
                }
            }

            if (FixedUpdateFunction != null)
            {
                FixedUpdateFunction.Invoke();
            }
        }
    }

    /// <summary>
    /// Must be set before StartFlyIn, since the next UpdateFixed reads this data once FlyingIn is
    /// true.
    /// </summary>
    public void SetFlyInDestination(FlyInDestinationData flyInDestinationData)
    {
        FlyInDestinationData = flyInDestinationData;
    }

    public void StartFlyIn(Function finishedFlyInFunction)
    {
        FlyingIn = true;
        FinishedFlyInFunction = finishedFlyInFunction;
    }

    /// <summary>
    /// Restarts the blend: a new call cancels any running one and puts the weight back at 1.
    /// </summary>
    public void ForceVelocity(Vector3 velocity, float holdDuration, float fadeDuration)
    {
        StopCoroutine(ROUTINE_FORCED_VELOCITY);
        StartCoroutine(ROUTINE_FORCED_VELOCITY, new ForceVelocityData(velocity, holdDuration, fadeDuration));
    }

    private IEnumerator RoutineForcedVelocity(ForceVelocityData forceVelocityData)
    {
        ForcedVelocityWeight = 1; // full velocity forcing
        ForcedVelocityMag = forceVelocityData.ForcedVelocity.magnitude;
        ForcedVelocity = forceVelocityData.ForcedVelocity;

        // A hold time of zero skips the wait, so the fade begins at once.
        if (!Mathf.Approximately(forceVelocityData.HoldDuration, 0.0f))
        {
            yield return new WaitForSeconds(forceVelocityData.HoldDuration);
        }

        // The fade is paused while Stage.CanUpdate is false and stops if the parent dies, after
        // which the weight is set to 0. A FadeDuration of 0.5 lowers the weight by 2 per second; a
        // FadeDuration of 0 gives an infinite step, so it reaches 0 in one frame.
        while (ForcedVelocityWeight > 0 && Parent.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                ForcedVelocityWeight = Mathf.MoveTowards(ForcedVelocityWeight, 0.0f, Time.deltaTime / forceVelocityData.FadeDuration);
            }
            yield return null;
        }

        ForcedVelocityWeight = 0;
    }

    private struct ForceVelocityData
    {
        public Vector3 ForcedVelocity;
        public float HoldDuration;
        public float FadeDuration;

        public ForceVelocityData(Vector3 forcedVelocity, float holdDuration, float fadeDuration)
        {
            ForcedVelocity = forcedVelocity;
            HoldDuration = holdDuration;
            FadeDuration = fadeDuration;
        }
    }

    /// <summary>
    /// An equal target is ignored; otherwise any running ramp is replaced, and the new one starts
    /// from the multiplier reached so far.
    /// </summary>
    public void ChangeSpeedMultiplier(float newSpeedMultiplier, float changeDuration)
    {
        if (!Mathf.Approximately(SpeedMultiplier, newSpeedMultiplier))
        {
            StopCoroutine(ROUTINE_CHANGE_SPEED);
            StartCoroutine(ROUTINE_CHANGE_SPEED, new ChangeSpeedData(newSpeedMultiplier, changeDuration));
        }
    }

    private IEnumerator RoutineChangeSpeed(ChangeSpeedData changeSpeedData)
    {
        float timer = 0.0f;
        float speedMultStart = SpeedMultiplier;
        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                // The timer is normalised from 0 to 1. Going from 1 to 2 over 0.5 s, after 0.25 s
                // the timer is 0.5 and the multiplier 1.5; a ChangeDuration of 0 reaches the
                // target in one frame.
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / changeSpeedData.ChangeDuration);
                SpeedMultiplier = Mathf.Lerp(speedMultStart, changeSpeedData.SpeedMultiplierTarget, timer);
            }

            yield return null;
        }
    }

    protected struct ChangeSpeedData
    {
        public float SpeedMultiplierTarget;
        public float ChangeDuration;

        public ChangeSpeedData(float speedMultiplierTarget, float changeDuration)
        {
            SpeedMultiplierTarget = speedMultiplierTarget;
            ChangeDuration = changeDuration;
        }
    }

    #endregion Flying AI

    #region Collision Detection

    private void UpdateCollision()
    {
        // A single overlap test gates the eight raycasts, so the rays are cast only when terrain
        // is within range.
        Collider[] obstacleCols = Physics.OverlapSphere(RB.position, CollisionDetectionRange, TerrainCollisionLayer);
        if (obstacleCols != null && obstacleCols.Length > 0)
        {
            DetectCollision();
        }
    }

    private void DetectCollision()
    {
        // 8-way sonar system (will choose the smartest path given direct obstacles)
        float interval = 45.0f;
        for (int i = 0; i < 8; i++)
        {
            // Eight rays 45 degrees apart, rotated about Forward starting from world up, cover the
            // plane around the flyer.
            Vector3 dir = Quaternion.AngleAxis(i * interval, Forward) * Vector3.up;
            if (Physics.Raycast(RB.position, dir, out RaycastHit hit, CollisionDetectionRange, TerrainCollisionLayer, QueryTriggerInteraction.Ignore))
            {
                // Only surfaces that Dir is heading into, where Dir opposes the normal, change the
                // steering.
                if (Vector3.Dot(Dir, hit.normal) < 0)
                {
                    // Reflect gives the same result with the normal or its negation, so Dir is
                    // mirrored off the surface and then flattened; each hit nudges Dir at 3 per
                    // second in turn.
                    Vector3 collisionFreeDir = RunnerStage.GetFlattenedZDir(Vector3.Reflect(Dir, -hit.normal), Forward);
                    Dir = Vector3.MoveTowards(Dir, collisionFreeDir, Time.deltaTime * 3f);
                }
            }
        }
    }

    #endregion Collision Detection

    #region Miscellaneous

    public void Freeze(bool freeze)
    {
        if (freeze)
        {
            // 0.3 shrinks both the speed floor and the cap in UpdateFixed.
            FrozenSpeedMultiplier = 0.3f;
        }
        else
        {
            FrozenSpeedMultiplier = 1;
        }
    }

    /// <summary>
    /// Stops both coroutines and restores the forced-velocity, fly-in, retreat and multiplier
    /// state; IsActive, Dir and Speed are handled by EnableFreeFlight instead.
    /// </summary>
    public void ResetForPooledEnemy()
    {
        StopCoroutine(ROUTINE_CHANGE_SPEED);
        StopCoroutine(ROUTINE_FORCED_VELOCITY);
        OutOfBoundsCounter = 0;
        FlyingIn = false;
        FinishedFlyInFunction = null;
        ForcedVelocityMag = 0;
        ForcedVelocity = Vector3.zero;
        ForcedVelocityWeight = 0;
        SpeedMultiplier = 1.0f;
        FrozenSpeedMultiplier = 1.0f;
    }

    #endregion Miscellaneous
}
