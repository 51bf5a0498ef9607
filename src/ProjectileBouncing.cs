/*
 * Moves a projectile in a straight line and bounces it off surfaces. FixedUpdate advances it along
 * Dir at the launch speed and raycasts ahead. On a hit, Dir is reflected and flattened to the
 * route, and the projectile explodes on reaching BounceLimit bounces. For its first 0.4 s it grows
 * from quarter scale with colliders off and bounces only off basic terrain. After that, colliders
 * are on and enemies bounce it too. Strong non-lethal hits against its heading also turn it
 * around.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBouncing : Projectile
{
    [SerializeField]
    private float RaycastDistance = 0.5f;
    [SerializeField]
    private float RaycastBackwardsOffset = 0.25f;

    [SerializeField]
    private int BounceLimit = 6;
    private int BounceCount { get; set; }

    private float Speed { get; set; }
    private int BounceLayerMask { get; set; }
    private float RayCastDistance { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // The ray starts RaycastBackwardsOffset behind Position, so the offset is added to its
        // length. Example: 0.5 + 0.25 gives 0.75, reaching 0.5 ahead.
        RaycastDistance += RaycastBackwardsOffset;
    }

    protected override void RunLaunchEvents(float speed)
    {
        BounceCount = 0;
        BounceLayerMask = ReferenceHolder.LayerMaskBasicTerrain;

        base.RunLaunchEvents(speed);

        Speed = speed;

        // Colliders stay off until RoutineGrow finishes.
        EnableAllColliders(false);

        StartCoroutine(RoutineGrow());
    }

    protected override void Update()
    {
        base.Update();

        if (IsAlive && Stage.CanUpdate)
        {
            UpdateDamageAccumulation();

            CheckIfInView();
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (Stage.CanUpdate)
        {
            if (IsAlive)
            {
                //Run BouncingProjectile Motion

                Position += Speed * Dir * Time.deltaTime;

                RB.MovePosition(Position);

                // Starting the ray behind Position lets a surface the projectile has just moved
                // into still be hit.
                if (Physics.Raycast(Position - Dir * RaycastBackwardsOffset, Dir, out RaycastHit hit, RaycastDistance, BounceLayerMask, QueryTriggerInteraction.Ignore))
                {
                    Vector3 v3 = Vector3.Reflect(Dir, hit.normal);

                    // The reflected direction is flattened against the route forward, so bounces
                    // stay in the play plane.
                    Dir = RunnerStage.GetFlattenedZDir(v3, MainRouteForward);

                    RB.MoveRotation(Quaternion.LookRotation(Dir));

                    BounceCount++;

                    // Example: with BounceLimit 6, the sixth bounce explodes the projectile.
                    if (BounceCount >= BounceLimit)
                    {
                        RemoveInstantlyAndExplode();
                    }
                }
            }
        }
    }

    private IEnumerator RoutineGrow()
    {
        float duration = 0.4f;
        float timer = 0;
        float startSize = 0.25f;

        while (timer < 1 && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Timer runs from 0 to 1 over 0.4 s of updating time, eased out so growth slows
                // near the end.
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

                float fraction = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);

                // Scale goes from 0.25 to 1; halfway through the ease gives 0.625.
                float size = Mathf.Lerp(startSize, 1, fraction);

                transform.localScale = new Vector3(size, size, size);
            }

            yield return null;
        }

        // Only a projectile that survived the growth switches to the wider bounce mask and turns
        // its colliders on.
        if (IsAlive)
        {
            BounceLayerMask = ReferenceHolder.LayerMaskTerrainEnemy;
            EnableAllColliders(true);
        }     
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        if (damageData.ImpactLevel != ImpactLevelType.Weak)
        {
            // Only hits that oppose the travel turn it. Example: Dir (1,0,0) and HitDir3D (-1,0,0)
            // give dot -1, and the reflection is (-1,0,0).
            if (Vector3.Dot(Dir, damageData.HitDir3D) < 0)
            {
                Vector3 v3 = Vector3.Reflect(Dir, damageData.HitDir3D);

                Dir = RunnerStage.GetFlattenedZDir(v3, MainRouteForward);

                RB.MoveRotation(Quaternion.LookRotation(Dir));
            }
        }
    }
}
