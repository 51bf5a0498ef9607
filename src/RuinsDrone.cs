/*
 * Runs a drone that starts with its colliders off and turns them and its launch trail on after a
 * short start-up delay. When it attacks, it aims its turret at the player, charges for half a
 * second and fires one plasma shot. LaunchSelf sends it curving into the player, and
 * SetInActiveView removes it instantly once it leaves view during a launch. UnregisterEnemy stops
 * the effects, detaches a still-emitting trail when not pooled, and clears the launch flag.
 */
using System;
using System.Collections;
using UnityEngine;

public class RuinsDrone : DroneBase
{
    [SerializeField] private TrailRenderer LaunchTrail;
    [SerializeField] private ParticleSystem LaunchPTFX;

    private bool IsLaunchingSelf { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        ChargeUp.BaseInitiate(runnerStage);
    }

    public override void OrbiterSetup(Vector3 orbitCentre, Vector3 up, Vector3 right, Vector3 forward, int orbitDir, bool canFire)
    {
        // Only the given axes are kept, as the drone's own frame. Colliders stay off until
        // RoutineStartUpTrail finishes.
        PersonalUp = up;
        PersonalRight = right;
        PersonalForward = forward;

        EnableAllColliders(false);
        StartCoroutine(RoutineStartUpTrail());
    }

    private IEnumerator RoutineStartUpTrail()
    {
        // Timer goes from 0 to 1 over 0.4 seconds of updatable time, pausing while Stage.CanUpdate
        // is false and stopping early if the drone dies.
        float duration = 0.4f;
        float timer = 0;
        while (IsAlive && timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
            }
            yield return null;
        }

        if (IsAlive)
        {
            EnableAllColliders(true);
            LaunchTrail.enabled = true;
            LaunchTrail.emitting = true;
        }
    }

    public override void LaunchSelf()
    {
        IsLaunchingSelf = true;

        // The trail stops emitting for the launch, and the launch effect plays in its place.
        LaunchPTFX.Play();

        LaunchTrail.emitting = false;
        StartCoroutine(RoutineLaunchIntoPlayer());
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        // A launching drone that leaves view is removed at once instead of flying on out of sight.
        if(inView == false && IsLaunchingSelf)
        {
            RemoveInstantly();
        }
    }

    protected override void StartAttack()
    {
        // The turret is aimed once, at the player's central point when the charge starts, and not
        // re-aimed during the charge.
        Turret.transform.rotation = Quaternion.LookRotation(Calculations.GetDirBetween2Vectors(transform.position, RunnerStage.Player.CentralPoint));
        ChargeUp.Play();

        StartCoroutine(RoutineChargeUp());
    }

    private IEnumerator RoutineChargeUp()
    {
        // Plain WaitForSeconds, so unlike the other timers here, this half second keeps running
        // while Stage.CanUpdate is false.
        yield return new WaitForSeconds(0.5f);

        if (IsAlive)
        {
            ChargeUp.Stop();

            RunnerStage.FirePooledProjectile(
                PooledProjectileType.GreenPlasmaShot,
                TurretPoint, Turret.transform.forward,
                PersonalForward,
                transform,
                AttackerType.Enemy,
                ProjectileSpeed,
                true,
                1);

            // After the shot, control is handed on with ReachedFlightDestinationFunction(false).
            ReachedFlightDestinationFunction(false);
        }
    }

    /// <summary>
    /// Over changeDuration the turn rate drops from 80 to 0, speed rises from 0 to 12.5 and pivot
    /// spin rises to 600 degrees per second in a random direction. Hard uses 90, 15 and 2.8
    /// seconds. Example, normal at 1.5 seconds: turn 40, speed 6.25, pivot 300. Once the timer
    /// reaches 1, steering stops and the drone flies straight on at full speed.
    /// </summary>
    private IEnumerator RoutineLaunchIntoPlayer()
    {
        float minimumDistanceFromPlayer = 0.2f;

        float timer = 0;

        float changeDuration = 3;

        float turnSpeedStart = 80;
        float turnSpeedEnd = 0;

        float speedStart = 0;
        float speedEnd = 12.5f;

        if (CurrentGameData.DifficultyLevel == DifficultyType.Hard)
        {
            turnSpeedStart = 90;
            speedEnd = 15;
            changeDuration = 2.8f;
        }

        int dir = 1;

        if (UnityEngine.Random.value > 0.5f)
        {
            dir = -1;
        }

        float pivotSpeedStart = 0;
        float pivotSpeedEnd = 600 * dir;

        float pivotSpeed = pivotSpeedStart;
        float turnSpeed = turnSpeedStart;
        float speed = speedStart;

        // Starting angle comes from the drone's current up vector, measured in the main route's
        // right and forward plane.
        float angle = 180 - Vector3.SignedAngle(transform.up, MainRouteRight, MainRouteForward);

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                if (timer < 1)
                {
                    timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / changeDuration);



                    turnSpeed = Mathf.Lerp(turnSpeedStart, turnSpeedEnd, timer);
                    speed = Mathf.Lerp(speedStart, speedEnd, timer);
                    pivotSpeed = Mathf.Lerp(pivotSpeedStart, pivotSpeedEnd, timer);


                    // Steering only happens while the drone is more than 0.2 from the player's
                    // centre.
                    if (Vector3.Distance(Position3D, RunnerStage.Player.CentralPoint) > minimumDistanceFromPlayer)
                    {
                        Vector2 dotX_Y = RunnerStage.GetDotToPlayer(CentralPoint, MainRouteRight, MainRouteUp);


                        float targetAngle = 90 - Calculations.GetAngle(dotX_Y.x, dotX_Y.y);

                        angle = Mathf.MoveTowardsAngle(angle, targetAngle, Time.deltaTime * turnSpeed);
                    }



                }

                // The heading is the angle about MainRouteForward. The drone moves along the
                // negative up of that rotation, so the angle directly sets its travel direction.
                Quaternion rotGoal = Quaternion.AngleAxis(angle + 90, MainRouteForward) * Quaternion.AngleAxis(-90, Vector3.up);

                RB.MoveRotation(rotGoal);

                Vector3 galaxyHeading = rotGoal * -Vector3.up;
                Position3D = Position3D + galaxyHeading* speed * Time.deltaTime;
                RB.MovePosition(Position3D);

                PivotAngle += pivotSpeed * Time.deltaTime;

                SwivelTrans.transform.localEulerAngles = new Vector3(0, PivotAngle, 0);
            }
            // Waits for the fixed step because both rotation and position go through the
            // Rigidbody.
            yield return RunnerStage.YieldFixedUpdate;
        }

    }


    public override void UnregisterEnemy()
    {
        base.UnregisterEnemy();

        if (LaunchTrail.enabled && LaunchTrail.emitting)
        {
            LaunchTrail.emitting = false;
            // If not pooled, the emitting trail is detached and destroyed 0.5 seconds later, so it
            // fades instead of vanishing with the drone.
            if (!IsPooled)
            {
                LaunchTrail.transform.SetParent(null);
                Destroy(LaunchTrail.gameObject, 0.5f);
            }
        }

        LaunchPTFX.Stop();
        IsLaunchingSelf = false;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
    }
}
