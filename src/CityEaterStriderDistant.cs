/*
 * Drives an enemy that alternates between walking a spline path and sweeping a laser beam along
 * the next one, using the paths in EnemyToken.SplinePathArray in order. PathSlot is the shared
 * index: the walk and beam movers both read PathCurrent, and each end-of-path callback or finished
 * beam advances it by one. Initiate must run first to place the body at the start of the walk
 * mover's path. StartTokenAction then either walks or waits for range. From there, control passes
 * between RoutineWalkPath, ReachedEndOfWalkPath, RoutineWaitForPlayerToBeInBeamRange and
 * RoutineFireBeam, and the enemy is removed when the last walk path ends.
 */
using System.Collections;
using UnityEngine;

public class CityEaterStriderDistant : Character
{
    [SerializeField] private Transform CannonPivotTrans;
    [SerializeField] private Transform CannonDefaultDirectionTrans;

    [SerializeField] private SplineMover SplineMoverWalk;
    [SerializeField] private SplineMover SplineMoverBeam;

    private const float WalkSpeed = 3;

    [SerializeField] private ChargeUpFX ChargeUp;

    private int PathSlot { get; set; }
    private StriderDistantMoveStatus MoveStatus { get; set; }
    private bool IsFiring { get; set; }

    private EnemySplinePath PathCurrent
    {
        get { return EnemyToken.SplinePathArray[PathSlot]; }
    }
    private Quaternion TargetRotation { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Interpolation is off while the body is placed directly through its transform, and it is
        // restored at the end of Initiate.
        RB.interpolation = RigidbodyInterpolation.None;

        ChargeUp.BaseInitiate(RunnerStage);

        if (EnemyToken.Patrols)
        {
            SplineMoverWalk.SetPath(PathCurrent);
        }
        else
        {
            // A non-patrolling strider walks slot 1 while PathSlot stays 0, so its first beam
            // sweeps slot 0 and its later walk uses slot 1.
            SplineMoverWalk.SetPath(EnemyToken.SplinePathArray[1]);
        }

        SplineMoverWalk.EndOfPathFunction = ReachedEndOfWalkPath;
        // Moves the walk mover to distance 0 so that MoverData holds the path's start position and
        // rotation before they are read below.
        SplineMoverWalk.UpdateMovement(0, true);

        // The beam mover's end callback is the only place IsFiring is cleared, which ends the
        // firing loop.
        SplineMoverBeam.EndOfPathFunction = BeamReachedEndOfPath;

        Position3D = SplineMoverWalk.MoverData.Position;
        transform.position = Position3D;

        Rotation = GetRotationFromSplineMover;
        TargetRotation = Rotation;
        transform.rotation = Rotation;

        RB.interpolation = RigidbodyInterpolation.Interpolate;
    }

    private Quaternion GetRotationFromSplineMover
    {
        // The rotation faces the walk mover's forward after RunnerStage.GetFlattenedZDir flattens
        // it against world up.
        get { return Quaternion.LookRotation(RunnerStage.GetFlattenedZDir(SplineMoverWalk.MoverData.Rotation * Vector3.forward, Vector3.up)); }
    }
    
    public override void StartTokenAction(bool com)
    { 
        if (EnemyToken.Patrols)
        {
            StartCoroutine(RoutineWalkPath());
            return;
        }

        // This skips walking: the strider starts in the paused status and goes straight to waiting
        // for range.
        MoveStatus = StriderDistantMoveStatus.PausedAtEndOfWalk;
        StartCoroutine(RoutineWaitForPlayerToBeInBeamRange());
    }

