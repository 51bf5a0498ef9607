/*
 * Plays pooled splash effects on a liquid surface.
 */
using UnityEngine;

public class Liquid : RouteDependant
{
    public LiquidType LiquidType;

    public override void Initiate( RunnerStage runnerStage )
    {
        base.Initiate( runnerStage );
    }

    public void Splash( SplashSize splashSize, Vector3 pos )
    {
        // The splash keeps the caller's x and z but takes the liquid's own height; if the pool for
        // that size returns null, no splash plays.
        Vector3 newPos = new Vector3( pos.x, transform.position.y, pos.z );
        PooledPTFX pooledSplash = RunnerStage.ObjectPool.SplashDictionary[ splashSize ].PullPTFX();
        if ( pooledSplash != null )
        {
            Quaternion newRot = Quaternion.Euler( 270f, 0f, 180f );
            pooledSplash.Go( newPos, newRot );
        }
    }
}
