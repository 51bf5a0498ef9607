/*
 * Runs a tentacle enemy that stretches toward the target once it is close enough and in line of
 * sight, latches on when its tip gets near, pushes on the target's extra velocity while attached,
 * and then retracts and revives after a delay that depends on difficulty. Initiate places it on
 * its route and sets the resting rotation. InActiveViewForFirstTime turns on per-frame updates and
 * starts a fixed-step coroutine that smooths the aim. UpdateNonFixed chooses the aim and Reach,
 * then calls UpdateTentacle and UpdateScale from FlexibleTentacle. The IsAttached setter adjusts
 * RunnerStage.Player.AttachedEnemies and runs Unattach, so attach changes must go through it to
 * keep that count balanced. A Special spawn stays hidden until Emerge, and ShipBursterGo, SnapBack
 * and RetractAndExplode drive it from outside.
 */
using System.Collections;
using UnityEngine;

public class CoiledTentacle : FlexibleTentacle
{
    [SerializeField]
    protected float AimUpperLimit = 90;
    [SerializeField]
    protected float AimLowerLimit = -90;

    [SerializeField]
    private float DetectionRangeMin = 8;
    [SerializeField]
    private float DetectionRangeMax = 15;
    [SerializeField]
    private Collider TerrainCollider;
    [SerializeField]
    private PooledPTFX GrabPTFX;
    [SerializeField]
    private SoundData ReachSound;
    [SerializeField]
    private SoundData[] ReleaseSoundArray;

    [SerializeField]
    private Transform ViewPointTrans;

    /// <summary>
    /// UpdateNonFixed stops per-frame updates only when the tentacle is out of active view, not
    /// attached, and Reach has dropped below this value.
    /// </summary>
    private const float SafeToRemoveReach = 1.5f;
    /// <summary>
    /// The tip bone must come within this distance of the target's CentralPoint for IsAttached to
    /// become true.
    /// </summary>
    private const float AttachDistance = 1;

    /// <summary>
    /// RoutineRetractAndExplode moves ReachMin toward this value, and the no-target retract in
    /// UpdateNonFixed follows ReachMin.
    /// </summary>
    private const float ReachDefault = .9f;
    private const float JellyBeastReachMin = 4.5f;

    /// <summary>
    /// SmoothDamp velocity for Reach, shared by the extend step and the retract step so motion
    /// stays continuous when switching between them.
    /// </summary>
    private float LengthVel;

    private bool _IsAttached;

    protected override bool UnregisterOnDeath => false;
    protected override bool CheckIfInViewAfterDeath => true;
    protected override bool AutomaticallyUpdateAxisPosition => false;

    private Transform BoneEnd { get; set; }

    private Vector3 Forward { get; set; }

    private float AngleOffset { get; set; }
    private Quaternion RotationOffset { get; set; }

    private bool TargetInRange { get; set; }

    /// <summary>
    /// The setter acts only when the value changes. Attaching plays the grab effect and enlarges
    /// the tip collider to 1×1×1. Releasing runs Unattach, which shrinks it back to 0.2×0.15×0.15.
    /// </summary>
    private bool IsAttached
    {
        get { return _IsAttached; }
        set
        {
            if (_IsAttached != value)
            {
                _IsAttached = value;

                if (value == true)
                {
                    RunnerStage.Player.AttachedEnemies++;
                    GrabPTFX.Go(RunnerStage, true);
                    BoneDataArray[BoneDataArray.Length - 1].Collider.size = new Vector3(1, 1, 1);
                }
                else
                {
                    RunnerStage.Player.AttachedEnemies--;
                    Unattach();
                }
            }
        }
    }

    private float ExtendDuration { get; set; }
    private float RotationDuration { get; set; }

    private bool BelongsToShipBurster { get; set; }
    private bool IsReadyToAttack { get; set; }
    private bool IsShipBursterDefeated { get; set; }

    private bool TentacleCanUpdate { get; set; }