    private IEnumerator RoutineWalkPath()
    {
        MoveStatus = StriderDistantMoveStatus.Walking;

        float GSP = WalkSpeed;

        PlayAnim(Constants.AnimationStates.Walk, 0.4f);

        float distanceAlongPath = 0;
        float timer = 0;

        while (MoveStatus != StriderDistantMoveStatus.Standing)
        {
            if (Stage.CanUpdate)
            {
                switch (MoveStatus)
                {
                    case StriderDistantMoveStatus.Walking:
                        // Distance grows by WalkSpeed (3) units per second. The value
                        // UpdateMovement returns is stored back, and reaching the path end fires
                        // ReachedEndOfWalkPath.
                        distanceAlongPath += Time.deltaTime*GSP;
                        distanceAlongPath = SplineMoverWalk.UpdateMovement(distanceAlongPath, true);

                        Position3D = SplineMoverWalk.MoverData.Position;
                        RB.MovePosition(Position3D);

                        TargetRotation = GetRotationFromSplineMover;

                        // While walking, the cannon eases back toward its default direction at a
                        // rate of deltaTime × 2.
                        CannonPivotTrans.rotation =
                            Quaternion.Slerp(CannonPivotTrans.transform.rotation, CannonDefaultDirectionTrans.transform.rotation,
                                Time.deltaTime * 2);

                        break;

                    case StriderDistantMoveStatus.PausedAtEndOfWalk:

                        timer += Time.deltaTime;

                        // After a 1.5 s pause the status becomes Standing, which ends the loop and
                        // this coroutine. The range wait started by ReachedEndOfWalkPath runs
                        // alongside it.
                        if (timer >= 1.5f)
                        {
                            timer = 0;
                            MoveStatus = StriderDistantMoveStatus.Standing;
                        }

                        break;
                }

                // Body turning runs in every status, so the strider keeps easing toward the last
                // target rotation during the pause.
                Rotation = Quaternion.Lerp(Rotation, TargetRotation, Time.deltaTime * 5);
                RB.MoveRotation(Rotation);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    private void ReachedEndOfWalkPath()
    {
        PlayAnim(Constants.AnimationStates.Idle, 0.3f);

        MoveStatus = StriderDistantMoveStatus.PausedAtEndOfWalk;

        // With 3 paths, ending the walk on slot 0 moves to slot 1 and waits to fire. Ending a walk
        // on slot 2, the last, removes the enemy.
        if (PathSlot < EnemyToken.SplinePathArray.Length - 1)
        {
            PathSlot++;
            StartCoroutine(RoutineWaitForPlayerToBeInBeamRange());
            return;
        }

        RemoveInstantly();
    }

    private IEnumerator RoutineWaitForPlayerToBeInBeamRange()
    {
        bool beamInRange = false;

        // Range is polled every 0.2 s instead of every frame.
        YieldInstruction yieldWait = new WaitForSeconds(0.2f);

        // The axis position is computed once, because the strider stands still while waiting.
        UpdateAxisPosition(MainRouteRight, MainRouteUp);

        while (!beamInRange)
        {
            if (Stage.CanUpdate)
            {
                // Range is reached once RunnerStage's axis x leads this enemy's by more than
                // SpecialF. For example, with SpecialF 10 and own x 50, this needs x > 60.
                if (RunnerStage.AxisPosition.x - AxisPosition.x > EnemyToken.SpecialF)
                {
                    beamInRange = true;
                }
            }

            yield return yieldWait;
        }

        StartCoroutine(RoutineFireBeam());
    }

    private IEnumerator RoutineFireBeam()
    {

        IsFiring = true;
        float distanceAlongRoute = 0;

        SplineMoverBeam.SetPath(PathCurrent);

        float beamPathSpeed = 10f;

        float counter = 0;

        int state = 0;

        // Placing the beam mover at distance 0 gives the start of the sweep, which the cannon aims
        // at while charging.
        distanceAlongRoute = SplineMoverBeam.UpdateMovement(distanceAlongRoute, true);
        Vector3 beamTargetPos = SplineMoverBeam.MoverData.Position;

        LaserBeam laserBeam = null;

        bool hasStartedFiring = false;

        ChargeUp.Play();
        
        while (IsFiring)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    // For 0.85 s the cannon slerps toward the sweep start at rate 6 while the
                    // charge effect plays.
                    case 0: // init charge, rotate in time to charge

                        counter += Time.deltaTime;

                        if (counter >= 0.85f)
                        {
                            counter = 0;
                            state = 1;
                        }
                        
                        Quaternion rot0 = Quaternion.LookRotation(Calculations.GetDirBetween2Vectors(CannonPivotTrans.position, beamTargetPos));

                        CannonPivotTrans.rotation =
                            Quaternion.Slerp(CannonPivotTrans.transform.rotation, rot0, Time.deltaTime * 6);


                        break;

                    case 1: // fire, rotate locked to path

                        // The beam target moves 10 units per second along the path. When the mover
                        // reaches the end, BeamReachedEndOfPath stops the loop.
                        distanceAlongRoute += beamPathSpeed*Time.deltaTime;
                        distanceAlongRoute = SplineMoverBeam.UpdateMovement(distanceAlongRoute, true);
                        beamTargetPos = SplineMoverBeam.MoverData.Position;
                        CannonPivotTrans.transform.LookAt(beamTargetPos);

            
                        Vector3 turretDir = Calculations.GetDirBetween2Vectors(TurretPoint, beamTargetPos);
                        Turret.transform.rotation = Quaternion.LookRotation(turretDir);
                        
                        // The pooled laser is fetched once, on the first pass through state 1, and
                        // it is stopped after the loop.
                        if (!hasStartedFiring)
                        {
                            hasStartedFiring = true;
                            laserBeam = RunnerStage.FirePooledLaserBeam(PooledProjectileType.StriderBeam, Turret, 1, true);
                        }
            
                        break;

                    default:
                        break;
                }

            }
            
            yield return RunnerStage.YieldFixedUpdate;
        }
        
        laserBeam.Stop();
        ChargeUp.Stop();

        // After the sweep ends there is a one-second pause. Then, if a slot remains, the strider
        // walks the next path. Otherwise it stays where it is.
        yield return new WaitForSeconds(1);

        if (PathSlot < EnemyToken.SplinePathArray.Length - 1)
        {
            PathSlot++;
            SplineMoverWalk.SetPath(PathCurrent);
            StartCoroutine(RoutineWalkPath());
        }
    }

    private void BeamReachedEndOfPath()
    {
        IsFiring = false;
    }

    /// <summary>
    /// Standing is the only status that ends RoutineWalkPath's loop.
    /// </summary>
    private enum StriderDistantMoveStatus
    {
        Standing,
        Walking,
        PausedAtEndOfWalk
    }
}
