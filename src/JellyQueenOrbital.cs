/*
 * Drives an orbiting turret part of the boss. It tracks the player with a yaw base and a pitch
 * barrel, charges, and fires a laser beam. Two endless coroutines run it. RoutineAim eases the
 * base and barrel rotations toward targets that UpdateAim sets while CanAim is true.
 * RoutineCircularMovement recomputes the part's position from an extension height plus a
 * circular-motion offset. The intended order is BeginAiming, which shows a sight beam, then
 * EnableChargeUp(true), which freezes the aim, then FireBeam, which swaps the sight for the main
 * beam.
 */
using System.Collections;
using UnityEngine;

public class JellyQueenOrbital : BodyPart
{
    private LaserBeam Beam { get; set; }
    private LaserBeam AimBeam { get; set; }
    private float ElbowAngle { get; set; }

    [SerializeField]
    private Transform BaseTrans;
    [SerializeField]
    private Transform ElbowTrans;
    [SerializeField]
    private CircularMotionModule CircularMotionModule;
    [SerializeField]
    private GameObject BeamObj;

    private Quaternion
        BaseRot = Quaternion.identity,
        BaseRotTarget = Quaternion.identity,
        BarrelRot = Quaternion.identity,
        BarrelRotTarget = Quaternion.identity;

    private bool CanAim { get; set; }
    private float ExtensionHeight { get; set; }

    const float AimUpperLimit = 75;
    const float AimLowerLimit = 25;
    const float TurnSpeed = 150;
    const float TurnSlerpSpeed = 3;
    const float SideRotLimit = 65;

    /// <summary>
    /// The main beam is a separate instance created from BeamObj and owned by this part. The sight
    /// beam comes from the stage's pool instead. Colliders start disabled.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        Beam = Instantiate(BeamObj).GetComponent<LaserBeam>();
        Beam.Initiate(runnerStage, AttackerType.Enemy);

