/*
 * Base MonoBehaviour for stage entities: it holds HP, on-screen view state, collision
 * measurements, and the damage and death flow. Initiate stores RunnerStage and then calls
 * BaseInitiate, which sets HP and view sizes and chooses the CheckIfInView delegate. Many
 * properties read through RunnerStage, so it must be assigned first. The view checks project the
 * position onto route axes and toggle InHitView and InActiveView, which register hit colliders
 * with the stage. Hit lowers HP and runs DamageTaken, then either NonLethalDamageTaken or Kill,
 * which leads to RunDeathAction and UnregisterEnemy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Entity : MonoBehaviour {
    #region Properties

    public int HPBase;
    /// <summary>
    /// When set and CurrentGameData.NewGameCurrent is above 0, BaseInitiate uses HPBasePlus instead
    /// of HPBase as HPMax.
    /// </summary>
    [SerializeField] private bool UsesNewGamePlusHP;
    [SerializeField] private int HPBasePlus;

    /// <summary>
    /// Written through HP, which clamps to 0..HPMax, so HPMax must be set before HP is.
    /// </summary>
    protected int _HP;
    protected bool _IsVisible;

    public Rigidbody RB;
    public Transform CentralPointTrans;
    public Transform GorePointTrans;
    private Vector3 _Velocity;


    // component references
    public MeshFX MeshFX;
    public GibletExploder GibletExploder;
    public Animator Animator;
    public CollisionShape CollisionShape;

    /// <summary>
    /// Seconds from the first hit of a burst; later hits add to AccumulatedDamage but do not
    /// restart this countdown.
    /// </summary>
    private const float AccumulatedDamageResetTime = 0.1f;
    [SerializeField] protected int BloodMetalValue;
    public List<HitCollider> HitColliders;
    public GameObject ExplodeObj;

    [SerializeField] protected PooledPTFXReference PooledDeathPTFX;
    [SerializeField] protected PooledPTFXReference PooledExplosionPTFX;
    [SerializeField] public BurnHandler BurnHandler;

    [SerializeField] public Vector2 HitViewSize;
    [SerializeField] public Vector2 ActiveViewSize;
    /// <summary>
    /// Example: hits of 40 then 35 inside one window sum to 75, so the second hit becomes Powerful.
    /// A single 100-damage hit only opens the window and is not promoted.
    /// </summary>
    private int AccumulatedDamageHeavyThreshold = 70;

    [SerializeField] private bool UsesHeavyDamageShake = true;
    [SerializeField] private float DamageShakeMultiplier = 1f;

    protected bool _InHitView;
    protected bool _InActiveView;
    /// <summary>
    /// When true, BaseInitiate copies the hit-view sizes into the active-view sizes and uses the
    /// combined check.
    /// </summary>
    [SerializeField] public bool ActiveViewSameAsHitView = true;
    /// <summary>
    /// Raised by SetInActiveView on every active-view change, with the new state.
    /// </summary>
    public event FunctionBool BecameInViewEvent;

    public SoundData ExplodeSound;
    [SerializeField] protected ExplodingPartManager ExplodingPartManager;
    [SerializeField] protected ExplodingPTFXManager ExplodingPTFXManager;

    public Stage Stage {
        get; set;
    }

    public RunnerStage RunnerStage {
        get; set;
    }

    protected CurrentGameData CurrentGameData {
        // Reads through RunnerStage, so BaseInitiate can only reach it once Initiate has assigned
        // RunnerStage.
        get { return RunnerStage.CurrentGameData; }
    }

    protected DifficultyType DifficultyLevel {
        get { return RunnerStage.CurrentGameData.DifficultyLevel; }
    }

    public ReferenceHolder ReferenceHolder {
        get { return RunnerStage.ReferenceHolder; }
    }

    public SoundPlayer SoundPlayer {
        get { return RunnerStage.SoundPlayer; }
    }

    public CommonSounds CommonSounds {
        get { return SoundPlayer.CommonSounds; }
    }

    public Dictionary<PooledProjectileType, ProjectilePool> ProjectilePoolDictionary {
        get { return RunnerStage.ProjectilePoolDictionary; }
    }

    protected GoreManager GoreManager {
        get { return RunnerStage.GoreManager; }
    }

    public PhaseManager PhaseManager {
        get; set;
    }

    public virtual int PhaseCurrent {
        // Forwards to the PhaseManager that AddPhases creates, so it needs AddPhases to have run
        // first.
        get { return PhaseManager.PhaseCurrent; }
        set { PhaseManager.PhaseCurrent = value; }
    }

    protected virtual bool AutomaticallyUpdateAxisPosition {
        get { return true; }
    }

    public int HPMax {
        get; set;
    }

    public virtual int HP {
        get { return _HP; }
        // Example: with HPMax 100 and HP 30, a 50-damage hit leaves 0 rather than -20, so Hit's HP
        // > 0 test sees 0.
        set { _HP = Mathf.Clamp(value, 0, HPMax); }
    }

    public bool IsAlive {
        get; set;
    }

    public bool IsInvulnerable {
        get; set;
    }

    public virtual bool IsDestructible {
        get { return false; }
    }


    protected virtual bool AddsToKillCount {
        get { return false; }
    }

    public bool IsVisible {
        get {
            return _IsVisible;
        }
        set {
            // SetVisibility runs only on a real change. BaseInitiate writes _IsVisible directly,
            // so initiation never triggers it.
            if (value != _IsVisible) {
                _IsVisible = value;
                SetVisibility(value);
            }
        }
    }

    public virtual bool IsPlayer {
        get { return false; }
    }

    public virtual bool IsProjectile {
        get { return false; }
    }

    public Vector3 AxisPosition {
        get; set;
    }

    public int SpawnID {
        get; set;
    }

    /// <summary>
    /// Returns -1 left of the stage's axis x and 1 otherwise, including exactly equal. AxisPosition
    /// is only as fresh as the last UpdateAxisPosition call.
    /// </summary>
    public int ScreenSide {
        get {
            if (AxisPosition.x < RunnerStage.AxisPosition.x) {
                return -1;
            } else {
                return 1;
            }
        }
    }

    public virtual Vector3 Position {
        get; set;
    }
    protected float DepthZ {
        get; set;
    }

    public virtual Vector3 Position3D {
        get; set;
    }

    public Vector3 FlattenedPosition3D {
        get { return new Vector3(Position3D.x, 0f, Position3D.z); }
    }

    public virtual Vector3 PersonalRight {
        // The base version follows the route's right direction and ignores assignments; subclasses
        // can override it.
        get { return MainRouteRight; }
        set { }
    }

    public virtual Vector3 PersonalForward {
        get; set;
    }

    public virtual Vector3 PersonalUp {
        get; set;
    }

    public Vector3 CentralPoint {
        get {
            // Lookups chain: GorePoint falls back to CentralPoint, which falls back to this
            // object's own transform.
            if (CentralPointTrans != null) {
                return CentralPointTrans.transform.position;
            } else {
                return transform.position;
            }
        }
    }

    public Vector3 GorePoint {
        get {
            if (GorePointTrans != null) {
                return GorePointTrans.transform.position;
            } else {
                return CentralPoint;
            }
        }
    }

    public virtual Vector3 Velocity {
        get { return _Velocity; }
        set { _Velocity = value; }
    }

    public float VelocityMag {
        get { return Velocity.magnitude; }
    }

    protected float VelocityMultiplier {
        get; set;
    }

    protected virtual bool CheckIfInViewAfterDeath {
        get { return false; }
    }

    public virtual int FacingDir {
        get; set;
    }

    protected int AnimCurrent {
        get; set;
    }

    public virtual float CollisionRadius {
        get; set;
    }

    public float CollisionUpper {
        get; set;
    }

    public float CollisionLower {
        get; set;
    }

    protected float CollisionHeight {
        get; set;
    }

    public float CollisionHeightHalf {
        get; set;
    }

    protected float CollisionRayLength {
        get; set;
    }

    protected float CollisionOriginY {
        get; set;
    }

    protected float CollisionCentreY {
        get; set;
    }

    protected virtual float SurfaceCollisionOffset {
        get { return 0.25f; }
    }

    protected Liquid ConnectedLiquid {
        get; set;
    }

    protected ProgressBar MiniHealthBar {
        get; set;
    }

    private bool AccumulatingDamage {
        get; set;
    }

    private int AccumulatedDamage {
        get; set;
    }

    private float AccumulatedDamageCounter {
        get; set;
    }

    private bool PassedAccumulatedDamageHeavyThreshold {
        get; set;
    }


    public virtual bool IsSlashing {
        get { return false; }
    }

    protected virtual bool UnregisterOnDeath {
        get { return true; }
    }

    #region mission objective
    public int BloodMetalValueCurrent {
        get; set;
    }

    #endregion

    #region events
    public EntityFunction EntityDeathFunction {
        get; set;
    }
    public EntityFunction EntityUnregisteredFunction {
        get; set;
    }
    public EntityFunction EntityTakenDamageFunction {
        get; set;
    }
    public EntityFunction EntityHealedFunction {
        get; set;
    }
    #endregion

    // mainRoute

    protected RouteData MainRouteData {
        // Comes from the main route traveller's RouteData, whereas the direction properties below
        // read RunnerStage.MainRouteData.
        get { return RunnerStage.MainRouteTraveller.RouteData; }
    }

    public Vector3 MainRouteRight {
        get { return RunnerStage.MainRouteData.RightDir; }
    }

    public Vector3 MainRouteUp {
        get { return RunnerStage.MainRouteData.UpDir; }
    }

    public Vector3 MainRouteForward {
        get { return RunnerStage.MainRouteData.ForwardDir; }
    }

    public bool InHitView {
        get {
            return _InHitView;
        }
        set {
            // Acts only on a change, so SetInHitView adds or removes colliders once per
            // transition.
            if (value != _InHitView) {
                _InHitView = value;
                SetInHitView(value);
            }
        }
    }

    public bool InActiveView {
        get {
            return _InActiveView;
        }
        set {
            // Acts only on a change, so BecameInViewEvent fires once per transition.
            if (value != _InActiveView) {
                _InActiveView = value;
                SetInActiveView(value);
            }
        }
    }


    private Rect ScreenRect {
        get { return RunnerStage.ScreenController.ScreenRect; }
    }

    private Vector2 HitViewSizeHalf {
        get; set;
    }

    protected Vector2 ActiveViewSizeTrue {
        get; set;
    }

    private Vector2 ActiveViewSizeHalf {
        get; set;
    }

    /// <summary>
    /// Set once by SetInActiveView so that InActiveViewForFirstTime runs a single time; nothing
    /// shown clears it.
    /// </summary>
    protected bool HasComeIntoActiveViewForFirstTime {
        get; set;
    }

    protected bool IsPooled {
        get; set;
    }

    /// <summary>
    /// Assigned by BaseInitiate to either the combined or the separate check.
    /// </summary>
    protected Function CheckIfInView {
        get; set;
    }

    #endregion

    #region initiate

    public virtual void BaseInitiate(Stage stage) {
        Stage = stage;
        HPMax = HPBase;
        if (UsesNewGamePlusHP && CurrentGameData.NewGameCurrent > 0) {
            HPMax = HPBasePlus;
        }
        // HP is set after HPMax because the HP setter clamps against HPMax.
        HP = HPMax;
        BloodMetalValueCurrent = BloodMetalValue;
        HitViewSizeHalf = HitViewSize * 0.5f;
        if (ActiveViewSameAsHitView) {
            CheckIfInView = CheckIfInViewCombined;
            ActiveViewSize = HitViewSize;
            ActiveViewSizeTrue = HitViewSize;
            ActiveViewSizeHalf = HitViewSizeHalf;
        } else {
            // The separate check compares the depth-adjustable ActiveViewSizeTrue with the screen,
            // apart from the hit view.
            UpdateTrueActiveViewSize(ActiveViewSize);
            CheckIfInView = CheckIfInViewSeparate;
        }
        if (MeshFX) {
            MeshFX.Initiate(ReferenceHolder);
        }
        IsAlive = true;
        // The backing field is set directly so that SetVisibility is not called during initiation.
        _IsVisible = true;
        VelocityMultiplier = 1f;

    }

    /// <summary>
    /// A positive depth widens both dimensions by depthZ. Example: ActiveViewSize (10,6) with
    /// depthZ 4 gives (14,10) and half (7,5). Zero or negative depth keeps the base size. Only the
    /// separate check reads these values.
    /// </summary>
    protected void UpdateActiveViewSizeFromDepthZ(float depthZ) {
        float depthExtension = 0f;
        if (depthZ > 0f) {
            depthExtension = depthZ * 1f;
        }
        UpdateTrueActiveViewSize(ActiveViewSize + new Vector2(depthExtension, depthExtension));
        ActiveViewSizeTrue = ActiveViewSize + new Vector2(depthExtension, depthExtension);
    }

    /// <summary>
    /// Needs CollisionShape to be assigned. Example: offset 0.5 and height 2 give lower 0.5, upper
    /// 2.5, half 1, ray 0.25 by default, origin 0.75 and centre 1.5.
    /// </summary>
    protected void SetupCollisionShape() {
        CollisionRadius = CollisionShape.CollisionRadius;
        CollisionLower = CollisionShape.CollisionOffsetY;
        CollisionUpper = CollisionShape.CollisionOffsetY + CollisionShape.CollisionHeight;
        CollisionHeight = CollisionShape.CollisionHeight;
        CollisionHeightHalf = CollisionHeight * 0.5f;
        CollisionRayLength = SurfaceCollisionOffset;
        CollisionOriginY = CollisionLower + CollisionRayLength;
        CollisionCentreY = CollisionHeightHalf + CollisionShape.CollisionOffsetY;
    }

    protected void UpdateTrueActiveViewSize(Vector2 newActiveViewSize) {
        ActiveViewSizeTrue = newActiveViewSize;
        ActiveViewSizeHalf = ActiveViewSizeTrue * 0.5f;
    }

    /// <summary>
    /// RunnerStage is stored before BaseInitiate because BaseInitiate reaches CurrentGameData and
    /// ReferenceHolder through it.
    /// </summary>
    public virtual void Initiate(RunnerStage runnerStage) {
        RunnerStage = runnerStage;
        BaseInitiate(runnerStage);
        if (ExplodingPTFXManager) {
            ExplodingPTFXManager.Initiate(runnerStage);
        }
        // Gives each hit collider a reference back to this entity.
        SetupHitColliders();
    }

    private void SetupHitColliders() {
        if (HitColliders != null && HitColliders.Count > 0) {
            foreach (HitCollider hitCollider in HitColliders) {
                hitCollider.Initiate(this);
            }
        }
    }

    /// <summary>
    /// Projects the world position onto the given axes and drops depth. Example: right (1,0,0), up
    /// (0,1,0) and position (3,2,5) give (3,2,0).
    /// </summary>
    public virtual void UpdateAxisPosition(Vector3 right, Vector3 up) {
        float x = Vector3.Dot(right, transform.position);
        float y = Vector3.Dot(up, transform.position);

        AxisPosition = new Vector3(x, y, 0f);
    }


    #endregion
    #region view and view view volume checks
    /// <summary>
    /// Builds a rectangle of HitViewSize centred on the entity's offset from the stage. Example:
    /// offset (4,1) with size (2,2) spans from (3,0). Overlap with ScreenRect switches both flags
    /// together.
    /// </summary>
    private void CheckIfInViewCombined() {
        if (AutomaticallyUpdateAxisPosition) {
            UpdateAxisPosition(PersonalRight, MainRouteUp);
        }
        // Converting to Vector2 discards z.
        Vector2 vector = AxisPosition - RunnerStage.AxisPosition;
        Rect bounds = new Rect(vector - HitViewSizeHalf, HitViewSize);
        if (ScreenRect.Overlaps(bounds)) {
            if (!InHitView) {
                InHitView = true;
                InActiveView = true;
            }
        } else if (InHitView) {
            InHitView = false;
            InActiveView = false;
        }
    }

    /// <summary>
    /// Same test as the combined check but leaves InActiveView alone. BaseInitiate never selects
    /// it, so subclasses call it themselves.
    /// </summary>
    protected virtual void CheckIfInHitViewOnly() {
        if (AutomaticallyUpdateAxisPosition) {
            UpdateAxisPosition(PersonalRight, MainRouteUp);
        }
        Vector2 vector = AxisPosition - RunnerStage.AxisPosition;
        Rect bounds = new Rect(vector - HitViewSizeHalf, HitViewSize);
        if (ScreenRect.Overlaps(bounds)) {
            if (!InHitView) {
                InHitView = true;
            }
        } else if (InHitView) {
            InHitView = false;
        }
    }

    private void CheckIfInViewSeparate() {
        if (AutomaticallyUpdateAxisPosition) {
            UpdateAxisPosition(PersonalRight, MainRouteUp);
        }
        Vector2 vector = AxisPosition - RunnerStage.AxisPosition;
        Rect bounds = new Rect(vector - HitViewSizeHalf, HitViewSize);
        if (ScreenRect.Overlaps(bounds)) {
            if (!InHitView) {
                InHitView = true;
            }
        } else if (InHitView) {
            InHitView = false;
        }
        // The active rectangle is tested apart from the hit rectangle. With a larger active size,
        // an entity can be active before its colliders become hittable.
        Rect bounds2 = new Rect(vector - ActiveViewSizeHalf, ActiveViewSizeTrue);
        if (InActiveView) {
            if (!ScreenRect.Overlaps(bounds2)) {
                InActiveView = false;
            }
        } else if (ScreenRect.Overlaps(bounds2)) {
            InActiveView = true;
        }
    }

    /// <summary>
    /// Keeps RunnerStage.HitCollidersInView in step with the view state. This needs HitColliders to
    /// be assigned.
    /// </summary>
    protected virtual void SetInHitView(bool inView) {
        if (inView) {
            foreach (HitCollider hitCollider in HitColliders) {
                RunnerStage.HitCollidersInView.Add(hitCollider);
            }
        } else {
            foreach (HitCollider hitCollider in HitColliders) {
                RunnerStage.HitCollidersInView.Remove(hitCollider);
            }
        }
    }

    protected virtual void SetInActiveView(bool inView) {
        if (inView && !HasComeIntoActiveViewForFirstTime) {
            HasComeIntoActiveViewForFirstTime = true;
            InActiveViewForFirstTime();
        }
        if (BecameInViewEvent != null) {
            BecameInViewEvent(inView);
        }
    }

    protected virtual void InActiveViewForFirstTime() {
    }
    #endregion

    #region
    #region position
    /// <summary>
    /// Moves only the transform. SetPosition3D below also moves the Rigidbody so the physics body
    /// matches.
    /// </summary>
    public virtual void SetPosition2D(Vector3 pos) {
        Position = pos;
        transform.position = pos;
    }

    public virtual void SetPosition3D(Vector3 pos) {
        Position3D = pos;
        transform.position = pos;
        if (RB)
        {
            RB.position = pos;
        }
    }

    public virtual void UpdatePosition(float velocityMultiplier = 1f) {
    }

    /// <summary>
    /// The two negations give the projection of Position3D minus the route position. Example: route
    /// at the origin, Position3D (2,1,7), right along x and up along y give (2,1,0).
    /// </summary>
    public void SetPosition2DFromPosition3D() {
        Vector3 vector = MainRouteData.Position - Position3D;
        float x = -Vector3.Dot(MainRouteRight, vector);
        float y = -Vector3.Dot(MainRouteUp, vector);
        Position = new Vector3(x, y, 0f);
    }

    #endregion

    #region animation

    /// <summary>
    /// Skips the request when the same state hash is already current. PlayAnimForced restarts it
    /// anyway.
    /// </summary>
    public void PlayAnim(int animStr, float transitionSpeed = 0f) {
        if (AnimCurrent != animStr) {
            PlayAnimPrivate(animStr, transitionSpeed);
        }
    }

    public void PlayAnimForced(int animStr, float transitionSpeed = 0f) {
        PlayAnimPrivate(animStr, transitionSpeed);
    }

    private void PlayAnimPrivate(int animStr, float transitionSpeed = 0f) {
        if (Animator != null) {
            // Crossfades over transitionSpeed seconds on layer -1 with a time offset of 0.
            Animator.CrossFadeInFixedTime(animStr, transitionSpeed, -1, 0f);
        }

        // Recorded even without an Animator, so PlayAnim still deduplicates.
        AnimCurrent = animStr;
    }

    public virtual void UpdateAnimatorValues() {
    }
    #endregion

    protected virtual void SetVisibility(bool isVisible) {
        if (MeshFX) {
            MeshFX.IsVisible = isVisible;
        }
    }

    /// <summary>
    /// Detaches the effect so it outlives this entity and destroys it after time seconds. Looping
    /// systems are stopped so they stop emitting; non-looping ones finish on their own.
    /// </summary>
    protected void ReleasePTFX(ParticleSystem ptfx, float time) {
        if (ptfx.main.loop) {
            ptfx.Stop();
        }
        ptfx.transform.SetParent(null);
        Destroy(ptfx.gameObject, time);
    }

    /// <summary>
    /// Pooled effects are stopped with a 0.2 argument, and lights are faded over 0.15, before the
    /// same detach-and-destroy.
    /// </summary>
    protected void ReleasePTFX(PooledPTFX ptfx, float time) {
        ptfx.Stop(0.2f);
        ptfx.transform.SetParent(null);
        Destroy(ptfx.gameObject, time);
    }

    protected void ReleasePTFX(FlickeringLight ptfx, float time) {
        ptfx.FadeOutLight(0.15f);
        ptfx.transform.SetParent(null);
        Destroy(ptfx.gameObject, time);
    }

    protected void ReleaseObj(GameObject objToRelease, float time) {
        objToRelease.transform.SetParent(null);
        Destroy(objToRelease.gameObject, time);
    }

    public virtual void UpdateFixed() {
    }

    public virtual void UpdateNonFixed() {
        UpdateDamageAccumulation();
    }

    /// <summary>
    /// Counts down with MoveTowards, which does not overshoot, so the counter reaches exactly 0.
    /// The sum and the threshold flag then reset for the next burst.
    /// </summary>
    protected void UpdateDamageAccumulation() {
        if (AccumulatingDamage) {
            AccumulatedDamageCounter = Mathf.MoveTowards(AccumulatedDamageCounter, 0f, Time.deltaTime);
            if (Mathf.Approximately(AccumulatedDamageCounter, 0f)) {
                AccumulatingDamage = false;
                AccumulatedDamage = 0;
                PassedAccumulatedDamageHeavyThreshold = false;
            }
        }
    }

    public virtual void UpdateLate() {
    }

    public virtual void EnableAllColliders(bool com) {
        if (HitColliders != null && HitColliders.Count > 0) {
            // Enabling happens only while alive; disabling always goes through.
            if (com && IsAlive || !com) {
                foreach (HitCollider hitCollider in HitColliders) {
                    hitCollider.EnableCollider(com);
                }
            }
        }
    }

    protected virtual void OnTriggerEnter(Collider col) {
        CheckForLiquidCollision(col, true);
    }

    protected virtual void OnTriggerExit(Collider col) {
        CheckForLiquidCollision(col, false);
    }

    /// <summary>
    /// Tracks one liquid at a time. Entering another replaces it, with a second
    /// ConnectedToLiquid(true) and no false in between. Leaving a liquid that is not the current
    /// one is ignored.
    /// </summary>
    protected virtual void CheckForLiquidCollision(Collider col, bool enteredLiquid) {
        Liquid component = col.gameObject.GetComponent<Liquid>();
        if (component) {
            if (enteredLiquid) {
                if (ConnectedLiquid != component) {
                    ConnectedLiquid = component;
                    ConnectedToLiquid(true);
                }
            } else if (ConnectedLiquid == component) {
                ConnectedLiquid = null;
                ConnectedToLiquid(false);
            }
        }
    }

    protected virtual void ConnectedToLiquid(bool com) {
    }

    public virtual MeleeWeapon GetMeleeWeaponForSwordLock {
        get;
    }

    protected virtual void OnDrawGizmosSelected() {
        if (HitViewSize != Vector2.zero) {
            // The box depth reuses the x size.
            Gizmos.DrawWireCube(CentralPoint, new Vector3(HitViewSize.x, HitViewSize.y, HitViewSize.x));
            if (!ActiveViewSameAsHitView) {
                Gizmos.DrawWireCube(CentralPoint, new Vector3(ActiveViewSize.x, ActiveViewSize.y, ActiveViewSize.x));
            }
        }
    }

    #region phases

    /// <summary>
    /// Example: AddPhases(0.66f, 0.33f) advances to phase 1 at 66% HP or less and to phase 2 at 33%
    /// or less, through SetPhase.
    /// </summary>
    protected void AddPhases(params float[] hpDecimals) {
        PhaseManager = gameObject.AddComponent<PhaseManager>();
        PhaseManager.Initiate(hpDecimals, SetPhase);
    }

    protected virtual void SetPhase(int phase) {
    }

    #endregion


    #region attack and damage
    public virtual bool CheckForBlock(DamageData damageData) {
        return false;
    }

    public virtual void AttackWasBlocked(DamageData damageData) {
    }

    public void AddMiniHealthBar(MiniHealthBarWidthType miniHealthBarWidth, Vector3 targetOffset) {
        MiniHealthBar = RunnerStage.ObjectPool.HealthBarPool.PullProgressBar(this, GetMiniHealthBarWidth(miniHealthBarWidth), targetOffset);
    }

    /// <summary>
    /// Widths in the health bar's units; an unlisted type yields 0.
    /// </summary>
    private float GetMiniHealthBarWidth(MiniHealthBarWidthType miniHealthBarWidth) {
        switch (miniHealthBarWidth) {
            case MiniHealthBarWidthType.Medium:
                return 120f;
            case MiniHealthBarWidthType.Small:
                return 80f;
            case MiniHealthBarWidthType.Large:
                return 240f;
            default:
                return 0f;
        }
    }

    /// <summary>
    /// Dead entities return Fail. Zero damage still returns Success but runs no effects. A negative
    /// FinalDamage raises HP, up to HPMax, with no effects.
    /// </summary>
    public virtual HitResultType Hit(DamageData damageData) {
        if (IsAlive)
        {
            HP -= damageData.FinalDamage;

            if (damageData.FinalDamage > 0) {
                // The later steps use the data DamageTaken returns, which may carry a promoted
                // ImpactLevel.
                damageData = DamageTaken(damageData);
                if (MiniHealthBar != null) {
                    MiniHealthBar.DamageBar(HP, HPMax);
                }
                if (HP > 0) {
                    NonLethalDamageTaken(damageData);
                    if (MeshFX) {
                        MeshFX.DamageFlash(2);
                    }
                } else {
                    // The bar is killed with a 0.3 delay and cleared before Kill, so
                    // UnregisterEnemy does not kill it again instantly.
                    if (MiniHealthBar != null) {
                        MiniHealthBar.KillBar(0.3f);
                        MiniHealthBar = null;
                    }
                    Kill(damageData);
                }
            }
            return HitResultType.Success;
        }
        return HitResultType.Fail;
    }

    public DamageData SetDamageDirections(DamageData damageData) {
        // Rotates about world up by the angle from route right to world right, so route right maps
        // to +x. Example: route right (0,0,1) gives 90 degrees, and a hit along it becomes (1,0,0)
        // with HitDirX 1.
        Vector3 hitDir3D = Quaternion.AngleAxis(Vector3.SignedAngle(MainRouteRight, Vector3.right, Vector3.up), Vector3.up) * damageData.HitDir3D;
        hitDir3D.z = 0f;
        damageData.HitDir2D = hitDir3D.normalized;
        // Used only when the flattened x is exactly 0.
        damageData.HitDirX = -FacingDir;
        if (damageData.HitDir2D.x != 0f) {
            if (damageData.HitDir2D.x > 0f) {
                damageData.HitDirX = 1;
            } else {
                damageData.HitDirX = -1;
            }
        }
        return damageData;
    }

    #region enemy feedback moments
    public virtual bool ClashesOnCriticalHits {
        get { return true; }
    }
    public virtual void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength) {
    }
    public virtual void RemoveInstantly() {
    }

    /// <summary>
    /// The base version just removes the entity; subclasses can add the explosion.
    /// </summary>
    public virtual void RemoveInstantlyAndExplode() {
        RemoveInstantly();
    }

    #endregion

    protected virtual void ExplodeParts(DamageData damageData, bool isLightExplosion = false) {
        if (ExplodingPTFXManager != null) {
            ExplodingPTFXManager.Explode(IsPooled, isLightExplosion);
        }
        if (ExplodingPartManager != null) {
            ExplodingPartManager.Explode(RunnerStage, CentralPoint, damageData, isLightExplosion);
        }
    }

    protected virtual DamageData DamageTaken(DamageData damageData) {
        // Flashes only on the first hit of a burst. Hit adds a stronger flash for non-lethal hits.
        if (MeshFX && !AccumulatingDamage) {
            MeshFX.DamageFlash(1);
        }

        AccumulatedDamage += damageData.FinalDamage;
        if (!AccumulatingDamage) {
            AccumulatingDamage = true;
            AccumulatedDamageCounter = AccumulatedDamageResetTime;
        } else if (!PassedAccumulatedDamageHeavyThreshold && AccumulatedDamage >= AccumulatedDamageHeavyThreshold) {
            PassedAccumulatedDamageHeavyThreshold = true;
            damageData.ImpactLevel = ImpactLevelType.Powerful;
        }

        switch (damageData.StatusEffect) {
            // Fire needs a positive BurnBuildUp and a Fire damage type. Cold is checked only when
            // that fails. Immune settings skip the effect.
            case AttackStatusEffect.BurnOrFreeze:
                if (BurnHandler) {
                    if (damageData.BurnBuildUp > 0 && damageData.DamageType == DamageType.Fire) {
                        if (BurnHandler.Flammability != Flammability.Immune) {
                            BurnHandler.Burn(damageData);
                        }
                    } else if (damageData.ColdBuildUp > 0 && damageData.DamageType == DamageType.Cold) {
                        if (BurnHandler.Freezability != Flammability.Immune) {
                            BurnHandler.Freeze(damageData);
                        }
                    }
                }
                break;
            case AttackStatusEffect.HolyBeam:
                if (BurnHandler && BurnHandler.HolyBeamType != HolyBeamType.Off) {
                    BurnHandler.ApplyHoly(damageData.BurnBuildUp);
                }
                break;
            default:
                break;
        }

        if (EntityTakenDamageFunction != null) {
            EntityTakenDamageFunction(this);
        }

        // Damage ticks produce no spray or impact effects.
        if (damageData.AttackType != AttackType.DamageTick) {
            bool spawnMechanicalImpact = false;
            BloodSpraySize spraySize;
            BloodSprayType sprayType;
            switch (damageData.BodyTypeHit) {
                case BodyType.Flesh:
                case BodyType.Jelly:
                case BodyType.Acid:
                case BodyType.BioMech:
                case BodyType.FleshTiny: {
                    spraySize = BloodSpraySize.Standard;

                    sprayType = BloodSprayType.Blood;
                    switch (damageData.BodyTypeHit) {
                        case BodyType.Flesh:
                        case BodyType.FleshTiny:
                            sprayType = BloodSprayType.Blood;
                            break;
                        case BodyType.BioMech:
                            sprayType = BloodSprayType.Blood;
                            spawnMechanicalImpact = true;
                            break;
                        case BodyType.Jelly:
                            sprayType = BloodSprayType.Jelly;
                            break;
                        case BodyType.Acid:
                            sprayType = BloodSprayType.Acid;
                            break;
                    }

                    // Tiny bodies or small impacts give Small. Otherwise melee, or Powerful or
                    // SuperPowerful impacts (including a promotion above), give Large. Anything
                    // else stays Standard.
                    if (damageData.BodyTypeHit != BodyType.FleshTiny && !damageData.CreatesSmallImpact) {
                        if (damageData.AttackType == AttackType.Melee || damageData.ImpactLevel == ImpactLevelType.Powerful || damageData.ImpactLevel == ImpactLevelType.SuperPowerful) {
                            spraySize = BloodSpraySize.Large;
                        }
                    } else {
                        spraySize = BloodSpraySize.Small;
                    }

                    // The spray points against the hit direction.
                    GoreManager.BloodSprayGo(sprayType, spraySize, damageData.HitPoint, -damageData.HitDir3D, MainRouteForward);
                    break;
                }
                // Metal gets only the mechanical impact; BioMech gets blood and the impact.
                case BodyType.Metal: {
                    spawnMechanicalImpact = true;
                    break;
                }
                default:
                    break;
            }
            if (spawnMechanicalImpact) {
                RunnerStage.CreatePooledPTFX(PooledPTFXType.MechanicalImpact, damageData.HitPoint, Quaternion.LookRotation(-damageData.HitDir3D));
            }
        }

        return damageData;
    }

    protected virtual void NonLethalDamageTaken(DamageData damageData) {
        if (PhaseManager) {
            PhaseManager.UpdatePhase(HP, HPMax);
        }
        if (damageData.HitSoundType != HitSoundType.None) {
            // HitSoundDictionary must contain every HitSoundType used here.
            SoundPlayer.PlaySound(CommonSounds.HitSoundDictionary[damageData.HitSoundType], CentralPoint);
        }
        // Compares the enum's underlying values, so any level above Weak shakes.
        if (damageData.ImpactLevel > ImpactLevelType.Weak && MeshFX != null && UsesHeavyDamageShake) {
            MeshFX.Shaker.Shake(0.35f * DamageShakeMultiplier, 0.15f, null);
        }
    }

    public virtual void Freeze(bool freeze) {
    }

    public virtual void FrozenExplosion() {
    }

    public void Kill(DamageData damageData = default) {
        // The guard makes the death action run once per life.
        if (IsAlive) {
            IsAlive = false;
            RunDeathAction(damageData);
        }
    }

    public virtual void Explode() {
        Explode(GorePoint);
    }

    /// <summary>
    /// The sound always plays at GorePoint, even when explodePoint differs.
    /// </summary>
    public virtual void Explode(Vector3 explodePoint) {
        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, explodePoint, Quaternion.identity);
        if (ExplodeSound) {
            SoundPlayer.PlaySound(ExplodeSound, GorePoint);
        }
    }

    protected virtual void RunDeathAction(DamageData damageData) {
        if (UnregisterOnDeath) {
            UnregisterEnemy();
        }

        // Adds the remaining value to the run's total, with both flags set.
        if (BloodMetalValueCurrent > 0) {
            RunnerStage.CurrentGameData.AddToBloodMetalValue(BloodMetalValueCurrent, true, true);
        }

        if (EntityDeathFunction != null) {
            // Cleared after the call, so each assigned callback fires once.
            EntityDeathFunction(this);
            // since they're pooled we need to set to null
            EntityDeathFunction = null;
        }
    }

    public virtual void UnregisterEnemy() {
        EnableAllColliders(false);

        if (MiniHealthBar != null) {
            MiniHealthBar.KillBar(0f);
            MiniHealthBar = null;
        }

        // Subclasses that keep checking view after death keep their colliders registered in
        // HitCollidersInView.
        if (!CheckIfInViewAfterDeath) {
            InHitView = false;
            InActiveView = false;
        }

        if (EntityUnregisteredFunction != null) {
            EntityUnregisteredFunction(this);
            // since they're pooled we need to set to null
            EntityUnregisteredFunction = null;
        }
    }
    #endregion
    #endregion
}
