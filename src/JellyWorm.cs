/*
 * Moves a worm whose head is spawned at setup and whose body is a list of rigidbody mesh segments
 * set in the inspector, all on one spline path. SetupSegments snaps each mesh segment onto the
 * path. Each UpdateFixed call then advances head and body by the same distance, and speed lowered
 * by HeadDamaged climbs back to its target. A coroutine pulses the body scales in a travelling
 * wave while the worm is alive. On death the body bursts one segment at a time before the object
 * unregisters and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyWorm : EnemyWormBase
{
    [SerializeField]
    private List<MeshWormSegment> SegmentList;
    [SerializeField]
    private PooledPTFX SegmentExplodePTFX;

    /// <summary>
    /// Rate in speed units per second at which Speed climbs back to SpeedTarget; e.g. going from 2
    /// back to 10 takes (10 - 2) / 5 = 1.6 seconds.
    /// </summary>
    private const float Acc = 5f;

    private float Speed { get; set; }
    private float SpeedTarget { get; set; }
    private SplinePath SplinePath { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        StartCoroutine(RoutinePulsate());

        SplineMover.EndOfPathFunction = ReachedEndOfPath;
    }

    public override void SetSpeed(float speed)
    {
        Speed = speed;
        // Setting both means the worm starts at full speed with no ramp-up, and SpeedTarget
        // becomes the cap that HeadDamaged clamps to.
        SpeedTarget = speed;
    }

    // :: Setup

    public override void SetupSegments(SplinePath path, float distanceAlongPathBase)
    {
        base.SetupSegments(path, distanceAlongPathBase);

        SplinePath = path;

        DistanceAlongPath = distanceAlongPathBase;

        Segments = new List<WormSegment>();

        float distanceAlongPathOffset = 0f;

        GenerateSegment(HeadSegmentObj, path, 1f, ref distanceAlongPathOffset, distanceAlongPathBase);

        foreach (MeshWormSegment s in SegmentList)
        {
            s.SplineMover.SetPath(path, RunnerStage);
            s.SplineMover.UpdateMovement(s.DistanceAlongPath, true);
            s.IsAlive = true;

            // Interpolation is off while the transform is snapped onto the path, so the jump is
            // not smoothed; it is turned back on for normal movement.
            s.RB.interpolation = RigidbodyInterpolation.None;
            s.Transform.position = s.SplineMover.MoverData.Position;
            s.Transform.rotation = s.SplineMover.MoverData.Rotation;
            s.RB.interpolation = RigidbodyInterpolation.Interpolate;

            // From here the segment's distance starts at its offset, so a negative offset keeps it
            // waiting until UpdateFixed carries it past zero.
            s.DistanceAlongPath = s.DistanceOffset;
        }
    }

    // :: Movement

    public override void UpdateFixed()
    {
        if (Speed < SpeedTarget)
        {
            Speed = Mathf.MoveTowards(Speed, SpeedTarget, Time.deltaTime * Acc);
        }

        float deltaMovement = Speed * MoverData.SpeedMultiplier * FrozenSpeedMultiplier * Time.deltaTime;

        DistanceAlongPath += deltaMovement;
        DistanceAlongPath = SplineMover.UpdateMovement(DistanceAlongPath, true);

        foreach (MeshWormSegment s in SegmentList)
        {
            s.DistanceAlongPath += deltaMovement;

            // A segment whose distance is still negative has not reached the path start and is
            // left where it is.
            if (s.DistanceAlongPath >= 0f)
            {
                s.DistanceAlongPath = s.SplineMover.UpdateMovement(s.DistanceAlongPath, true);
                s.RB.MovePosition(s.SplineMover.MoverData.Position);
                s.RB.MoveRotation(s.SplineMover.MoverData.Rotation);
            }
        }

        // RoutineChainDestroy clears Segments, so the head stops being driven once the worm dies.
        if (Segments.Count > 0)
        {
            HeadSegment.UpdateWormMovement(deltaMovement, true);
        }
    }

    private IEnumerator RoutinePulsate()
    {
        float scaleMin = 0.65f;
        float scaleMax = 1.35f;
        float timer = 0f;
        float duration = 0.2f;
        float timeOffsetPerSegment = 0.5f;

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Timer runs from 0 to 2 at one unit per 0.2 s, so one pulse cycle lasts 0.4 s.
                timer += Time.deltaTime / duration;

                if (timer >= 2f)
                {
                    timer -= 2f;
                }

                int segmentIndex = 0;

                foreach (MeshWormSegment s in SegmentList)
                {
                    // Each segment lags the one before by 0.5 timer units (0.1 s), and one full
                    // period of 2 is added first; e.g. segment 2 at timer 0.3 uses 0.3 + 2 - 1 =
                    // 1.3.
                    float motionTime = Calculations.GetMotionTimeZeroToOne(timer + 2f - segmentIndex * timeOffsetPerSegment, EaseType.EaseInOutSine);
                    float scale = Mathf.Lerp(scaleMin, scaleMax, motionTime);

                    s.Transform.localScale = new Vector3(scale, scale, 1f);

                    segmentIndex++;
                }
            }
            yield return null;
        }
    }

    // :: Events

    private void ReachedEndOfPath()
    {
        RemoveInstantly();
    }

    // :: Settings

    protected override void EnableAllSegmentCollisions(bool com)
    {
        base.EnableAllSegmentCollisions(com);

        if (com)
        {
            foreach (MeshWormSegment s in SegmentList)
            {
                s.Transform.gameObject.layer = Constants.Layers.EnemyAttack;
            }
        }
        else
        {
            foreach (MeshWormSegment s in SegmentList)
            {
                s.Transform.gameObject.layer = Constants.Layers.Default;
            }
        }
    }

    // :: Damage

    public override void HeadDamaged(DamageData damageData)
    {
        switch (damageData.ImpactLevel)
        {
            case ImpactLevelType.Powerful:
                Speed -= 2f;
                break;

            case ImpactLevelType.SuperPowerful:
                Speed -= 8f;
                break;
        }

        // Keeps Speed between 0 and the target; e.g. a SuperPowerful hit at speed 5 leaves 0, and
        // UpdateFixed ramps it back.
        Speed = Mathf.Clamp(Speed, 0f, SpeedTarget);
    }

    // :: Death

    protected override IEnumerator RoutineChainDestroy(DamageData damageData)
    {
        WaitForSeconds segmentDelay = new WaitForSeconds(0.09f);

        int i = 0;

        HeadSegment.Kill(damageData);

        EnableAllSegmentCollisions(false);

        Segments.Clear();

        yield return segmentDelay;

        while (i < SegmentList.Count)
        {
            // A single shared particle effect is moved to each segment in turn and replayed. The
            // segment is hidden by zero scale rather than destroyed.
            SegmentExplodePTFX.transform.position = SegmentList[i].Transform.position;
            SegmentExplodePTFX.Go(RunnerStage, true);

            SegmentList[i].Transform.localScale = Vector3.zero;

            yield return segmentDelay;

            i++;
        }

        // Clearing IsAlive also ends the RoutinePulsate loop.
        IsAlive = false;

        UnregisterEnemy();

        yield return new WaitForSeconds(2f);

        Destroy(gameObject);
    }
}
