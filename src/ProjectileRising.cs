/*
 * Adds a delayed, constant acceleration on top of the physics projectile. After the base launch, a
 * coroutine waits RiseDelay seconds of running stage time. Then, each fixed step, it pushes the
 * body along the route's up direction using a gravity value drawn once per launch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ProjectileRising.
/// Do not use with stage wrapping.
/// </summary>
public class ProjectileRising : ProjectilePhysics
{
    [SerializeField]
    private float RiseDelay;

    [SerializeField]
    private float GravityMin = -10;

    [SerializeField]
    private float GravityMax = -5;

    protected override void RunLaunchEvents(float speed)
    {
        base.RunLaunchEvents(speed);
        StartCoroutine(RoutineRise());
    }

    IEnumerator RoutineRise()
    {
        //0: wait, 1: rise.
        int state = Mathf.Approximately(RiseDelay, 0) ? 1 : 0;
        float timer = 0;
        // Example: gravity -7 gives an acceleration of 7 along UpDir, so the default negative
        // range makes the projectile rise.
        float gravity = Random.Range(GravityMin, GravityMax);
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        //Wait a little longer.
                        timer += Time.deltaTime;
                        // Time.deltaTime in this fixed-step loop is the physics step, so RiseDelay
                        // 0.5 with 0.02 steps waits 25 steps; a paused stage stops the timer.
                        if (timer >= RiseDelay)
                        {
                            timer = 0;
                            ++state;
                        }
                        break;
                    case 1:
                        //Rise up.
                        RB.AddForce(gravity * -RunnerStage.MainRouteData.UpDir, ForceMode.Acceleration);
                        break;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }
}
