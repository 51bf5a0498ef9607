/*
 * Spins the blaster body about its local forward axis in step with MovementTimer, on each fixed
 * update while the rail is in view. The angle is the counter × 360 × RotationDir; for example,
 * 0.25 with RotationDir -1 gives -90°, applied on top of the rail's own rotation.
 */
using System.Collections;
using UnityEngine;

public class RotatingBeamRail : BeamRailBase
{
    [Range(1.0f, 5.0f)]
    public int ShaftTotal = 3;
    [Range(0.0f, 1.0f)]
    public float RotationTimeOffset;
    public int RotationDir = 1;

    protected override IEnumerator RoutineMoveBeam()
    {
        float fullAngle = 360.0f * RotationDir;
        while(IsInActiveView)
        {
            if (Stage.CanUpdate)
            {
                float angle = MovementTimer.GetCounterFromOffset(RotationTimeOffset) * fullAngle;
                BlasterRB.MoveRotation(transform.rotation * Quaternion.AngleAxis(angle, Vector3.forward));
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
