/*
 * Drifting debris enemy set up from an EnemyToken, taking the token's position, scale, forward
 * direction and speed multiplier. A multiplier of zero makes it a frozen static obstacle with
 * terrain collision and no damage collider. Colliders start off; the first time it enters active
 * view, the rigidbody becomes non-kinematic, gets velocity and random spin, and the colliders turn
 * on unless locked. Leaving view removes it at once, and route changes never remove it.
 */
using UnityEngine;

public class FloatingDebris : Character
{
    [SerializeField] private bool ExplodeOnImpact = true;

    [SerializeField] private DamageCollider DamageCollider = null;
    [SerializeField] private Collider OtherDebrisCollider = null;
    [SerializeField] private Collider TerrainCollider = null;

    [SerializeField] private float BaseSpeed = 3.0f;
    [SerializeField] private float SpinSpeedMultiplier = 0.5f;

    public float SpeedMultiplier { get; set; } = 0.0f;
    protected bool CollidersLocked { get; set; } = false;
    public Vector3 Dir { get; set; }
    public override Vector3 PersonalRight { get; set; }
    public bool CanSplit { get; set; }
    protected bool IsStatic { get; set; } = false;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        CanSplit = true;

        PersonalRight = MainRouteRight;

        SetConstraintsFromRightDir(PersonalRight);

        // A random orientation for moving debris; static debris later overrides it with the
        // token's rotation.
        transform.rotation = Random.rotation;

        if (EnemyToken != null)
        {
            transform.position = EnemyToken.transform.position;
            transform.localScale = EnemyToken.transform.localScale;


            Dir = EnemyToken.transform.forward;
            SpeedMultiplier = EnemyToken.SpeedMultiplier;

            // A zero multiplier means static debris: it cannot split or damage on contact, acts as
            // terrain, and has its position and rotation frozen.
            if (Mathf.Approximately(SpeedMultiplier, 0.0f))
            {
                IsStatic = true;
                DamageCollider.gameObject.SetActive(false);
                CanSplit = false;
                TerrainCollider.gameObject.SetActive(true);
                RB.constraints = RigidbodyConstraints.FreezePosition;
                transform.rotation = EnemyToken.transform.rotation;
                RB.freezeRotation = true;
            }

            if (EnemyToken.UsesActiveViewSizeMultiplier)
            {
                ActiveViewSize *= EnemyToken.ActiveViewSizeMultiplier;
                UpdateTrueActiveViewSize(ActiveViewSize);
            }
        }

        // All colliders start disabled until the debris first enters active view.
        EnableAllColliders(false);
    }

    public override void EnableAllColliders(bool com)
    {
        // Static debris never gets its damage collider back, whatever value is passed.
        if (DamageCollider != null && !IsStatic)
        {
            DamageCollider.gameObject.SetActive(com);
        }

        base.EnableAllColliders(com);
    }

    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();

        OtherDebrisCollider.gameObject.SetActive(true);

        if (ExplodeOnImpact)
        {
            // With ExplodeOnImpact, any impact registered by the damage collider kills the debris.
            DamageCollider.ImpactFunction = Kill;
        }

        RB.isKinematic = false;
        if (SpeedMultiplier > 0.0f)
        {
            // For example, a base speed of 3 with a multiplier of 2 gives 6 units per second along
            // Dir; spin is a random axis at 0.5 to 4 radians per second, halved by the default
            // multiplier.
            float speed = BaseSpeed * SpeedMultiplier;
            RB.velocity = Dir * speed;
            RB.angularVelocity = Random.onUnitSphere * Random.Range(0.5f, 4.0f) * SpinSpeedMultiplier;
        }

        if (!CollidersLocked)
        {
            EnableAllColliders(true);
        }
    }

    protected override void SetInActiveView(bool inView)
    {
        base.SetInActiveView(inView);
        if (!inView)
        {
            RemoveInstantly();
        }
    }

    // This is important we don't want this to be removed
    // Cause it isn't connected to the Route like a Destructable would be
    public override void ChangedRouteRemoval()
    {
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);
        // A hit with an attack level above zero that opposes the current motion bounces the
        // debris: velocity (-2,0,0) against a route right of (1,0,0) becomes (-3,0,0) and then
        // reflects to (3,0,0).
        if(damageData.AttackLevel > 0 && Vector3.Dot(damageData.HitDir3D, RB.velocity) < 0.0f)
        {
            RB.velocity = Vector3.Reflect(RB.velocity * 1.5f, MainRouteRight);
        }
    }
}
