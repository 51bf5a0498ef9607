/*
 * A route spline event that carries a SpawnAngle value; its Trigger only defers to the base class.
 */
using UnityEngine;

public class TetraDroneLightningSpawnPoint : RouteSplineEventBase
{
    public float SpawnAngle;

    public override void Trigger(RunnerStage runnerStage)
    {
        base.Trigger(runnerStage);
    }
}
