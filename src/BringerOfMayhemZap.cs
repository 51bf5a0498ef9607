/*
 * Draws a short lightning arc from the player to an enemy collider and deals damage through it.
 * Zap starts one coroutine at a time. Each updated frame, the coroutine re-aims three spline
 * points, retriggers the spline at random intervals and applies damage ticks. The arc ends after
 * three ticks, when the player or target dies, when the target collider is cleared, or when
 * IsActive is cleared from outside. Initiate must run first, since it gives the spline the stage
 * camera and puts it in manual mode; the coroutine then fires it with Trigger.
 */
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.ThunderAndLightning;
using UnityEngine;

public class BringerOfMayhemZap : MonoBehaviour
{
    private const float ZapDuration = 0.5f;
    private const float HitRadius = 0.8f;

    [SerializeField] private LightningSplineScript LightningSpline;
    [SerializeField] private PooledPTFX LightningSphere;
    /// <summary>
    /// Points 0 and 1 are bent control points between player and target, and point 2 sits on the
    /// target.
    /// </summary>
    [SerializeField] private Transform[] ZapPointArray;
    [SerializeField] private DamageCollider DamageCollider;
    [SerializeField] private SoundData ZapSound;

    private RunnerStage RunnerStage { get; set; }
    public HitCollider TargetHitCollider { get; set; }
    /// <summary>
    /// Guards against overlapping arcs. Setting it false elsewhere ends the loop at the next
    /// resume.
    /// </summary>
    public bool IsActive { get; set; }
    private Player Player { get; set; }

    public void Initiate(Player player, RunnerStage runnerStage)
    {
        Player = player;
        RunnerStage = runnerStage;

        LightningSpline.Camera = runnerStage.CamStage.Cam;
        LightningSphere.Initiate(null, runnerStage);
        LightningSpline.ManualMode = true;
    }

    /// <summary>
    /// Returns true and plays the sound only when a new arc starts. Returns false while one is
    /// still running.
    /// </summary>
    public bool Zap(HitCollider targetHitCollider, int bendDir, float zapDistanceMax)
    {
        if (IsActive == false)
        {
            IsActive = true;

            RunnerStage.SoundPlayer.PlaySound(ZapSound);
            StartCoroutine(RoutineLightning(targetHitCollider, bendDir, zapDistanceMax));

            return true;
        }

        return false;
    }

    private IEnumerator RoutineLightning(HitCollider targetHitCollider, int bendDir, float zapDistanceMax)
    {
        //Zap values
        float timer = 1f;
        // timer starts at 1 with a target of 0, so the spline triggers on the first updated frame.
        float timeTarget = 0;
        float intervalMin = LightningSpline.IntervalRange.Minimum;
        float intervalMax = LightningSpline.IntervalRange.Maximum;
        // Random fractions of the player-to-target line where the two bend points sit, one near a
        // third and one near two thirds.
        float distanceMult_0 = Random.Range(0.3f, 0.4f);
        float distanceMult_1 = Random.Range(0.6f, 0.7f);

        LightningSphere.Go(RunnerStage);

        //Damge values
        float damageTickInterval = 0.12f;
        float damageTickTimer = 0;

        Vector3 targetPos = targetHitCollider.CentralPoint;
        float hitDistance = 0f;
        // The ray below reaches only zapDistanceMax, so any hitDistance it records stays under
        // this limit.
        float maxDistance = zapDistanceMax + 1.8f;
        int hitLimit = 3; //Because there are 3 zap nodes, meaning the enemy will take damage 3 times
        TargetHitCollider = targetHitCollider;

        // Sideways offsets as fractions of the current arc length.
        float zapOffsetDistanceMult0 = Random.Range(0.14f, 0.18f);
        float zapOffsetDistanceMult1 = Random.Range(0.06f, 0.1f);

        bool hasHit = false;

        while (IsActive && Player.IsAlive && hitLimit > 0 && TargetHitCollider != null && TargetHitCollider.Parent.IsAlive && hitDistance < maxDistance)
        {
            if (RunnerStage.CanUpdate)
            {
                var origin = Player.CentralPoint;

                int mask = RunnerStage.ReferenceHolder.LayerMaskEnemyHit;
                // When the ray to the target's centre misses its collider, targetPos and
                // hitDistance keep their previous values; targetPos starts at the collider's
                // central point.
                var raycastHitArray = Physics.RaycastAll(Player.CentralPoint, Calculations.GetDirBetween2Vectors(Player.CentralPoint, TargetHitCollider.CentralPoint), zapDistanceMax, mask, QueryTriggerInteraction.Ignore);
                foreach (var raycastHit in raycastHitArray)
                {
                    if (raycastHit.collider == TargetHitCollider.Collider)
                    {
                        targetPos = raycastHit.point;
                        hitDistance = raycastHit.distance;
                    }
                }

                //Transform this transform towards the hit point
                transform.position = origin;
                var dirTarget = targetPos - origin;
                transform.rotation = Quaternion.LookRotation(dirTarget);

                float dis = Vector3.Distance(origin, targetPos);
                // Rotating forward by 90 degrees about the route's forward gives a sideways axis.
                // Point 0 is pushed along bendDir and point 1 the opposite way, which gives an S
                // shape; e.g. at a distance of 10 with a multiplier of 0.16, point 0 moves 1.6
                // units.
                var adjDir = Quaternion.AngleAxis(90, RunnerStage.MainRouteForward) * transform.forward;
                ZapPointArray[0].transform.position = Vector3.Lerp(origin, targetPos, distanceMult_0) + adjDir * dis * zapOffsetDistanceMult0 * bendDir;
                ZapPointArray[1].transform.position = Vector3.Lerp(origin, targetPos, distanceMult_1) + adjDir * dis * zapOffsetDistanceMult1 * -bendDir;
                ZapPointArray[2].transform.position = targetPos;

                timer += Time.deltaTime;
                // Retriggers the lightning at a fresh random delay within the spline's own
                // interval range.
                if (timer >= timeTarget)
                {
                    LightningSpline.Trigger();
                    timer = 0f;
                    timeTarget = Random.Range(intervalMin, intervalMax);
                }

                damageTickTimer += Time.deltaTime;
                if (damageTickTimer >= damageTickInterval)
                {
                    damageTickTimer = 0;

                    // Direction from the contact point toward the collider's centre.
                    var dir = Calculations.GetDirBetween2Vectors(targetPos, TargetHitCollider.CentralPoint);
                    var result = DamageCollider.Collision(TargetHitCollider, targetPos, dir);

                    // Energy is granted only once per arc, on the first successful hit.
                    if (hasHit == false && result == HitResultType.Success)
                    {
                        hasHit = true;
                        Player.Energy += Constants.Player.EnergyBoMZap;
                    }

                    // Counts ticks, not successes, so the arc lasts about three 0.12-second ticks,
                    // roughly 0.36 seconds of updated time.
                    hitLimit--;
                }
            }

            yield return null;
        }

        // Runs on every exit from the loop, so a later Zap can start again.
        TargetHitCollider = null;
        IsActive = false;
        LightningSphere.Stop(0.2f);
    }
}
