/*
 * Base entity for fired projectiles. Fire places, orients and arms a shot, Update and FixedUpdate
 * run the optional detonation timer, spin and distance limit, and death spawns impact effects.
 * After death the projectile goes back to its pool, destroys itself, or is fired again as a
 * reflected shot. A pooled instance is prepared once by InitiatePooled, which spawns its own
 * muzzle flare and impact effect and leaves it hidden and disabled, and is then reused through
 * Fire. A non-pooled instance goes through InitiateAndFire and makes a new flare on each shot.
 * Subclasses hook in through RunLaunchEvents and the empty virtual setup methods.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : Entity
{
    public virtual ProjectileCategoryType ProjectileCategory => ProjectileCategoryType.Basic;

    [SerializeField]
    private GameObject MuzzleFlareObj = null;
    /// <summary>
    /// Suffix added to the spawned flare's name so it can be matched to its projectile in the
    /// hierarchy.
    /// </summary>
    private const string MuzzleFlareNameTag = " MF";

    [SerializeField]
    private GameObject ImpactObj = null;
    private const string ImpactNameTag = " Impact";

    /// <summary>
    /// When set, ExplodeProjectile asks the stage for this pooled effect at the explosion point,
    /// alongside any other impact effects.
    /// </summary>
    [SerializeField]
    private PooledPTFXReference PooledImpactRef = null;

    [SerializeField]
    public DamageCollider DamageCollider = null;

    [SerializeField]
    public Collider TerrainCollider = null;

    [SerializeField]
    private MeshRenderer[] MeshRenderers = null;

    [SerializeField]
    private List<ProjectileSpinElement> SpinElementList = null;
    [SerializeField]
    private bool CanSpinInOppositeDirection = true;

    [SerializeField]
    protected bool InvertsYAxis;

    private List<ProjectileSpinElementRuntime> SpinElementRuntimeList { get; set; }

    protected float InvertYAngleCurrent { get; set; }

    [SerializeField]
    protected float BaseSpeed = 5.0f;

    /// <summary>
    /// Range for the travel distance rolled on each Fire when HasDistanceLimit is on; equal values
    /// give a fixed limit.
    /// </summary>
    [SerializeField]
    private float DistanceMin = 100.0f;
    [SerializeField]
    private float DistanceMax = 100.0f;

    /// <summary>
    /// Set on the first Fire that has spin elements, so a reused pooled projectile keeps the spin
    /// directions and speeds it rolled then.
    /// </summary>
    private bool IsSpinning { get; set; }

    [SerializeField]
    private SpriteRenderer[] Sprites = null;

    [SerializeField]
    private ParticleSystem[] PTFX = null;
    [SerializeField]
    private bool ClearPTFXOnExplode = false;

    [SerializeField]
    private LightControl Light = null;

    [SerializeField]
    private TrailRenderer Trail;

    public PTFXPool PTFXPool { get; set; }

    [SerializeField]
    private bool HasDistanceLimit = false;
    /// <summary>
    /// Distance from StartPoint at which FixedUpdate removes the projectile without an explosion.
    /// </summary>
    private float DistanceLimit { get; set; }
    [SerializeField]
    protected bool DestroyOffScreen = true;

    [SerializeField]
    private bool ExplodeOnImpact = true;

    [SerializeField]
    private bool DetonateAfterTime = false;

    /// <summary>
    /// Range for the fuse rolled on each Fire when DetonateAfterTime is on.
    /// </summary>
    [SerializeField]
    private float DetonationTimeMin;
    [SerializeField]
    private float DetonationTimeMax;
    private float DetonationCountDown { get; set; }

    [SerializeField]
    private SoundData LaunchSnd = null;
    [SerializeField]
    protected SoundData ImpactSnd = null;

    [SerializeField]
    protected bool UsesInterceptedExplosion = false;

    [SerializeField]
    protected int PenetrateHPLimit = 0;


    public int AutoSpiralDir { get; set; }
    public Entity SpecialTarget { get; set; }

    /// <summary>
    /// Point that the distance limit is measured from. It is moved by the inherited camera velocity
    /// so the limit holds relative to the moving camera.
    /// </summary>
    protected Vector3 StartPoint { get; set; }
    protected Vector3 Dir { get; set; }
    [SerializeField]
    protected bool IsConstrainedToCamera = true;
    [SerializeField]
    protected bool InheritsCameraVelocity = true;
    [SerializeField]
    private float InheritCameraVelocityMultiplier = 1;

    public override bool IsProjectile => true;

    [SerializeField]
    public bool CanBeReflected;

    private ProjectilePool ProjectilePool { get; set; }

    private MuzzleFlare MuzzleFlare { get; set; }

    /// <summary>
    /// Seconds between death and return to the pool; InitiatePooled caches it once as a
    /// WaitForSeconds.
    /// </summary>
    [SerializeField]
    private float ReturnToPoolDelay = 0.4f;
    private YieldInstruction YieldReturnToPoolWait { get; set; }

    /// <summary>
    /// Set in the inspector, or replaced in InitiatePooled by the PooledPTFX found on the spawned
    /// ImpactObj instance.
    /// </summary>
    [SerializeField]
    private PooledPTFX PooledImpactPTFX = null;
    private ParticleSystem ImpactPTFX { get; set; }

    /// <summary>
    /// Camera velocity captured at Fire. It drifts StartPoint here and adds to the boomerang's
    /// rigidbody velocity.
    /// </summary>
    protected Vector3 InheritedCameraVelocity { get; set; }

    protected AttackerType AttackerType { get; set; }
    protected Vector3 ForwardDir { get; set; }

    private DamageDataFunction ImpactFunction { get; set; }

    protected List<int> TargetLayers { get; set; }

    protected ReflectedStateType ReflectedState { get; set; }

    /// <summary>
    /// Damage settings saved in InitiatePooled so RoutinePoolDelay can undo the custom damage set
    /// by a reflecting slash.
    /// </summary>
    private DamageAmountType OriginalDamageAmountType { get; set; }

    private int OriginalDamage { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Wraps Impact in a DamageDataFunction and keeps it in ImpactFunction.
        ImpactFunction = new DamageDataFunction(Impact);

        if (Light)
        {
            Light.Initiate();
        }
    }

    public virtual void InitiatePlayerHoming(TargetData targetData)
    {
    }

    public virtual void InitiatePlayerHomingScreenPoint(Vector2 screenPoint)
    {
    }

    public virtual void InitiateAngelHoming(HitCollider targetHitCollider)
    {
    }

    public virtual void SetupDroppedMissile(Vector3 dropDir, float dropDistance)
    {
    }

    public virtual void SetupIgnoreCollisions(Collider[] ignoreColliderArray)
    {
    }

    /// <summary>
    /// Prepares a pooled instance once, leaving it not alive, hidden, without colliders or trail,
    /// and disabled until Fire rearms it.
    /// </summary>
    public virtual void InitiatePooled(ProjectilePool projectilePool, RunnerStage runnerStage, AttackerType attackerType)
    {
        Initiate(runnerStage);

        AttackerType = attackerType;
        ProjectilePool = projectilePool;

        IsPooled = true;

        _IsVisible = true;
        IsVisible = false;
        IsAlive = false;

        EnableAllColliders(false);
        EmitTrail(false);
        EnableTrail(false);

        // Interpolation stays off while the projectile is parked; Fire turns it on again only for
        // live shots.
        RB.interpolation = RigidbodyInterpolation.None;

        YieldReturnToPoolWait = new WaitForSeconds(ReturnToPoolDelay);

        if (MuzzleFlareObj != null)
        {
            // One flare per pooled projectile, created under the same parent and reused by every
            // Fire instead of being made per shot.
            MuzzleFlare = (Instantiate(MuzzleFlareObj, transform.parent)).GetComponent<MuzzleFlare>();
            MuzzleFlare.name = gameObject.name + MuzzleFlareNameTag;
            MuzzleFlare.InitiatePooled(runnerStage);
        }

        if (ImpactObj != null)
        {
            // The impact effect is spawned once. If it carries a PooledPTFX, that component
            // replaces the inspector value and is used in ExplodeProjectile.
            ImpactPTFX = (Instantiate(ImpactObj, transform.parent)).GetComponent<ParticleSystem>();
            ImpactPTFX.name = gameObject.name + ImpactNameTag;
            PooledImpactPTFX = ImpactPTFX.GetComponent<PooledPTFX>();
        }

        if (PooledImpactPTFX)
        {
            PooledImpactPTFX.Initiate(null, runnerStage);
        }

        SetupAttackLayers(AttackerType);

        if (DamageCollider)
        {
            // Saved before any reflecting slash can change these values.
            OriginalDamageAmountType = DamageCollider.DamageAmountType;
            OriginalDamage = DamageCollider.Damage;
        }

        // Disabling the component stops Update and FixedUpdate until Fire sets enabled again.
        enabled = false;
    }

    /// <summary>
    /// One direction is picked for every element, so all parts turn the same way. With
    /// CanSpinInOppositeDirection, Random.value &gt;= 0.5 gives -1 on about half the launches. Each
    /// element then rolls its own speed; min 100, max 200 and a roll of 150 with direction -1 gives
    /// -150 degrees per second.
    /// </summary>
    private void SetupSpin()
    {
        int SpinDir = 1;
        if (CanSpinInOppositeDirection && Random.value >= 0.5f)
        {
            SpinDir = -1;
        }

        SpinElementRuntimeList = new List<ProjectileSpinElementRuntime>();

        foreach (ProjectileSpinElement spinElement in SpinElementList)
        {
            SpinElementRuntimeList.Add(new ProjectileSpinElementRuntime(spinElement.SpinTrans, spinElement.SpinAxis, Random.Range(spinElement.SpinSpeedMin, spinElement.SpinSpeedMax) * SpinDir));
        }
    }

    /// <summary>
    /// Called by InitiatePooled and again by Fire whenever the attacker type changes, so the hit
    /// layers follow the side that fired.
    /// </summary>
    protected virtual void SetupAttackLayers(AttackerType attackerType)
    {
        TargetLayers = ReferenceHolder.GetHitLayers(attackerType);
    }

    /// <summary>
    /// True plays every particle system. False stops them, and with ClearPTFXOnExplode also clears
    /// them so particles already emitted vanish at once.
    /// </summary>
    protected virtual void PlayPTFX(bool com)
    {
        if (PTFX != null)
        {
            foreach (ParticleSystem system in PTFX)
            {
                if (com)
                {
                    system.Play();
                }
                else
                {
                    system.Stop();

                    if (ClearPTFXOnExplode)
                    {
                        system.Clear();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies one visibility flag to particles, MeshFX, animator, sprites, mesh renderers and
    /// light, so hiding also stops the particles.
    /// </summary>
    protected override void SetVisibility(bool isVisible)
    {
        PlayPTFX(isVisible);

        if(MeshFX != null)
        {
            MeshFX.IsVisible = isVisible;
        }

        if (Animator)
        {
            Animator.enabled = isVisible;
        }

        if (Sprites != null)
        {
            foreach (SpriteRenderer sprite in Sprites)
            {
                sprite.enabled = isVisible;
            }
        }

        if (MeshRenderers != null)
        {
            foreach (MeshRenderer mesh in MeshRenderers)
            {
                mesh.enabled = isVisible;
            }
        }

        if (Light != null)
        {
            Light.IsVisible = isVisible;
        }
    }

    protected virtual void EmitTrail(bool com)
    {
        if (Trail)
        {
            Trail.emitting = com;
        }
    }

    protected virtual void EnableTrail(bool com)
    {
        if (Trail != null)
        {
            Trail.enabled = com;
        }
    }

    /// <summary>
    /// Entry point for non-pooled shots: Initiate, then Fire.
    /// </summary>
    public void InitiateAndFire(RunnerStage runnerStage, Vector3 pos, Vector3 dir, Vector3 forwardDir, Transform muzzleFlareParent, AttackerType attackerType, float speed, bool playFireSound, float damageMultiplier = 1)
    {
        Initiate(runnerStage);

        // Resetting to None makes Fire see a different attacker and build the hit layers, unless
        // the caller also passes None.
        AttackerType = AttackerType.None;

        Fire(pos, dir, forwardDir, muzzleFlareParent, attackerType, speed, playFireSound, damageMultiplier);
    }

    public virtual void Fire(Vector3 pos, Vector3 dir, Vector3 forwardDir, Transform muzzleFlareParent, AttackerType attackerType, float speed = 0f, bool playFireSound = true, float damageMultiplier = 1)
    {
        // Enabling the component lets Update and FixedUpdate run for this shot.
        enabled = true;
        // Interpolation is off while the rigidbody is moved to the new spot, so it is not smoothed
        // from where it was before. It is turned back on at the end for live shots.
        RB.interpolation = RigidbodyInterpolation.None;

        if (AttackerType != attackerType)
        {
            AttackerType = attackerType;
            SetupAttackLayers(attackerType);
        }

        if (InheritsCameraVelocity)
        {
            // Example: CameraVelocity (10,0,0), MovementDOT 1 and multiplier 0.5 give (5,0,0).
            InheritedCameraVelocity = RunnerStage.CameraVelocity * RunnerStage.MainRouteData.MovementDOT * InheritCameraVelocityMultiplier;
        }

        Dir = dir;
        ForwardDir = forwardDir;

        if (DamageCollider)
        {
            DamageCollider.DamageMultiplier = damageMultiplier;
        }

        if (InvertsYAxis)
        {
            // A direction with a non-negative dot against the route's right axis keeps angle 0.
            // Any direction with a leftward part gets 180; Dir (-1,0,0) against right (1,0,0)
            // gives dot -1, so 180.
            float invertDot = Vector3.Dot(Dir, MainRouteRight);
            if (invertDot >= 0)
            {
                InvertYAngleCurrent = 0;
            }
            else
            {
                InvertYAngleCurrent = 180.0f;
            }
        }

        // Camera-constrained shots keep the raw point in StartPoint but take their logical
        // Position from the stage's camera-connected mapping, and face from the camera frame. Free
        // shots use pos for both and face along Dir.
        if (IsConstrainedToCamera)
        {
            Position = RunnerStage.GetCamConnectedPosition(pos);
            StartPoint = pos;
            transform.rotation = GetRotationFromCamera;
        }
        else
        {
            StartPoint = pos;
            Position = pos;

            transform.rotation = SetRotationToMovementDirection();
        }

        // The transform and the rigidbody are both placed at the raw point, even when the logical
        // Position was mapped elsewhere.
        transform.position = pos;
        RB.position = pos;

        // Pooled shots are revived here with full HP, made visible and given colliders. Non-pooled
        // shots only have their visuals shown, so their alive state is left as it was.
        if (IsPooled)
        {
            IsAlive = true;
            HP = HPMax;

            IsVisible = true;

            EnableAllColliders(true);

            // Calls that pass no flare parent, such as reflections, get no flare.
            if (MuzzleFlare && muzzleFlareParent != null)
            {
                MuzzleFlare.Go(muzzleFlareParent, transform.position, transform.rotation, RunnerStage);
            }
        }
        else
        {
            SetVisibility(true);

            // A non-pooled shot makes a new flare instance on every Fire.
            if (MuzzleFlareObj != null && muzzleFlareParent != null)
            {
                MuzzleFlare = (Instantiate(MuzzleFlareObj, transform.parent)).GetComponent<MuzzleFlare>();
                MuzzleFlare.Go(muzzleFlareParent, transform.position, transform.rotation, RunnerStage);
            }
        }

        if (DetonateAfterTime)
        {
            DetonationCountDown = Random.Range(DetonationTimeMin, DetonationTimeMax);
        }

        if (playFireSound && LaunchSnd != null)
        {
            SoundPlayer.PlaySound(LaunchSnd, transform.position);
        }

        if (HasDistanceLimit)
        {
            DistanceLimit = Random.Range(DistanceMin, DistanceMax);
        }

        // Spin is set up only once; later Fires keep the elements turning as they were rolled.
        if(SpinElementList != null)
        {
            if (!IsSpinning)
            {
                SetupSpin();
                IsSpinning = true;
            }
        }

        // Subclasses set their motion here, after position, rotation and the timers are in place.
        RunLaunchEvents(speed);

        // The trail is switched on only for live shots.
        if (IsAlive)
        {
            EnableTrail(true);
            EmitTrail(true);

            // Interpolation comes back only for live shots, after the teleport above.
            RB.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

    /// <summary>
    /// The rotation looks along Dir with ForwardDir as up, then rolls -90 degrees about its own
    /// forward axis. The roll is on the right of the product, so it turns in local space.
    /// </summary>
    protected virtual Quaternion SetRotationToMovementDirection()
    {
        Quaternion lookV3 = Quaternion.LookRotation(Dir, ForwardDir);
        return lookV3 * Quaternion.AngleAxis(-90, Vector3.forward);
    }

    public virtual void FireParabolic(Vector3 targetPos)
    {

    }

    protected virtual void UpdateTrailPoints()
    {
    }

    /// <summary>
    /// Route rotation, then a 90 degree turn about up, then a tilt of (angle - 90) about right. An
    /// angle of 90 gives no tilt.
    /// </summary>
    protected Quaternion GetRotationFromCamera
    {
        get
        {
            float angle = Calculations.GetAngle(Dir);

            return RunnerStage.MainRouteData.Rotation * Quaternion.AngleAxis(90, Vector3.up) * Quaternion.AngleAxis(angle - (90), Vector3.right);
        }
    }

    /// <summary>
    /// Runs the fuse and the spin only while alive and while the stage allows updates.
    /// </summary>
    protected virtual void Update()
    {
        if (IsAlive && Stage.CanUpdate)
        {
            if (DetonateAfterTime)
            {
                UpdateDetonateAfterTime();
            }

            if (IsSpinning)
            {
                foreach (ProjectileSpinElementRuntime spinElement in SpinElementRuntimeList)
                {
                    spinElement.UpdateSpin();
                }
            }
        }
    }

    /// <summary>
    /// The distance limit is checked in the fixed step.
    /// </summary>
    protected virtual void FixedUpdate()
    {
        if (IsAlive && Stage.CanUpdate)
        {
            if (HasDistanceLimit)
            {
                UpdateRecordDistance();
            }
        }
    }

    protected virtual void RunLaunchEvents(float speed)
    {
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime is the fixed step. Example: limit 100 with no camera
    /// drift removes the shot once it is 100 units from StartPoint.
    /// </summary>
    private void UpdateRecordDistance()
    {
        if (InheritsCameraVelocity)
        {
            StartPoint += InheritedCameraVelocity * Time.deltaTime;
        }

        if (Vector3.Distance(StartPoint, Position3D) >= DistanceLimit)
        {
            RemoveInstantly();
        }
    }

    /// <summary>
    /// With DestroyOffScreen set, leaving the active view counts as a kill with empty damage data.
    /// That does no damage, so no explosion comes from the death action.
    /// </summary>
    protected override void SetInActiveView(bool inView)
    {
        if (!inView && DestroyOffScreen)
        {
            Kill(new DamageData());
        }
    }

    public override void RemoveInstantly()
    {
        Kill(new DamageData());
    }

    /// <summary>
    /// Explodes before the base removal, so the effects spawn where the projectile is now.
    /// </summary>
    public override void RemoveInstantlyAndExplode()
    {
        ExplodeProjectile();

        base.RemoveInstantlyAndExplode();
    }

    /// <summary>
    /// Wrapped into ImpactFunction by Initiate; it has no body here.
    /// </summary>
    private void Impact(DamageData damageData)
    {
    }

    /// <summary>
    /// The shot counts as the player's when the reflecting entity is the player, and as the enemy's
    /// otherwise. It is fired again from where it is, with no flare and no sound. It is marked
    /// LaunchReflected only if Fire left it alive.
    /// </summary>
    public virtual void ReflectProjectile(Entity parent, Vector3 v3, float reflectSpeed)
    {
        AttackerType attackerType = AttackerType.Player;
        if(!parent.IsPlayer)
        {
            attackerType = AttackerType.Enemy;
        }

        Fire(transform.position, v3, ForwardDir, null, attackerType, reflectSpeed, false);

        if (IsAlive)
        {
            ReflectedState = ReflectedStateType.LaunchReflected;
        }
    }

    /// <summary>
    /// Returns true when the hit consumed the projectile.
    /// </summary>
    protected bool HitTarget(HitCollider hitCollider, Vector3 hitPoint, Vector3 dir, Vector3 extraDistanceIfDestroyed)
    {
        HitResultType result = DamageCollider.Collision(hitCollider, hitPoint, dir);

        // A reflected projectile that touches another projectile has the hit forced to Fail, so it
        // keeps flying.
        if (ReflectedState != ReflectedStateType.Off && hitCollider.Parent.IsProjectile)
        {
            result = HitResultType.Fail;
        }

        // Any result other than Fail or BlockedPassThrough, with ExplodeOnImpact on, ends the
        // shot. Otherwise it returns false and the projectile carries on.
        if (result != HitResultType.Fail && result != HitResultType.BlockedPassThrough && ExplodeOnImpact)
        {
            // The projectile is pushed on by the given offset before the explosion is placed.
            transform.position += extraDistanceIfDestroyed;

            ExplodeProjectile();
      

            // Killed with empty damage data after the explicit explosion, so the death action does
            // not explode it again.
            Kill(new DamageData());

            return true;
        }

        return false;
    }

    public void ExplodeProjectile(bool wasIntercepted = false)
    {
        ExplodeProjectile(GorePoint, wasIntercepted);
    }

    /// <summary>
    /// The effects face back along the projectile's travel. An intercepted hit on a projectile with
    /// UsesInterceptedExplosion plays only the explosion effect and its sound. Otherwise every
    /// impact source that is set fires: the stage pooled effect, one pulled from PTFXPool, the
    /// projectile's own impact effect, and ImpactSnd.
    /// </summary>
    public void ExplodeProjectile(Vector3 explodePoint, bool wasIntercepted = false)
    {
        Quaternion rot = Quaternion.LookRotation(-transform.forward, Vector3.up);

        if (wasIntercepted && UsesInterceptedExplosion)
        {
            RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, explodePoint, rot);
            if (ExplodeSound != null)
            {
                RunnerStage.SoundPlayer.PlaySound(ExplodeSound);
            }
        }
        else
        {
            if (PooledImpactRef != null)
            {
                RunnerStage.CreatePooledPTFX(PooledImpactRef.PooledPTFX, explodePoint, rot);
            }

            if(PTFXPool != null)
            {
                // The pull can return null, in which case that effect is skipped.
                PooledPTFX pooledPTFX = PTFXPool.PullPTFX();

                if (pooledPTFX != null)
                {
                    pooledPTFX.Go(explodePoint, rot);
                }
            }

            // Pooled projectiles reuse the impact effect made in InitiatePooled and fall back to
            // playing its ParticleSystem when it has no PooledPTFX. Non-pooled ones spawn a new
            // copy of ImpactObj.
            if (IsPooled)
            {
                if (PooledImpactPTFX)
                {
                    PooledImpactPTFX.Go(explodePoint, rot);
                }
                else if (ImpactPTFX)
                {
                    ImpactPTFX.transform.position = explodePoint;
                    ImpactPTFX.transform.rotation = rot;
                    ImpactPTFX.Play();
                }
            }
            else
            {
                if (ImpactObj != null)
                {
                    PooledPTFX pooledPTFX = Instantiate(ImpactObj, explodePoint, rot).GetComponent<PooledPTFX>();
                    pooledPTFX.Initiate(null, RunnerStage);
                    pooledPTFX.Go(RunnerStage, true);
                }
            }

            if (ImpactSnd != null)
            {
                SoundPlayer.PlaySound(ImpactSnd);
            }
        }
    }

    /// <summary>
    /// Example: a fuse rolled at 2.5 counts down each frame and fires after about 2.5 seconds. The
    /// kill uses empty damage data, so the explosion is called here.
    /// </summary>
    private void UpdateDetonateAfterTime()
    {
        DetonationCountDown -= Time.deltaTime;

        if (DetonationCountDown <= 0)
        {
            Kill(new DamageData());

            ExplodeProjectile();
        }
    }

    /// <summary>
    /// Stops the rigidbody, then reacts only to deaths with positive final damage; removals with
    /// empty damage data fall through to the delay routine. Not-slash and normal-slash deaths
    /// explode as intercepted, and both slash types add to ProjectilesSlashed.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        RB.velocity = Vector3.zero;

        if (damageData.FinalDamage > 0)
        {
            SlashType slashType = damageData.SlashType;

            switch (slashType)
            {
                case SlashType.NotSlash:
                    ExplodeProjectile(true);
                    break;

                case SlashType.NormalSlash:
                    ExplodeProjectile(true);

                    RunnerStage.CurrentGameData.ProjectilesSlashed++;
                    break;

                // A reflectable projectile does not explode. It is marked LaunchReflected and
                // given custom damage, which RoutineDestroyDelay then relaunches.
                case SlashType.ReflectingSlash:
                    if (CanBeReflected)
                    {
                        ReflectedState = ReflectedStateType.LaunchReflected;
                        DamageCollider.DamageAmountType = DamageAmountType.Custom;

                        // NewGameCurrent 0 gives 25 damage and any other value gives 37.
                        if (CurrentGameData.NewGameCurrent == 0)
                        {
                            DamageCollider.Damage = 25;
                        }
                        else
                        {
                            DamageCollider.Damage = 37;
                        }
                    }
                    else
                    {
                        ExplodeProjectile(true);
                    }

                    RunnerStage.CurrentGameData.ProjectilesSlashed++;
                    break;
            }
        }

        // Runs for every death, reflected or not.
        StartCoroutine(RoutineDestroyDelay());
    }

    /// <summary>
    /// Waits one frame, then removes the projectile or relaunches it. A pooled projectile goes back
    /// to the pool after the delay, and a non-pooled one is destroyed after 2 seconds.
    /// </summary>
    private IEnumerator RoutineDestroyDelay()
    {
        yield return null;

        if (ReflectedState != ReflectedStateType.LaunchReflected)
        {
            IsVisible = false;

            if (IsPooled)
            {
                StartCoroutine(RoutinePoolDelay());

                //To stop 'Death' from being sent twice when reflected
                _IsVisible = false;
            }
            else
            {
                Destroy(gameObject, 2.0f);
            }
        }
        else
        {
            // Marked TravelReflected before firing, so a later death is not taken for a pending
            // reflection.
            ReflectedState = ReflectedStateType.TravelReflected;

            // The reversed direction is turned 180 degrees about the route's up when it points
            // against the player's slash facing. Example: Dir (1,0,0) reverses to (-1,0,0); with
            // facing (1,0,0) the dot is -1, so it turns back to (1,0,0).
            Vector3 reflectDir = -Dir;

            float facingDot = Vector3.Dot(reflectDir, RunnerStage.Player.FacingDirV3Slash);

            if(facingDot < 0.0f)
            {
                reflectDir = Quaternion.AngleAxis(180.0f, RunnerStage.MainRouteData.UpDir) * reflectDir;
            }

            // Fire revives only pooled projectiles, so a non-pooled one is revived here first.
            if (!IsPooled)
            {
                IsAlive = true;
                HP = HPMax;
                EnableAllColliders(true);
            }

            // Relaunched as the player's shot at speed 20, with no flare and no sound.
            Fire(transform.position, reflectDir, ForwardDir, null, AttackerType.Player, 20, false);
        }
    }

    /// <summary>
    /// Restores the reflect state and damage the shot was created with, before the pool can hand it
    /// out again.
    /// </summary>
    private IEnumerator RoutinePoolDelay()
    {
        yield return YieldReturnToPoolWait;

        ReflectedState = ReflectedStateType.Off;
        if (DamageCollider)
        {
            DamageCollider.DamageAmountType = OriginalDamageAmountType;
            DamageCollider.Damage = OriginalDamage;
        }

        EmitTrail(false);
        EnableTrail(false);

        // Returned while still disabled for updates below, matching the state InitiatePooled
        // leaves.
        ProjectilePool.ReturnProjectile(this);

        enabled = false;
    }

    /// <summary>
    /// Off is a normal shot, LaunchReflected means a relaunch is pending, and TravelReflected means
    /// it is flying back. HitTarget treats any state but Off as reflected.
    /// </summary>
    protected enum ReflectedStateType
    {
        Off,
        LaunchReflected,
        TravelReflected,
    }
}