    /// <summary>
    /// A WaitForSeconds built once in Initiate from the difficulty level and reused by every
    /// RoutineRestoreDelay.
    /// </summary>
    private YieldInstruction ResetYieldInterval { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Colliders stay off until a target is acquired in UpdateNonFixed.
        EnableAllColliders(false);

        // The route traveller is moved to the token's distance so that Forward and the right/up
        // axis directions match the spawn point.
        EnemyToken.RouteTraveller.Initiate(EnemyToken.RouteSpline);
        EnemyToken.RouteTraveller.UpdateRoutePosition(EnemyToken.DistanceAlongRoute);
        Forward = EnemyToken.RouteTraveller.RouteData.ForwardDir;

        BoneEnd = BoneDataArray[BoneDataArray.Length - 1].Bone;

        Reach = ReachMin;

        transform.position = EnemyToken.transform.position;
        transform.rotation = EnemyToken.transform.rotation;
        // RotationBase, the resting aim, is the token rotation turned -90° about local z. The aim
        // returns to it whenever there is no target.
        RotationBase = EnemyToken.transform.rotation * Quaternion.AngleAxis(-90, Vector3.forward);

        // On a moving surface the tentacle takes the token's parent so it rides along.
        // UpdateNonFixed also recomputes RotationBase and the axis position every frame in that
        // case.
        if (EnemyToken.IsOnDynamicSurface)
        {
            transform.SetParent(EnemyToken.transform.parent);
        }

        UpdateAxisPosition(EnemyToken.RouteTraveller.RouteData.RightDir, EnemyToken.RouteTraveller.RouteData.UpDir);

        RotationOffset = Quaternion.AngleAxis(EnemyToken.SurfaceAngle, -Vector3.forward);
        AngleOffset = EnemyToken.SurfaceAngle;

        IsReadyToAttack = true;

        AimRotation = RotationBase;
        AimRotationTarget = RotationBase;

        // Every bone starts at RotationBase so the first lagged update does not swing in from
        // identity.
        RotationArray = new Quaternion[BoneDataArray.Length];
        for (int i = 0; i < RotationArray.Length; i++)
        {
            RotationArray[i] = RotationBase;
        }

        // With MotionWeight at 1, UpdateTentacle snaps every bone to AimRotation with no weave,
        // giving a clean starting pose. Setting it back to 0 restores the loose motion.
        ResetMotion();
        MotionWeight = 1;
        UpdateTentacle();
        MotionWeight = 0;

        // The default of 2.8 s applies to any difficulty not listed. Easy uses 5.3 s, Normal 4 s
        // and Hard 3 s.
        float retractDurationMax = .28f * 10;
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                retractDurationMax = .53f * 10;
                break;
            case DifficultyType.Normal:
                retractDurationMax = .40f * 10;
                break;
            case DifficultyType.Hard:
                retractDurationMax = .30f * 10;
                break;
        }

