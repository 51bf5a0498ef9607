/*
 * One link of a worm that moves along a spline through its own movement module and passes damage,
 * freezing and death up to the parent worm. Its distance along the path is set either as a base
 * plus a fixed offset or by adding a per-step amount. The segment is placed on the path only once
 * that distance is non-negative.
 */
using UnityEngine;

public class WormSegment : Character
{
    public EnemySplineMovementModule SplineMovementModule;
    public float SegmentLength = 1.5f;
    [SerializeField]
    private Collider DamageCollider;
    [SerializeField]
    private Collider TerrainCollider;

    private float DistanceOffset { get; set; }
    protected EnemyWormBase Parent { get; set; }
    protected virtual bool IsHead { get { return false; } }
    public float ScaleMultiplier { get; set; }

    // :: Setup

    public void SetupSplineMovement(EnemyWormBase parent, SplinePath path, float scaleMultiplier, float distanceOffset, float distanceAlongPathBase)
    {
        Parent = parent;

        ScaleMultiplier = scaleMultiplier;

        // Scale is multiplied, not assigned, so it builds on the prefab's own scale.
        transform.localScale *= scaleMultiplier;

        SplineMovementModule.SetupSplineMovement(this, path, 0f, 0f, distanceOffset + distanceAlongPathBase, false, null);
        // Segments get no end-of-path callback of their own.
        SplineMovementModule.SplineMover.EndOfPathFunction = null;

        DistanceOffset = distanceOffset;
    }

    // :: Settings

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);

        if (DamageCollider != null)
        {
            DamageCollider.gameObject.SetActive(com);
        }

        if (TerrainCollider != null)
        {
            TerrainCollider.gameObject.SetActive(com);
        }
    }

    public void SetNewPath(SplinePath path, float distanceAlongPath)
    {
        SplineMovementModule.SplineMover.SetPath(path);
        SplineMovementModule.DistanceAlongPath = distanceAlongPath;
    }

    public void EnableLockOn(bool com)
    {
        if (com)
        {
            HitColliders[0].LockOnLevel = LockOnLevel.On;
            return;
        }

        HitColliders[0].LockOnLevel = LockOnLevel.Off;
    }

    // :: Movement

    public void UpdateSplineMovement(float distanceAlongPathBase, bool forwards = true)
    {
        float distanceAlongPath = distanceAlongPathBase + DistanceOffset;

        // Here the distance must be above 0, while UpdateWormMovement also moves a segment at
        // exactly 0.
        if (distanceAlongPath > 0f)
        {
            SplineMovementModule.UpdateDistanceAlongPath(distanceAlongPath, forwards);
        }
    }

    public void UpdateWormMovement(float speed, bool forwards = true)
    {
        SplineMovementModule.DistanceAlongPath += speed;

        if (SplineMovementModule.DistanceAlongPath >= 0f)
        {
            SplineMovementModule.UpdateDistanceAlongPath(SplineMovementModule.DistanceAlongPath, forwards);
        }
    }

    // :: Head stuff

    public virtual void StartPincerJitter() { }
    public virtual void StopPincerJitter() { }
    public virtual void OpenPincers(bool open, float duration = 0f) { }

    // :: Damage

    protected override DamageData DamageTaken(DamageData damageData)
    {
        // After the parent is told, the incoming damage data is returned as it came and the base
        // result is dropped.
        base.DamageTaken(damageData);

        Parent.SegmentDamaged(damageData);

        return damageData;
    }

    public override void Freeze(bool freeze)
    {
        // Freezing one segment freezes the whole worm through the parent; the base Freeze is not
        // called.
        Parent.Freeze(freeze);
    }

    // :: Death

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        MeshFX.StopDamageFlash();

        ExplodeParts(damageData);
        Explode();

        RunnerStage.ShakeCamera(0.125f, 0.15f);
        // The object is destroyed here, which is why worm loops check Segments entries for null.
        Destroy(gameObject);
    }
}
