/*
 * Fires a one-shot blast from a pooled muzzle effect that damages entities in two passes, which
 * share one list of parents already hit. Go first damages every HitCollider inside a short capsule
 * along the forward direction at the base multiplier. It then tests the colliders in view against
 * the attack layers, the ConeDot cone and a raycast line of sight, and scales that damage by
 * distance. SetupHitLayers must run before Go because it sets the masks and falloff values, and
 * SetDamageMultiplier supplies the base scale.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BlastCone : MuzzleFlareInstant
{
    /// <summary>
    /// Shared by every target of a blast: Go rewrites its DamageMultiplier before each Collision
    /// call, so the value left afterwards is the last target's.
    /// </summary>
    [SerializeField] private DamageCollider DamageCollider = null;
    [SerializeField] private SoundData BlastSound = null;
    [SerializeField] private PTFXPool ImpactPool = null;

    private List<int> AttackLayers { get; set; }
    private int AttackLayerMask { get; set; }
    private int TerrainLayerMask { get; set; }

    /// <summary>
    /// Threshold passed to the cone test in Go; ConeAngle is only derived from it for the editor
    /// lines and is never read by the hit tests.
    /// </summary>
    [SerializeField][Range(0f, 1f)] private float ConeDot = 0.8f;
    [SerializeField] private float ConeAngle = 25f;
    [SerializeField] private float Range = 5f;

    [SerializeField] private bool ShakesScreen = false;
    [SerializeField] private ShakeInstruction ShakeInstruction;

    [SerializeField] private float DamageMultiplierMinimum = 0.2f;
    [SerializeField] private float DamageFallOffStart = 0.4f;

    private float DamageFallOffInverse { get; set; }
    private float FallOffMultiplier { get; set; }

    /// <summary>
    /// The pre-blast capsule runs from PreBlastBackOffset behind the origin to
    /// PreBlastForwardOffset ahead of it with this radius, and catches targets there regardless of
    /// the cone.
    /// </summary>
    [SerializeField] private float PreBlastRadius = 0.5f;
    [SerializeField] private float PreBlastBackOffset = 0.5f;
    [SerializeField] private float PreBlastForwardOffset = 0.5f;

    private float DamageMultiplier { get; set; }

    public override void InitiatePooled(RunnerStage runnerStage)
    {
        base.InitiatePooled(runnerStage);

        if (ImpactPool != null)
        {
            runnerStage.ObjectPool.InitiatePTFXPool(ImpactPool, runnerStage, true);
        }
    }

    /// <summary>
    /// Go reads both masks, the layer list and the two falloff values set here. Example:
    /// DamageFallOffStart 0.4 gives DamageFallOffInverse 0.6 and FallOffMultiplier about 1.667.
    /// </summary>
    public void SetupHitLayers(AttackerType attackerType)
    {
        AttackLayers = RunnerStage.ReferenceHolder.GetHitLayers(attackerType);
        AttackLayerMask = RunnerStage.ReferenceHolder.GetAttackLayerMask(attackerType);
        TerrainLayerMask = RunnerStage.ReferenceHolder.GetAttackAndTerrainLayerMask(attackerType);

        DamageFallOffInverse = 1 - DamageFallOffStart;
        FallOffMultiplier = 1 / DamageFallOffInverse;
    }

    public void SetDamageMultiplier(float damageMultiplier)
    {
        DamageMultiplier = damageMultiplier;
    }

    public override void Go(Transform parent, Vector3 pos, Quaternion rot, RunnerStage runnerStage)
    {
        base.Go(parent, pos, rot, runnerStage);

        if ((bool)BlastSound)
        {
            RunnerStage.SoundPlayer.PlaySound(BlastSound);
        }

        if (ShakesScreen)
        {
            RunnerStage.ShakeCamera(ShakeInstruction, pos);
        }

        // Shared by both passes, so each parent entity takes damage at most once per blast, even
        // with several colliders or a hit in both capsule and cone.
        List<Entity> entitiesHit = new List<Entity>();

        // Enumerating a copy keeps the loop below valid if HitCollidersInView changes during a
        // Collision call.
        List<HitCollider> hitColliderList = new List<HitCollider>(RunnerStage.HitCollidersInView);

        Vector3 fwd = rot * Vector3.forward;
        // Turned 180 degrees about up, so impact effects face back toward the blast origin.
        Quaternion ptfxRot = rot * Quaternion.AngleAxis(180, Vector3.up);

        Vector3 preBlastBack = pos - (fwd * PreBlastBackOffset);
        Vector3 preBlastForward = pos + (fwd * PreBlastForwardOffset);

        Collider[] hits = Physics.OverlapCapsule(preBlastBack, preBlastForward, PreBlastRadius, AttackLayerMask);

        // pre blast check
        if (hits != null)
        {
            // the pre blast is a bigger capsule check using an extremely small range around the player, this 
            // makes a player able to shoot and stop shooting on the same frame. 
            DamageCollider.DamageMultiplier = DamageMultiplier;

            foreach (var hit in hits)
            {
                HitCollider hitCollider = hit.GetComponent<HitCollider>();

                if (hitCollider != null)
                {
                    if (entitiesHit.Contains(hitCollider.Parent) == false)
                    {
                        entitiesHit.Add(hitCollider.Parent);

                        DamageCollider.Collision(hitCollider, hitCollider.CentralPoint, fwd);

                        if (ImpactPool != null)
                        {
                            PooledPTFX pooledPTFX = ImpactPool.PullPTFX();

                            if (pooledPTFX)
                            {
                                pooledPTFX.Go(hitCollider.CentralPoint, ptfxRot);
                            }
                        }
                    }
                }
            }
        }

        // A target must be on an attack layer, pass the cone test and have line of sight; its
        // damage then falls off with the raycast distance.
        foreach (var hitCollider in hitColliderList)
        {
            if (hitCollider != null)
            {
                if (entitiesHit.Contains(hitCollider.Parent) == false)
                {
                    if (AttackLayers.Contains(hitCollider.gameObject.layer) == true)
                    {
                        if (Calculations.CastDetectionCone(pos, hitCollider.CentralPoint, fwd, ConeDot))
                        {
                            float distance;
                            Vector3 hitPos;

                            if (HasLineOfSight(pos, hitCollider.CentralPoint, hitCollider, out distance, out hitPos))
                            {
                                entitiesHit.Add(hitCollider.Parent);

                                // With Range 5 and falloff start 0.4, distance 1 gives 0.8, which
                                // is above 0.6, so damage is full. Distance 3.5 gives 0.3, so t is
                                // 0.5 and Lerp gives 0.6. Distance 5 gives 0, the 0.2 minimum. The
                                // ray is capped at Range, so the scale never drops below 0.
                                float distanceScale = 1 - (distance / Range);

                                if (distanceScale > DamageFallOffInverse)
                                {
                                    DamageCollider.DamageMultiplier = 1f;
                                }
                                else
                                {
                                    DamageCollider.DamageMultiplier = Mathf.Lerp(DamageMultiplierMinimum, 1f, distanceScale * FallOffMultiplier);
                                }
                                // Scaled by the base from SetDamageMultiplier; the pre-blast pass
                                // uses that base alone.
                                DamageCollider.DamageMultiplier *= DamageMultiplier;

                                DamageCollider.Collision(hitCollider, hitPos, fwd);

                                if (ImpactPool != null)
                                {
                                    PooledPTFX pooledPTFX = ImpactPool.PullPTFX();

                                    if (pooledPTFX)
                                    {
                                        pooledPTFX.Go(hitPos, ptfxRot);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walks the ray's hits nearest first. Another HitCollider is passed through, the target
    /// returns true with its hit distance and point, and any collider without a HitCollider blocks
    /// and returns false. A target beyond Range or missed by the ray also gives false with zeroed
    /// outputs.
    /// </summary>
    private bool HasLineOfSight(Vector3 fromPos, Vector3 toPos, HitCollider targetHitCollider, out float distance, out Vector3 hitPoint)
    {
        float distanceToCheck = Mathf.Clamp(Vector3.Distance(fromPos, toPos), 0f, Range);
        Vector3 direction = Calculations.GetDirBetween2Vectors(fromPos, toPos);

        // RaycastAll gives hits in no set order, so sorting makes the nearest blocker win;
        // triggers count as hits too.
        RaycastHit[] raycastHits = Physics.RaycastAll(fromPos, direction, distanceToCheck, TerrainLayerMask, QueryTriggerInteraction.Collide).OrderBy(h => h.distance).ToArray();

        if (raycastHits != null)
        {
            foreach (var hit in raycastHits)
            {
                HitCollider hitCollider = hit.collider.GetComponent<HitCollider>();

                if (hitCollider)
                {
                    // found target
                    if (hitCollider == targetHitCollider)
                    {
                        distance = hit.distance;
                        hitPoint = hit.point;
                        return true;
                    }
                }
                // hit a terrain object
                else
                {
                    distance = 0f;
                    hitPoint = Vector3.zero;
                    return false;
                }
            }
        }

        distance = 0f;
        hitPoint = Vector3.zero;
        return false;
    }

    public override void Remove()
    {
        if (ImpactPool != null)
        {
            ImpactPool.Remove();
        }

        base.Remove();
    }

    /// <summary>
    /// Editor only: draws the two cone edges in the local vertical plane, each Range long, at
    /// ConeAngle recomputed from ConeDot.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // this keeps cone angle up to date
        ConeAngle = Calculations.GetAngleFromDOT(ConeDot);

        //editor
        Gizmos.matrix = transform.localToWorldMatrix;

        Gizmos.color = Color.red;

        Vector3[] dirs = new Vector3[]
        {
            Quaternion.AngleAxis(ConeAngle, Vector3.right) * Vector3.forward,
            Quaternion.AngleAxis(-ConeAngle, Vector3.right) * Vector3.forward,
        };

        Gizmos.DrawLine(Vector3.zero, dirs[0] * Range);
        Gizmos.DrawLine(Vector3.zero, dirs[1] * Range);
    }
}
