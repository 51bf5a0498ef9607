/*
 * Moves a flying enemy after it is launched from a transform. It starts along the launcher's up
 * axis, brakes to a near stop, then speeds up along its own rotation while turning toward the
 * target within ±30 degrees. At the same time, once a raycast finds no terrain within 4 units, it
 * slides the flight position along the route's forward direction until the plane dot is small. The
 * coroutine yields the stage's fixed-update object each tick and ends only when the parent dies.
 * Velocity, flight position and rotation are written straight through to the parent.
 */
using System.Collections;
using UnityEngine;

public class FlyingEnemyLaunchModule : MonoBehaviour
{
    [SerializeField]
    private FlyingEnemy Parent;

    private RunnerStage RunnerStage
    {
        get
        {
            return Parent.RunnerStage;
        }
    }

    private EnemyControl EnemyControl
    {
        get
        {
            return Parent.EnemyControl;
        }
    }

    private Vector3 Velocity
    {
        get
        {
            return Parent.Velocity;
        }
        set
        {
            Parent.Velocity = value;
        }
    }

    private Vector3 FlightPos
    {
        get
        {
            return Parent.FlightPos;
        }
        set
        {
            Parent.FlightPos = value;
        }
    }

    private Vector3 AxisPosition
    {
        get
        {
            return Parent.AxisPosition;
        }
    }

    public void Go(Transform launchTrans, int facingDir, float launchSpeed)
    {
        // Facing is set before the coroutine starts because the aim step reads it on every tick.
        Parent.FacingDir = facingDir;
        StartCoroutine(RoutineLaunch(launchTrans, launchSpeed));
    }

    private IEnumerator RoutineLaunch(Transform launchTrans, float launchSpeed)
    {
        int state = 0;
        // Initial velocity is launchSpeed along the launcher's up axis. The launcher's rotation
        // becomes baseRot, and all aim rotations are built relative to it.
        Velocity = launchTrans.transform.up * launchSpeed;
        float launchDec = 4f;
        float alignSelfDotMin = 0.05f;
        bool doAlign = true;
        bool canAlign = false;
        float alignSpeed = 2f;
        float forwardAcc = 3.5f;
        float forwardTopSpeed = 8f;
        float angleLimitUpper = 30f;
        float angleLimitLower = -30f;
        float aimAngleTarget = 0f;
        Quaternion baseRot;
        Quaternion targetRotation = (baseRot = launchTrans.transform.rotation);
        float velForward = 0f;
        float velWeight = 0f;
        // dirToPlayer2D is the sign of the negated plane dot at launch, where zero gives 1. It
        // picks which way along the route forward the terrain check looks.
        float dot = -RunnerStage.GetZDotToPlane(FlightPos);
        int dirToPlayer2D = 1;
        if (dot < 0f)
        {
            dirToPlayer2D = -1;
        }


        while (Parent.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                if (doAlign)
                {
                    if (!canAlign)
                    {
                        // Alignment waits until no basic-terrain hit occurs within 4 units in that
                        // direction, and trigger colliders count as hits.
                        if (!Physics.Raycast(Parent.CentralPoint, Parent.MainRouteForward * dirToPlayer2D, 4f, Parent.ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Collide))
                        {
                            canAlign = true;
                        }
                    }
                    else
                    {
                        dot = -RunnerStage.GetZDotToPlane(FlightPos);
                        // Within 0.05 of the plane, alignment stops for good. Otherwise each step
                        // is alignSpeed * deltaTime, clamped so it cannot pass dot. For example,
                        // dot 0.5 with deltaTime 0.02 moves 0.04, while dot 0.06 with a 0.1 step
                        // moves only 0.06.
                        if (Mathf.Abs(dot) > alignSelfDotMin)
                        {
                            float alignStep = alignSpeed * Time.deltaTime;
                            if (dot > 0f)
                            {
                                alignStep = Mathf.Clamp(alignStep, 0f, dot);
                            }
                            else
                            {
                                alignStep = Mathf.Clamp(0f - alignStep, dot, 0f);
                            }
                            FlightPos += RunnerStage.MainRouteData.ForwardDir * alignStep;
                        }
                        else
                        {
                            doAlign = false;
                        }
                    }
                }
                switch (state)
                {
                    case 0:
                        // State 0 bleeds launch velocity toward zero at 4 units per second each
                        // second, then switches below 0.75. For example, launchSpeed 6 needs about
                        // (6 - 0.75) / 4 ≈ 1.3 s.
                        Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, launchDec * Time.deltaTime);
                        if (Velocity.magnitude < 0.75f)
                        {
                            state++;
                        }
                        break;
                    case 1:
                        {
                            // velWeight ramps to 1 over 0.5 s. It blends velocity toward forward
                            // flight along the parent's rotation, whose speed ramps at 3.5 up to
                            // 8. targetRotation is refreshed only in this state.
                            velWeight = Mathf.MoveTowards(velWeight, 1f, Time.deltaTime * 2f);
                            velForward = Mathf.MoveTowards(velForward, forwardTopSpeed, Time.deltaTime * forwardAcc);
                            targetRotation = baseRot * Quaternion.AngleAxis(aimAngleTarget, Vector3.right);
                            Vector3 forwardVelocity = Parent.Rotation * Vector3.forward * velForward;
                            Velocity = Vector3.Lerp(Velocity, forwardVelocity, velWeight);
                            break;
                        }
                }
                Vector3 targetAxisPosition = EnemyControl.TargetAxisPosition;
                Vector2 aimDir = EnemyControl.DirToTargetWithAngleLimit(AxisPosition, targetAxisPosition, angleLimitUpper, angleLimitLower);
                // The aim angle is updated only while the target is still ahead on the facing
                // side; after passing it, the last angle is kept. Facing mirrors the angle around
                // 270.
                if (Parent.FacingDir == -1)
                {
                    if (AxisPosition.x > EnemyControl.TargetAxisPosition.x)
                    {
                        aimAngleTarget = 270f - Calculations.GetAngle(aimDir);
                    }
                }
                else if (AxisPosition.x < EnemyControl.TargetAxisPosition.x)
                {
                    aimAngleTarget = 270f + Calculations.GetAngle(aimDir);
                }
                // The inner Slerp turns by 3 * deltaTime toward the target, and the outer one
                // weights that turn by velWeight. Since velWeight is 0 throughout state 0, no
                // turning happens until forward flight begins.
                Parent.Rotation = Quaternion.Slerp(Parent.Rotation, Quaternion.Slerp(Parent.Rotation, targetRotation, Time.deltaTime * 3f), velWeight);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
