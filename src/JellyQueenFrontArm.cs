/*
 * Poses a two-joint arm by setting the local z angle of its base and elbow each time
 * UpdateArmAngle is called, and fires homing plasma volleys from the turret. The pose blends two
 * weights, each driven by a coroutine. AimWeight, tweened by ExtendAndAim, pulls the joints toward
 * an angle aimed at the enemy-control target. FoldWeight, tweened by FoldUp, overrides that with a
 * fixed folded pose. Coroutines are started and stopped by string name, so a new request cancels a
 * running tween of the same kind before starting its own.
 */
using System.Collections;
using UnityEngine;

public class JellyQueenFrontArm : BodyPart
{
    [SerializeField]
    private Transform BaseTrans;
    [SerializeField]
    private Transform ElbowTrans;
    [SerializeField]
    private float ArmUpperOffset;
    [SerializeField]
    private float ArmLowerOffset;

    private Vector3 Forward => Parent.PersonalForward;
    private Vector3 Right => Parent.PersonalRight;
    private Vector3 Up => Parent.PersonalUp;

    private float FoldWeight { get; set; }
    private float AimWeight { get; set; }
    private float AimUpperAngle { get; set; }
    private float AimLowerAngle { get; set; }
    private bool IsAiming { get; set; }
    private bool IsFirstAim { get; set; }
    private float AimAngle { get; set; }
    private float AimSpeedMultiplier { get; set; }
    public bool IsFiring { get; set; }

    private const string ROUTINE_FOLD_UP = "RoutineFoldUp";
    private const string ROUTINE_UNFOLD = "RoutineUnfold";
    private const string ROUTINE_EXTEND = "RoutineExtend";
    private const float ArmUpperFoldedAngle = 20;
    private const float ArmLowerFoldedAngle = 60;
    private const float ArmUpperAngleOffset = 66.7f;
    private const float ArmLowerAngleOffset = 10;
    private const float AimSpeedBase = 5;

    /// <summary>
    /// Cancels both fold tweens so only one runs at a time. A duration of zero, or near zero, snaps
    /// FoldWeight to 1 when com is true and to 0 when it is false, instead of starting a tween.
    /// </summary>
    public void FoldUp(bool com, float duration)
    {
        StopCoroutine(ROUTINE_UNFOLD);
        StopCoroutine(ROUTINE_FOLD_UP);

        if (!Mathf.Approximately(duration, 0))
        {
            if (com)
            {
                StartCoroutine(ROUTINE_FOLD_UP, duration);
            }
            else
            {
                StartCoroutine(ROUTINE_UNFOLD, duration);
            }
        }
        else
        {
            if (com)
                FoldWeight = 1;
            else
                FoldWeight = 0;
        }
    }

    /// <summary>
    /// Each updatable frame adds deltaTime/duration, so folding fully from 0 takes duration
    /// seconds. Frames where Stage.CanUpdate is false add nothing, which stretches the real time.
    /// </summary>
    private IEnumerator RoutineFoldUp(float duration)
    {
        while (FoldWeight < 1)
        {
            if (Stage.CanUpdate)
                FoldWeight = Mathf.MoveTowards(FoldWeight, 1, Time.deltaTime / duration);

            yield return null;
        }
    }

    private IEnumerator RoutineUnfold(float duration)
    {
        while (FoldWeight > 0)
        {
            if (Stage.CanUpdate)
                FoldWeight = Mathf.MoveTowards(FoldWeight, 0, Time.deltaTime / duration);

            yield return null;
        }
    }

