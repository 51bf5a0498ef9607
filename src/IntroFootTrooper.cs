/*
 * Drives an intro trooper that, once told a wolfship has appeared, keeps turning on the ground
 * plane to face it and, after a delay, fires an effect at a fixed interval. Smashed sets State to
 * 1, which ends both the facing and firing loops on their next frame, then sends the trooper
 * spinning away from a given point until it has covered 80 units, after which it is destroyed.
 * Initiate must run before firing starts, because the stored RunnerStage is handed to every fire
 * effect. Every loop only advances while Stage.CanUpdate is true, so all of them pause with the
 * stage.
 */
using UnityEngine;
using System.Collections;

public class IntroFootTrooper : MonoBehaviour
{
    [SerializeField] private Animator Animator;
    [SerializeField] private PooledPTFX FirePTFX;

    /// <summary>
    /// 0 means active; any other value stops RoutineUpdate and RoutineFire.
    /// </summary>
    private int State { get; set; }
    private RunnerStage RunnerStage { get; set; }

    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
    }

    public void WolfshipAppeared(Wolfship wolfship, float fireDelay)
    {
        StartCoroutine(RoutineUpdate(wolfship, fireDelay));
    }

    IEnumerator RoutineUpdate(Wolfship wolfship, float fireDelay)
    {
        bool startedFiring = false;
        float fireTimer = 0f;
        while (State == 0)
        {
            if (Stage.CanUpdate)
            {
                // Both positions have Y set to 0, so the trooper only turns about the vertical
                // axis and never tilts toward the wolfship's height.
                Quaternion lookRot = Quaternion.LookRotation(new Vector3(wolfship.transform.position.x, 0f, wolfship.transform.position.z) - new Vector3(transform.position.x, 0f, transform.position.z), Vector3.up);
                // The Slerp factor eases rather than snaps: at 60 fps it is 9/60 = 0.15, so each
                // frame covers about 15% of the remaining angle.
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRot, Time.deltaTime * 9f);
                if (!startedFiring)
                {
                    fireTimer += Time.deltaTime;
                    if (fireTimer >= fireDelay)
                    {
                        fireTimer = 0f;
                        // startedFiring makes RoutineFire start once, while this loop keeps
                        // turning the trooper every frame.
                        startedFiring = true;
                        StartCoroutine(RoutineFire());
                    }
                }
            }
            yield return null;
        }
    }

    IEnumerator RoutineFire()
    {
        float fireTimer = 0f;
        float fireInterval = 0.2f;
        while (State == 0)
        {
            if (Stage.CanUpdate)
            {
                fireTimer += Time.deltaTime;
                if (fireTimer >= fireInterval)
                {
                    fireTimer = 0f;
                    FirePTFX.Go(RunnerStage);
                }
            }
            yield return null;
        }
    }

    public void Smashed(Vector3 flyPointCentre, float spinSpeedMultiplier)
    {
        State = 1;
        Animator.CrossFadeInFixedTime(Constants.AnimationStates.Fall, 0.35f);
        Vector3 flyDir = Calculations.GetDirBetween2Vectors(flyPointCentre, transform.position);
        StartCoroutine(RoutineFlyOff(flyDir, spinSpeedMultiplier));
    }

    IEnumerator RoutineFlyOff(Vector3 flyDir, float spinSpeedMultiplier)
    {
        float spinSpeed = -200f * spinSpeedMultiplier;
        // With a multiplier of 1 the trooper moves 9 units per second, so the 80-unit limit is
        // reached after about 8.9 seconds of unpaused time.
        float flySpeed = 9f * spinSpeedMultiplier;
        Vector3 velocity = flyDir * flySpeed;
        float distanceLimit = 80f;
        float distance = 0f;
        while (distance < distanceLimit)
        {
            if (Stage.CanUpdate)
            {
                transform.Rotate(Vector3.right, spinSpeed * Time.deltaTime, Space.Self);
                transform.position += velocity * Time.deltaTime;
                distance += flySpeed * Time.deltaTime;
            }
            yield return null;
        }
        Destroy(gameObject);
    }
}
