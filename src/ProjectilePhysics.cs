/*
 * Drives a projectile with a Rigidbody. The body sits kinematic with speculative collision
 * detection until launch. At launch it becomes dynamic with continuous detection and starts with
 * speed times Dir plus the inherited camera velocity; on death it goes back to the kinematic
 * state. Layers for the hit and damage colliders are set per attacker type, either as one combined
 * collider or as separate hit and damage layers. Trigger and collision callbacks both feed one hit
 * test, which compares attack and defence levels before damaging the other collider, exploding, or
 * passing through it.
 */
using UnityEngine;

/// <summary>
/// ProjectilePhysics.
/// </summary>
public class ProjectilePhysics : Projectile
{
    //Controls when starting the projectile.
    [SerializeField]
    private bool AlwaysFaceMovementDirection;
    [SerializeField]
    private PooledPTFX PooledPTFX;

    /// <summary>
    /// Kept after setup so that RunDeathAction can re-enable the same pairs; a
    /// Physics.IgnoreCollision setting stays on a collider pair until it is turned back off.
    /// </summary>
    protected Collider[] IgnoreColliderArray { get; set; }

    /// <summary>
    /// Selects the layer scheme in SetupAttackLayers: true moves only the first hit collider to a
    /// per-attacker layer, false also moves DamageCollider to a separate attack layer.
    /// </summary>
    [SerializeField]
    private bool HitAndDamageCollidersAreCombined = true;

    #region Properties

    public override Vector3 Position3D
    {
        get
        {
            return transform.position;
        }
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        //Setup the attack properties.
        RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        // Detection mode is switched to speculative before the body turns kinematic, since
        // kinematic bodies do not support the other continuous modes.
        RB.isKinematic = true;
        base.Initiate(runnerStage);
    }

    #endregion

    #region Actions

    protected override void PlayPTFX(bool com)
    {
        base.PlayPTFX(com);
        // True starts the pooled effect on this stage; false stops it, passing 0.2 to Stop.
        // Without an assigned PooledPTFX only the base effect runs.
        if (PooledPTFX != null)
        {
            if (com)
            {
                PooledPTFX.Go(this.RunnerStage, true);
            }
            else
            {
                PooledPTFX.Stop(0.2f);
            }
        }
    }

    public override void SetupIgnoreCollisions(Collider[] ignoreColliderArray)
    {
        IgnoreColliderArray = ignoreColliderArray;

        // Each listed collider is ignored by the terrain collider, the first hit collider and,
        // when present, the damage collider, so contacts between these pairs never reach the
        // callbacks below.
        for (int i = 0; i < IgnoreColliderArray.Length; i++)
        {
            Physics.IgnoreCollision(TerrainCollider, IgnoreColliderArray[i], true);
            Physics.IgnoreCollision(HitColliders[0].Collider, IgnoreColliderArray[i], true);

            if (DamageCollider != null)
            {
                Physics.IgnoreCollision(DamageCollider.Collider, IgnoreColliderArray[i], true);
            }
        }
    }

    protected override void SetupAttackLayers(AttackerType attackerType)
    {
        base.SetupAttackLayers(attackerType);

        if (HitAndDamageCollidersAreCombined)
        {
            if (HitColliders != null && HitColliders.Count > 0)
            {
                switch (attackerType)
                {
                    case AttackerType.Enemy:
                        HitColliders[0].SetLayer(Constants.Layers.EnemyBody);
                        break;
                    case AttackerType.Player:
                        HitColliders[0].SetLayer(Constants.Layers.PlayerAttack);
                        break;
                    case AttackerType.Neutral:
                        HitColliders[0].SetLayer(Constants.Layers.NeutralAttack);
                        break;
                }
            }
        }
        else
        {
            // In the separate scheme DamageCollider is used in every listed case, so it must be
            // assigned; only the hit collider change is skipped when the list is empty.
            switch (attackerType)
            {
                case AttackerType.Enemy:
                    if (HitColliders != null && HitColliders.Count > 0)
                    {
                        HitColliders[0].SetLayer(Constants.Layers.EnemyHit);
                    }
                    DamageCollider.gameObject.layer = Constants.Layers.EnemyAttack;
                    break;
                case AttackerType.Player:
                    if (HitColliders != null && HitColliders.Count > 0)
                    {
                        HitColliders[0].SetLayer(Constants.Layers.PlayerHit);
                    }
                    DamageCollider.gameObject.layer = Constants.Layers.PlayerAttack;
                    break;
                case AttackerType.Neutral:
                    if (HitColliders != null && HitColliders.Count > 0)
                    {
                        HitColliders[0].SetLayer(Constants.Layers.NeutralHit);
                    }
                    DamageCollider.gameObject.layer = Constants.Layers.NeutralAttack;
                    break;
            }
        }
    }

    protected override void RunLaunchEvents(float speed)
    {
        //Setup the attack properties.
        RB.isKinematic = false;
        // The body is made dynamic before Continuous mode is set and before velocity is assigned,
        // because a kinematic body is not moved by its velocity.
        RB.collisionDetectionMode = CollisionDetectionMode.Continuous;

        SetInitialVelocity(speed);

        //Controls when starting the projectile.
        if (AlwaysFaceMovementDirection)
        {
            RunDirectionFacingSetup();
        }

        RunDestroyOffScreenEvents();
    }

