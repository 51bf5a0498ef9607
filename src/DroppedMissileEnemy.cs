/*
 * Controls a missile enemy released from a hatch, which can take one of two launch paths. The
 * intro path eases it to a target point, waits, then enables its damage collider and jet, and
 * accelerates straight ahead until it is 20 units ahead of the route position. The chase path
 * blends its velocity from a drop velocity to a target velocity until it falls vanishX behind on
 * the route axis. It can then re-enter from behind and cross the screen until it leaves on the far
 * side. Any impact on its damage collider kills it, and death picks normal or frozen exploding
 * parts before destroying the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroppedMissileEnemy : FlyingEnemy
{
    [SerializeField] private PooledPTFX JetPTFX;
    /// <summary>
    /// When set, a coroutine spins SwivelTrans while the missile is alive.
    /// </summary>
    [SerializeField] private bool Spins;
    [SerializeField] private Transform ExplosionCentrePointTrans;
    [SerializeField] private SoundData FlyOnScreenSound;
    /// <summary>
    /// Controls both whether Freeze kills it and whether death uses the frozen part set.
    /// </summary>
    [SerializeField] private bool CanBeFrozen;
    [SerializeField] private ExplodingPartManager FrozenExplodingPartManager;


    /// <summary>
    /// Interpolation is off while the rigidbody, transform and Position3D are all snapped to the
    /// hatch, then turned back on, so interpolation does not blend from the old position.
    /// </summary>
    public void LaunchMissileIntro(Transform missileHatchTrans, Vector3 targetPos, Vector3 forwardDir)
    {
        RB.interpolation = RigidbodyInterpolation.None;
        transform.rotation = Quaternion.LookRotation(forwardDir);

        RB.position = missileHatchTrans.transform.position;
        transform.position = missileHatchTrans.transform.position;
        Position3D = missileHatchTrans.transform.position;

        // Routes any damage-collider impact into Kill.
        DamageCollider.ImpactFunction = ImpactedSomething;

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineIntroMoveToLaunchPosition(targetPos));
    }

    private IEnumerator RoutineIntroMoveToLaunchPosition(Vector3 targetPos)
    {
        float duration = 1.2f;

        float timer = 0f;
        var startPos = Position3D;
        // Eases to the target over 1.2 seconds of updated time, then waits 0.3 seconds before the
        // damage collider and jet come on.
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);

                float ease = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                Position3D = Vector3.Lerp(startPos, targetPos, ease);
                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        yield return new WaitForSeconds(0.3f);

        DamageCollider.gameObject.SetActive(true);
        JetPTFX.Go(RunnerStage);

        float speed = 0f;
        float topSpeed = 10f;
        float acc = 8f;

        var dir = transform.forward;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Speed rises by 8 per second and reaches the top speed of 10 after 1.25 seconds.
                speed = Mathf.MoveTowards(speed, topSpeed, Time.deltaTime * acc);

                Position3D += dir * speed * Time.deltaTime;
                RB.MovePosition(Position3D);

                //Check for automatic removal
                var posOffset = Position3D - RunnerStage.RoutePosition;
                // The offset projected onto the flight direction; past 20 units ahead of the route
                // position, the missile is removed.
                float dot = Vector3.Dot(dir, posOffset);
                if (dot > 20f)
                {
                    RemoveInstantly();
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Starts the chase launch from the hatch, facing along the route's right. Its personal axes
    /// are copied from the main route, and RoutineLaunch measures its motion along them.
    /// </summary>
    public void LaunchMissileChase(Transform missileHatchTrans, float axisY, Vector2 dropVelocity, Vector2 targetVelocity, float slowDownDuration, float vanishX, bool continueIntoLaunch = true)
    {
        RB.interpolation = RigidbodyInterpolation.None;

        RB.position = missileHatchTrans.transform.position;
        transform.position = missileHatchTrans.transform.position;
        Position3D = missileHatchTrans.transform.position;

        transform.rotation = MainRouteData.RotationRight;

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        PersonalUp = MainRouteUp;
        PersonalForward = MainRouteForward;
        PersonalRight = MainRouteRight;

        DamageCollider.ImpactFunction = ImpactedSomething;

        StartCoroutine(RoutineLaunch(axisY, dropVelocity, targetVelocity, slowDownDuration, vanishX, continueIntoLaunch));

        if (Spins)
        {
            StartCoroutine(RoutineRotate());
        }
    }

    private IEnumerator RoutineLaunch(float axisY, Vector2 dropVelocity, Vector2 targetVelocity, float slowDownDuration, float vanishX, bool continueIntoLaunch)
    {
        // The start velocity includes the camera velocity but the end velocity does not, so as the
        // blend advances the missile drifts behind the screen. axisX grows as it falls back, and
        // the first phase ends once axisX reaches vanishX.
        Vector3 velocityStart = RunnerStage.CameraVelocity + PersonalUp * dropVelocity.y + PersonalRight * dropVelocity.x;
        Vector3 velocityEnd = PersonalUp * targetVelocity.y + PersonalRight * targetVelocity.x;

        float timer = 0f;
        float axisX = 0f;

        UpdateAxisPosition(PersonalRight, PersonalUp);

        while (IsAlive && axisX < vanishX)
        {
            if (Stage.CanUpdate)
            {
                // A slowDownDuration of 0 gives an infinite step, so timer jumps straight to 1 and
                // the target velocity applies at once.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / slowDownDuration);

                Velocity = Vector3.Lerp(velocityStart, velocityEnd, timer);

                Position3D += Velocity * Time.deltaTime;
                RB.MovePosition(Position3D);

                axisX = RunnerStage.AxisPosition.x - AxisPosition.x;
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (continueIntoLaunch)
        {
            if (IsAlive)
            {
                DamageCollider.gameObject.SetActive(true);
                JetPTFX.Go(RunnerStage);

                // Re-enters 21 units behind the route position along the right axis, at height
                // axisY.
                SetPosition3D(RunnerStage.RoutePosition - PersonalRight * 21f + PersonalUp * axisY);
            }

            // Moves 7 units per second faster than the camera, so axisX falls until the missile is
            // 15 units ahead. A missile that is no longer alive skips this loop.
            float speedX = RunnerStage.CamSpeedFinal + 7f;
            float offScreenX = -15f;

            while (IsAlive && axisX > offScreenX)
            {
                if (Stage.CanUpdate)
                {
                    Position3D += PersonalRight * speedX * Time.deltaTime;
                    RB.MovePosition(Position3D);

                    axisX = RunnerStage.AxisPosition.x - AxisPosition.x;
                }


                yield return RunnerStage.YieldFixedUpdate;
            }
        }

        // Removes a missile that is still alive after either path ends.
        if (IsAlive)
        {
            RemoveInstantly();
        }
    }

    private IEnumerator RoutineRotate()
    {
        // Spins 150 degrees per second about its local forward axis, advancing every frame rather
        // than on fixed steps.
        float spinSpeed = 150;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                SwivelTrans.transform.Rotate(Vector3.forward, Time.deltaTime * spinSpeed, Space.Self);
            }

            yield return default;
        }
    }

    /// <summary>
    /// Besides the base linear movement, plays the fly-on sound when one is set, then arms the
    /// damage collider and jet.
    /// </summary>
    public override void SetLinearMovement(Vector3 startPos, Vector3 dir, LineMovementData lineMovementData, Vector3 up, Vector3 right, Vector3 forward, bool useCircularMotion, bool canFire, bool splashes = false, float splashHeight = 0f)
    {
        RB.interpolation = RigidbodyInterpolation.None;

        if (FlyOnScreenSound)
        {
            SoundPlayer.PlaySound(FlyOnScreenSound);
        }

        base.SetLinearMovement(startPos, dir, lineMovementData, up, right, forward, useCircularMotion, canFire);

        DamageCollider.gameObject.SetActive(true);
        JetPTFX.Go(RunnerStage);

        if (Spins)
        {
            StartCoroutine(RoutineRotate());
        }
    }

    /// <summary>
    /// Freezing destroys freezable missiles by zeroing HP. Unfreezing, and freezing a missile that
    /// cannot be frozen, do nothing.
    /// </summary>
    public override void Freeze(bool freeze)
    {
        if (freeze && CanBeFrozen)
        {
            HP = 0;
        }
    }

    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        // Lets the jet effect finish for 2 seconds after unregistering.
        ReleasePTFX(JetPTFX, 2f);
    }

    private void ImpactedSomething(DamageData damageData)
    {
        Kill(damageData);
    }

    /// <summary>
    /// A frozen burn state becomes FrozenFall before the base death action runs, but only for
    /// freezable missiles. That same case selects the frozen exploding parts. Explode runs on every
    /// death.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        var forceFrozen = false;

        if (BurnHandler != null)
        {
            if (BurnHandler.BurnState == BurnStateType.Frozen)
            {
                if (CanBeFrozen)
                {
                    BurnHandler.BurnState = BurnStateType.FrozenFall;
                    forceFrozen = true;
                }
            }
        }

        base.RunDeathAction(damageData);

        Explode();

        if (!forceFrozen)
        {
            if (ExplodingPartManager != null)
            {
                ExplodingPartManager.Explode(RunnerStage, ExplosionCentrePointTrans.transform.position, damageData);
            }
        }
        else
        {
            if (FrozenExplodingPartManager != null)
            {
                FrozenExplodingPartManager.Explode(RunnerStage, ExplosionCentrePointTrans.transform.position, damageData);
            }
        }

        // Destroys the object after both explosions, instead of returning it to a pool.
        Destroy(gameObject);
    }
}
