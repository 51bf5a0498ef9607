/*
 * A warp portal trigger. Activate(true) plays a pre-warp effect, then after PreWarpDuration stops
 * it, moves the object onto the player event trigger layer and starts the looping warp effect.
 * Activate(false) stops that loop and moves the object back to the default layer. TriggerArea also
 * returns it to the default layer, applies secret camera extension data when IsInWarp is set,
 * plays the activation effect and records the secret only on the first trigger.
 */
using System.Collections;
using UnityEngine;

public class WarpPortalTrigger : AreaTriggerBase
{
    public ParticleSystem PreWarpPTFX;
    public float PreWarpDuration;
    public PooledPTFX WarpLoopPTFX;
    public PooledPTFX WarpActivatePTFX;

    public override bool IsWarp => true;
    public bool IsInWarp = true;

    private RunnerStage RunnerStage { get; set; }

    public void Activate(RunnerStage runnerStage, bool activate)
    {
        if (activate)
        {
            // Stored for the coroutine, which passes it to WarpLoopPTFX.Go.
            RunnerStage = runnerStage;
            PreWarpPTFX.Play();
            StartCoroutine(RoutinePreWarp());
        }
        else
        {
            WarpLoopPTFX.Stop(0.2f);
            gameObject.layer = Constants.Layers.Default;
        }
    }

    private IEnumerator RoutinePreWarp()
    {
        yield return new WaitForSeconds(PreWarpDuration);

        PreWarpPTFX.Stop();
        gameObject.layer = Constants.Layers.PlayerEventTrigger;
        WarpLoopPTFX.Go(RunnerStage, true);
    }

    public override void TriggerArea(RunnerStage runnerStage, CamRouteTraveller mainRouteTraveller, Vector3 playerPos)
    {
        // Moving back to the default layer undoes the change made when the pre-warp finished.
        gameObject.layer = Constants.Layers.Default;
        if (IsInWarp)
        {
            // Uses a zero offset and zeros for the last four values; the extension values come
            // from base-class fields.
            runnerStage.CamStage.ExtensionDataSecret = new CamExtensionData(
                Vector2.zero, ExtensionUpper, ExtensionLower, ExtensionForward, ExtensionBackward,
                ExtensionPercentUpper, ExtensionPercentLower, ExtensionPercentForward, ExtensionPercentBackward,
                0.0f, 0.0f, 0.0f, 0.0f);
        }

        // play activate ptfx
        WarpActivatePTFX.Go(runnerStage, true);

        // record secret
        if (IsInWarp && HasBeenTriggered == false)
        {
            SecretTriggered(runnerStage);
        }
        // Set only after the secret check above, so the first trigger still records the secret.
        if (HasBeenTriggered == false)
        {
            HasBeenTriggered = true;
        }
    }
}
