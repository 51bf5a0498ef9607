/*
 * A heal orb that flies to an elite guard and heals it on contact. Go starts the particles, trail
 * and light, then a coroutine speeds the orb from 5 to 11 units/s over one second while steering
 * its velocity toward the guard's central point. Camera velocity is added so the orb keeps pace
 * with the moving view. Within 2 units an extra pull draws it in, and at 0.4 units it calls
 * ReceiveHeal. If the guard dies or is destroyed first, no heal happens. Either way, the effects
 * fade and the object is destroyed 1.5 seconds later.
 */
using System.Collections;
using UnityEngine;

public class ValkyrieHealOrb : MonoBehaviour
{
    [SerializeField] ParticleSystem PTFX = null;
    [SerializeField] TrailRenderer Trail = null;
    [SerializeField] LightControl Light = null;

    const float CollectDistance = 0.4f;

    public void Go(EliteGuardDuo eliteGuard, Vector3 initialDir)
    {
        PTFX.Play();
        Trail.emitting = true;
        Light.Initiate();
        Light.FadeInLight(0.05f);
        StartCoroutine(RoutineFlyIntoGuard(eliteGuard, eliteGuard.RunnerStage, initialDir));
    }
    private IEnumerator RoutineFlyIntoGuard(EliteGuardDuo eliteGuard, RunnerStage runnerStage, Vector3 initialDir)
    {
        float speedTime = 0f;
        float speedStart = 5f;
        float speedTarget = 11f;
        Vector3 velocity = initialDir * speedStart;
        float speedUpDuration = 1f;
        float acc = 4f;
        float suckInDistanceMax = 2f;
        float suckInDistanceMult = 1f / suckInDistanceMax;
        float suckInSpeedMin = 1f;
        float suckInSpeedMax = 6f;

        bool isActive = true;
        // The null check also ends the flight if the guard's object has been destroyed.
        while (isActive == true && eliteGuard != null && eliteGuard.IsAlive == true)
        {
            if (Stage.CanUpdate == true)
            {
                speedTime = Mathf.MoveTowards(speedTime, 1f, Time.deltaTime / speedUpDuration);
                float speed = Mathf.Lerp(speedStart, speedTarget, speedTime);

                Vector3 desiredVelocity = Calculations.GetDirBetween2Vectors(transform.position, eliteGuard.CentralPoint) * speed;
                // Velocity turns toward the target at speed × 4 units/s², which is 20 at launch.
                // This lets the outward launch curve back toward the guard.
                velocity = Vector3.MoveTowards(velocity, desiredVelocity, Time.deltaTime * speed * acc);
                transform.position += (velocity + runnerStage.CameraVelocity) * Time.deltaTime;

                float distance = Vector3.Distance(transform.position, eliteGuard.CentralPoint);
                if (distance < suckInDistanceMax)
                {
                    // The pull grows as the orb closes in: 1 unit/s at 2 units away, 3.5 at 1
                    // unit, and 6 at contact.
                    float dist = Mathf.Clamp(suckInDistanceMax - distance, 0f, suckInDistanceMax);
                    float suckInSpeed = Mathf.Lerp(suckInSpeedMin, suckInSpeedMax, dist * suckInDistanceMult);
                    transform.position = Vector3.MoveTowards(transform.position, eliteGuard.CentralPoint, Time.deltaTime * suckInSpeed);

                    // The collect test uses the distance measured before this frame's pull.
                    if (distance <= CollectDistance)
                    {
                        eliteGuard.ReceiveHeal();
                        isActive = false;
                    }
                }
            }
            yield return null;
        }

        PTFX.Stop();
        Trail.emitting = false;
        Light.FadeOutLight(0.4f);
        yield return new WaitForSeconds(1.5f);
        Destroy(gameObject);
    }
}
