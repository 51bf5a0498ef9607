/*
 * A pooled spray effect. Initiate stores the stage, GoreManager and size and caches the main
 * modules of the three particle systems. Go places and aims the object, gives all three systems
 * one start colour, plays SprayPTFX and starts a timer. That timer returns the object to the
 * GoreManager after one second of updating time.
 */
using System.Collections;
using UnityEngine;

public class BloodSpray : MonoBehaviour
{
    public ParticleSystem SprayPTFX;
    public ParticleSystem GibPTFX;
    public ParticleSystem MistPTFX;

    private BloodSpraySize Size { get; set; }
    private ParticleSystem.MainModule[] SprayRenderer { get; set; }
    private GoreManager GoreManager { get; set; }
    private RunnerStage RunnerStage { get; set; }

    public void Initiate(RunnerStage runnerStage, GoreManager goreManager, BloodSpraySize size)
    {
        Size = size;
        GoreManager = goreManager;
        RunnerStage = runnerStage;
        // Initiate must run before Go, since Go indexes this array.
        SprayRenderer = new ParticleSystem.MainModule[]{ SprayPTFX.main, GibPTFX.main, MistPTFX.main};
    }

    public void Go(Vector3 pos, Vector3 dir, Color colour)
    {
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(dir);

        // MainModule is a struct, but in Unity setting a property on a copy still writes through
        // to its particle system.
        SprayRenderer[0].startColor = colour;
        SprayRenderer[1].startColor = colour;
        SprayRenderer[2].startColor = colour;

        SprayPTFX.Play();

        StartCoroutine(RoutineUpdate());
    }

    private IEnumerator RoutineUpdate()
    {
        const float duration = 1.0f;
        float timer = 0.0f;

        while (timer < duration)
        {
            // Time only counts while Stage.CanUpdate is true, so a pause extends the spray's life
            // before it returns to the pool.
            if (Stage.CanUpdate == true)
            {
                timer += Time.deltaTime;
            }

            yield return null;
        }

        GoreManager.ReturnFluidGlobule(this, Size);
    }
}
