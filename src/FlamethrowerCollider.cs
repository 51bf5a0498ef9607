/*
 * Moves one flame projectile that Flamethrower launches from the turret. Each fixed step it
 * advances along its direction at the parent's FireSpeed plus the camera velocity, and its damage
 * radius grows from CollisionRadiusStart to CollisionRadiusEnd. It stops once it has covered
 * FireDistance. During flight its layers are set from the attacker type, and they are reset to
 * Default when flight ends. Contact with a HitCollider on a permitted layer deals damage; contact
 * with anything else ends the flight. When surface fire is enabled, terrain raycasts spawn surface
 * fires both during flight and on contact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlamethrowerCollider : DamageColliderContact
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private SphereCollider Collider;
    [SerializeField]
    public SphereCollider TerrainCollider;

    /// <summary>
    /// The contact ray starts 0.5 units behind the sphere, measured along Dir.
    /// </summary>
    private const float SurfaceFireDetectionRayOffset = -0.5f;
    /// <summary>
    /// The contact ray length is the TerrainCollider radius plus 1.2.
    /// </summary>
    private const float SurfaceFireDetectionRadiusExtra = 1.2f;
    /// <summary>
    /// This is the accumulated distance between sideways terrain checks during flight.
    /// </summary>
    private const float SurfaceFireSpawnCheckDistanceInterval = 0.4f;

    private RunnerStage RunnerStage { get; set; }
    private Flamethrower Parent { get; set; }
    private Vector3 Dir { get; set; }
    /// <summary>
    /// Two directions perpendicular to Dir, one on each side. They are allocated only when surface
    /// fire is used, and every use is guarded by UsesSurfaceFire.
    /// </summary>
    private Vector3[] DirOffset90 { get; set; }

    private bool IsActive { get; set; }
    private PooledPTFXType ImpactPTFXType { get; set; }
    private AttackerType AttackerType { get; set; }
    private List<int> HitLayerList { get; set; }
    private int LayerMaskTerrain { get; set; }
    private SurfaceFirePool SurfaceFirePool { get; set; }
    private bool UsesSurfaceFire { get; set; }

    public void Initiate(RunnerStage runnerStage, Flamethrower parent, int damage, PooledPTFXType impactPTFXType, 
        AttackerType attackerType, Collider[] colliderIgnoreArray, bool usesSurfaceFire, SurfaceFireType surfaceFireType, 
        HitSoundType hitSoundType)
    {
        Parent = parent;

        RunnerStage = runnerStage;

        //////damage
        DamageCollider.Damage = damage;
        DamageCollider.HitSoundType = hitSoundType;

        DamageCollider.ActivateEntityList();

        ImpactPTFXType = impactPTFXType;

        AttackerType = attackerType;

        UsesSurfaceFire = usesSurfaceFire;

        if (usesSurfaceFire)
        {
            DirOffset90 = new Vector3[2];
            SurfaceFirePool = runnerStage.ObjectPool.SurfaceFireDictionary[surfaceFireType];
        }

        HitLayerList = RunnerStage.ReferenceHolder.GetHitLayers(attackerType);

        LayerMaskTerrain = runnerStage.ReferenceHolder.LayerMaskBasicTerrain;

        //////Ignore Collision with Turret
        if (colliderIgnoreArray != null)
        {
            // Both spheres ignore the given colliders, such as the turret's own, so the flame does
            // not hit its source.
            foreach (Collider c in colliderIgnoreArray)
            {
                Physics.IgnoreCollision(Collider, c);
                Physics.IgnoreCollision(TerrainCollider, c);
            }
        }
    }
    public void ChangeDamage(int newDamage)
    {
        DamageCollider.Damage = newDamage;
    }


    public void Fire(Vector3 origin, Vector3 dir, Vector3 forwardDir, float damageMultiplier)
    {
        // The check only prints a message; Fire carries on and starts another routine either way.
        if (IsActive)
        {
            print("Not enough flamethrower colliders!");
        }

        Dir = dir;

        if (UsesSurfaceFire)
        {
            // Rotating dir by 90° about the route's forward axis gives a sideways direction, and
            // its negation gives the opposite side.
            DirOffset90[0] = Quaternion.AngleAxis(90, forwardDir) * dir;
            DirOffset90[1] = -DirOffset90[0];
        }

        DamageCollider.DamageMultiplier = damageMultiplier;

        DamageCollider.EntityList.Clear();

        StartCoroutine(RoutineFire(origin));
    }
    private IEnumerator RoutineFire(Vector3 origin)
    {
        // Both the transform and the rigidbody are set so the body starts at the origin instead of
        // moving over from where its last flight ended.
        transform.position = origin;
        RB.position = origin;
        Vector3 pos = origin;

        Collider.radius = Parent.CollisionRadiusStart;

        switch (AttackerType)
        {
            case AttackerType.Player:
                Collider.gameObject.layer = Constants.Layers.PlayerAttack;
                break;
            case AttackerType.Enemy:
                Collider.gameObject.layer = Constants.Layers.EnemyAttack;
                break;
            case AttackerType.Neutral:
                Collider.gameObject.layer = Constants.Layers.NeutralAttack;
                break;
        }

        TerrainCollider.gameObject.layer = Constants.Layers.CollidesWithTerrain;

        IsActive = true;

        float distanceTravelled = 0;
        // This converts travelled distance into a 0–1 fraction. For example, with FireDistance 5,
        // after 2.5 units the fraction is 0.5 and the radius is lerp(0.1, 1, 0.5) = 0.55.
        float distanceMult = 1f / Parent.FireDistance;

        float surfaceFireDistance = 0;

        while (IsActive)
        {
            if (Stage.CanUpdate)
            {
                // The position includes the camera velocity, but distanceTravelled counts only
                // FireSpeed, so range is measured relative to the moving camera.
                pos += (Dir * Parent.FireSpeed + RunnerStage.CameraVelocity) * Time.deltaTime;
                RB.MovePosition(pos);
                distanceTravelled += Parent.FireSpeed * Time.deltaTime;

                float distanceT = distanceTravelled * distanceMult;
                Collider.radius = Mathf.Lerp(Parent.CollisionRadiusStart, Parent.CollisionRadiusEnd, distanceT);

                if (UsesSurfaceFire)
                {
                    // This adds the running total rather than the step. For example, steps of 0.2
                    // give totals of 0.2, 0.4 and 0.6, so the counter reaches 0.2, then 0.6
                    // (check, leaves 0.2), then 0.8 (check, leaves 0.4), and checks become more
                    // frequent as the flame travels.
                    surfaceFireDistance += distanceTravelled;

                    if (surfaceFireDistance >= SurfaceFireSpawnCheckDistanceInterval)
                    {
                        surfaceFireDistance -= SurfaceFireSpawnCheckDistanceInterval;

                        // The sideways rays are cast only when the sphere currently overlaps
                        // terrain.
                        Collider[] ArrayCol = Physics.OverlapSphere(pos, Collider.radius, LayerMaskTerrain);

                        if (ArrayCol != null && ArrayCol.Length > 0)
                        {
                            for (int i = 0; i < 2; i++)
                            {
                                RaycastHit hit;

                                // Each ray reaches only as far as the current radius.
                                if (Physics.Raycast(pos, DirOffset90[i], out hit, Collider.radius, LayerMaskTerrain, QueryTriggerInteraction.Ignore))
                                {
                                    RunnerStage.CreateSurfaceFire(hit, SurfaceFirePool);
                                }
                            }
                        }

                    }
                }

                if (distanceTravelled >= Parent.FireDistance)
                {
                    IsActive = false;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        // Putting both spheres back on Default stops them from interacting until the next Fire
        // sets their layers again.
        Collider.gameObject.layer = Constants.Layers.Default;
        TerrainCollider.gameObject.layer = Constants.Layers.Default;
    }

    /// <summary>
    /// This receives contacts from the DamageColliderContact base. A HitCollider on a layer outside
    /// HitLayerList is ignored and the flight continues.
    /// </summary>
    protected override void Hit(Collider col)
    {
        HitCollider hitCol = col.GetComponent<HitCollider>();

        if (hitCol)
        {
            if (HitLayerList.Contains(col.gameObject.layer))
            {
                // The impact effect spawns only when the hit is reported as Success. It appears at
                // the target's gore point with the flamethrower's current Rotation.
                if (DamageCollider.Collision(hitCol, hitCol.Parent.GorePoint, Dir) == HitResultType.Success)
                {
                    RunnerStage.CreatePooledPTFX(ImpactPTFXType, hitCol.Parent.GorePoint, Parent.Rotation);
                }
            }
        }
        else
        {
            if (UsesSurfaceFire)
            {
                float castLength = TerrainCollider.radius + SurfaceFireDetectionRadiusExtra;

                RaycastHit hit;
                if (Physics.Raycast(transform.position + Dir * SurfaceFireDetectionRayOffset, Dir, out hit, castLength, LayerMaskTerrain, QueryTriggerInteraction.Ignore))
                {
                    RunnerStage.CreateSurfaceFire(hit, SurfaceFirePool);
                }
            }

            // Any contact that is not a HitCollider ends the flight.
            IsActive = false;
        }
    }
}
