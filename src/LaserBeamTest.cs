/*
 * A test harness inside a RunnerStage. Awake initiates the laser beams as enemy attacks that
 * survive finishing, initiates optional particle effects, and can schedule a straight-line enemy
 * group. When IsOn is set, Backspace fires all beams and plays the effects. A later press first
 * stops the beams, waits for the longest fade plus 0.2 s, then fires again; IsWaiting ignores
 * presses during that wait.
 */
using System.Collections;
using UnityEngine;

public class LaserBeamTest : MonoBehaviour
{
    [SerializeField]
    private RunnerStage RunnerStage = null;

    [SerializeField]
    private LaserBeam[] LaserBeamArray = null;

    [SerializeField]
    private PooledPTFX[] PTFXArray = null;

    [SerializeField]
    private bool IsOn = false;



    [SerializeField]
    private StraightLineGroupSpawner StraightLineGroup = null;

    [SerializeField]
    private bool StraightLineGroupIsOn = false;

    private bool FirstTime { get; set; }
    private bool IsWaiting { get; set; }

    private void Awake()
    {
        FirstTime = true;

        foreach (var laserBeam in LaserBeamArray)
        {
            laserBeam.Initiate(RunnerStage, AttackerType.Enemy);
            // The beams are not destroyed when done, so the same instances can be fired again on
            // later presses.
            laserBeam.DestroyWhenFinished = false;
        }

        if (PTFXArray != null)
        {
            foreach (var ptfx in PTFXArray)
            {
                ptfx.Initiate(null, RunnerStage);
            }
        }

        if (StraightLineGroupIsOn)
        {
            StartCoroutine(RoutineStartUpStraightLineGroupDelay());
        }
    }

    private IEnumerator RoutineStartUpStraightLineGroupDelay()
    {
        // After a 1 s delay, the ClawFighter pool is added before the group launches along the
        // main route's axes.
        yield return new WaitForSeconds(1f);

        RunnerStage.ObjectPool.AddEnemyPool(PooledEnemyType.ClawFighter, true);
        StraightLineGroup.Go(RunnerStage, RunnerStage.MainRouteData.RightDir, RunnerStage.MainRouteData.UpDir, RunnerStage.MainRouteData.ForwardDir);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            // Effects play only when the press is accepted, the same as the beams.
            if (!IsWaiting && IsOn)
            {
                StartCoroutine(RoutineFireAgain());
                if (PTFXArray != null)
                {
                    foreach (var ptfx in PTFXArray)
                    {
                        ptfx.Go(RunnerStage, true);
                    }
                }
            }
        }
    }

    private IEnumerator RoutineFireAgain()
    {
        // The first firing skips the stop-and-wait step, because nothing is active yet.
        if (!FirstTime)
        {
            IsWaiting = true;

            var waitDuration = 0f;
            foreach (var laserBeam in LaserBeamArray)
            {
                laserBeam.Stop();

                // The wait covers the slowest fade: fades of 0.5 and 1.2 give a 1.4 s wait.
                if (laserBeam.FadeDuration > waitDuration)
                    waitDuration = laserBeam.FadeDuration;
            }

            yield return new WaitForSeconds(waitDuration + 0.2f);
        }
        else
        {
            FirstTime = false;
        }

        IsWaiting = false;

        foreach (var laserBeam in LaserBeamArray)
        {
            laserBeam.Fire(transform, 1f, true, false, 0f, null);
        }
    }
}
