/*
 * Moves a ground tank along a barricade's axis, keeping it within a distance band of the target,
 * turning it to face the target, following terrain and falling when unsupported. Subclasses supply
 * the tuning numbers through virtual properties and the attack through RoutineAim. Each physics
 * step, UpdateFixed picks a direction, eases Gsp, moves BasePos, resolves overlaps with other
 * grounded enemies, snaps to the ground with DetectSurface, applies the direction through a
 * cooldown and sends BasePos plus PosOffset to the rigidbody. Each frame, UpdateNonFixed pitches
 * the turret and counts the cooldown down.
 */
using UnityEngine;
using System.Collections;

public class TankBase : GroundedEnemy
{
    /// <summary>
    /// Largest surface-angle change, in degrees, a raycast hit may bring after the first detection;
    /// steeper hits are ignored.
    /// </summary>
    private const float SurfaceAngleDifferenceLimit = 35f;

    [SerializeField] protected ChargeUpFX ChargeUp = null;

    [SerializeField] protected Transform TurretPivotTrans = null;
    [SerializeField] private Transform ExplodeCentreTrans = null;

    [SerializeField] private SoundData EntranceSound = null;

    protected bool IsTurning { get; set; }
    protected bool CanAim { get; set; }

    /// <summary>
    /// Current turret pitch, eased toward TurretAngleTarget at 60 degrees per second and applied to
    /// TurretPivotTrans.
    /// </summary>
    private float TurretAngle { get; set; }
    private float TurretAngleTarget { get; set; }

    protected virtual float TurretOffsetX { get { return 0f; } }
    protected virtual float TurretOffsetY { get { return 0f; } }
    protected virtual float TurretAngleLimitUpper { get { return 0f; } }
    protected virtual float TurretAngleLimitLower { get { return 0f; } }


    private float _Gsp = 0f;
    protected bool CanMove { get; set; }
    /// <summary>
    /// Setting Gsp also calls UpdateGsp, so subclasses see every speed change, including the
    /// zeroing on collisions.
    /// </summary>
    private float Gsp { get { return _Gsp; } set { _Gsp = value; UpdateGsp(value); } }
    /// <summary>
    /// Ground position before PosOffset is added, moved by speed and gravity and snapped by
    /// DetectSurface.
    /// </summary>
    private Vector3 BasePos { get; set; }
    protected Vector3 PosOffset { get; set; }
    protected virtual float MoveSpeed { get { return 0f; } }
    private float FallVelocity { get; set; }
    protected virtual float Acc { get { return 0f; } }
    protected virtual float IdealDistanceToTargetX { get { return 0f; } }
    protected virtual float TooFarFromTargetX { get { return 0f; } }
    protected virtual float TurnDistance { get { return 0f; } }

    private float ChangeDirectionTimer { get; set; }
    /// <summary>
    /// Applied direction of -1, 0 or 1, changed only through ChangeMoveDir.
    /// </summary>
    private int MoveDir { get; set; }

    // on uneven surfaces/asteroids, a very short timer forces a slight time delay to change direction; otherwise the ENEMY WOBBLES like crazy
    protected virtual float ChangeDirectionMinimumTime { get { return 0.15f; } }

    protected virtual float SurfaceDetectionSphereRadius { get { return 0f; } }
    protected virtual float RayOffsetY { get { return 0f; } }
    /// <summary>
    /// Equal to RayOffsetY, so rays from the raised origins just reach the base; DetectSurface adds
    /// a margin.
    /// </summary>
    private float RayLength { get; set; }

    private float SurfaceAngle { get; set; }
    private bool IsGrounded { get; set; }
    protected Vector3 MovementRight { get; set; }
    protected Vector3 SurfaceNormal { get; set; }

    private MovementBarricade Barricade { get; set; }

    private Quaternion BaseRotation { get; set; }
    protected virtual bool RotateToSurfaceAngle { get { return false; } }
    protected bool HasEnteredBarricade { get; set; }  // this works like a trigger