        ResetYieldInterval = new WaitForSeconds(retractDurationMax);
    }

    /// <summary>
    /// Restores the 0.45 s attack smoothing and clears the angular velocity so aim smoothing
    /// restarts from rest.
    /// </summary>
    private void ResetMotion()
    {
        ExtendDuration = .45f;
        RotationDuration = .45f;

        IsReadyToAttack = true;

        AimRotationVel = Quaternion.identity;
    }

    /// <summary>
    /// Handles release and death: rotation slows to 0.85 s, Reach retracts quickly at 0.13 s, the
    /// aim goes back to rest, and targeting stays off until RoutineRestoreDelay finishes. Resetting
    /// MotionWeightCounter also updates MotionWeight through its setter.
    /// </summary>
    private void Unattach()
    {
        ExtendDuration = .13f;
        RotationDuration = .85f;

        GrabPTFX.Stop(.2f);

        // rand is 0 or 1 with equal chance, so ReleaseSoundArray needs at least two entries.
        int rand = 0;
        if (Random.value >= .5f)
            rand = 1;

        SoundPlayer.PlaySound(ReleaseSoundArray[rand]);

        BoneDataArray[BoneDataArray.Length - 1].Collider.size = new Vector3(.2f, .15f, .15f);

        AimRotationTarget = RotationBase;

        MotionWeightCounter = 0;

        IsReadyToAttack = false;

        TargetInRange = false;

        EnableAllColliders(false);

        StartCoroutine(RoutineRestoreDelay());
    }

    /// <summary>
    /// After the difficulty delay, the tentacle is revived to full HP and made ready again only if
    /// it is still in active view and SnapBack has not been called. Otherwise it stays unable to
    /// attack.
    /// </summary>
    private IEnumerator RoutineRestoreDelay()
    {
        yield return ResetYieldInterval;

        if (InActiveView && IsShipBursterDefeated == false)
        {
            IsAlive = true;
            HP = HPMax;
            ResetMotion();
        }
    }

    /// <summary>
    /// Only a Special spawn changes anything here. It hides the mesh, blocks attacking, sets the
    /// axis to down/forward, and marks the tentacle as in hit and active view.
    /// </summary>
    public override void Spawn(SpawnType spawnType)
    {
        if (spawnType == SpawnType.Special)
        {
            BelongsToShipBurster = true;

            MeshFX.IsVisible = false;

            IsReadyToAttack = false;

            UpdateAxisPosition(Vector3.down, Vector3.forward);

            InHitView = true;
            InActiveView = true;
        }
    }

    /// <summary>
    /// A detection range of -10 can never be met because distance is non-negative, so the tentacle
    /// will not target until ShipBursterGo widens the ranges. If it has already come into active
    /// view, calling InActiveViewForFirstTime again now that IsReadyToAttack is true starts the
    /// movement coroutine.
    /// </summary>
    public void Emerge()
    {
        IsReadyToAttack = true;

        MeshFX.IsVisible = true;

        ReachMin = JellyBeastReachMin;
        DetectionRangeMin = -10;
        DetectionRangeMax = -10;

        if (HasComeIntoActiveViewForFirstTime)
        {
            InActiveViewForFirstTime();
        }

        StartCoroutine(RoutineEmergeStretch());
    }

    /// <summary>
    /// Eases Reach from its current value to 5 over 0.5 s of unpaused time. The timer does not
    /// advance while Stage.CanUpdate is false.
    /// </summary>
    private IEnumerator RoutineEmergeStretch()
    {
        float duration = .5f;
        float timer = 0;

        float startReach = Reach;
        float targetReach = 5;

        while (timer < 1)
        {
            if (Stage.CanUpdate == true)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                float t = Calculations.GetEaseValue(timer, EaseType.EaseOutQuad);
                Reach = Mathf.Lerp(startReach, targetReach, t);
            }
            yield return null;
        }
    }

    public void ShipBursterGo()
    {
        DetectionRangeMin = 50;
        DetectionRangeMax = 60;
    }

    /// <summary>
    /// The movement coroutine starts only when the tentacle is ready to attack, which a Special
    /// spawn is not until Emerge.
    /// </summary>
    protected override void InActiveViewForFirstTime()
    {
        base.InActiveViewForFirstTime();

        TentacleCanUpdate = true;

        TerrainCollider.gameObject.SetActive(true);

        if (IsReadyToAttack == true)
        {
            StartCoroutine(RoutineUpdateRBMovement());
        }
    }

    protected override void SetInHitView(bool inView)
    {
        base.SetInHitView(inView);
    }

    /// <summary>
    /// Runs at fixed-update rate while updates are enabled. AimRotation is smoothed toward its
    /// target, then slerped by MotionWeight, so as MotionWeight reaches 1 once attached, the aim
    /// locks onto the target.
    /// </summary>
    private IEnumerator RoutineUpdateRBMovement()
    {
        while (TentacleCanUpdate == true)
        {
            if (Stage.CanUpdate == true)
            {
                AimRotation = QuaternionUtil.SmoothDamp(AimRotation, AimRotationTarget, ref AimRotationVel, RotationDuration);
                AimRotation = Quaternion.Slerp(AimRotation, AimRotationTarget, MotionWeight);

                if (IsAttached == true)
                {
                    UpdateAxisPosition(MainRouteRight, MainRouteUp);

                    // While attached, the target's VelocityExtra moves toward a velocity of
                    // magnitude 15 along the direction between the two axis positions. It changes
                    // by at most 25 units per second each second.
                    Vector3 boostVel = Calculations.GetDirBetween2Vectors(EnemyControl.TargetAxisPosition, AxisPosition) * 15;
                    EnemyControl.Target.VelocityExtra = Vector3.MoveTowards(EnemyControl.Target.VelocityExtra, boostVel, Time.deltaTime * 25);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public override void UpdateNonFixed()
    {
        if (BelongsToShipBurster == false)
        {
            base.UpdateNonFixed();
        }
        else
        {
            // A ShipBurster tentacle skips the base update and only accumulates damage.
            UpdateDamageAccumulation();
        }

        if (TentacleCanUpdate == true)
        {
            bool hasTarget = false;
            float prevReach = Reach;

            if (EnemyToken.IsOnDynamicSurface == true)
            {
                RotationBase = EnemyToken.transform.rotation * Quaternion.AngleAxis(-90, Vector3.forward);

                UpdateAxisPosition(MainRouteRight, MainRouteUp);
            }

            // Acquiring and losing the target use two thresholds. With the defaults of 8 and 15, a
            // target at 10 units is not acquired, but a target already held at 10 is kept. Line of
            // sight is checked from ViewPointTrans out to DetectionRangeMax.
            if (IsReadyToAttack == true)
            {
                float targetDist = Vector3.Distance(transform.position, EnemyControl.TargetPosition3D);

                bool hasLineOfSight = EnemyControl.HasLineOfSightToTarget(ViewPointTrans.transform.position, DetectionRangeMax);

                if (TargetInRange == false)
                {
                    if (hasLineOfSight == true && targetDist < DetectionRangeMin)
                    {
                        SoundPlayer.PlaySound(ReachSound);
                        EnableAllColliders(true);

                        TargetInRange = true;
                    }
                }
                else
                {
                    if (hasLineOfSight == false || targetDist > DetectionRangeMax)
                    {
                        TargetInRange = false;
                        IsAttached = false;
                    }
                }

                if (TargetInRange == true)
                {
                    hasTarget = true;

                    Vector3 dir = Calculations.GetDirBetween2Vectors(transform.position, EnemyControl.TargetPosition3D);
                    // The 90° turn about y makes each bone's -right axis, along which
                    // UpdateTentacle lays the next bone, point along dir.
                    AimRotationTarget = Quaternion.LookRotation(dir, MainRouteUp) * Quaternion.AngleAxis(90, Vector3.up);

                    // While extending, Reach is damped toward the distance clamped to [ReachMin,
                    // ReachMax]. Once attached, it follows the raw distance exactly.
                    float extendTarget = Mathf.Clamp(targetDist, ReachMin, ReachMax);
                    if (IsAttached == false)
                    {
                        Reach = Mathf.SmoothDamp(Reach, extendTarget, ref LengthVel, ExtendDuration);
                    }
                    else
                    {
                        Reach = targetDist;
                    }

                    if (Vector3.Distance(BoneEnd.transform.position, EnemyControl.Target.CentralPoint) < AttachDistance)
                    {
                        IsAttached = true;
                    }
                }

                if (IsAttached == true)
                {
                    // While attached, MotionWeightCounter rises to 1 over 0.3 s, stiffening the
                    // tentacle toward the aim.
                    MotionWeightCounter = Mathf.MoveTowards(MotionWeightCounter, 1, Time.deltaTime / .3f);
                }
            }

            // Without a target, the aim relaxes to rest and Reach retracts toward ReachMin.
            if (hasTarget == false)
            {
                AimRotationTarget = RotationBase;
                Reach = Mathf.SmoothDamp(Reach, ReachMin, ref LengthVel, ExtendDuration);
            }

            if (IsAttached == true && RunnerStage.Player.IsAlive == false)
            {
                IsAttached = false;
            }

            UpdateTentacle();

            // Colliders are resized only when Reach actually changed this frame.
            if (Mathf.Approximately(Reach, prevReach) == false)
            {
                UpdateScale();
            }

            // Once the tentacle is off-screen and mostly retracted, updates, colliders and the
            // terrain collider are switched off. Nothing shown here turns them back on except
            // InActiveViewForFirstTime.
            if (InActiveView == false && IsAttached == false && Reach < SafeToRemoveReach)
            {
                TentacleCanUpdate = false;
                EnableAllColliders(false);
                TerrainCollider.gameObject.SetActive(false);
            }
        }
    }

    protected override float GetWeaveAngleOffset(CoiledTentacleBoneData boneData)
    {
        return EnemyToken.UniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset + boneData.WeaveTimeOffset);
    }

    protected override float GetPulsateOffset(CoiledTentacleBoneData boneData)
    {
        return EnemyToken.UniversalTimer.GetCounterFromOffset(EnemyToken.UniversalTimerOffset + boneData.PulsateTimeOffset);
    }

    public void ShipBursterHitPlayer()
    {
        if (IsAttached == true)
        {
            IsAttached = false;
        }
    }

    /// <summary>
    /// Setting IsShipBursterDefeated stops any pending RoutineRestoreDelay from reviving the
    /// tentacle.
    /// </summary>
    public void SnapBack()
    {
        IsShipBursterDefeated = true;

        if (IsAlive == true)
        {
            Kill(new DamageData());
        }
    }

    public void RetractAndExplode()
    {
        StartCoroutine(RoutineRetractAndExplode());
    }

    /// <summary>
    /// ReachMin moves linearly to ReachDefault over 0.4 s, which the no-target retract follows.
    /// After a further 0.7 s the tentacle explodes, leaves both views, unregisters and is
    /// destroyed.
    /// </summary>
    private IEnumerator RoutineRetractAndExplode()
    {
        float timer = 0;
        float duration = .4f;

        float reachStart = ReachMin;

        while (timer < 1)
        {
            if (Stage.CanUpdate == true)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);

                ReachMin = Mathf.Lerp(reachStart, ReachDefault, timer);
            }
            yield return null;
        }

        yield return new WaitForSeconds(.7f);

        Explode();

        InActiveView = false;
        InHitView = false;

        UnregisterEnemy();
        Destroy(gameObject);
    }

    /// <summary>
    /// Releasing first keeps the player's attached count balanced before removal.
    /// </summary>
    public override void RemoveInstantly()
    {
        if (IsAttached == true)
        {
            IsAttached = false;
        }

        base.RemoveInstantly();
    }

    /// <summary>
    /// Either branch ends in Unattach, so the retract and the delayed revive run whether or not the
    /// tentacle was holding the target.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        if (IsAttached == true)
        {
            IsAttached = false;
        }
        else
        {
            Unattach();
        }
    }
}
