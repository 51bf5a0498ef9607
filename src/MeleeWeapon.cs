/*
 * Turns a melee weapon's swing trail into hits. Slash cancels any running swing, sets impact
 * levels and starts RoutineSlash by name. On each fixed step, RoutineSlash takes up to
 * MaximumContactPoints spaced trail points, turns each into a segment across the blade flattened
 * onto the route, and sphere-casts along it. Each new collider is either damaged through
 * DamageCollider or made to clash with its slashing owner, and the SwordClasher objects are moved
 * onto the same segments. StopSlash only ends emission; the routine exits when the trail has
 * faded, then CancelSlash resets everything. DamageCollider reports impacts to HitTarget, which
 * plays effects and forwards to HitFunction.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One blade segment to test: a ray from Origin toward Destination.
/// </summary>
public struct SwingData
{
    public Vector3 Origin;
    public Vector3 Destination;
    public Vector3 RayDir;
    public float RayLength;

    public SwingData(Vector3 origin, Vector3 destination, float rayExtension)
    {
        Origin = origin;
        Destination = destination;
        RayDir = Calculations.GetDirBetween2Vectors(origin, destination);
        // Adds the reach extension beyond the far end. For example, ends 1.2 apart with a 0.15
        // extension give a RayLength of 1.35.
        RayLength = Vector3.Distance(origin, destination) + rayExtension;
    }
}

public class MeleeWeapon : EquippedWeapon
{
    /// <summary>
    /// Caps the segments tested per step. It also sets how many SwordClasher objects and test
    /// markers are created.
    /// </summary>
    public int MaximumContactPoints = 5;
    public float CollisionRadius = 0.3f;
    public int ClashStrength = 1;
    public float BaseAttackSpeed = 1f;

    public Transform AttackBaseTrans;
    public Transform AttackTipTrans;
    public Transform BoomerangSpinTrans;

    public Ara.AraTrail Trail;
    public ParticleSystem SwingPTFX;
    public SpriteAnimator TrailSpriteAnimator;

    public MeleeWeaponExtendedReachRating ExtendedReachRating;

    public float CustomExtendedReach;

    public SoundData SwingSound;
    public SoundData HitSound;

    public PooledPTFXReference PooledImpactPTFX;
    public PooledPTFXReference PooledCriticalImpactPTFX;

    public EnergyYieldRating EnergyYieldRating;

    private const float ImpactPTFXAngleOffsetLimit = 40f;
    public MeleeWeaponSlashSpeedType SlashSpeed;

    public PTFXPool PTFXPool { get; set; }

    public float WeaponDamageMultiplier { get; set; }

    #region Infamous Rotation Values
    protected override Vector3 PositionOffsetBase
    {
        get
        {
            return new Vector3(-0.063f, 0.007f, -0.006f);
        }
    }

    protected override Vector3 RotationOffsetBase
    {
        get
        {
            return new Vector3(-8.532001f, -94.40701f, -83.311f);
        }
    }
    #endregion
    /// <summary>
    /// Set in Initiate to 1.5 times CollisionRadius, for example 0.3 gives 0.45, and passed to each
    /// SwordClasher.
    /// </summary>
    float ClashRadius { get; set; }

    #region Enemy Sword Lock Test
    public bool TestOrbsOn;

    public GameObject TestOrbBaseObj;

    public GameObject TestOrbDestinationObj;

    GameObject[] TestOrbBaseArray { get; set; }

    GameObject[] TestOrbDestinationArray { get; set; }
    #endregion

    public Vector3 SwordLockOffsetMin;

    public Vector3 SwordLockOffsetMax;

    public DamageCollider DamageCollider;

    bool IsSlashing { get; set; }

    Vector3 PosDifference { get; set; }

    Vector3 ParentPos { get; set; }

    Transform TrailFollowParent { get; set; }

    float AttackLengthBase { get; set; }

    int AttackLayerMask { get; set; }

    SwordClasher[] ClashArray { get; set; }

    GameObject ClasherHolder { get; set; }

    public bool IsSwinging { get; set; }

    public bool IsClashing { get; set; }

    float TrailWidthDefault { get; set; }

    public MeleeAttackType MeleeAttackType { get; set; }

    bool HasHitCriticalTarget { get; set; }

    /// <summary>
    /// Colliders already handled this slash, so one collider is resolved once even if several
    /// segments or steps reach it.
    /// </summary>
    List<HitCollider> HitList { get; set; }

    /// <summary>
    /// Set on both weapons by InitiateClash so the same pair cannot clash twice until a new Slash
    /// or CancelSlash clears it.
    /// </summary>
    public MeleeWeapon MeleeWeaponCurrentlyClashedAgainst { get; set; }

    bool IsThrown { get; set; }

    public bool BelongsToTherion { get; set; }

    const string ROUTINE_SLASH = "RoutineSlash";

    public int EnergyYield { get; set; }

    public DamageDataFunction HitFunction { get; set; }

    /// <summary>
    /// 1 for a forward slash and -1 for a Backward one. It flips the damage direction.
    /// </summary>
    public int SlashForwardDir { get; set; }

    public override void Initiate(RunnerStage runnerStage, Entity parent, Transform connectedParent = null)
    {
        base.Initiate(runnerStage, parent, connectedParent);
        SlashForwardDir = 1;
        if (AttackBaseTrans != null)
        {
            // Blade length is measured once from world positions at this point, so it reflects the
            // scale the model has now. It is used as the segment length in RoutineSlash.
            AttackLengthBase = Vector3.Distance(AttackBaseTrans.transform.position, AttackTipTrans.transform.position);
        }
        ClashRadius = CollisionRadius * 1.5f;
        ParentPos = parent.Position3D;
        if (Trail != null)
        {
            TrailFollowParent = parent.transform;
            // The trail starts off and emits only during RoutineSlash.
            Trail.emit = false;
            TrailWidthDefault = Trail.thickness;
        }
        if (SwingPTFX)
        {
            SwingPTFX.Stop();
        }
        WeaponDamageMultiplier = 1f;
        if (TrailSpriteAnimator)
        {
            TrailSpriteAnimator.PlayAnim(0);
        }

        #region Setup Damage Collider
        DamageCollider.ActivateEntityList();
        DamageCollider.Parent = parent;
        // Every impact the damage collider registers comes back through HitTarget.
        DamageCollider.ImpactFunction = HitTarget;
        DamageCollider.SlashType = SlashType.NormalSlash;
        // Player weapons test against enemy-hit layers and get an energy yield. All other owners
        // test against player-hit layers.
        if (parent.IsPlayer)
        {
            AttackLayerMask = RunnerStage.ReferenceHolder.LayerMaskEnemyHit;

            switch (EnergyYieldRating)
            {
                // A rating not listed here leaves EnergyYield unchanged.
                case EnergyYieldRating.Normal:
                    {
                        EnergyYield = 140;
                    }
                    break;
                case EnergyYieldRating.High:
                    {
                        EnergyYield = 180;
                    }
                    break;
                case EnergyYieldRating.Low:
                    {
                        EnergyYield = 100;
                    }
                    break;
            }
        }
        else
        {
            AttackLayerMask = RunnerStage.ReferenceHolder.LayerMaskPlayerHit;
        }
        #endregion

        if (MaximumContactPoints > 0)
        {
            // The holder is a separate root object, not a child of the weapon, so Remove destroys
            // it explicitly.
            ClasherHolder = new GameObject("Clasher Holder " + parent.gameObject.name);
            ClashArray = new SwordClasher[MaximumContactPoints];
            // One clasher per contact point, so RoutineSlash can pair clasher i with segment i.
            for (int i = 0; i < MaximumContactPoints; i++)
            {
                GameObject clashObj = MonoBehaviour.Instantiate(RunnerStage.ReferenceHolder.SwordClashColliderObj, ClasherHolder.transform);
                SwordClasher sc = clashObj.GetComponent<SwordClasher>();
                sc.Initiate(parent, this, ClashRadius);
                ClashArray[i] = sc;
            }
        }

        if (TestOrbsOn)
        {
            // Debug markers sized to match the contact points. They show each segment's two ends
            // while TestOrbsOn is set.
            TestOrbBaseArray = new GameObject[MaximumContactPoints];
            TestOrbDestinationArray = new GameObject[MaximumContactPoints];
            for (int i = 0; i < MaximumContactPoints; i++)
            {
                TestOrbBaseArray[i] = MonoBehaviour.Instantiate(TestOrbBaseObj);
                TestOrbBaseArray[i].transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                TestOrbDestinationArray[i] = MonoBehaviour.Instantiate(TestOrbDestinationObj);
                TestOrbDestinationArray[i].transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            }
        }
    }

    public void SetAsProjectileReflector(bool com)
    {
        if (com)
        {
            DamageCollider.SlashType = SlashType.ReflectingSlash;
        }
        else
        {
            DamageCollider.SlashType = SlashType.NormalSlash;
        }
    }

    public void SetTrailFollowParent(Transform trailFollowParent)
    {
        TrailFollowParent = trailFollowParent;
        // Resets the stored position so the next UpdateTrailPoints does not shift the trail by the
        // jump between the old and new parent.
        ParentPos = trailFollowParent.position;
    }

    public void Slash(MeleeAttackType meleeAttackType = MeleeAttackType.Normal, float damageMultiplier = 1f, float widthMultiplier = 1f, bool playSwingSound = true)
    {
        // Ends any slash still running so only one RoutineSlash exists. If nothing is swinging,
        // this does nothing.
        CancelSlash();
        MeleeAttackType = meleeAttackType;
        HasHitCriticalTarget = false;
        MeleeWeaponCurrentlyClashedAgainst = null;
        // Critical slashes get the higher impact level and attack level 3. Everything else gets
        // Powerful and level 2.
        if (MeleeAttackType == MeleeAttackType.Critical)
        {
            DamageCollider.ImpactLevel = ImpactLevelType.SuperPowerful;
            DamageCollider.AttackLevel = 3;
        }
        else
        {
            DamageCollider.ImpactLevel = ImpactLevelType.Powerful;
            DamageCollider.AttackLevel = 2;
        }
        if (playSwingSound)
        {
            if (SwingSound != null)
            {
                RunnerStage.SoundPlayer.PlaySound(SwingSound, CentralPointTrans.transform.position);
            }
        }
        // Started by name so CancelSlash can stop it with StopCoroutine(ROUTINE_SLASH).
        StartCoroutine(ROUTINE_SLASH, new SlashAttackData(meleeAttackType, damageMultiplier, widthMultiplier));
    }

    public void StopSlash()
    {
        // Only clears the flag. RoutineSlash sees it on its next update, stops emitting and keeps
        // testing until the trail's points are gone.
        IsSlashing = false;
    }

    struct SlashAttackData
    {
        public MeleeAttackType MeleeAttackType;
        public float DamageMultiplier;
        public float WidthMultiplier;

        public SlashAttackData(MeleeAttackType meleeAttackType, float damageMultiplier, float widthMultiplier)
        {
            MeleeAttackType = meleeAttackType;
            DamageMultiplier = damageMultiplier;
            WidthMultiplier = widthMultiplier;
        }
    }

    IEnumerator RoutineSlash(SlashAttackData attackData)
    {
        PosDifference = Vector3.zero;
        ParentPos = TrailFollowParent.position;
        // Trail thickness and the segment length below both scale with the same width multiplier.
        Trail.thickness = TrailWidthDefault * attackData.WidthMultiplier;
        Trail.emit = true;
        if (SwingPTFX)
        {
            SwingPTFX.Play();
        }

        // Half the blade length on each side of a trail point. For example, a length of 1.2 with
        // width 1 gives 0.6 above and 0.6 below.
        float attackLengthHalfBase = AttackLengthBase * attackData.WidthMultiplier * 0.5f;
        // The per-slash multiplier stacks with the weapon's own. For example, 1.5 times 2 gives 3.
        DamageCollider.DamageMultiplier = attackData.DamageMultiplier * WeaponDamageMultiplier;
        IsSlashing = true;
        IsSwinging = true;
        // Clearing both lists lets targets hit by an earlier slash be hit again by this one.
        DamageCollider.EntityList.Clear();
        HitList = new List<HitCollider>();
        Trail.Clear();

        float rayExtension = 0f;

        // Normal adds 0.15 of reach and Custom adds CustomExtendedReach. Any other rating keeps 0.
        switch (ExtendedReachRating)
        {
            case MeleeWeaponExtendedReachRating.Normal:
                rayExtension = 0.15f;
                break;
            case MeleeWeaponExtendedReachRating.Custom:
                rayExtension = CustomExtendedReach;
                break;
        }

        SlashForwardDir = 1;
        if (attackData.MeleeAttackType == MeleeAttackType.Backward)
        {
            SlashForwardDir = -1;
        }

        // Damage points along the route's right axis on the owner's facing side, reversed for a
        // Backward slash.
        Vector3 damageDir = RunnerStage.MainRouteData.RightDir * (float)Parent.FacingDir * (float)SlashForwardDir;

        bool isTrackingDamage = true;

        bool hasStoppedEmitting = false;

        // Turns the tangent 270 degrees about the point's normal, which gives the across-blade
        // direction the segment ends are placed along.
        float normalAngleOffset = 270f;
        // Lets the trail follow the owner's movement during the swing. CancelSlash removes the
        // handler.
        Trail.onUpdatePoints += UpdateTrailPoints;
        while (isTrackingDamage)
        {
            if (Stage.CanUpdate)
            {
                // Runs once after StopSlash. Emission and the swing effect stop, but testing
                // continues on the points still alive.
                if (!IsSlashing && !hasStoppedEmitting)
                {
                    hasStoppedEmitting = true;
                    Trail.emit = false;
                    if (SwingPTFX)
                    {
                        SwingPTFX.Stop();
                    }
                }
                if (Trail.points.Count > 0)
                {
                    // While clashing, hit testing and clasher updates are skipped until
                    // CancelSlash clears the flag.
                    if (!IsClashing)
                    {
                        List<SwingData> _swingDataList = new List<SwingData>();

                        // Starts far away so the first usable point is always accepted.
                        Vector3 lastPos = new Vector3(9999f, 9999f, 9999f);
                        #region Damage Collision Testing
                        // Walks from the end of the points list. Once the cap is reached, the
                        // remaining points are passed over.
                        for (int i = Trail.points.Count - 1; i >= 0; i--)
                        {
                            if (_swingDataList.Count < MaximumContactPoints)
                            {
                                Ara.AraTrail.Point p = Trail.points[i];
                                Vector3 normal = Quaternion.AngleAxis(normalAngleOffset, p.normal) * p.tangent;
                                // Spaces segments at least 0.4 apart and ignores nearly expired
                                // points, so the capped set covers more of the arc.
                                if (Vector3.Distance(p.position, lastPos) > 0.4f && Trail.points[i].life > 0.05f)
                                {
                                    #region Test Collisions
                                    Vector3 upperPos = p.position + normal * attackLengthHalfBase;

                                    // The dot product is the point's offset from RoutePosition
                                    // along MainRouteForward, taking MainRouteForward as unit
                                    // length. Adding that offset moves the end onto the plane
                                    // through RoutePosition. For example, a point 0.3 behind it
                                    // moves forward 0.3.
                                    float upperCurrentDistance = Vector3.Dot(Parent.MainRouteForward, this.RunnerStage.RoutePosition - upperPos);

                                    upperPos += Parent.MainRouteForward * upperCurrentDistance;

                                    Vector3 lowerPos = p.position - normal * attackLengthHalfBase;

                                    float lowerCurrentDistance = Vector3.Dot(Parent.MainRouteForward, this.RunnerStage.RoutePosition - lowerPos);

                                    lowerPos += Parent.MainRouteForward * lowerCurrentDistance;

                                    _swingDataList.Add(new SwingData(upperPos, lowerPos, rayExtension));
                                    lastPos = Trail.points[i].position;
                                    #endregion
                                }
                            }
                        }
                        foreach (SwingData sd in _swingDataList)
                        {
                            // The cast radius is a fixed 0.35, not CollisionRadius.
                            RaycastHit[] hits = Physics.SphereCastAll(sd.Origin, 0.35f, sd.RayDir, sd.RayLength, AttackLayerMask);
                            if (hits != null)
                            {
                                foreach (RaycastHit h in hits)
                                {
                                    Vector3 hitPoint = h.point;
                                    // Unity reports a zero distance for colliders already
                                    // overlapping at the cast start. Their point is not usable, so
                                    // the segment origin stands in.
                                    if (Mathf.Approximately(h.distance, 0f))
                                    {
                                        hitPoint = sd.Origin;
                                    }

                                    HitCollider hc = h.collider.GetComponent<HitCollider>();
                                    if (hc && !HitList.Contains(hc))
                                    {
                                        HitList.Add(hc);
                                        // Damage applies when the target's owner is not slashing.
                                        // It also applies when this slash is Critical and that
                                        // owner does not clash on critical hits. Otherwise the two
                                        // swords clash.
                                        if (!hc.Parent.IsSlashing || (hc.Parent.IsSlashing && attackData.MeleeAttackType == MeleeAttackType.Critical && !hc.Parent.ClashesOnCriticalHits))
                                        {
                                            DamageCollider.Collision(hc, hitPoint, damageDir);
                                        }
                                        else
                                        {
                                            InitiateClash(hc.Parent, hc.Parent.GetMeleeWeaponForSwordLock, hitPoint);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Clash Colliders

                        if (!IsClashing)
                        {
                            // Clasher i follows segment i. Clashers without a segment this step
                            // are disabled.
                            int i = 0;
                            foreach (SwordClasher sc in ClashArray)
                            {
                                if (i < _swingDataList.Count)
                                {
                                    sc.UpdateAttack(_swingDataList[i]);
                                }
                                else
                                {
                                    sc.Disable();
                                }
                                i++;
                            }
                        }

                        #endregion

                        #region SwordlockTest
                        if (TestOrbsOn) // Enemy Sword Lock Test
                        {
                            foreach (GameObject obj in TestOrbBaseArray)
                            {
                                // All markers are parked far above the scene first, then the ones
                                // in use are moved onto their segments.
                                obj.transform.position = new Vector3(0f, 9999f, 0f);
                            }
                            foreach (GameObject obj in TestOrbDestinationArray)
                            {
                                obj.transform.position = new Vector3(0f, 9999f, 0f);
                            }
                            for (int i = 0; i < _swingDataList.Count; i++)
                            {
                                TestOrbBaseArray[i].transform.position = _swingDataList[i].Origin;
                                TestOrbDestinationArray[i].transform.position = _swingDataList[i].Destination;
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    // The routine ends only after StopSlash and once the trail has no points left.
                    if (!IsSlashing)
                    {
                        isTrackingDamage = false;
                    }
                }
            }
            // Waits for the next fixed update, so the sphere-casts run at the physics rate.
            yield return RunnerStage.YieldFixedUpdate;
        }
        CancelSlash();
    }

    public void CancelSlash()
    {
        // Guarded by IsSwinging, so repeated calls after the first do nothing.
        if (IsSwinging)
        {
            StopCoroutine(ROUTINE_SLASH);
            foreach (SwordClasher sc in ClashArray)
            {
                sc.Disable();
            }
            if (TestOrbsOn) // Enemy Sword Lock Test
            {
                foreach (GameObject obj in TestOrbBaseArray)
                {
                    obj.transform.position = new Vector3(0f, 9999f, 0f);
                }
                foreach (GameObject obj in TestOrbDestinationArray)
                {
                    obj.transform.position = new Vector3(0f, 9999f, 0f);
                }
            }
            // Returning to Normal means a late impact callback is not treated as critical.
            MeleeAttackType = MeleeAttackType.Normal;
            IsSwinging = false;
            IsSlashing = false;
            Trail.onUpdatePoints -= UpdateTrailPoints;
            Trail.emit = false;
            if (SwingPTFX)
            {
                SwingPTFX.Stop();
            }
            IsClashing = false;
            MeleeWeaponCurrentlyClashedAgainst = null;
        }
    }

    public void RefreshCollision()
    {
        // Allows targets already struck in the current slash to be struck again.
        DamageCollider.EntityList.Clear();
        HitList = new List<HitCollider>();
    }

    void HitTarget(DamageData damageData)
    {
        // Only successful or blocked hits produce effects and reach HitFunction.
        if (damageData.HitResult == HitResultType.Success || damageData.HitResult == HitResultType.Blocked)
        {
            // Rolls the effect up to 40 degrees either way around the hit direction's forward
            // axis.
            Quaternion eulerRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-ImpactPTFXAngleOffsetLimit, ImpactPTFXAngleOffsetLimit), Vector3.forward);
            Quaternion slashDir = Quaternion.LookRotation(damageData.HitDir3D);
            Quaternion finalRotation = slashDir * eulerRotation;
            // Only the first critical-slash target in a slash takes this path. Later hits in the
            // same slash use the normal effects.
            if (MeleeAttackType == MeleeAttackType.Critical && !HasHitCriticalTarget && damageData.HardnessType == ColliderHardnessType.CauseCriticalSlash)
            {
                if (damageData.HitResult == HitResultType.Success)
                {
                    RunnerStage.CreateFlashFade(FaderColour.White, 0.3f, 0.1f);
                    // The pooled critical effect is spawned only when the module manager's
                    // CriticalHit returns false.
                    if (!RunnerStage.Player.ModuleManager.CriticalHit(damageData, slashDir))
                    {
                        RunnerStage.CreatePooledPTFX(PooledCriticalImpactPTFX.PooledPTFX, damageData.HitPoint, slashDir);
                    }
                    RunnerStage.Player.WeaponManager.MeleeAction.CriticalHit(damageData.EntityHit, damageData.HitPoint);
                }
                // Hit stop applies even when the critical hit was blocked.
                RunnerStage.ApplyHitStop(new HitStopData(0.1f, 0.09f, 0.075f));
                HasHitCriticalTarget = true;
            }
            else
            {
                RunnerStage.SoundPlayer.PlaySound(HitSound, damageData.HitPoint);

                // A weapon-owned pool takes priority. If it returns nothing, no effect is shown.
                if (PTFXPool != null)
                {
                    PooledPTFX pptfx = PTFXPool.PullPTFX();
                    if(pptfx != null)
                    {
                        pptfx.Go(damageData.HitPoint, finalRotation);
                    }
                }
                else
                {
                    RunnerStage.CreatePooledPTFX(PooledImpactPTFX.PooledPTFX, damageData.HitPoint, finalRotation);
                }
            }

            if (HitFunction != null)
            {
                HitFunction(damageData);
            }
        }
    }

    public void PlayerHitFunction(DamageData damageData)
    {
        // Critical hits spawn 3 orbs, and high-yield targets triple the count. For example, a
        // critical hit on a High target spawns 9, and a normal hit on a Normal target spawns 1.
        int increment = 1;
        if (MeleeAttackType == MeleeAttackType.Critical)
        {
            increment = 3;
        }
        if (damageData.EnergyYieldRating == EnergyYieldRating.High)
        {
            increment = increment * 3;
        }
        RunnerStage.SpawnEnergyOrbsInCone(increment, EnergyYield, damageData.HitPoint);
        if (RunnerStage.Player.ModuleManager.HeartOfXylaActive)
        {
            RunnerStage.CreatePooledPTFX(PooledPTFXType.XylaRageHit, damageData.HitPoint, Quaternion.LookRotation(-damageData.HitDir3D));
        }
        // Thrown use, set by SetupForBoomerang, skips the player's melee hooks.
        if (!IsThrown)
        {
            RunnerStage.Player.HitEnemyWithMeleeWeapon();
        }

        if (damageData.HardnessType != ColliderHardnessType.CauseCriticalSlash && !IsThrown)
        {
            RunnerStage.Player.MeleeAttackHitToughTarget(damageData.HitPoint);
        }
    }

    public void TherionHitFunction(DamageData damageData)
    {
        Projectile prj = damageData.EntityHit.GetComponent<Projectile>();
        if (prj && prj.CanBeReflected)
        {
            Vector3 reflectDir = Vector3.zero;
            float velocity = 0f;
            // Non-parabolic projectiles are sent toward Therion's target at speed 9. Parabolic
            // ones get speed 3.
            if (prj.ProjectileCategory != ProjectileCategoryType.Parabolic)
            {
                velocity = 9f;
                reflectDir = Calculations.GetDirBetween2Vectors(prj.transform.position, RunnerStage.PlayerControl.Therion.WorldTargetPos);
            }
            else
            {
                velocity = 3f;
                Vector3 therionPos = RunnerStage.PlayerControl.Therion.CentralPoint;
                therionPos.y = 0f;
                Vector3 targetPos = RunnerStage.PlayerControl.Therion.WorldTargetPos;
                targetPos.y = 0f;
                Vector3 reflectDirVector = Calculations.GetDirBetween2Vectors(therionPos, targetPos);
                float moveAngle = 4.5f;
                // For parabolic projectiles, the value passed is a point 4.5 units from Therion's
                // Position3D along the flattened Therion-to-target direction.
                reflectDir = RunnerStage.PlayerControl.Therion.Position3D + reflectDirVector * moveAngle;
            }

            prj.ReflectProjectile(Parent, reflectDir, velocity);
        }
    }

    public virtual void SetupForBoomerang(Transform parent)
    {
        BoomerangSpinTrans.transform.SetParent(parent);
        transform.SetParent(BoomerangSpinTrans);
        BoomerangSpinTrans.localPosition = Vector3.zero;
        BoomerangSpinTrans.localEulerAngles = Vector3.zero;
        DamageCollider.AttackType = AttackType.Projectile;
        // Thrown hits use a fixed 0.4 damage multiplier. The next Slash overwrites it.
        DamageCollider.DamageMultiplier = 0.4f;
        IsThrown = true;
    }

    void UpdateTrailPoints()
    {
        if (Stage.CanUpdate)
        {
            // Moves every trail point by how far the follow parent moved since the last update.
            // For example, a move of (0, 0, 0.5) shifts the whole trail 0.5 along z, so the trail
            // stays attached to the mover.
            PosDifference = TrailFollowParent.position - ParentPos;
            for (int i = 0; i < Trail.points.Count; i++)
            {
                Ara.AraTrail.Point p = Trail.points[i];
                p.position += PosDifference;
                // Each point is copied, changed and written back, because the list holds
                // value-type entries.
                Trail.points[i] = p;
            }
            ParentPos = TrailFollowParent.position;
        }
    }

    protected override void SetVisibility(bool isVisible)
    {
        base.SetVisibility(isVisible);
        if (TrailSpriteAnimator)
        {
            if (isVisible)
            {
                TrailSpriteAnimator.PlayAnim(0);
            }
            else
            {
                // The trail sprite animation stops while hidden and restarts from animation 0 when
                // shown again.
                TrailSpriteAnimator.AnimationOn = false;
            }
        }
    }

    public virtual void SetAsInvisibleForBoomerang()
    {
        IsVisible = false;
    }

    public void InitiateClash(Entity other, MeleeWeapon otherMeleeWeapon, Vector3 clashPoint)
    {
        // Only opponents facing the other way and still alive can clash. The guard against the
        // current partner prevents the same pair clashing twice.
        if (Parent.FacingDir != other.FacingDir && other.IsAlive && otherMeleeWeapon != MeleeWeaponCurrentlyClashedAgainst) // Stops any double clashes
        {
            MeleeWeaponCurrentlyClashedAgainst = otherMeleeWeapon;
            // Linking both weapons makes the other side's own InitiateClash against this weapon
            // fail the guard.
            otherMeleeWeapon.MeleeWeaponCurrentlyClashedAgainst = this;

            RunnerStage.CreateFlashFade(FaderColour.White, 0.18f, 0.1f);
            RunnerStage.CreatePooledPTFX(PooledPTFXType.SwordClash, clashPoint, Quaternion.LookRotation(RunnerStage.MainRouteData.RightDir));
            bool isLargeClash = false;
            // The clash counts as large if either side is swinging a Critical.
            if (MeleeAttackType == MeleeAttackType.Critical || other.GetMeleeWeaponForSwordLock.MeleeAttackType == MeleeAttackType.Critical)
            {
                isLargeClash = true;
            }

            // Clashes involving a thrown weapon show only the flash and effect. Neither owner
            // receives the clash.
            if(!IsThrown && !otherMeleeWeapon.IsThrown)
            {
                if (other.IsAlive)
                {
                    other.ReceivedClash(clashPoint, isLargeClash, Parent.FacingDir, ClashStrength);
                }
                // Each owner receives the other's facing and clash strength.
                Parent.ReceivedClash(clashPoint, isLargeClash, other.FacingDir, other.GetMeleeWeaponForSwordLock.ClashStrength);
            }
        }
    }

    public void ClashInternal()
    {
        // Once set, RoutineSlash stops testing hits until CancelSlash clears the flag.
        if (!IsClashing)
        {
            IsClashing = true;
        }
    }

    public override void Remove()
    {
        if (ClasherHolder != null)
        {
            MonoBehaviour.Destroy(ClasherHolder.gameObject);
        }
        base.Remove();
    }
}
