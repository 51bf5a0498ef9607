/*
 * Runs a player attack wave along the ground. Go places it, plays the launch effect and starts two
 * routines that share ActivityState. RoutineUpdate grows the mesh height and scrolls its texture.
 * RoutineUpdateFixed moves the wave; after 9 units it disables damage and stops the particles
 * (state 2), fades the tint alpha, then hides the renderer (state 0), which ends both routines.
 */
using System.Collections;
using UnityEngine;

public class GroundWave : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private DamageCollider DamageCollider;
    [SerializeField]
    private MeshRenderer Renderer;
    [SerializeField]
    private Transform MeshHolder;
    [SerializeField]
    private PooledPTFX LaunchPTFX;
    [SerializeField]
    private ParticleSystem TrailPTFX;
    [SerializeField]
    private ParticleSystem SurfaceBurnPTFX;

    private RunnerStage RunnerStage { get; set; }
    private int ActivityState { get; set; }
    //0 = inactive
    //1 = active
    //2 = fading out

    private Vector3 Position3D { get; set; }
    private Color DefaultTint { get; set; }

    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;

        Renderer.enabled = false;
        DefaultTint = Renderer.material.GetColor("_TintColor");

        // The launch effect is detached so it stays at the launch point instead of travelling with
        // the wave.
        LaunchPTFX.transform.SetParent(null);

        DamageCollider.ActivateEntityList();
    }
    public void Go(Vector3 startPos, Vector3 dir)
    {
        ActivityState = 1;

        DamageCollider.gameObject.layer = Constants.Layers.PlayerAttack;
        DamageCollider.EntityList.Clear();

        // Interpolation is off while the body is teleported to the start and turned back on
        // afterwards, so it does not visibly slide from its old position.
        RB.interpolation = RigidbodyInterpolation.None;

        Position3D = startPos;
        transform.position = startPos;

        Quaternion rot = Quaternion.LookRotation(dir);
        transform.rotation = rot;

        LaunchPTFX.transform.position = startPos;
        LaunchPTFX.transform.rotation = rot;
        LaunchPTFX.Go(RunnerStage, true);

        SurfaceBurnPTFX.Play();
        TrailPTFX.Play();

        Renderer.enabled = true;
        Renderer.material.SetColor("_TintColor", DefaultTint);

        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineUpdate());
        StartCoroutine(RoutineUpdateFixed());
    }

    private IEnumerator RoutineUpdate()
    {
        float growthTimer = 0;
        float growthDuration = 0.6f;
        float heightStart = 0.2f;

        Vector2 textureSpeed = new Vector2(-1.6f, 0);
        Vector2 textureOffset = Vector2.zero;

        while (ActivityState > 0)
        {
            if (Stage.CanUpdate)
            {
                if (growthTimer < 1)
                {
                    // The timer runs from 0 to 1 over 0.6 s of unpaused time, and the eased value
                    // raises the height from 0.2 to 1.
                    growthTimer = Mathf.MoveTowards(growthTimer, 1, Time.deltaTime / growthDuration);
                    float t = Calculations.GetEaseValue(growthTimer, EaseType.EaseOutSine);

                    float height = Mathf.Lerp(heightStart, 1, t);

                    MeshHolder.transform.localScale = new Vector3(1, height, 1);
                }

                textureOffset += textureSpeed * Time.deltaTime;

                if (textureOffset.x < 0) textureOffset.x++;

                Renderer.material.SetTextureOffset("_MainTex", textureOffset);
            }

            yield return null;
        }
    }
    private IEnumerator RoutineUpdateFixed()
    {
        // Forward is captured once, so the wave travels in a straight line.
        Vector3 forward = transform.forward;
        float speed = 7;
        float distance = 0;
        float distanceLimit = 9f;
        float fadeOutTime = 0.4f;
        float alpha = 1;

        while (ActivityState > 0)
        {
            if (Stage.CanUpdate)
            {
                float moveAmount = speed * Time.deltaTime;

                switch (ActivityState)
                {
                    case 1:
                        distance += moveAmount;
                        // At 7 units per second, the 9-unit limit is reached after about 1.29 s.
                        if (distance > distanceLimit)
                        {
                            DamageCollider.gameObject.layer = Constants.Layers.Default;
                            SurfaceBurnPTFX.Stop();
                            TrailPTFX.Stop();
                            ActivityState = 2;
                        }
                        break;
                    case 2:
                        if (alpha > 0)
                        {
                            // Alpha falls from 1 to 0 over 0.4 s. One more step after it reaches 0
                            // hides the renderer and sets state 0.
                            alpha = Mathf.MoveTowards(alpha, 0, Time.deltaTime / fadeOutTime);

                            Renderer.material.SetColor("_TintColor", new Color(DefaultTint.r, DefaultTint.g, DefaultTint.b, DefaultTint.a * alpha));
                        }
                        else
                        {
                            Renderer.enabled = false;
                            ActivityState = 0;
                        }
                        break;
                }

                // The wave keeps moving during the fade.
                Position3D += forward * moveAmount;
                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
