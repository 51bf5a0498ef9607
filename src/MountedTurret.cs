/*
 * Drives a two-part turret. The base yaws toward AimPoint in the turret's local space, and the
 * barrels pitch within the aim limits in the base's space; both run every frame while the turret
 * is alive. Each rotation moves a target at a capped turn speed, then the applied rotation slerps
 * toward that target. UpdateAim leads the player by camera velocity times projectile travel time,
 * and raises the point for arcing shots. Turrets on a dynamic surface re-read their position every
 * updating frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MountedTurret : TurretBase
{
    [SerializeField]
    private Transform BaseTrans = null;

    [SerializeField]
    private Transform BarrelsTrans = null;

    [SerializeField]
    private Transform TurretEndTrans = null;

    [SerializeField]
    private float ShotCooldown = 0f;

    /// <summary>
    /// TurnSpeed caps, in degrees per second, how fast the target rotations move. TurnSlerpSpeed
    /// scales the per-frame slerp fraction toward those targets.
    /// </summary>
    [SerializeField]
    private float TurnSpeed = 200f;

    [SerializeField]
    private float TurnSlerpSpeed = 15f;

    /// <summary>
    /// Subtracted from the distance to the player in UpdateAim, so the lead time is measured from
    /// roughly where the shot leaves.
    /// </summary>
    [SerializeField]
    private float DistanceToTurretEnd = 1f;

    [SerializeField]
    private SoundData WhirSound = null;

    private Quaternion BaseRot { get; set; }

    private Quaternion BaseRotTarget { get; set; }

    private Quaternion BarrelRot { get; set; }

    private Quaternion BarrelRotTarget { get; set; }

    private float BaseAngle { get; set; }

    private SoundLooper WhirSoundLoop { get; set; }

    protected override void GetShotTimerOffset()
    {
        ShotTimer = CurrentGameData.MountedTurretTimer;
        base.GetShotTimerOffset();
    }

    protected override void UpdatePositionFromToken()
    {
        base.UpdatePositionFromToken();
        // For example, a local X rotation of 30 degrees gives a BaseAngle of 330.
        BaseAngle = 360f - transform.localEulerAngles.x;
        SetDefaultAimPoint();
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        // Only tokens on a dynamic surface get per-frame tracking; other turrets keep the position
        // taken from their token.
        if (EnemyToken && EnemyToken.IsOnDynamicSurface)
        {
            StartCoroutine(RoutineUpdatePosition());
        }
    }

    private IEnumerator RoutineUpdatePosition()
    {
        // Runs until EnemyControl goes inactive. Frames where the stage cannot update still yield
        // but change nothing.
        while (EnemyControl.IsActive)
        {
            if (Stage.CanUpdate)
            {
                Position3D = transform.position;
                UpdateAxisPosition(PersonalRight, PersonalUp);
            }

            yield return null;
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (IsAlive)
        {
            RotateBase();
            RotateBarrels();
        }
    }

    public override void UpdateAim()
    {
        Player player = RunnerStage.Player;
        float distanceToPlayer = Vector3.Distance(CentralPoint, player.Position3D) - DistanceToTurretEnd;

        Vector3 heightOffset = Vector3.zero;

        if (UsesArcingShot)
        {
            heightOffset = PersonalUp * distanceToPlayer * ArcingShotMultiplier;
        }

        // Example: a distance of 20 at a projectile speed of 10 means 2 s of travel, so AimPoint
        // shifts by twice the camera velocity. Arcing shots also add PersonalUp times distance
        // times ArcingShotMultiplier.
        AimPoint = player.Position3D + heightOffset + RunnerStage.CameraVelocity * distanceToPlayer / ProjectileSpeed;
    }

    protected override void Fire()
    {
        Vector3 projectileForward = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
        Vector3 projectileDir = RunnerStage.GetFlattenedZDir(TurretDir, PersonalForward);
        RunnerStage.FirePooledProjectile(PooledProjectileType.GreenPlasmaShot, projectileForward, projectileDir, PersonalForward,
            Turret, AttackerType.Enemy, ProjectileSpeed, playFireSound: true, damageMultiplier: 1f);
    }

    /// <summary>
    /// Pulls TurretEndTrans down 0.2 local units over 0.12 s, then returns it over 0.35 s, and
    /// stops early if the turret dies.
    /// </summary>
    private IEnumerator RoutineTurretRetract()
    {
        float timer = 0f;
        int state = 0;

        float retractDuration = 0.12f;
        float returnDuration = 0.35f;

        Vector3 offsetStart = TurretEndTrans.transform.localPosition;
        Vector3 offsetEnd = offsetStart - Vector3.up * 0.2f;

        while (IsAlive && state < 2)
        {
            if (Stage.CanUpdate)
            {
                switch(state)
                {
                    case 0:
                        // Dividing deltaTime by the duration moves the timer linearly from 0 to 1
                        // over that many seconds. MoveTowards lands it exactly on 1, which
                        // Approximately then detects to end the phase.
                        timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / retractDuration);
                        TurretEndTrans.transform.localPosition = Vector3.Lerp(offsetStart, offsetEnd, timer);

                        if (Mathf.Approximately(timer, 1f))
                        {
                            timer = 0f;
                            state++;
                        }

                        break;
                    case 1:
                        timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / returnDuration);
                        TurretEndTrans.transform.localPosition = Vector3.Lerp(offsetEnd, offsetStart, timer);

                        if (Mathf.Approximately(timer, 1f))
                        {
                            timer = 0f;
                            state++;
                        }

                        break;
                }
            }

            yield return null;
        }
    }

    private void RotateBase()
    {
        Vector3 directionFromBase = transform.InverseTransformPoint(AimPoint);
        // Dropping local y leaves a horizontal direction, so the base only yaws.
        directionFromBase.y = 0f;
        Vector3 aimDir = directionFromBase;

        // When AimPoint is straight above or below, the direction is zero and LookRotation has
        // nothing to face, so the previous target is kept.
        if (aimDir != Vector3.zero)
        {
            Quaternion lookRot = Quaternion.LookRotation(aimDir);
            BaseRotTarget = Quaternion.RotateTowards(BaseRotTarget, lookRot, TurnSpeed * Time.deltaTime);
        }

        // At 60 fps with TurnSlerpSpeed 15, each frame closes about a quarter of the gap to the
        // target.
        BaseRot = Quaternion.Slerp(BaseRot, BaseRotTarget, Time.deltaTime * TurnSlerpSpeed);
        BaseTrans.localRotation = BaseRot;
    }

    private void RotateBarrels()
    {
        Vector3 directionFromBase = BaseTrans.InverseTransformPoint(AimPoint);
        // Working in the base's space and dropping x keeps the barrels' motion in their own pitch
        // plane.
        directionFromBase.x = 0f;

        Vector3 aimDir = directionFromBase;

        // Upward directions are capped at AimUpperLimit degrees from forward and downward ones at
        // AimLowerLimit. float.MaxValue lets the vector's length change freely.
        if (directionFromBase.y >= 0f)
        {
            aimDir = Vector3.RotateTowards(Vector3.forward, directionFromBase, Mathf.Deg2Rad * AimUpperLimit, float.MaxValue);
        }
        else
        {
            aimDir = Vector3.RotateTowards(Vector3.forward, directionFromBase, Mathf.Deg2Rad * AimLowerLimit, float.MaxValue);
        }

        // The angle is clamped again to the range from -AimLowerLimit to AimUpperLimit, then
        // turned back into a y-z direction for LookRotation.
        float angle = Mathf.Clamp(90f - Calculations.GetAngle(aimDir.z, aimDir.y), -AimLowerLimit, AimUpperLimit);

        Vector3 aimAngle = Calculations.ConvertAngleToDirection(angle);
        Quaternion angleToAim = Quaternion.LookRotation(new Vector3(0f, aimAngle.y, aimAngle.x));
        BarrelRotTarget = Quaternion.RotateTowards(BarrelRotTarget, angleToAim, TurnSpeed * Time.deltaTime);
        BarrelRot = Quaternion.Slerp(BarrelRot, BarrelRotTarget, Time.deltaTime * TurnSlerpSpeed);
        BarrelsTrans.localRotation = BarrelRot;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // The property is assigned first and the backing field after it, so whatever the setter
        // does runs while the stored flag ends up false.
        IsVisible = true;
        _IsVisible = false;
    }
}
