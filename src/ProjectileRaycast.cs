/*
 * Moves a projectile by hand each physics step and finds hits with casts instead of Rigidbody
 * contacts. Initiate picks a thin single-ray check when HitRadius is about zero and a
 * capsule-plus-sphere check otherwise; SetupAttackLayers picks the matching layer mask. After
 * launch, RoutineFly advances the position by a fixed velocity, in world space or in the camera
 * plane's local space, and runs a check. The capsule check records each struck HitCollider in
 * HitList so it is damaged once per flight. Terrain contacts, and any thin-ray hit, explode and
 * kill the projectile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ProjectileRaycast.
/// Infinitely fast.
/// </summary>
public class ProjectileRaycast : Projectile
{
    [SerializeField]
    private Transform RayHitOriginTrans;
    [SerializeField]
    private float RayLength = 0.5f;
    [SerializeField]
    private float HitRadius = 0.2f;
    [SerializeField]
    private float TerrainHitRadius = 0.1f;

    [SerializeField]
    private bool UsesProjectileDepth = true;

    /// <summary>
    /// Half-width of the capsule along the origin's right axis, used when UsesProjectileDepth is
    /// set.
    /// </summary>
    private const float ProjectileDepth = 0.9f;

    private int TargetLayerMask { get; set; }

    private int TerrainLayerMask { get; set; }

    private Vector2 OutOfBoundsSize { get; set; }

    /// <summary>
    /// Targets already struck this flight; cleared at each launch so a pooled instance starts
    /// fresh.
    /// </summary>
    private List<HitCollider> HitList { get; set; }

    private Function UpdateCollisionFunction { get; set; }

    #region Initiation

    public override void Initiate(RunnerStage runnerStage)
    {
        HitList = new List<HitCollider>();
        // A radius of about zero selects the thin raycast; any other radius selects the capsule
        // check.
        if (Mathf.Approximately(HitRadius, 0))
        {
            UpdateCollisionFunction = new Function(UpdateCollisionThin);
        }
        else
        {
            UpdateCollisionFunction = new Function(UpdateCollisionNormal);
        }

        base.Initiate(runnerStage);
    }

    public override void Fire(Vector3 pos, Vector3 dir, Vector3 upDir, Transform muzzleFlareParent, AttackerType attackerType, float speed, bool playFireSound = true, float damageMultiplier = 1)
    {
        //Just setting position.
        Position3D = pos;      
        // Position3D is set before base.Fire so the base logic starts from the fire point.
        base.Fire(pos, dir, upDir, muzzleFlareParent, attackerType, speed, playFireSound, damageMultiplier);
    }

    protected override void SetupAttackLayers(AttackerType attackerType)
    {
        base.SetupAttackLayers(attackerType);

        TerrainLayerMask = ReferenceHolder.LayerMaskTerrain;

        // The thin check casts only against TargetLayerMask. The capsule check casts against
        // TargetLayerMask and, separately, against TerrainLayerMask, which is set for both.
        if (Mathf.Approximately(HitRadius, 0))
        {
            TargetLayerMask = ReferenceHolder.GetAttackLayerMask(attackerType);
        }
        else
        {
            TargetLayerMask = ReferenceHolder.GetAttackAndTerrainLayerMask(attackerType);
        }
    }

    protected override void RunLaunchEvents(float speed)
    {
        if (InvertsYAxis)
        {
            // A Dir.x of zero or more keeps the normal scale; a negative x uses the Y-inverted
            // scale.
            if (Dir.x >= 0)
            {
                transform.localScale = RunnerStage.ProjectileScaleNormal;
            }
            else
            {
                transform.localScale = RunnerStage.ProjectileScaleYInverted;
            }
        }
        StartCoroutine(RoutineFly(speed));
    }

    #endregion

    IEnumerator RoutineFly(float speed)
    {
        // Velocity is fixed at launch. Camera velocity is added only for free-flying projectiles,
        // since constrained ones move in the camera plane's own space.
        Vector3 velocity = Dir * speed;
        if (InheritsCameraVelocity && !IsConstrainedToCamera)
        {
            velocity += InheritedCameraVelocity;
        }
        HitList.Clear();
        // One check before the first wait catches targets already at the muzzle.
        UpdateCollisionFunction();

        while (IsAlive)
        {
            yield return RunnerStage.YieldFixedUpdate;

            //Projectile constrained to camera.
            if (IsConstrainedToCamera)
            {
                // Position is kept in the camera plane's local space and is converted to world
                // space each step through the transform of the camera plane body.
                Position = Position + velocity * Time.deltaTime;
                Position3D = RunnerStage.CameraPlaneRB.transform.TransformPoint(Position);
                RB.MovePosition(Position3D);
                Quaternion rot = GetRotationFromCamera;
                RB.MoveRotation(rot);

                Vector2 position2D = new Vector2(Position.x, Position.y);
                // The rect is centred on the projectile: position (10, 2) with ActiveViewSize (4,
                // 4) spans x 8 to 12 and y 0 to 4.
                Rect rect = new Rect(position2D - ActiveViewSize * 0.5f, ActiveViewSize);

                //In camera, so check collision.
                if (RunnerStage.ScreenController.CameraPlaneRect.Overlaps(rect))
                {
                    // Constrained projectiles use the capsule check whatever HitRadius selected. A
                    // rect that overlaps only the outer rect stays alive without checks; one
                    // outside both is killed.
                    UpdateCollisionNormal();
                }
                //Else just update screen.
                else if (RunnerStage.ScreenController.CameraPlaneOuterRect.Overlaps(rect))
                {
                    //Do nothing.
                }
                else
                {
                    Kill(new DamageData());
                }
            }
            else
            {
                Position3D = Position3D + velocity * Time.deltaTime;
                RB.MovePosition(Position3D);
                UpdateCollisionFunction();

                if (DestroyOffScreen)
                {
                    CheckIfInView.Invoke();
                }
            }
        }
    }

    private enum ProjectileRaycastHitType
    {
        None,
        Enemy,
        Terrain
    }

    //Call it in FixedUpdate when moving.
    //Use capsulecast to move along. It uses more performance but okay.
    private void UpdateCollisionNormal()
    {
        ProjectileRaycastHitType hitType = ProjectileRaycastHitType.None;
        HitCollider hitCol = null;
        float distance = float.PositiveInfinity;

        //Capsulecast from below.
        Vector3 top = RayHitOriginTrans.transform.position - transform.forward * RayLength;
        Vector3 bottom = Vector3.zero;
        if (UsesProjectileDepth)
        {
            bottom = RayHitOriginTrans.transform.right * ProjectileDepth;
        }
        // The cast starts RayLength behind the origin and sweeps RayLength forward, so with
        // RayLength 0.5 it covers the last half unit up to the origin. Without UsesProjectileDepth
        // both capsule ends coincide and it acts as a sphere cast. Triggers are included.
        RaycastHit[] enemyHits = Physics.CapsuleCastAll(top - bottom, top + bottom, HitRadius, transform.forward, RayLength, TargetLayerMask, QueryTriggerInteraction.Collide);

        Vector3 hitPoint = Vector3.zero;
        foreach (RaycastHit enemyHit in enemyHits)
        {
            HitCollider col = enemyHit.collider.GetComponent<HitCollider>();
            // The nearest HitCollider not already in HitList wins; colliders without the component
            // are skipped.
            if (col && enemyHit.distance < distance && !HitList.Contains(col))
            {
                hitType = ProjectileRaycastHitType.Enemy;
                distance = enemyHit.distance;
                hitPoint = enemyHit.point;
                hitCol = col;
            }
        }

        //Sphere raycast from top.
        RaycastHit terrainHit;
        // Terrain is only cast when no target was found, so a target in the same sweep takes
        // priority.
        if (hitType == ProjectileRaycastHitType.None && Physics.SphereCast(top, TerrainHitRadius, transform.forward, out terrainHit, RayLength, TerrainLayerMask, QueryTriggerInteraction.Collide))
        {
            distance = terrainHit.distance;
            hitPoint = terrainHit.point;
            hitType = ProjectileRaycastHitType.Terrain;
        }

        //If hit something.
        if (hitType != ProjectileRaycastHitType.None)
        {
            //local position
            bool attemptUndesirableHit = false;
            bool killbyExplosion = false;
            Vector3 localPosition = hitPoint - RayHitOriginTrans.localPosition; //position relative to parent.
            // A HitCollider on the Terrain layer is handled like terrain: explosion instead of
            // damage.
            if (hitCol != null && hitCol.Collider.gameObject.layer != Constants.Layers.Terrain)
            {
                HitList.Add(hitCol);
                //Should always hit, since terrain doesn't count.
                attemptUndesirableHit = HitTarget(hitCol, localPosition, transform.forward, transform.forward * distance);
            }
            else
            {
                // On the terrain path the projectile steps forward by the hit distance, explodes
                // there and dies. A target hit never sets killbyExplosion, so after HitTarget
                // nothing further happens here.
                killbyExplosion = true;
                attemptUndesirableHit = true;
            }

            //Kill by smaller explosion?
            if (attemptUndesirableHit)
            {
                //Explode if hit terrain or target of weaker collision.
                if (killbyExplosion)
                {
                    transform.position = transform.position + transform.forward * distance;
                    ExplodeProjectile(transform.position, false);
                    Kill(new DamageData());
                }
            }
        }
    }

    private void UpdateCollisionThin()
    {
        RaycastHit hit;
        //Layermask is way important.
        if (Physics.Raycast(RayHitOriginTrans.transform.position, transform.forward, out hit, RayLength, TargetLayerMask, QueryTriggerInteraction.Collide))
        {
            HitCollider otherHitCol = hit.collider.GetComponent<HitCollider>();
            if (otherHitCol)
            {
                // A HitCollider, if present, takes damage directly through DamageCollider. The
                // transform is then placed RayLength behind the hit point, and the projectile
                // explodes there and dies whether or not a HitCollider was found.
                DamageCollider.Collision(otherHitCol, hit.point, transform.forward);
            }

            transform.position = hit.point - transform.forward * RayLength;
            ExplodeProjectile(hit.point, false);
            Kill(new DamageData());
        }
    }
}