        EnableAllColliders(false);
    }

    public void StartAimRoutine()
    {
        StartCoroutine(RoutineAim());
    }

    public void BeginAiming()
    {
        if (IsAlive)
        {
            CanAim = true;

            FireAimBeam();
        }
    }

    public void FireAimBeam()
    {
        if (IsAlive)
        {
            AimBeam = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, Turret, damageMultiplier: 1, playSound: true);
        }
    }

    /// <summary>
    /// lastAimPoint is overwritten every tracked frame. The easing below runs even when aiming is
    /// off, so cleared or frozen targets are still approached smoothly.
    /// </summary>
    private IEnumerator RoutineAim()
    {
        Vector3
           lastAimPoint = Vector3.zero;

        while (true)
        {
            if (Stage.CanUpdate)
            {
                if (CanAim && IsAlive)
                {
                    lastAimPoint = RunnerStage.Player.Position3D;
                    UpdateAim(lastAimPoint);


                }

                // t = deltaTime * 3 covers about 6% of the remaining rotation per frame at dt
                // 0.02, an exponential approach that lags behind the target.
                BaseRot = Quaternion.Slerp(BaseRot, BaseRotTarget, Time.deltaTime * TurnSlerpSpeed);
                BaseTrans.localRotation = BaseRot;
                BarrelRot = Quaternion.Slerp(BarrelRot, BarrelRotTarget, Time.deltaTime * TurnSlerpSpeed);
                ElbowTrans.localRotation = BarrelRot;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Only the targets are cleared, and RoutineAim eases the actual rotations back to identity.
    /// </summary>
    public void ResetDir()
    {
        BaseRotTarget = Quaternion.identity;
        BarrelRotTarget = Quaternion.identity;
    }

    /// <summary>
    /// Yaw and pitch are solved separately. Yaw uses this object's local space with height removed.
    /// Pitch uses the base's local space with sideways offset removed and measures height from the
    /// elbow. Each target rotation may change by at most 150 degrees per second.
    /// </summary>
    private void UpdateAim(Vector3 aimPoint)
    {
        Vector3
            aimDirFromBase = transform.InverseTransformPoint(aimPoint);
        aimDirFromBase.y = 0;
        Vector3 targetDir = aimDirFromBase;

        // Keeps the horizontal aim within 65 degrees of local forward.
        if (aimDirFromBase.x >= 0)
        {
            targetDir = Vector3.RotateTowards(Vector3.forward, aimDirFromBase, (Mathf.Deg2Rad * 65), float.MaxValue);
        }
        else
        {
            targetDir = Vector3.RotateTowards(Vector3.forward, aimDirFromBase, (Mathf.Deg2Rad * 65), float.MaxValue);
        }

        Quaternion
            targetRot = Quaternion.LookRotation(targetDir);

        BaseRotTarget = Quaternion.RotateTowards(BaseRotTarget, targetRot, TurnSpeed * Time.deltaTime);

        aimDirFromBase = BaseTrans.InverseTransformPoint(aimPoint);
        aimDirFromBase.x = 0;
        aimDirFromBase.y -= ElbowTrans.transform.localPosition.y;
        targetDir = aimDirFromBase;

        // Pitch is capped at 75 degrees when looking up and 25 degrees when looking down.
        if (aimDirFromBase.y >= 0)
        {
            targetDir = Vector3.RotateTowards(Vector3.forward, aimDirFromBase, (Mathf.Deg2Rad * AimUpperLimit), float.MaxValue);
        }
        else
        {
            targetDir = Vector3.RotateTowards(Vector3.forward, aimDirFromBase, (Mathf.Deg2Rad * AimLowerLimit), float.MaxValue);
        }

        targetRot = Quaternion.LookRotation(targetDir);
        BarrelRotTarget = Quaternion.RotateTowards(BarrelRotTarget, targetRot, TurnSpeed * Time.deltaTime);
    }

    public void ChangeOffsetPosition(float extensionHeight)
    {
        ExtensionHeight = extensionHeight;
        UpdatePosition();
    }

    public void StartCircularMovement(float angleOffset)
    {
        CircularMotionModule.SetAngle(angleOffset);
        CircularMotionModule.Dir = RunnerStage.GetEnemyCircularMotionDir;
        CircularMotionModule.EnableCircularMotion();

        StartCoroutine(RoutineCircularMovement());
    }

    private IEnumerator RoutineCircularMovement()
    {
        while (true)
        {
            if (Stage.CanUpdate)
            {
                UpdatePosition();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Resetting to the parent's origin first stops the offsets from adding up across frames. The
    /// circular offset uses the parent's up and negative forward as its axes.
    /// </summary>
    private void UpdatePosition()
    {
        transform.localPosition = Vector3.zero;

        transform.position += transform.up * ExtensionHeight + CircularMotionModule.UpdateCircularMotion(Parent.transform.up, -Parent.transform.forward);
    }

    /// <summary>
    /// Starting a charge freezes the aim targets, so the beam fires along the last tracked
    /// direction.
    /// </summary>
    public override void EnableChargeUp(bool com)
    {
        base.EnableChargeUp(com);

        if (com)
        {
            CanAim = false;
        }
    }

    /// <summary>
    /// AimBeam is the one set by FireAimBeam, so that call must come first.
    /// </summary>
    public void FireBeam(bool playSound)
    {
        if (IsAlive)
        {
            AimBeam.Stop();
            ChargeUp.Stop();
            Beam.Fire(Turret.transform, playSound: playSound);
        }
    }

    public void StopBeam()
    {
        ChargeUp.Stop();
        Beam.Stop();
    }

    public void ChangeElbowAngle(float targetAngle, float duration, EaseType easeType)
    {
        StartCoroutine(RoutineChangeElbowAngle(targetAngle, duration, easeType));
    }

    /// <summary>
    /// Tweens from the current ElbowAngle over duration. A duration of zero makes the step infinite
    /// and finishes in one frame. RoutineAim also writes ElbowTrans.localRotation on every
    /// updatable frame.
    /// </summary>
    private IEnumerator RoutineChangeElbowAngle(float targetAngle, float duration, EaseType easeType)
    {
        float
            timer = 0,
            angleStart = ElbowAngle;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                float
                    ease = Calculations.GetEaseValue(timer, easeType);
                ElbowAngle = Mathf.Lerp(angleStart, targetAngle, ease);
                ElbowTrans.transform.localEulerAngles = new Vector3(ElbowAngle, 0, 0);
            }

            yield return null;
        }
    }

    /// <summary>
    /// The sight beam is checked for null because it exists only after FireAimBeam. The main beam
    /// and charge-up are stopped, and the aim targets are reset.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        if (AimBeam != null)
        {
            AimBeam.Stop();
        }
        StopBeam();
        ResetDir();

        base.RunDeathAction(damageData);
    }

    /// <summary>
    /// The explosion is centred on the parent's central point, not on this part.
    /// </summary>
    public void BlowAway()
    {
        ExplodingPartManager.Explode(RunnerStage, Parent.CentralPoint, new DamageData());
    }

}
