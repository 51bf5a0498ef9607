/*
 * Runs a fire particle effect for five seconds of stage time. Calling Go again while active resets
 * the countdown to five without starting a second coroutine, which extends the fire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SurfaceFire : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem PTFX;
    public Transform CentralPointTrans;

    private float Countdown { get; set; }
    public bool IsActive { get; set; }
    private const float Lifespan = 5f;
    private RunnerStage RunnerStage { get; set; }

    public void Go(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        Countdown = Lifespan;
        if (IsActive == false)
        {
            IsActive = true;
            PTFX.Play();

            StartCoroutine(RoutineUpdate());
        }
    }
    private IEnumerator RoutineUpdate()
    {
        // The countdown advances only while Stage.CanUpdate is true, so the fire lasts longer
        // while updates are paused.
        while (Countdown > 0f)
        {
            if (Stage.CanUpdate)
            {
                Countdown = Mathf.MoveTowards(Countdown, 0f, Time.deltaTime);
            }
            yield return null;
        }
        // Stopping the effect and clearing IsActive lets the next Go start a new run.
        PTFX.Stop();
        IsActive = false;
    }
}