    public override void Initiate(RunnerStage runnerStage)
    {
        Barricade = EnemyToken.Barricade;

        // need to disable interpolation, since the Tank will *warp* (by default) from Vector3.zero to Position3D (with an unwanted LERP effect)
        RB.interpolation = RigidbodyInterpolation.None;

        // Without a barricade the tank counts as already inside, so the boundary branches in
        // UpdateFixed skip their not-yet-entered override.
        if (Barricade == null)
        {
            HasEnteredBarricade = true;
        }

        base.Initiate(runnerStage);
        BasePos = EnemyToken.transform.position;
        // Forward and the movement axis come from the barricade; DetectSurface later tilts
        // MovementRight with the ground.
        PersonalForward = Barricade.transform.forward;
        MovementRight = Barricade.transform.right;

        SurfaceNormal = EnemyToken.transform.up;
        RayLength = RayOffsetY;

        ChargeUp.BaseInitiate(runnerStage);

        BaseRotation = FacingRightRot;

        // do this first time
        DetectSurface(true);
        UpdateRotation();
        transform.position = BasePos;
        transform.rotation = Rotation;

        // once position and rotation are set, we can turn back on interpolation to solve camera jitter
        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }


    protected override Quaternion GetFacingRightRot { get { return Quaternion.LookRotation(Barricade.transform.right); } }


    protected override void InActiveViewForFirstTime()
    {
        // The surface is detected again on first view, before the attack and the delayed entrance
        // sound start.
        DetectSurface();
        StartCoroutine(RoutineAim());
        StartCoroutine(RoutineEntrance());
    }


    private IEnumerator RoutineEntrance()
    {
        yield return new WaitForSeconds(1);
        if (EntranceSound != null)
        {
            SoundPlayer.PlaySound(EntranceSound, CentralPoint);
        }
    }


