/*
 * A pooled bomb that, once launched, follows an arc computed step by step until it falls below
 * SurfaceY; it then explodes and hands itself back to the fortress resistance manager. Initiate
 * must run first, because it stores the stage and surface height and hides the mesh.
 */
using UnityEngine;

public class ResistanceFighterBomb : MonoBehaviour
{
    #region SERIALIZED FIELDS

    [SerializeField] private Rigidbody RB;
    [SerializeField] private ParticleSystem PTFX;
    [SerializeField] private MeshRenderer MeshRenderer;
    [SerializeField] private PooledPTFX ExplodePTFX;

    #endregion

    #region PROPERTIES

    private RunnerStage RunnerStage { get; set; }
    private float SurfaceY { get; set; }

    #endregion

    public void Initiate(RunnerStage runnerStage, float surfaceY)
    {
        RunnerStage = runnerStage;
        SurfaceY = surfaceY;
        MeshRenderer.enabled = false;
    }

    public void Launch(Vector3 pos, Vector3 launchDir)
    {
        MeshRenderer.enabled = true;
        PTFX.Play();
        StartCoroutine(RoutineLaunch(pos, launchDir));
    }

    private System.Collections.IEnumerator RoutineLaunch(Vector3 pos, Vector3 launchDir)
    {
        bool isActive = true;
        RB.interpolation = RigidbodyInterpolation.None; //Needed to get position in right place
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(launchDir);
        // Starts at 6 units per second along launchDir. The vertical speed then moves toward -30
        // by 10 per second, so going from 0 to terminal speed takes 3 seconds.
        Vector3 vel = launchDir * 6.0f;
        float terminalVelY = -30.0f;
        float grav = 10.0f;
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        while (isActive)
        {
            if (Stage.CanUpdate)
            {
                float velY = vel.y;
                velY = Mathf.MoveTowards(velY, terminalVelY, Time.deltaTime * grav);
                vel.y = velY;
                pos += vel * Time.deltaTime;
                // Keeps the bomb's nose pointing along its current velocity.
                RB.MoveRotation(Quaternion.LookRotation(vel));
                RB.MovePosition(pos);
                if (pos.y < SurfaceY)
                {
                    PTFX.Stop();
                    MeshRenderer.enabled = false;
                    RB.interpolation = RigidbodyInterpolation.None;
                    isActive = false;
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        // Waits 1.1 seconds after the explosion starts before returning to the pool.
        ExplodePTFX.Go(RunnerStage, true);
        yield return new WaitForSeconds(1.1f);

        RunnerStage.ResistanceManagerFortress.ReturnBomb(this);
    }
}
