/*
 * Moves the blaster holder along its local x axis once per fixed update while the rail is in
 * active view, reading its position from the movement timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeamRail : BeamRailBase {
    [Range(0, 2)]
    public float MovementTimeOffset = 0.5f;
    public float MovementRadius;
    public bool AlignBlastersVetically;

    protected override IEnumerator RoutineMoveBeam()
    {
        while (IsInActiveView)
        {
            if (Stage.CanUpdate)
            {
                // The offset shifts this rail's phase on the timer. The mapped value is then
                // scaled by MovementRadius, so a radius of 3 turns a mapped value of 0.5 into an x
                // of 1.5.
                float counter = MovementTimer.Counter + MovementTimeOffset;
                float x = Calculations.GetRigidMotionTime(counter);

                BlasterHolder.localPosition = new Vector3(x * MovementRadius, 0, 0);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