    protected override void Update()
    {
        base.Update();
        // Damage accumulation only advances while alive and while the stage allows updates, so a
        // paused stage freezes it.
        if (IsAlive && Stage.CanUpdate)
        {
            UpdateDamageAccumulation();
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        if (IsAlive && Stage.CanUpdate)
        {
            if (AlwaysFaceMovementDirection)
            {
                // Each physics step the body turns to face its current velocity, so a path bent by
                // gravity or added forces keeps the nose forward.
                Quaternion rot = Quaternion.LookRotation(RB.velocity.normalized);
                RB.MoveRotation(rot);
            }
            if (DestroyOffScreen)
            {
                // Runs every fixed step while DestroyOffScreen is set; RunDestroyOffScreenEvents
                // sets the view flags at launch.
                CheckIfInView.Invoke();
            }
        }
    }


    protected void RunDestroyOffScreenEvents()
    {
        if (DestroyOffScreen)
        {
            // Both view flags start true at launch, through the fields and through their setters,
            // so the off-screen check begins from an in-view state.
            _InActiveView = true;
            _InHitView = true;
            SetInHitView(true);
            SetInActiveView(true);
        }
    }

    //Can use Rigidbody or RigidbodyRising to handle movement. Let's use function.
    protected virtual void SetInitialVelocity(float speed)
    {
        // Example: speed 10, Dir (1,0,0) and inherited camera velocity (0,0,5) give a velocity of
        // (10,0,5).
        RB.velocity = speed * Dir + InheritedCameraVelocity;
    }

    //Can use Rigidbody or RigidbodyRising to handle movement. Let's use function.
    protected virtual void RunDirectionFacingSetup()
    {
        SetRotationToMovementDirection();
    }

    protected override Quaternion SetRotationToMovementDirection()
    {
        // Builds the rotation without applying it. With InvertsYAxis it is rolled about its own
        // forward axis by InvertYAngleCurrent degrees; right-multiplying applies the roll in local
        // space.
        Quaternion rot = Quaternion.LookRotation(Dir);
        if (InvertsYAxis)
        {
            rot *= Quaternion.AngleAxis(InvertYAngleCurrent, Vector3.forward);
        }
        return rot;
    }

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
        // Beyond the base colliders, the damage and terrain colliders are switched by activating
        // or deactivating their GameObjects.
        if (DamageCollider)
            DamageCollider.gameObject.SetActive(com);

        if (TerrainCollider)
            TerrainCollider.gameObject.SetActive(com);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        // Only pooled objects undo the ignore pairs, and only for the first hit collider, so a
        // reused instance collides with those colliders again; null entries are skipped.
        if (IsPooled && IgnoreColliderArray != null)
        {
            for (int i = 0; i < IgnoreColliderArray.Length; i++)
            {
                if (IgnoreColliderArray[i] != null)
                {
                    Physics.IgnoreCollision(HitColliders[0].Collider, IgnoreColliderArray[i], false);
                }
            }
        }
        base.RunDeathAction(damageData);

        // After the base death logic the body is parked as in Initiate: no interpolation, and
        // speculative mode set before the body turns kinematic.
        RB.interpolation = RigidbodyInterpolation.None;
        RB.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        RB.isKinematic = true;
    }

    //Hit detection.
    private void CollidedWithTarget(Collider col)
    {
        if (IsAlive)
        {
            HitCollider otherHitCol = col.gameObject.GetComponent<HitCollider>();
            // A hit requires a HitCollider component on the other object and a layer listed in
            // TargetLayers; failing either test sends the collider to the else branch.
            if (otherHitCol && TargetLayers.Contains(col.gameObject.layer))
            {
                //Only hit if sufficient enough attack strength.
                if (DamageCollider.AttackLevel >= otherHitCol.DefenceLevel)
                {
                    HitTarget(otherHitCol, RB.position, transform.forward, Vector3.zero);
                }
                //If can't hit, explode projectile if target is not a projectile.
                else
                {
                    // Example: attack level 1 against defence level 2 does no damage. The
                    // projectile then explodes and dies, unless the blocker belongs to another
                    // projectile, in which case nothing happens here.
                    if (otherHitCol.Parent == null || !otherHitCol.Parent.IsProjectile)
                    {
                        ExplodeProjectile(false);
                        Kill(new DamageData());
                    }
                }
            }
            //Non-enemy target.
            else
            {
                // Water and Shield layers are passed through without effect; every other
                // non-target collider ends the projectile with an explosion.
                if (col.gameObject.layer != Constants.Layers.Water && col.gameObject.layer != Constants.Layers.Shield)
                {
                    ExplodeProjectile(false);
                    Kill(new DamageData());
                }
            }
        }
    }

    protected override void OnTriggerEnter(Collider col)
    {
        // Triggers on the PlayerAttack layer are ignored and never reach the hit test.
        if (col.gameObject.layer != Constants.Layers.PlayerAttack)
        {
            CollidedWithTarget(col);
        }
    }

    protected void OnCollisionEnter(Collision col)
    {
        if (col.contacts.Length > 0)
        {
            // Solid contacts use the first contact's other collider; a collision reported without
            // contacts is dropped.
            CollidedWithTarget(col.contacts[0].otherCollider);
        }
    }
    #endregion
}
