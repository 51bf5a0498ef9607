/*
 * An ending cutscene of a fortress falling, then exploding. Awake fades in from black, starts the
 * music and collapse sound, and begins a 7 s camera blend from camera 0 to camera 1.
 * RoutineFallingFortress drives the fall as a state machine on explosionState. State 0 falls until
 * the fortress is below 310, state 1 falls until below 170, state 2 runs the explosion, and state
 * 3 stops all motion. Entering state 2 starts a second camera blend and RoutineFinish, which fades
 * to white and then loads the Credits scene. Update spins the skybox and applies the blended
 * camera pose each frame.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using DigitalRuby.ThunderAndLightning;

public class FortressCollapseScene : EndingSceneBase
{
    [SerializeField]
    private MusicData EndingMusic = null;

    [SerializeField]
    private Transform FortressTrans = null;

    /// <summary>
    /// Each pipe turns around world up in proportion to the distance the fortress has fallen.
    /// </summary>
    [SerializeField]
    private Transform[] PipeTransArray = null;

    [SerializeField]
    private ParticleSystem FallingFortressPTFX = null;

    [SerializeField]
    private ParticleSystem SurfaceWavePTFX = null;

    [SerializeField]
    private Light ExplosionLight = null;

    [SerializeField]
    private GameObject FighterObj = null;

    [SerializeField]
    private Transform FighterSpawnPointTrans = null;

    [SerializeField]
    private PersistentSound CollapseSound = null;

    [SerializeField]
    private LightningBoltShapeSphereScript[] LightningArray = null;

    [SerializeField]
    private ParticleSystem ExplodePTFX = null;


    /// <summary>
    /// A per-scene copy of the skybox material, so changing _Rotation does not alter the shared
    /// asset.
    /// </summary>
    private Material SkyboxMaterial { get; set; }

    private const float SkyboxRotSpeed = 1.8f;
    private const float Angle360 = 360f;

    protected override void Awake()
    {
        base.Awake();

        SkyboxMaterial = Instantiate(RenderSettings.skybox);
        // Assigning the copy makes the scene render with the instance that Update rotates.
        RenderSettings.skybox = SkyboxMaterial;

        UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, 1.5f, true));

        SoundPlayer.MusicController.PlayMusic(EndingMusic);

        StartCoroutine(RoutineFallingFortress());
        StartCoroutine(RoutineChangeCamera(CamArray[0], CamArray[1], 7f, EaseType.EaseOutSine));

        CollapseSound.Play(SoundPlayer);
    }

    /// <summary>
    /// Kept in the range [0, 360) by the wrap in Update; at 1.8 degrees per second, one turn takes
    /// 200 s.
    /// </summary>
    private float SkyboxRotationAngle { get; set; } = 0f;
    protected override void Update()
    {
        base.Update();

        SkyboxRotationAngle += SkyboxRotSpeed * Time.deltaTime;
        if (SkyboxRotationAngle >= Angle360)
            SkyboxRotationAngle -= Angle360;

        SkyboxMaterial.SetFloat("_Rotation", SkyboxRotationAngle);

        // Applies the pose that RoutineChangeCamera writes, so whichever blend ran last sets the
        // camera.
        CamBase.UpdateCutsceneCamera(CamPos, CamRot);
    }

    private IEnumerator RoutineFallingFortress()
    {
        var surfaceWaveEmissionModule = SurfaceWavePTFX.emission;
        const float surfaceWaveEmissionMin = 2f;
        // The configured emission rate is read before the first wave frame sets it to zero, and it
        // becomes the upper end of the lerp.
        var surfaceWaveEmissionMax = surfaceWaveEmissionModule.rateOverTime.constant;
        const float heightWaveStart = 660f;
        const float heightWaveMax = 200f;
        // Maps height 660 to 200 onto 1 to 0: y = 430 gives (430 - 200) / 460 = 0.5.
        var surfaceWaveMultiplier = 1f / (heightWaveStart - heightWaveMax);
        var wavesStarted = false;
        var surfaceWaveRenderer = SurfaceWavePTFX.GetComponent<Renderer>();

        var fortressPipeArray = new FortressPipe[PipeTransArray.Length];
        var index = 0;
        foreach (var pipe in PipeTransArray)
        {
            fortressPipeArray[index] = new FortressPipe(pipe);
            index++;
        }

        const float cameraShakePower1 = 5f;
        const float cameraShakePower2 = 30f;
        const string SHAKE_0 = "FIRST";
        const string SHAKE_EX = "EXPLODE";
        var timer = 0f;

        // Speed ramps from 12 to 65 units per second over 3 s.
        const float fallVelocityStart = 12f;
        const float fallVelocityTarget = 65f;
        const float fallVelocityChangeDuration = 3f;

        var distanceTravelled = 0f;
        var explosionState = 0;

        const float explosionLightSizeMin = 200f;
        const float explosionLightSizeMax = 2800f;

        // The starting ambient intensity, which the blackout lerps down to zero from.
        var skyboxLightingIntensityMutliplierMax = RenderSettings.ambientIntensity;
        var explosionTimer = 0f;

        const float blackOutDuration = 0.7f;
        const float explosionDuration = 1.8f;
        var blackOutCounter = 0f;

        CamBase.Shaker.Shake(cameraShakePower1, 0f, SHAKE_0);

        while (true)
        {
            var fallVelocity = 0f;

            // States 0 and 1 speed up. State 2 reuses the same timer to slow to zero over 1 s, and
            // any later state leaves the velocity at 0, so the fortress stops.
            if (explosionState == 0 || explosionState == 1)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / fallVelocityChangeDuration);
                fallVelocity = Mathf.Lerp(fallVelocityStart, fallVelocityTarget, timer);
            }
            else if (explosionState == 2)
            {
                timer = Mathf.MoveTowards(timer, 0f, Time.deltaTime / 1f);
                fallVelocity = Mathf.Lerp(0f, fallVelocityTarget, timer);
            }

            var distance = fallVelocity * Time.deltaTime;
            distanceTravelled += distance;

            FortressTrans.transform.position += Vector3.down * distance;

            foreach (var pipe in fortressPipeArray)
            {
                // The rotation is reset to the stored base and then turned by the absolute amount,
                // so error never builds up: after 100 units fallen, a pipe sits 5 degrees from its
                // base.
                pipe.PipeTrans.transform.localEulerAngles = pipe.BaseRotation;
                pipe.PipeTrans.transform.Rotate(Vector3.up, distanceTravelled * 0.05f, Space.World);
            }

            if (explosionState == 0 || explosionState == 1)
            {
                var posAlpha = Mathf.Clamp((FortressTrans.transform.position.y - heightWaveMax) * surfaceWaveMultiplier, 0f, 1f);
                var alpha = 1f - posAlpha;

                // On the first frame below 660, the waves start at zero emission. Later frames
                // lerp the rate from 2 up to the configured maximum and raise the tint alpha to
                // 0.5 at height 200.
                if (!wavesStarted)
                {
                    if (alpha > 0f)
                    {
                        wavesStarted = true;
                        SurfaceWavePTFX.Play();

                        surfaceWaveEmissionModule = SurfaceWavePTFX.emission;
                        var waveEmissionCurve = surfaceWaveEmissionModule.rateOverTime;
                        waveEmissionCurve.constant = 0f;
                        surfaceWaveEmissionModule.rateOverTime = waveEmissionCurve;
                    }
                }
                else
                {
                    var waveEmissionCurve = surfaceWaveEmissionModule.rateOverTime;
                    waveEmissionCurve.constant = Mathf.Lerp(surfaceWaveEmissionMin, surfaceWaveEmissionMax, alpha);
                    surfaceWaveEmissionModule.rateOverTime = waveEmissionCurve;

                    surfaceWaveRenderer.material.SetColor("_TintColor", new Color(1f, 1f, 1f, alpha * 0.5f));
                }

                switch (explosionState)
                {
                    case 0:
                        // Below 310: stops the falling particles and sets ManualMode on the first
                        // lightning script and clears it on the second.
                        if (FortressTrans.transform.position.y < 310f)
                        {
                            FallingFortressPTFX.Stop();

                            var lightning0 = LightningArray[0];
                            lightning0.ManualMode = true;

                            var lightning1 = LightningArray[1];
                            lightning1.ManualMode = false;
                            explosionState++;
                        }
                        break;
                    case 1:
                        // Below 170: swaps the light shake for the strong one, sets ManualMode on
                        // the second lightning script and fires the explosion light and particles.
                        // It also starts the 2.4 s blend to camera 2 and the finish sequence.
                        if (FortressTrans.transform.position.y < 170f)
                        {
                            StopCameraShake(SHAKE_0);
                            ShakeCamera(cameraShakePower2, 0f, SHAKE_EX);

                            var lightning = LightningArray[1];
                            lightning.ManualMode = true;

                            ExplosionLight.intensity = 1f;
                            ExplosionLight.range = explosionLightSizeMin;

                            ExplodePTFX.Play();

                            StartCoroutine(RoutineChangeCamera(CamArray[1], CamArray[2], 2.4f, EaseType.EaseInOutSine));
                            StartCoroutine(RoutineFinish());
                            blackOutCounter = 1f;
                            explosionState++;
                        }

                        // This runs every frame in state 1, so ambient light dims to zero over 0.7
                        // s from entering the state. Setting the counter to 1 at the explosion
                        // makes the blackout complete at that moment.
                        blackOutCounter = Mathf.MoveTowards(blackOutCounter, 1f, Time.deltaTime / blackOutDuration);
                        RenderSettings.ambientIntensity = Mathf.Lerp(skyboxLightingIntensityMutliplierMax, 0f, blackOutCounter);
                        break;
                }
            }
            else if (explosionState == 2)
            {
                // The light range eases from 200 to 2800 over 1.8 s, and the state then moves on
                // to 3, where only the pipe reset still runs.
                explosionTimer = Mathf.MoveTowards(explosionTimer, 1f, Time.deltaTime / explosionDuration);
                var alpha = Calculations.GetEaseValue(explosionTimer, EaseType.EaseOutSine);

                ExplosionLight.range = Mathf.Lerp(explosionLightSizeMin, explosionLightSizeMax, alpha);

                if (Mathf.Approximately(explosionTimer, 1f))
                {
                    explosionState++;
                }
            }
            

            yield return null;
        }
    }

    /// <summary>
    /// Started at the explosion: after 1.5 s, it fades to white over 0.75 s and calls
    /// FadeOutFinished.
    /// </summary>
    private IEnumerator RoutineFinish()
    {
        yield return new WaitForSeconds(1.5f);

        UISystem.CreateFader(new FaderData(FaderColour.White, 0f, 1f, 0.75f, true, FadeOutFinished));
    }

    private void FadeOutFinished(Fader fader)
    {
        StartCoroutine(RoutineNextSceneDelay());
    }

    /// <summary>
    /// Loads the Credits scene half a second after the white fade completes.
    /// </summary>
    private IEnumerator RoutineNextSceneDelay()
    {
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene(Constants.Scenes.Credits);
    }

    /// <summary>
    /// Keeps each pipe's starting local rotation so the fall loop can set an absolute angle each
    /// frame.
    /// </summary>
    private class FortressPipe
    {
        public Transform PipeTrans;
        public Vector3 BaseRotation;

        public FortressPipe(Transform pipeTrans)
        {
            PipeTrans = pipeTrans;
            BaseRotation = pipeTrans.transform.localEulerAngles;
        }
    }
}