    /// <summary>
    /// Aim angles are only recomputed while IsAiming is set. Otherwise the last AimUpperAngle and
    /// AimLowerAngle stay in place, and AimWeight keeps pulling the joints toward them as it
    /// retracts.
    /// </summary>
    public void UpdateArmAngle()
    {
        if (IsAiming)
        {
            // Projects the base position onto the parent's right/up plane so the target direction
            // is measured in the same 2D axes as TargetAxisPosition.
            Vector2
                point = new Vector2(
                    Vector3.Dot(Right, BaseTrans.transform.position),
                    Vector3.Dot(Up, BaseTrans.transform.position));

            Vector2 dir = Vector2.zero;
            if (!RunnerStage.IsBossRush)
            {
                dir = Parent.Rotation * Calculations.GetDirBetween2Vectors(point, Parent.EnemyControl.TargetAxisPosition);
            }
            else
            {
                dir = Parent.Rotation * (Quaternion.AngleAxis(90, Vector3.up) * Calculations.GetDirBetween2Vectors(point, Parent.EnemyControl.TargetAxisPosition));
            }
            float
                angle = Calculations.GetAngle(dir) + 180;

            // Limits the reach of the arm. For example, a computed angle of 200 becomes 130, and
            // 10 becomes 30.
            angle = Mathf.Clamp(angle, 30, 130);

            // The first frame after ExtendAndAim(true) snaps to the target angle. Later frames
            // ease toward it by deltaTime * AimSpeedMultiplier * 5. At dt 0.02 that closes 10% of
            // the gap per frame normally, and 2% per frame during a volley.
            if (IsFirstAim)
            {
                AimAngle = angle;
                IsFirstAim = false;
            }
            else
            {
                AimAngle = Mathf.LerpAngle(AimAngle, angle, Time.deltaTime * AimSpeedMultiplier * AimSpeedBase);
            }

            // Splits the aim between the two joints. For example, AimAngle 90 gives 30 degrees at
            // the base and 60 at the elbow, before the serialized offsets are added.
            AimUpperAngle = AimAngle * 0.3333f;
            AimLowerAngle = AimAngle * 0.6667f;
        }

        // Each blend starts from the joint's current z angle. A weight between 0 and 1 therefore
        // moves the joint part way each frame rather than holding a fixed mix, and a weight of 0
        // leaves it where it is.
        float
            currentArmUpperAngle = Mathf.LerpAngle(BaseTrans.transform.localEulerAngles.z, AimUpperAngle + ArmUpperOffset, AimWeight),
            currentArmLowerAngle = Mathf.LerpAngle(ElbowTrans.transform.localEulerAngles.z, AimLowerAngle + ArmLowerOffset, AimWeight);

        // Any fold weight replaces the aim result entirely, pulling the joints toward the folded
        // pose of 20 and 60 degrees.
        if (FoldWeight > 0)
        {
            currentArmUpperAngle = Mathf.LerpAngle(BaseTrans.transform.localEulerAngles.z, ArmUpperFoldedAngle, FoldWeight);
            currentArmLowerAngle = Mathf.LerpAngle(ElbowTrans.transform.localEulerAngles.z, ArmLowerFoldedAngle, FoldWeight);
        }

        BaseTrans.transform.localEulerAngles =
            new Vector3(BaseTrans.transform.localEulerAngles.x, BaseTrans.transform.localEulerAngles.y, currentArmUpperAngle);

        ElbowTrans.transform.localEulerAngles =
            new Vector3(ElbowTrans.transform.localEulerAngles.x, ElbowTrans.transform.localEulerAngles.y, currentArmLowerAngle);

    }

    /// <summary>
    /// Slows aim tracking to a fifth while firing. The value is only restored to 1 by the next
    /// ExtendAndAim(true).
    /// </summary>
    public void FireVolley(int missileTotal)
    {
        if (IsAlive)
        {
            AimSpeedMultiplier = 0.2f;
            EnableChargeUp(false);
            StartCoroutine(RoutineFireVolley(missileTotal));
        }
    }

    /// <summary>
    /// One shot is taken every 0.35 s, with a wait after every shot including the last. Only the
    /// first shot is the big plasma, and the rest fire only on Hard. For example, a total of 3 on
    /// other difficulties fires one shot and leaves IsFiring true for about 1.05 s. The loop ends
    /// early if the part dies.
    /// </summary>
    private IEnumerator RoutineFireVolley(int missileTotal)
    {
        IsFiring = true;
        YieldInstruction yieldInterval = new WaitForSeconds(0.35f);

        int index = 0;
        while (missileTotal > 0 && IsAlive)
        {
            Vector3
                shootDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward, Forward),
                shootPosition = Turret.transform.position;

            if (index == 0)
            {
                RunnerStage.FirePooledProjectile(PooledProjectileType.BigPurpleHomingPlasma, shootPosition, shootDir, -Forward,
                    Turret, AttackerType.Enemy, 1, true);
            }
            else
            {
                if (CurrentGameData.DifficultyLevel == DifficultyType.Hard)
                {
                    RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma, shootPosition, shootDir, -Forward,
                        Turret, AttackerType.Enemy, 1, true);
                }
            }

            yield return yieldInterval;
            index++;
            missileTotal--;
        }

        IsFiring = false;
    }

    /// <summary>
    /// FacingDir is stored even when aiming stops. Extension always restarts from the current
    /// AimWeight.
    /// </summary>
    public void ExtendAndAim(bool com, int facingDir)
    {
        StopCoroutine(ROUTINE_EXTEND);
        IsAiming = com;
        FacingDir = facingDir;
        if (com)
        {
            IsFirstAim = true;
            AimSpeedMultiplier = 1;
        }
        StartCoroutine(ROUTINE_EXTEND, com);
    }

    /// <summary>
    /// Timer-based, so the tween always lasts 0.6 s of updatable time, whatever the starting
    /// weight. For example, retracting from 0.5 goes 0.5 to 0 over the full 0.6 s.
    /// </summary>
    private IEnumerator RoutineExtend(bool com)
    {
        float
                timer = 0,
                duration = 0.6f,
                startExtension = AimWeight,
                targetExtension = 1;

        if (!com)
            targetExtension = 0;

        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                AimWeight = Mathf.Lerp(startExtension, targetExtension, timer);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Fold tweens are stopped before the base death handling runs, so FoldWeight stays at whatever
    /// value it had reached.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        StopCoroutine(ROUTINE_UNFOLD);
        StopCoroutine(ROUTINE_FOLD_UP);

        base.RunDeathAction(damageData);
    }
}