    protected virtual IEnumerator RoutineAim()
    {
        yield return null;
    }


    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (InActiveView)
        {
            // Aiming and the direction cooldown advance only while in view.
            UpdateAim();

            // change directions timer
            if (ChangeDirectionTimer > 0f)
            {
                // Counts down to exactly 0, which ChangeMoveDir checks with Approximately.
                ChangeDirectionTimer = Mathf.MoveTowards(ChangeDirectionTimer, 0f, Time.deltaTime);
            }
        }
    }


    protected virtual void UpdateAim()
    {
        if (CanAim)
        {
            // aim
            float angleLimitUpper = TurretAngleLimitUpper + SurfaceAngle * FacingDir;
            // The limits are shifted by the ground tilt, mirrored by FacingDir, so the allowed arc
            // follows the hull.
            float angleLimitLower = TurretAngleLimitLower + SurfaceAngle * FacingDir;

            // The aim origin is offset from AxisPosition by the turret offsets, with the X offset
            // mirrored when facing left.
            Vector2 dirToTarget = EnemyControl.DirToTargetWithAngleLimit(AxisPosition + MovementRight * TurretOffsetX * FacingDir + SurfaceNormal * TurretOffsetY, GetTargetAxisPosition, angleLimitUpper, angleLimitLower);

            if (FacingDir == 1)
            {
                // Pitch is taken relative to the hull. Facing right subtracts the direction's
                // angle and the tilt from 90, facing left uses the mirrored sum, and the result is
                // clamped to the unshifted limits.
                TurretAngleTarget = Mathf.Clamp(90f - Calculations.GetAngle(dirToTarget) - SurfaceAngle, TurretAngleLimitLower, TurretAngleLimitUpper);
            }
            else  // 180 DEGREES LEFT OR RIGHT!
            {
                TurretAngleTarget = Mathf.Clamp(Calculations.GetAngle(dirToTarget) + 90f + SurfaceAngle, TurretAngleLimitLower, TurretAngleLimitUpper);
            }
        }
        // The turret keeps easing even when CanAim is false, finishing its move toward the last
        // target; a 30 degree gap closes in half a second.
        TurretAngle = Mathf.MoveTowards(TurretAngle, TurretAngleTarget, 60f * Time.deltaTime);
        TurretPivotTrans.transform.localEulerAngles = new Vector3(-TurretAngle, 0, 0);
    }


    protected virtual Vector3 GetTargetAxisPosition { get { return EnemyControl.TargetAxisPosition; } }


    private int ChangeMoveDir(int targetDir, bool forceDir = false)
    {
        // A new direction is taken only if it differs and the cooldown has run out, or whenever
        // forced. For example, MoveDir 1, target -1 and 0.05 s left keeps 1 until the timer
        // reaches 0. Forcing restarts the cooldown even for an unchanged direction.
        if (((MoveDir != targetDir) && Mathf.Approximately(ChangeDirectionTimer, 0f)) | forceDir)
        {
            ChangeDirectionTimer = ChangeDirectionMinimumTime;
            return targetDir;
        }
        else
        {
            return MoveDir;
        }
    }


    public override void UpdateFixed()
    {
        base.UpdateFixed();

        // Defaults to stopping. targetDir and forceDir are built up below and applied only after
        // movement and collisions.
        int targetDir = 0;
        bool forceDir = false;

        if (InActiveView)
        {
            // calculate movement
            if (CanMove)
            {
                float stageSpeed = RunnerStage.CamSpeed;  // if the Stage is sprinting/slowing down, (most) Enemies should also change their Gsp suddenly

                // Signed distance to the target along the movement axis; a negative value means
                // the target is to the left.
                float distToTargetX = Vector3.Dot(MovementRight, EnemyControl.TargetPosition3D - Position3D);

                if (EnemyToken.Patrols)
                {
                    // don't exceed movement limit
                    if (AxisRadiusPlus >= Barricade.BoundaryXUpper)
                    {
                        if (targetDir == 1)
                        {
                            targetDir = 0;
                            forceDir = true;
                        }
                        else
                        {
                            targetDir = -1;
                        }

                        // if the tank is behind the barricade, force to go backwards
                        if (!HasEnteredBarricade)
                        {
                            targetDir = -1;
                        }
                    }
                    else if (AxisRadiusMinus <= Barricade.BoundaryXLower)
                    {
                        if (targetDir == -1)
                        {
                            targetDir = 0;
                            forceDir = true;
                        }
                        else
                        {
                            targetDir = 1;
                        }

                        // if the tank is behind the barricade, force to go backwards
                        if (!HasEnteredBarricade)
                        {
                            targetDir = 1;
                        }
                    }
                    else
                    {
                        // Being between the boundaries marks the tank as inside, and from then on
                        // it moves only by its distance to the target.
                        if (!HasEnteredBarricade)
                        {
                            HasEnteredBarricade = true;
                        }

                        float absDist = Mathf.Abs(distToTargetX);
                        if (distToTargetX < 0f)
                        {
                            // The band thresholds shift by camera speed: they grow by it with the
                            // target to the left and shrink by it with the target to the right.
                            // With ideal 5, too far 12 and CamSpeed 3, a target 6 to the left is
                            // under 8, so the tank moves right. At 16 to the left it is over 15,
                            // so the tank moves left. In between, targetDir stays 0 and the tank
                            // slows to a stop.
                            if (absDist < IdealDistanceToTargetX + stageSpeed)
                            {
                                targetDir = 1;
                            }
                            else if (absDist > TooFarFromTargetX + stageSpeed)
                            {
                                targetDir = -1;
                            }
                        }
                        else
                        {
                            if (absDist < IdealDistanceToTargetX - stageSpeed)
                            {
                                targetDir = -1;
                            }
                            else if (absDist > TooFarFromTargetX - stageSpeed)
                            {
                                targetDir = 1;
                            }
                        }
                    }
                }
                // A turn starts only when the target is more than TurnDistance behind the facing,
                // and not while one is already running.
                if (!IsTurning)
                {
                    if (FacingDir == 1)
                    {
                        if (distToTargetX < -TurnDistance)
                        {
                            Turn();
                        }
                    }
                    else
                    {
                        if (distToTargetX > TurnDistance)
                        {
                            Turn();
                        }
                    }
                }
            }

            // Speed eases toward the applied direction at Acc per second, using MoveDir from the
            // previous step. Going from 0 to 2.85 at Acc 2 takes about 1.4 s.
            Gsp = Mathf.MoveTowards(Gsp, MoveDir * MoveSpeed, Time.deltaTime * Acc);

            // Position work is skipped for a tank standing still on the ground.
            if (Gsp != 0f || !IsGrounded)
            {
                // gravity
                if (!IsGrounded)
                {
                    // Fall speed builds at 5 per second squared up to 10 and is reset on landing
                    // in DetectSurface.
                    FallVelocity = Mathf.MoveTowards(FallVelocity, 10f, Time.deltaTime * 5f);
                    BasePos += Vector3.down * FallVelocity * Time.deltaTime;
                }

                // move
                BasePos += PersonalRight * Gsp * Time.deltaTime;

                // terrain collisions with other enemies
                foreach (GroundedEnemy foreignEnemy in RunnerStage.GroundedEnemiesInView)
                {
                    if (foreignEnemy != this)
                    {
                        bool hasHit = false;

                        // Overlap is tested on the AxisRadiusPlus and AxisRadiusMinus edges. For
                        // example, an own plus edge at 4.3 and the other's minus edge at 4.0
                        // pushes the tank back 0.3. If it was moving toward the other enemy, it is
                        // also forced to stop.
                        if (AxisPosition.x < foreignEnemy.AxisPosition.x)  // if enemy is too far right
                        {
                            if (AxisRadiusPlus > foreignEnemy.AxisRadiusMinus)
                            {
                                hasHit = true;
                                float pushDiff = AxisRadiusPlus - foreignEnemy.AxisRadiusMinus;
                                BasePos -= PersonalRight * pushDiff;
                                if (MoveDir == 1)
                                {
                                    targetDir = 0;
                                    forceDir = true;
                                }
                            }
                        }
                        else if (AxisPosition.x > foreignEnemy.AxisPosition.x)  // if enemy is too far left
                        {
                            if (AxisRadiusMinus < foreignEnemy.AxisRadiusPlus)
                            {
                                hasHit = true;
                                float pushDiff = foreignEnemy.AxisRadiusPlus - AxisRadiusMinus;
                                BasePos += PersonalRight * pushDiff;
                                if (MoveDir == -1)
                                {
                                    targetDir = 0;
                                    forceDir = true;
                                }
                            }
                        }
                        if (hasHit)
                        {
                            // Any contact zeroes speed at once, which also goes through UpdateGsp.
                            Gsp = 0f;
                        }
                    }
                }

                // Ground snapping runs after the push, so the corrected position is the one placed
                // on the surface.
                DetectSurface();
            }
            // Direction changes take effect after this step's movement, so the next step's
            // acceleration uses them.
            MoveDir = ChangeMoveDir(targetDir, forceDir);
            UpdatePositionOffset();

            // set position + send it to RB
            Position3D = BasePos + PosOffset;
            RB.MovePosition(Position3D);
        }
    }


    protected virtual void UpdatePositionOffset() { }

    protected virtual void UpdateGsp(float gsp) { }


    private void Turn()
    {
        if (FacingDir == 1)
        {
            // Turn only sets the target swivel and facing; RoutineTurn eases the hull around over
            // time.
            SwivelAngleTarget = 180f;
            FacingDir = -1;
        }
        else
        {
            SwivelAngleTarget = 0f;
            FacingDir = 1;
        }
        StartCoroutine(RoutineTurn());
    }


    private IEnumerator RoutineTurn()
    {
        IsTurning = true;
        float timer = 0f;

        float turnDuration = 1.2f;
        float swivelStart = SwivelAngle;

        while (IsAlive && timer < 1)
        {
            if (Stage.CanUpdate)
            {
                // Progress runs from 0 to 1 over 1.2 s with ease-in-out, and the swivel is lerped
                // from its start to the target, with rotation sent each fixed step.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / turnDuration);
                float val = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                SwivelAngle = Mathf.Lerp(swivelStart, SwivelAngleTarget, val);
                UpdateRotation();
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        // While set, IsTurning blocks new turns and, in VrollTank, the start of a shot.
        IsTurning = false;
    }


    private void DetectSurface(bool firstTime = false)
    {
        // use RAYCASTS (instead of the old SWEEPTEST method) - they are more precise!

        // disable tank's own collider and all attached Non-Enemy-Parts so that their normals aren't detected
        int tankLayer = HitColliders[0].gameObject.layer;
        // The tank's first hit collider moves to the Default layer for the casts, so the
        // terrain-masked rays skip it; its layer is restored at the end.
        HitColliders[0].gameObject.layer = Constants.Layers.Default;

        int hits = 0;
        Vector3 addedNormal = Vector3.zero;
        Vector3 addedPos = Vector3.zero;
        float addedAngle = 0f;
        int[] signs = new int[] { 1, -1 };

        // set origins + ray length
        Vector3 centre = SurfaceNormal * RayOffsetY;
        Vector3[] rayOrigins = new Vector3[]
        {
            centre + MovementRight * -SurfaceDetectionSphereRadius,
            centre + MovementRight * SurfaceDetectionSphereRadius
        };
        int hitIndex = 0;

        float l = RayLength;

        // Length is RayLength plus 1 on the ground or plus 0.1 in the air, so with offset 2 it is
        // 3 or 2.1.
        if (IsGrounded)
        {
            // have to detect dynamic bridge!
            l += 1f;
        }
        else
        {
            l += 0.1f; // otherwise sometimes the raycasts can't go far enough after landing from a fall, i.e. rayCast = false even though it's touching the ground
        }

        for (int i = 0; i < 2; i++)
        {
            if (Physics.Raycast(BasePos + rayOrigins[i], -SurfaceNormal, out RaycastHit hit, l, ReferenceHolder.LayerMaskTerrain, QueryTriggerInteraction.Collide))
            {
                // Normals and hit points are flattened along PersonalForward, so all angles lie in
                // the movement plane.
                Vector3 hitNormal = RunnerStage.GetFlattenedZDir(hit.normal, PersonalForward);
                // The angle is taken from this hit's flattened normal, so each ray adds its own
                // value.
                float angle = Vector3.SignedAngle(Vector3.up, hitNormal, PersonalForward);
                // DeltaAngle wraps around, so 350 and 10 degrees differ by 20, not 340.
                float angleDiff = Mathf.Abs(Mathf.DeltaAngle(SurfaceAngle, angle));

                // only accept hit if the difference in angle is below surfaceAngleDifferenceLimit, OR is the first ever time this function is called
                // this prevents unwanted super fast angle turning
                if (firstTime || angleDiff < SurfaceAngleDifferenceLimit)
                {
                    hits++;
                    addedPos += RunnerStage.GetFlattenedZPosition(hit.point, PersonalForward);
                    addedNormal += hitNormal;
                    addedAngle += angle;
                    // Keeps the last accepted ray, which is used when only one hits.
                    hitIndex = i;
                }
            }
        }

        if (hits > 0)
        {
            if (!IsGrounded)
            {
                IsGrounded = true;
                FallVelocity = 0f;
            }
            // average normal and angle
            if (hits > 1)
            {
                // Two hits are averaged; a single hit is used as is.
                addedPos /= hits;
                addedNormal /= hits;
                addedAngle /= hits;
            }

            SurfaceNormal = addedNormal;
            SurfaceAngle = addedAngle;
            // MovementRight is the normal rotated -90 degrees about forward; with forward along
            // +Z, an up normal gives +X.
            MovementRight = Quaternion.AngleAxis(-90f, PersonalForward) * SurfaceNormal;
            BasePos = addedPos;

            if (hits == 1)  // if two sides contact the ground, centre it up, else (probably but not definitely because of timing) one side has fallen off the ground so move towards that centre
            {
                // With one contact, the base is placed a radius away from that hit toward the
                // other side. For example, only the left ray (index 0) hitting at 3 with radius 1
                // puts the base at 4 along MovementRight.
                BasePos += MovementRight * signs[hitIndex] * SurfaceDetectionSphereRadius;
            }

            // this makes the Tank face the direction of the surface angle, and makes it a bit smoother than just doing Quaternion.FromToRotation or Quaternion.LookRotation
            if (RotateToSurfaceAngle)
            {
                Quaternion targetRot = Quaternion.AngleAxis(SurfaceAngle, MainRouteForward) * FacingRightRot;

                // Dynamic surfaces and the first call snap to the tilt. Otherwise rotation slerps
                // toward it only while moving, at 3.5 times the frame delta.
                if (EnemyToken.IsOnDynamicSurface | firstTime)
                {
                    BaseRotation = targetRot;
                }
                else
                {
                    if (Gsp != 0f)
                    {
                        BaseRotation = Quaternion.Slerp(BaseRotation, targetRot, Time.deltaTime * 3.5f);
                    }
                }
                UpdateRotation();
            }
        }
        else
        {
            if (IsGrounded)
            {
                // On losing ground, the axes fall back to the barricade's and the tilt to zero,
                // and gravity takes over in UpdateFixed.
                IsGrounded = false;

                SurfaceNormal = Barricade.transform.up;
                MovementRight = Barricade.transform.right;
                SurfaceAngle = 0f;

                if (RotateToSurfaceAngle)
                {
                    BaseRotation = FacingRightRot;
                }

                UpdateRotation();
            }
        }

        // restore tank layer
        HitColliders[0].gameObject.layer = tankLayer;
    }


    public override void UpdateRotation()
    {
        // Hull rotation is the surface rotation with the swivel yaw applied about its local up.
        Rotation = BaseRotation * Quaternion.AngleAxis(SwivelAngle, Vector3.up);
        RB.MoveRotation(Rotation);
    }


    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        Explode();
        // ExplodingPartManager is optional; parts burst from ExplodeCentreTrans only when it is
        // assigned.
        if (ExplodingPartManager)
            ExplodingPartManager.Explode(RunnerStage, ExplodeCentreTrans.transform.position, damageData);
    }
}
