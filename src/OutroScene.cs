/*
 * Runs the outro cutscene and then loads the credits. Awake starts the music and shockwave, seeds
 * the camera pose from the first array camera and launches four parallel coroutines. These grow
 * the explosion over 20 seconds, shake the camera three times, move the camera between two array
 * cameras over 16 seconds and play the text. Update pushes CamPos and CamRot to the cutscene
 * camera every frame. Once the text is completely finished, a black fader and the cockpit loop
 * fade out, and the fader's callback waits half a second before the credits scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OutroScene : EndingSceneBase
{
    #region Inspector Fields  ==================================================
    [SerializeField] private MusicData EndingMusic;

    [SerializeField] private Light ExplosionLight;
    [SerializeField] private Renderer ExplosionSphereRenderer;
    [SerializeField] private ParticleSystem ShockwavePTFX;

    [SerializeField] private TextTrigger TextTrigger;
    [SerializeField] private SoundData CockpitAmbienceSound;
    #endregion ==============================================================END


    #region Main  ==============================================================
    private SoundLooper CockpitAmbienceLooper{ get; set; }
    #endregion ==============================================================END


    #region Functions ==========================================================
    protected override void Awake()
    {
        base.Awake();

        UISystem.CreateFader(new FaderData(FaderColour.White, 1f, 0f, 3f, true));
        SoundPlayer.MusicController.PlayMusic(EndingMusic);
        ShockwavePTFX.Play();

        // CamPos and CamRot are seeded from the first camera so Update has a pose to apply before
        // the camera move produces one.
        CamPos = CamArray[0].transform.position;
        CamRot = CamArray[0].transform.rotation;

        StartCoroutine(RoutineExplosion());
        StartCoroutine(RoutineShaking());
        StartCoroutine(RoutineChangeCamera(CamArray[0], CamArray[1], 16f, EaseType.EaseInOutSine));
        StartCoroutine(RoutineGo());


        CockpitAmbienceLooper = CreateSoundLooper(CockpitAmbienceSound, transform, false, false, false);
        CockpitAmbienceLooper.FadeIn(0.7f);
    }

    protected override void Update()
    {
        base.Update();

        // Runs every frame after the base update, so the cutscene camera always follows the latest
        // CamPos and CamRot.
        CamBase.UpdateCutsceneCamera(CamPos, CamRot);
    }

    private System.Collections.IEnumerator RoutineGo()
    {
        TextTrigger.Trigger(this);

        // Polled once per frame; nothing fades out until the text reports it is completely
        // finished.
        while(!TextTrigger.IsCompletelyFinished)
            yield return null;

        // FadeOutFinished is passed as the fader's callback, which chains the credits delay. The
        // ambience fade of 2.3 seconds slightly outlasts the 2.25 seconds given to the fader.
        UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 2.25f, true, FadeOutFinished));
        CockpitAmbienceLooper.FadeOut(2.3f);
    }

    private System.Collections.IEnumerator RoutineShaking()
    {
        // Shakes begin at 0.2, 4.2 and 8.2 seconds with strengths 0.55, 0.3 and 0.15, each four
        // seconds apart.
        yield return new WaitForSeconds(0.2f);
        CamBase.Shaker.Shake(0.55f, 4f);
        yield return new WaitForSeconds(4f);
        CamBase.Shaker.Shake(0.3f, 4f);
        yield return new WaitForSeconds(4f);
        CamBase.Shaker.Shake(0.15f, 4f);
    }

    private System.Collections.IEnumerator RoutineExplosion()
    {
        ExplosionLight.enabled = true;

        //Explosion light and sphere scale
        const float EXPLOSION_DURATION = 20f;
        float timer = 0f;

        const float SPHERE_SCALE_END = 30f;
        const float LIGHT_SCALE_END = 30f;
        const float LIGHT_RANGE_START = 10f;
        const float LIGHT_RANGE_END = 55f;

        while(timer < 1f)
        {
            // Each frame adds deltaTime/20 to the timer, so it takes 20 seconds to reach 1.
            // MoveTowards clamps the timer to exactly 1, which ends the loop.
            timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime/EXPLOSION_DURATION);
            var value = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

            var sphereScale = Mathf.Lerp(0f, SPHERE_SCALE_END, value);
            ExplosionSphereRenderer.transform.localScale = new Vector3(sphereScale, sphereScale, sphereScale);

            var lightScale = Mathf.Lerp(0f, LIGHT_SCALE_END, value);
            // The light range starts at 10 instead of 0, so at an eased value of 0.5 the range is
            // 32.5 while the sphere and light scales are 15.
            ExplosionLight.range = Mathf.Lerp(LIGHT_RANGE_START, LIGHT_RANGE_END, value);
            ExplosionLight.transform.localScale = new Vector3(lightScale, lightScale, lightScale);

            yield return null;
        }
    }

    private void FadeOutFinished(Fader fader)
    {
        StartCoroutine(RoutineNextSceneDelay());
    }
    
    private System.Collections.IEnumerator RoutineNextSceneDelay()
    {
        // A half-second hold on the finished fade before the credits scene loads.
        yield return new WaitForSeconds(0.5f);

        //Load next scene
        SceneManager.LoadScene(Constants.Scenes.Credits);
    }
    #endregion ==============================================================END
}
