/*
 * Drives an enemy turret body part that tracks the player, turns toward the predicted aim point
 * and fires when the shared shot counter wraps. Each frame UpdateNonFixed picks the aim point
 * while AimState is 0, then RotateBase (FullRange only) and RotateBarrels ease the transforms
 * toward it. When the target is lost, ResetAimCounter counts down from ResetAimDuration before the
 * barrels go back to their resting angle. UpdateShotCounter starts StartChargeUp, whose coroutine
 * sets AimState to 1 to freeze tracking, fires one shot or a volley, rests, then sets AimState
 * back to 0.
 */
using UnityEngine;
using System.Collections;

public class SingleAxisTurretBodyPart : BodyPart
{
    #region Variables

    #region SerializeFields
    [SerializeField] private TurretBodyPartType TurretType;
    [SerializeField] private float TurretRestingAngle = 45f;
    [SerializeField] private Transform BaseTrans;
    [SerializeField] private Transform BarrelsTrans;
    [SerializeField] private float TurretAimTime = 0.3f;
    [SerializeField] private float ChargeUpDuration = 0.6f;
    [SerializeField] private float VolleyInterval = 0.3f;
    [SerializeField] protected float AfterFireRestDuration = 0.35f;
    [SerializeField] private Vector3 AimOffset;
    [SerializeField] private float AimLowerLimit = -90f;
    [SerializeField] private float AimUpperLimit = 90f;
    [SerializeField] private float TurnSpeed = 200f;
    [SerializeField] private float TurnSlerpSpeed = 15f;

    /// <summary>
    /// Velocity state that SmoothDampAngle carries from one frame to the next for the single-axis
    /// elevation.
    /// </summary>
    private float TurretAimVelRef;

    [SerializeField] private float[] VolleyShotSpeedMultiplierArray;
    [SerializeField, Range(0, 1)] private float FireTimeOffset;

    [SerializeField] private PooledProjectileReference PooledProjectileRef;

    [SerializeField] private GameObject ProjectileObj;
    [SerializeField] private float ProjectileSpeed;
    #endregion

    #region Accessors
    protected float ChargeUpDurationHalf { get; set; }
    /// <summary>
    /// Seconds the turret keeps its last aim after losing the target before it returns to rest.
    /// </summary>
    const float ResetAimDuration = 2f;
    private Vector3 AimPoint { get; set; }
    protected float TurretAngle { get; set; }//Elevation ONLY ELEVATION(Rotation around x Axis) 
    protected float TurretAngleTarget { get; set; }
    /// <summary>
    /// 0 means tracking; the charge-up routines set 1 while charging and firing, which freezes
    /// aim-point updates and base turning.
    /// </summary>
    protected int AimState { get; set; }

    private Quaternion RotationOffset { get; set; }//For cannon rotations

    private Quaternion BaseRot { get; set; }
    private Quaternion BaseRotTarget { get; set; }
    private Quaternion BaseRotationGoal { get; set; }

    private Quaternion BarrelRot { get; set; }
    private Quaternion BarrelRotTarget { get; set; }
    private Quaternion BarrelRotationGoal { get; set; }

    private bool TargetInSight { get; set; }
    private float ResetAimCounter { get; set; }
    private float ShotCounterFollow { get; set; }
    #endregion

    #endregion

    #region Updates
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Copies the parent's axes, so Parent has to be set before Initiate is called.
        PersonalForward = Parent.PersonalForward;
        PersonalRight = Parent.PersonalRight;
        PersonalUp = Parent.PersonalUp;

