/*
 * Runs an aimed attack for a flying enemy. Starting an attack calls the base keep-up movement with
 * the previous activity and launches a per-frame coroutine. That coroutine aims at a point led
 * ahead of the target, plays a charge-up effect, fires a volley at fixed intervals, returns to the
 * starting rotation and finally clears KeepUpActive. Subclasses shape the attack through virtual
 * properties for delays, volley size, aim limit and whether the body rotates. They also supply
 * hooks that receive the smoothed aim angle and fire each shot. The charge-up effect is initiated
 * with the stage and is removed or stopped on death, depending on pooling.
 */
using System.Collections;
using UnityEngine;

public class FlyingEnemyAngledAttacker : FlyingEnemy
{
    [SerializeField]
    protected ChargeUpFX ChargeUp;

    protected virtual float AttackDelayTime
    {
        get
        {
            return 0f;
        }
    }

    protected virtual float AfterAttackTime
    {
        get
        {
            return 0f;
        }
    }

    /// <summary>
    /// Must be at least 1: state 2 advances only when the decremented counter equals exactly 0
    /// after a shot.
    /// </summary>
    protected virtual int VolleyTotal
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Used as the upper clamp for the aim direction, with its negation as the lower clamp.
    /// </summary>
    protected virtual float AimAngleLimit
    {
        get
        {
            return 0f;
        }
    }

    /// <summary>
    /// When true, the body's rotation follows the aim. When false, the body eases back toward its
    /// starting rotation, and the smoothed aim angle goes to UpdateAttackAngle instead.
    /// </summary>
    protected virtual bool RotateBodyToFacePlayer
    {
        get
        {
            return true;
        }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        ChargeUp.BaseInitiate(runnerStage);
    }

    protected override void RunAttackAction(FlyingEnemyAttackType attackType, FlyingEnemyActivityData previousActivityData)
    {
        RunKeepUpMovement(previousActivityData);
        StartCoroutine(RoutineUpdateAttack(attackType));
    }

    /// <summary>
    /// States: 0 aims until AttackDelayTime passes; 1 charges for 0.6 s with the aim frozen; 2
    /// fires one shot every 0.2 s until the volley is spent; 3 waits 0.35 s, then resets the aim; 4
    /// waits AfterAttackTime; reaching 5 ends the loop. Timers advance only while Stage.CanUpdate,
    /// so pauses lengthen every phase.
    /// </summary>
    private IEnumerator RoutineUpdateAttack(FlyingEnemyAttackType attackType)
    {
        float rotSpeed = 1.75f;
        int state = 0;
        float timer = 0f;
        int volleyTotal = VolleyTotal;
        int shotCount = 0;
        // The rotation at attack start is kept so that aim rotations are relative to it and state
        // 3 can restore it.
        Quaternion baseRot = TargetRotation;
        Quaternion targetRotation = TargetRotation;
        bool canAim = true;
        float aimAngle = 0f;
        float aimAngleTarget = 0f;
        float aimAngleVelRef = 0f;
        while (IsAlive && state < 5)
        {
            if (Stage.CanUpdate)
            {
                if (canAim)
                {
                    // The target distance minus 2, clamped to 0..100, sets the lead. The target is
                    // pushed along the camera velocity for the time a projectile needs to cover
                    // that distance. For example, at 12 units away with speed 20 and the camera
                    // moving 5 units along x, the lead is 5 * 10 / 20 = 2.5 units.
                    float distance = Mathf.Clamp(Vector3.Distance(CentralPoint, EnemyControl.TargetPosition3D) - 2f, 0f, 100f);
                    Vector3 targetPos = EnemyControl.TargetAxisPosition + RunnerStage.CameraAxisVelocity * distance / ProjectileSpeed;
                    Vector2 aimDir = EnemyControl.DirToTargetWithAngleLimit(AxisPosition, targetPos, AimAngleLimit, 0f - AimAngleLimit);
                    // The aim angle is mirrored by facing: facing 1 adds the direction's angle to
                    // -90, otherwise it is subtracted, so the tilt sign follows which way the
                    // enemy faces.
                    aimAngleTarget = -90f - Calculations.GetAngle(aimDir);
                    if (FacingDir == 1)
                    {
                        aimAngleTarget = -90f + Calculations.GetAngle(aimDir);
                    }
                    if (RotateBodyToFacePlayer)
                    {
                        targetRotation = GetAttackAimRotationTarget(baseRot, aimAngleTarget);
                    }
                }
                // A slerp factor of deltaTime * 1.75 eases toward the target each frame instead of
                // snapping.
                Rotation = Quaternion.Slerp(Rotation, targetRotation, Time.deltaTime * rotSpeed);
                if (!RotateBodyToFacePlayer)
                {
                    // SmoothDampAngle with 0.2 s smoothing eases the angle and handles wrap-around
                    // at 360 degrees.
                    aimAngle = Mathf.SmoothDampAngle(aimAngle, aimAngleTarget, ref aimAngleVelRef, 0.2f);
                    UpdateAttackAngle(aimAngle);
                }
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= AttackDelayTime)
                        {
                            ChargeUp.Play();
                            // Aiming freezes as charging starts, so every shot in the volley uses
                            // the aim held at that moment.
                            canAim = false;
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= 0.6f)
                        {
                            ChargeUp.Stop();
                            // Setting the timer to 100 makes state 2 fire its first shot on the
                            // next updated frame instead of after 0.2 s.
                            timer = 100f;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= 0.2f)
                        {
                            timer = 0f;
                            volleyTotal--;
                            FireShot(attackType, shotCount);
                            shotCount++;
                            if (volleyTotal == 0)
                            {
                                state++;
                            }
                        }
                        break;
                    case 3:
                        if (timer >= 0.35f)
                        {
                            // canAim is already false, so only this reset swings the body or the
                            // aim hook back to neutral during state 4.
                            aimAngleTarget = 0f;
                            targetRotation = baseRot;
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 4:
                        if (timer >= AfterAttackTime)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // KeepUpActive is cleared only when the loop ended with the enemy still alive.
        if (IsAlive)
        {
            KeepUpActive = false;
        }
    }

    protected virtual Quaternion GetAttackAimRotationTarget(Quaternion baseRot, float aimAngleTarget)
    {
        return baseRot * Quaternion.AngleAxis(aimAngleTarget, Vector3.right);
    }

    protected virtual void UpdateAttackAngle(float aimAngle)
    {
    }

    protected virtual void FireShot(FlyingEnemyAttackType attackType, int shotCount)
    {
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // A non-pooled enemy removes its charge-up effect and destroys itself. A pooled one only
        // stops the effect, leaving the object intact.
        if (!IsPooled)
        {
            ChargeUp.Remove();
            Object.Destroy(base.gameObject);
        }
        else
        {
            ChargeUp.Stop();
        }
    }
}
