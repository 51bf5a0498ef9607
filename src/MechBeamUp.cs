/*
 * Plays the spotlight, particle and sound sequence for a character leaving by beam or arriving by
 * beam at a spawn point. Initiate must run first: it caches the spotlight's authored angle and
 * intensity, then zeroes them, and every later fade lerps between zero and those cached values.
 * BeamUp and BeamDown aim the rig at the target and run a timed state machine that opens the
 * spotlight and steps through waits and effects. Each then hands off to RoutineCloseBeam, which
 * fades the light out, waits the given delay and calls the finish callback. The arrival path also
 * starts RoutineAppearLightning, which spawns Therion through the player's control.
 */
using UnityEngine;

public class MechBeamUp : MonoBehaviour
{
    [SerializeField] Light Spotlight;
    [SerializeField] PooledPTFX BeamUpPTFX;
    [SerializeField] PooledPTFX BeamDownPTFX;
    [SerializeField] PooledPTFX PilotAppearPTFX;
    [SerializeField] PooledPTFX PilotVanishPTFX;
    [SerializeField] PooledPTFX PilotAppearLightning;
    [SerializeField] SoundData BeamUpSound;

    [SerializeField] FlickeringLight AppearLight;

    const float SpotlightExpandDuration = 1;

    float SpotlightAngleBase { get; set; }
    float SpotlightIntensityBase { get; set; }

    Vector3 TargetSpawnPos { get; set; }

    Stage Stage { get; set; }

    public void Initiate(Stage stage)
    {
        SpotlightAngleBase = Spotlight.spotAngle;
        SpotlightIntensityBase = Spotlight.intensity;

        Spotlight.intensity = 0;
        Spotlight.spotAngle = 0;

        Stage = stage;

        // AppearLight is optional here, but RoutineAppearLightning uses it without a check, so
        // BeamDown needs it assigned.
        if (AppearLight != null)
        {
            AppearLight.Initiate();
        }
    }

    public void BeamUp(Vector3 targetSpawnPos, Function beamUpDissolveCharacterFunction, Function finishedFunction)
    {
        TargetSpawnPos = targetSpawnPos;

        transform.LookAt(targetSpawnPos);

        StartCoroutine(RoutineBeamUp(beamUpDissolveCharacterFunction, finishedFunction));
    }

    public void BeamDown(Vector3 targetSpawnPos, Function finishedFunction)
    {
        TargetSpawnPos = targetSpawnPos;

        transform.LookAt(targetSpawnPos);

        StartCoroutine(RoutineBeamDown(finishedFunction));
    }

    System.Collections.IEnumerator RoutineBeamDown(Function finishedFunction)
    {
        Spotlight.enabled = true;

        int state = 0;
        float timer = 0;
        bool beamDownPTFXStarted = false;

        // States: 0 opens the light over one second, 1 waits 1.2 s, 2 waits 0.4 s; adding the
        // one-second close and its 2 s delay, the callback fires about 5.6 s after the call when
        // updates are not paused.
        while (state < 3)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / SpotlightExpandDuration);

                        var t = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                        Spotlight.intensity = Mathf.Lerp(0, SpotlightIntensityBase, t);
                        Spotlight.spotAngle = Mathf.Lerp(0, SpotlightAngleBase, t);

                        // Beam-down particles start halfway through the opening, and the flag
                        // keeps them from restarting on later frames.
                        if (!beamDownPTFXStarted && timer >= .5f)
                        {
                            BeamDownPTFX.Go(Stage, true);
                            beamDownPTFXStarted = true;
                        }

                        // MoveTowards clamps the timer to exactly 1, so this check is reached at
                        // the end of the opening.
                        if (Mathf.Approximately(timer, 1))
                        {
                            timer = 0;
                            Stage.SoundPlayer.PlaySound(BeamUpSound);
                            state++;
                        }
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        if (timer >= 1.2f)
                        {
                            BeamDownPTFX.Stop(.3f);
                            // The lightning sequence runs alongside the remaining state and the
                            // closing fade, its 1.4 s wait matching the 0.4 s state plus the 1 s
                            // fade.
                            StartCoroutine(RoutineAppearLightning(TargetSpawnPos + Vector3.up * .25f));

                            timer = 0;
                            state++;
                        }
                        break;
                    case 2:
                        timer += Time.deltaTime;
                        if (timer >= 0.4f)
                        {
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }

        StartCoroutine(RoutineCloseBeam(2, finishedFunction));
    }

    System.Collections.IEnumerator RoutineBeamUp(Function beamUpDissolveCharacterFunction, Function finishedFunction)
    {
        Spotlight.enabled = true;

        int state = 0;
        float timer = 0;
        // States: 0 opens the light and starts the beam, 1 waits 0.5 s before dissolving the
        // character, 2 waits 1 s before stopping the particles, 3 waits 0.4 s; with the 1 s close
        // and 0.5 s delay the callback comes about 4.4 s after the call.
        while (state < 4)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / SpotlightExpandDuration);

                        var t = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                        Spotlight.intensity = Mathf.Lerp(0, SpotlightIntensityBase, t);
                        Spotlight.spotAngle = Mathf.Lerp(0, SpotlightAngleBase, t);

                        if (Mathf.Approximately(timer, 1))
                        {
                            BeamUpPTFX.Go(Stage, true);
                            Stage.SoundPlayer.PlaySound(BeamUpSound);

                            timer = 0;
                            state++;
                        }
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        if (timer >= 0.5f)
                        {
                            // Called without a null check, so this callback must be supplied.
                            beamUpDissolveCharacterFunction();

                            timer = 0;
                            state++;
                        }
                        break;
                    case 2:
                        timer += Time.deltaTime;
                        if (timer >= 1)
                        {
                            BeamUpPTFX.Stop(.6f);

                            timer = 0;
                            state++;
                        }
                        break;
                    case 3:
                        timer += Time.deltaTime;
                        if (timer >= 0.4f)
                        {
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }

        StartCoroutine(RoutineCloseBeam(.5f, finishedFunction));
    }

    System.Collections.IEnumerator RoutineCloseBeam(float finishDelay, Function finishedFunction)
    {
        const float totalDuration = 1;

        float timer = 0;
        while (timer < totalDuration)
        {
            if (Stage.CanUpdate)
            {
                // The timer runs 0 to 1 over SpotlightExpandDuration and the ease is fed 1 -
                // timer, so the light shrinks from full back to zero, mirroring the opening.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / SpotlightExpandDuration);

                var t = Calculations.GetEaseValue(1 - timer, EaseType.EaseInOutSine);
                Spotlight.intensity = Mathf.Lerp(0, SpotlightIntensityBase, t);
                Spotlight.spotAngle = Mathf.Lerp(0, SpotlightAngleBase, t);
            }

            yield return null;
        }

        // The light is switched off before the delay, so finishedFunction runs after the beam is
        // already dark.
        Spotlight.enabled = false;

        yield return new WaitForSeconds(finishDelay);

        finishedFunction?.Invoke();
    }

    System.Collections.IEnumerator RoutineAppearLightning(Vector3 pos)
    {
        // Requires the stage to carry a RunnerStage component, used below to spawn Therion.
        var runnerStage = Stage.GetComponent<RunnerStage>();

        PilotAppearPTFX.transform.position = pos;
        PilotAppearPTFX.Go(Stage, true);

        yield return new WaitForSeconds(1.4f);

        // Detaching leaves the lightning at the world spawn point even if this rig moves.
        PilotAppearLightning.transform.SetParent(null);
        PilotAppearLightning.transform.position = TargetSpawnPos;
        PilotAppearLightning.transform.localEulerAngles = new Vector3(270, 0, 0);

        PilotAppearLightning.Go(Stage, true);

        Stage.ShakeCamera(.14f, .22f);
        Stage.CreateFlashFade(FaderColour.White, .4f, .15f);

        runnerStage.Player.PlayerControl.SpawnTherion(TargetSpawnPos, true);

        var therion = runnerStage.PlayerControl.Therion;

        // Places the light 0.3 in front of and 0.3 above the newly spawned Therion.
        AppearLight.transform.position = therion.transform.position + therion.transform.forward * .3f + Vector3.up * .3f;
        AppearLight.Play();
        yield return new WaitForSeconds(1.15f);

        // The light fades over one second while the lightning stops over 0.2 s.
        AppearLight.FadeOutLight(1);

        PilotAppearLightning.Stop(.2f);
    }
}
