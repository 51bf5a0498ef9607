/*
 * Sprays blood over time through the stage's GoreManager in one of two patterns chosen by
 * SprayShape: points on a ring around the object, or directions randomized within a cone around
 * its forward axis. Go sets IsActive and starts the matching coroutine. Each routine runs once per
 * frame while IsActive is set, advancing its timers only when Stage.CanUpdate is true. It ends
 * when Stop clears the flag or, if SprayDuration is positive, once that much updating time has
 * passed.
 */
using System.Collections;
using UnityEngine;

public class BloodBurst : MonoBehaviour
{
    private enum BloodBurstShape
    {
        Circle, Cone
    }

    [SerializeField] private BloodBurstShape SprayShape;
    [SerializeField] private BloodSpraySize SpraySize;
    [SerializeField] private BloodSprayType SprayType;

    [SerializeField] private float SprayRadius = 0.5f;
    [SerializeField] private float RadiusThicknessMultiplierMin = 0.7f;

    [SerializeField] private float SprayConeAngle = 25.0f;

    [SerializeField] private float SprayDuration = 0.3f;
    [SerializeField] private int BloodBurstsPerInterval = 1;

    private bool IsActive { get; set; }


    public void Go(Stage stage)
    {
        IsActive = true;

        switch (SprayShape)
        {
            case BloodBurstShape.Circle:
                StartCoroutine(RoutineCircularBloodBurst(stage));
                break;

            case BloodBurstShape.Cone:
                StartCoroutine(RoutineConeBloodBurst(stage));
                break;
        }

    }

    public void Stop()
    {
        IsActive = false;
    }

    private IEnumerator RoutineCircularBloodBurst(Stage stage)
    {
        GoreManager goreManager = stage.GoreManager;

        // Bursts are at least 0.075 s apart; the check runs per frame and the timer resets to
        // zero, so any overshoot is dropped and real spacing rounds up to frame boundaries.
        const float spawnInterval = 0.075f;

        const float angle360 = 360.0f;

        float overallTimer = 0.0f;
        // Starting above the interval makes the first burst fire on the first updating frame.
        float sprayTimer = 10.0f;
        float angle = Random.Range(0.0f, angle360);

        

        while (IsActive == true)
        {
            if (Stage.CanUpdate == true)
            {
                // A SprayDuration of zero or less sets no time limit, so the burst runs until
                // Stop.
                if (SprayDuration > 0.0f)
                {
                    overallTimer += Time.deltaTime;
                    if (overallTimer >= SprayDuration)
                    {
                        // Clearing the flag here still lets this frame's spawn run; the loop exits
                        // at the next check.
                        IsActive = false;
                    }
                }

                sprayTimer += Time.deltaTime;
                if (sprayTimer >= spawnInterval)
                {
                    for (int count = 0; count < BloodBurstsPerInterval; count++)
                    {
                        // Rotating world up about the main route's forward axis gives a direction
                        // on a ring at right angles to the route.
                        Vector3 dir = Quaternion.AngleAxis(angle, stage.MainRouteForward) * Vector3.up;
                        float radius = SprayRadius;
                        // With the minimum at 1 the radius stays at SprayRadius; otherwise each
                        // point falls between SprayRadius times the minimum and SprayRadius, e.g.
                        // 0.5 × 0.7 = 0.35 up to 0.5.
                        if (Mathf.Approximately(RadiusThicknessMultiplierMin, 1.0f) == false)
                        {
                            radius *= Random.Range(RadiusThicknessMultiplierMin, 1.0f);
                        }
                        Vector3 pos = transform.position + dir * radius;

                        goreManager.SprayIndividual(SprayType, SpraySize, pos, dir);
                    }

                    sprayTimer = 0.0f;
                    // Each step moves the ring angle 50 to 130 degrees and wraps at 360; e.g. 330
                    // + 80 = 410 becomes 50.
                    angle += Random.Range(50.0f, 130.0f);
                    if (angle >= angle360)
                    {
                        angle -= angle360;
                    }
                }
            }


            yield return null;
        }
    }

    private IEnumerator RoutineConeBloodBurst(Stage stage)
    {
        GoreManager goreManager = stage.GoreManager;

        const float spawnInterval = 0.09f;

        float overallTimer = 0.0f;
        float sprayTimer = 10.0f;

        while (IsActive == true)
        {
            if (Stage.CanUpdate == true)
            {
                if (SprayDuration > 0.0f)
                {
                    overallTimer += Time.deltaTime;
                    if (overallTimer >= SprayDuration)
                    {
                        IsActive = false;
                    }
                }

                sprayTimer += Time.deltaTime;
                if (sprayTimer >= spawnInterval)
                {
                    for (int count = 0; count < BloodBurstsPerInterval; count++)
                    {
                        // The result of GetRandomInsideCone is applied to forward as a rotation;
                        // every spray in one interval starts at the object's own position.
                        Vector3 dir = Calculations.GetRandomInsideCone(SprayConeAngle, transform.forward, transform.up) * transform.forward;
                        goreManager.SprayIndividual(SprayType, SpraySize, transform.position, dir);
                    }

                    sprayTimer = 0.0f;
                }
            }


            yield return null;
        }
    }

    /// <summary>
    /// Only the circle shape draws gizmos: a bright sphere at SprayRadius and a darker one at the
    /// minimum radius, bounding where spray points can land.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (SprayShape == BloodBurstShape.Circle)
        {
            Gizmos.color = new Color(1.0f, 0.3f, 0.3f, 1.0f);
            Gizmos.DrawWireSphere(transform.position, SprayRadius);

            Gizmos.color = new Color(0.7f, 0.0f, 0.0f, 0.7f);
            Gizmos.DrawWireSphere(transform.position, SprayRadius * RadiusThicknessMultiplierMin);
        }
    }
}
