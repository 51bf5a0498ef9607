/*
 * Makes a terrain piece that can shake and then break apart. ShakeStart runs a coroutine that, on
 * each updatable frame, moves the piece away from its starting position by the shaker's offset
 * along its right and forward axes, and can call Explode after a set time. Explode runs only once:
 * it ends the shake loop, moves the collider to the default layer, hides the mesh, plays effects
 * and debris, activates an optional object, and destroys the piece after Lifespan seconds.
 */
using System.Collections;
using UnityEngine;

public class DestructibleTerrain : RouteDependant
{
    [SerializeField] private Shaker Shaker = null;
    [SerializeField] private MeshRenderer Mesh = null;
    [SerializeField] private Collider Collider = null;
    [SerializeField] private float Lifespan = 5.0f;
    [SerializeField] private float ShakeVolume = 0.15f;
    [SerializeField] private ParticleSystem ShakePTFX = null;
    [SerializeField] private PooledPTFX ExplodePTFX = null;
    [SerializeField] private PooledPTFXReference PooledPTFXRef = null;
    [SerializeField] private Transform ExplodePointTrans = null;
    [SerializeField] private ExplodingPartManager ExplodingPartManager = null;
    [SerializeField] private Transform ExplosionEpicentreTrans = null;
    [SerializeField] private GameObject ObjToActivateOnExplode = null;
    [SerializeField] private float AutoExplodeAfterShakingTime = 0.0f;


    /// <summary>
    /// Tags the shake so that StopShake ends this same shake when the loop exits.
    /// </summary>
    private const string ShakeId = "T_SHAKE";

    //Pvt
    private Vector3 ExplodePoint { get { return ExplodePointTrans != null ? ExplodePointTrans.transform.position : transform.position; } }
    /// <summary>
    /// Recorded at Initiate; every shake frame sets the position as this base plus an offset, so no
    /// drift builds up.
    /// </summary>
    private Vector3 BasePosition { get; set; } = Vector3.zero;
    private bool IsAlive { get; set; } = false;
    private bool IsShaking { get; set; } = false;

    // Custom
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        IsAlive = true;
        BasePosition = transform.position;
    }

    public void ShakeStart()
    {
        // Does nothing before Initiate or after Explode; calling it again while alive starts a
        // second coroutine.
        if (IsAlive)
        {
            StartCoroutine(RoutineShake());
        }
    }

    private IEnumerator RoutineShake()
    {
        float counter = 0.0f;
        float shakeTimeThreshold = 0.1f;

        Shaker.Shake(ShakeVolume, 0.0f, ShakeId);
        if (ShakePTFX)
        {
            ShakePTFX.Play();
        }

        IsShaking = true;
        while (IsShaking)
        {
            if (Stage.CanUpdate)
            {
                transform.position =
                    BasePosition +
                    transform.right * Shaker.ShakeOffset.x +
                    transform.forward * Shaker.ShakeOffset.y;

                // A delay of 0.1 or less turns auto-explode off; with 2, Explode fires after two
                // seconds of updatable frames, since the counter does not advance while the stage
                // is paused.
                if(AutoExplodeAfterShakingTime > shakeTimeThreshold)
                {
                    counter += Time.deltaTime;
                    if (counter >= AutoExplodeAfterShakingTime)
                    {
                        // Explode clears IsShaking, so the loop ends after this frame's yield and
                        // the shake cleanup below runs.
                        Explode();
                    }
                }
            }
            yield return null;
        }
        Shaker.StopShake(ShakeId);
        if (ShakePTFX)
        {
            ShakePTFX.Stop();
        }
    }



    public void Explode()
    {
        if (IsAlive)
        {
            // The flags make Explode run only once and stop the shake coroutine.
            IsAlive = false;
            IsShaking = false;

            if (Collider != null)
            {
                Collider.gameObject.layer = Constants.Layers.Default;
            }

            if (Mesh)
            {
                Mesh.enabled = false;
            }

            if (ExplodePTFX)
            {
                ExplodePTFX.Go(RunnerStage, true);
            }

            if (PooledPTFXRef != null)
            {
                RunnerStage.CreatePooledPTFX(PooledPTFXRef.PooledPTFX, ExplodePoint, Quaternion.identity);
            }

            if (ExplodingPartManager != null)
            {
                ExplodingPartManager.Explode(RunnerStage, ExplosionEpicentreTrans.transform.position);
            }

            // This is a hack stop the Terrain from Interacting after the Events run
            // Tells the Terrain Entering RouteDependant that it is now off
            if (ObjToActivateOnExplode != null)
            {
                ObjToActivateOnExplode.gameObject.SetActive(true);
            }

            // The object survives for Lifespan seconds so the detached effects and parts can play
            // out.
            Destroy(gameObject, Lifespan);
        }
    }
}
