/*
 * Builds a worm from a head, a row of body segments and a tail spawned along the spline, then
 * destroys it one segment at a time from head to tail. Body scales step linearly between the first
 * and last scale settings.
 */
using System.Collections;
using UnityEngine;

public class SegmentedWorm : EnemyWormBase
{
    [SerializeField]
    private GameObject BodySegmentObj;
    [SerializeField]
    private int BodySegmentTotal = 7;
    [SerializeField]
    private float BodySegmentScaleFirst = 1f;
    [SerializeField]
    private float BodySegmentScaleLast = 1f;
    [SerializeField]
    private GameObject TailSegmentObj;

    protected WormSegment TailSegment { get { return Segments[Segments.Count - 1]; } }

    // :: Setup

    public override void SetupSegments(SplinePath path, float distanceAlongPathBase)
    {
        base.SetupSegments(path, distanceAlongPathBase);

        Segments = new System.Collections.Generic.List<WormSegment>();

        float distanceAlongPathOffset = 0f;

        GenerateSegment(HeadSegmentObj, path, 1f, ref distanceAlongPathOffset, distanceAlongPathBase);

        // Gives segment 0 BodySegmentScaleFirst and the last segment BodySegmentScaleLast; with 7
        // segments the step is 1/6 and segment 3 gets the midpoint.
        float scaleStep = 1f / (BodySegmentTotal - 1);

        for (int i = 0; i < BodySegmentTotal; i++)
        {
            float scale = Mathf.Lerp(BodySegmentScaleFirst, BodySegmentScaleLast, scaleStep * i);

            GenerateSegment(BodySegmentObj, path, scale, ref distanceAlongPathOffset, distanceAlongPathBase);
        }

        GenerateSegment(TailSegmentObj, path, 1f, ref distanceAlongPathOffset, distanceAlongPathBase);
    }

    // :: Death

    protected override IEnumerator RoutineChainDestroy(DamageData damageData)
    {
        // Kills one segment every 0.06 s; a head, 7 body segments and a tail take 9 × 0.06 = 0.54
        // s before the worm unregisters.
        WaitForSeconds segmentDelay = new WaitForSeconds(0.06f);

        int i = 0;

        while (i < Segments.Count)
        {
            Segments[i].Kill(damageData);

            yield return segmentDelay;

            i++;
        }

        IsAlive = false;

        UnregisterEnemy();

        Destroy(gameObject);
    }
}
