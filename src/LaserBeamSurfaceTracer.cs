/*
 * Adds surface scorch effects to a laser beam at the point where the beam meets terrain. Two scar
 * particle systems take turns, depending on whether the hit point lies near the stage's route
 * position measured along the route's forward direction. Delayed pooled explosions are spawned
 * each time the hit point travels far enough. The first terrain contact after firing starts only
 * records an anchor point; later contacts move the scars and spawn explosions. Firing stopping
 * switches the scars off.
 */
using UnityEngine;

public class LaserBeamSurfaceTracer : LaserBeam
{
    public ParticleSystem SurfaceScarPTFX;
    public ParticleSystem SurfaceScarInLinePTFX;
    public PooledPTFXReference SurfaceExplosionPTFXRef;
    public float DistanceBetweenExplosionPTFX = 2.5f;
    public float ExplosionDelay = 2f;

    private const float InLineDistance = 1.5f;

    private SurfaceScarStateType _SurfaceScarState;
    private bool HasHitSurface { get; set; }
    private Vector3 LastSurfaceExplosionPTFXPosition { get; set; }
    private YieldInstruction YieldExplosionDelay { get; set; }

    private enum SurfaceScarStateType { ScarOff, ScarOutOfLine, ScarInLine}
    private SurfaceScarStateType SurfaceScarState
    {
        get { return _SurfaceScarState; }
        // Acts only on a change of state, so assigning the same state every frame does not restart
        // the particle systems.
        set
        {
            //If the new state is different from the current one 
            if (_SurfaceScarState != value)
            {
                _SurfaceScarState = value;
                switch (value)
                {
                    case SurfaceScarStateType.ScarOff:
                        SurfaceScarPTFX.Stop();
                        SurfaceScarInLinePTFX.Stop();
                        break;
                    case SurfaceScarStateType.ScarInLine:
                        SurfaceScarPTFX.Stop();
                        SurfaceScarInLinePTFX.Play();
                        break;
                    case SurfaceScarStateType.ScarOutOfLine:
                        SurfaceScarPTFX.Play();
                        SurfaceScarInLinePTFX.Stop();
                        break;
                }
            }
        }
    }

    protected override void InitiatePrivate(RunnerStage runnerStage, AttackerType attackerType)
    {
        // The delay is built once from ExplosionDelay and reused by every explosion coroutine, so
        // changing ExplosionDelay later has no effect.
        YieldExplosionDelay = new WaitForSeconds(ExplosionDelay);
        base.InitiatePrivate(runnerStage, attackerType);
    }

    protected override void StartedFiring(bool com)
    {
        base.StartedFiring(com);
        // Starting fire clears HasHitSurface so the next contact becomes a fresh anchor; stopping
        // fire turns both scars off.
        if (com)
        {
            HasHitSurface = false;
        }
        else
        {
            SurfaceScarState = SurfaceScarStateType.ScarOff;
        }
    }


    protected override void UpdateTerrainCollision(Vector3 terrainHitPoint, Vector3 beamDir, Vector3 hitSurfaceNormal)
    {
        base.UpdateTerrainCollision(terrainHitPoint, beamDir, hitSurfaceNormal);
        if (HasHitSurface)
        {
            SurfaceScarPTFX.transform.position = terrainHitPoint;
            SurfaceScarInLinePTFX.transform.position = terrainHitPoint;
            // Points the scars' forward axis along the surface normal, then rolls them 90 degrees
            // about that axis.
            var qq = Quaternion.LookRotation(hitSurfaceNormal) * Quaternion.AngleAxis(90, Vector3.forward);
            SurfaceScarPTFX.transform.rotation = qq;
            SurfaceScarInLinePTFX.transform.rotation = qq;
            // Projects the hit offset onto the route's forward direction, e.g. a hit 1 unit ahead
            // counts as in line, while one 3 units ahead or behind is out of line.
            if (Mathf.Abs(Vector3.Dot(RunnerStage.MainRouteData.ForwardDir, terrainHitPoint - RunnerStage.RoutePosition)) < InLineDistance)
            {
                SurfaceScarState = SurfaceScarStateType.ScarInLine;
            }
            else
            {
                SurfaceScarState = SurfaceScarStateType.ScarOutOfLine;
            }

            // Spawns an explosion after the hit point has moved more than
            // DistanceBetweenExplosionPTFX (2.5 by default) from the last one; the position is
            // recorded even when the pool returns nothing.
            if (SurfaceExplosionPTFXRef != null && Vector3.Distance(LastSurfaceExplosionPTFXPosition, terrainHitPoint) > DistanceBetweenExplosionPTFX)
            {
                LastSurfaceExplosionPTFXPosition = terrainHitPoint;
                var pretendExplosionLocation = terrainHitPoint;
                var detonator = RunnerStage.ObjectPool.PTFXPoolDictionary[SurfaceExplosionPTFXRef.PooledPTFX].PullPTFX();
                if (detonator != null) StartCoroutine(RoutineExplosion(detonator, pretendExplosionLocation));
            }
        }
        else if (IsFiring)
        {
            // The first contact while firing only stores the anchor, so no scar or explosion
            // appears on that frame.
            LastSurfaceExplosionPTFXPosition = terrainHitPoint;
            HasHitSurface = true;
        }
    }

    private System.Collections.IEnumerator RoutineExplosion(PooledPTFX explosionPTFX, Vector3 explosionPoint)
    {
        // Waits the cached delay, then plays the explosion at the captured point facing up.
        yield return YieldExplosionDelay;
        explosionPTFX.Go(explosionPoint, Quaternion.LookRotation(Vector3.up));
    }
}