        // The charge-up routines use this half value for their two waits.
        ChargeUpDurationHalf = ChargeUpDuration * 0.5f;
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (IsAlive)
        {
            if (CanAct)
            {
                if (AimState == 0)//Not Charging
                {
                    // Vector2.Distance compares only x and y; the distance feeds the lead offset
                    // for the projectile speed.
                    float dist = Vector2.Distance(CentralPoint, RunnerStage.Player.CentralPoint);
                    Vector3 offset = RunnerStage.GetOffsetBasedOnProjectileSpeed(ProjectileSpeed, dist, AdditionalSidewaysSpeed);
                    Vector3 aimPoint = RunnerStage.Player.CentralPoint + offset + AimOffset;

                    //Check if pos is behind
                    Vector3 dir = aimPoint - transform.position;
                    // Only aim points on the side the part's up axis faces count as in sight;
                    // anything else is treated as behind.
                    if (Vector3.Dot(transform.up, dir) > 0)
                    {
                        AimPoint = aimPoint;

                        TargetInSight = true;
                        // Seeing the target refills the reset countdown to its full
                        // ResetAimDuration.
                        ResetAimCounter = ResetAimDuration;
                    }
                    else
                    {
                        TargetInSight = false;
                        // Out of sight, the countdown drains toward 0 at one unit per second, then
                        // the rotation code returns the turret to rest.
                        ResetAimCounter = Mathf.MoveTowards(ResetAimCounter, 0, Time.deltaTime);
                    }
                }
            }
            else
            {
                TargetInSight = false;
                ResetAimCounter = Mathf.MoveTowards(ResetAimCounter, 0, Time.deltaTime);
            }

            if (TurretType == TurretBodyPartType.FullRange)
            {
                RotateBase();
            }

            RotateBarrels();
        }
    }

    private void RotateBase()
    {
        if (TargetInSight)
        {
            // In the part's local space the aim point's height is zeroed, so the base only turns
            // around its y axis.
            Vector3 pos = transform.InverseTransformPoint(AimPoint);
            pos.y = 0;//Base rotate around y
            Vector3 lookDir = pos;
            BaseRotationGoal = Quaternion.LookRotation(lookDir);
        }
        else
        {
            // Without a target the last goal is kept until the reset countdown reaches 0.
            if (Mathf.Approximately(ResetAimCounter, 0))
            {
                BaseRotationGoal = Quaternion.LookRotation(Vector3.forward);
            }
        }

        if (AimState == 0)//As soon as charge up starts base stops moving
        {
            // Two stages: RotateTowards caps the goal's turn at TurnSpeed degrees per second, then
            // Slerp eases the visible rotation behind it.
            BaseRotTarget = Quaternion.RotateTowards(BaseRotTarget, BaseRotationGoal, TurnSpeed * Time.deltaTime);
        }

        BaseRot = Quaternion.Slerp(BaseRot, BaseRotTarget, Time.deltaTime * TurnSlerpSpeed);

        BaseTrans.localRotation = BaseRot;
    }

    private void RotateBarrels()
    {
        if (TargetInSight)
        {
            Vector3 posBase = BaseTrans.InverseTransformPoint(AimPoint);//Don't need to reset x as will be overidden in the directional cases

            Vector3 lookDir;
            switch (TurretType)
            {
                //targetAngle relative to rest position, manages elevation
                case TurretBodyPartType.SingleAxis:
                    posBase.x = 0;
                    // With t 1 LerpAngle gives the measured angle, taken nearest the current
                    // target so it cannot jump by 360 before the clamp.
                    float targetAngle = Mathf.LerpAngle(TurretAngleTarget, Calculations.GetAngle(posBase.y, posBase.z), 1);
                    TurretAngleTarget = Mathf.Clamp(targetAngle, AimLowerLimit, AimUpperLimit);
                    break;

                case TurretBodyPartType.FullRange:
                    posBase.x = 0;
                    lookDir = posBase;

                    // The clamp angle depends on whether the target is above or below; the lower
                    // limit is used by magnitude so RotateTowards always turns toward the target.
                    if (posBase.y >= 0)//Upper
                    {
                        // E.g. a target 60° above forward with an upper limit of 45 gives a look
                        // direction 45° up.
                        lookDir = Vector3.RotateTowards(Vector3.forward, posBase, Mathf.Deg2Rad * AimUpperLimit, float.MaxValue);
                    }
                    else//Lower
                    {
                        lookDir = Vector3.RotateTowards(Vector3.forward, posBase, Mathf.Deg2Rad * Mathf.Abs(AimLowerLimit), float.MaxValue);
                    }

                    BarrelRotationGoal = Quaternion.LookRotation(lookDir);
                    break;
            }
        }
        else
        {
            if (Mathf.Approximately(ResetAimCounter, 0))
            {
                switch (TurretType)
                {
                    case TurretBodyPartType.SingleAxis:
                        TurretAngleTarget = TurretRestingAngle;
                        break;

                    case TurretBodyPartType.FullRange:
                        // Rotating about -right tilts the barrels up, matching the single-axis
                        // case, which rotates by -TurretAngle about right.
                        BarrelRotationGoal = Quaternion.AngleAxis(TurretRestingAngle, -Vector3.right);
                        break;
                }
            }
        }

        switch (TurretType)
        {
            case TurretBodyPartType.SingleAxis:
                // SmoothDampAngle reaches the target in roughly TurretAimTime seconds.
                TurretAngle = Mathf.SmoothDampAngle(TurretAngle, TurretAngleTarget, ref TurretAimVelRef, TurretAimTime);
                BarrelsTrans.localRotation = Quaternion.AngleAxis(-TurretAngle, Vector3.right);
                break;

            case TurretBodyPartType.FullRange:
                BarrelRotTarget = Quaternion.RotateTowards(BarrelRotTarget, BarrelRotationGoal, TurnSpeed * Time.deltaTime);

                BarrelRot = Quaternion.Slerp(BarrelRot, BarrelRotTarget, Time.deltaTime * TurnSlerpSpeed);
                BarrelsTrans.localRotation = BarrelRot;
                break;
        }
    }
    #endregion

    #region PooledProjectileRef
    public override void UpdateShotCounter(float shotCounter)
    {
        // The offset shifts this turret's firing moment within the shared cycle; the loop wraps
        // the sum back below 1.
        shotCounter += FireTimeOffset;

        while (shotCounter >= 1)//Only for offet
        {
            shotCounter--;
        }

        // A value lower than the previous one means the counter wrapped. E.g. 0.9 followed by 0.6
        // + 0.5 = 1.1 → 0.1 starts a charge-up, provided the target is in sight.
        if (shotCounter < ShotCounterFollow)
        {
            if (TargetInSight)
            {
                StartChargeUp();
            }
        }

        ShotCounterFollow = shotCounter;
    }

    public virtual void StartChargeUp()
    {
        if (InActiveView)
        {
            ChargeUp.Play();
            StartCoroutine(RoutineChargeUp());
        }
    }

    protected virtual IEnumerator RoutineChargeUp()
    {
        yield return new WaitForSeconds(ChargeUpDurationHalf);

        if (IsAlive)
        {
            AimState = 1;

            // If the part dies during the first half, AimState is never set and nothing fires.
            yield return new WaitForSeconds(ChargeUpDurationHalf);

            ChargeUp.Stop();

            if (IsAlive)
            {
                int shotTotal = 1;
                bool usingVolley = false;
                // A non-empty array switches to volley mode, with one shot per entry scaled by
                // that entry.
                if (VolleyShotSpeedMultiplierArray != null && VolleyShotSpeedMultiplierArray.Length > 0)
                {
                    shotTotal = VolleyShotSpeedMultiplierArray.Length;
                    usingVolley = true;
                }

                for (int i = 0; i < shotTotal; i++)
                {
                    if (IsAlive)
                    {
                        Vector3 firePos = RunnerStage.GetFlattenedZPosition(Turret.transform.position, MainRouteForward);
                        Vector3 fireDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward, MainRouteForward);

                        if (!usingVolley)
                        {
                            FireProjectile(firePos, fireDir, ProjectileSpeed);
                        }
                        else
                        {
                            FireProjectile(firePos, fireDir, ProjectileSpeed * VolleyShotSpeedMultiplierArray[i]);
                            // The interval also follows the last shot, so a volley of 3 adds 3 ×
                            // VolleyInterval before the rest.
                            yield return new WaitForSeconds(VolleyInterval);
                        }
                    }
                }
            }

            yield return new WaitForSeconds(AfterFireRestDuration);

            if (IsAlive)
            {
                AimState = 0;
            }
        }
    }

    private void FireProjectile(Vector3 firePos, Vector3 fireDir, float speed)//To Reduce code repetition
    {
        // A pooled projectile reference is used when set; otherwise ProjectileObj is fired
        // directly.
        if (PooledProjectileRef != null)
        {
            RunnerStage.FirePooledProjectile(PooledProjectileRef.ProjectileType, firePos, fireDir, MainRouteForward, Turret, AttackerType.Enemy, speed, true, 1f);
        }
        else
        {
            RunnerStage.FireProjectile(ProjectileObj, firePos, fireDir, MainRouteForward, Turret, AttackerType.Enemy, speed, true, 1f);
        }
    }
    #endregion
}
