/*
 * Drives a flying boss from a dormant perch to its death. Spawn leaves it visible with colliders
 * off, Go wakes it, and animation event 0 starts a scripted take-off. The take-off raises it,
 * shows its boss bar, turns on its colliders and hands movement to the free-flight module. That
 * module receives FreeFlightUpdate as its callback, a state machine that switches between chasing
 * for claw attacks and flying to one side of the screen to roar out bats. Animation events start
 * the slashes, the bat spew and the next state, while a separate coroutine poses the wings from
 * FlapSpeed and FlapWeight.
 */
using System.Collections;
using UnityEngine;

public class Gargoyle : Character
{
    [SerializeField]
    private SoundData AwakenSound;
    [SerializeField]
    private FreeFlightModule FFM;
    [SerializeField]
    private DamageCollider DamageCollider;
    [SerializeField]
    private Flamethrower ScreechAttack;
    [SerializeField]
    private SoundData SpewBatsSound;
    [SerializeField]
    private GargoyleWing[] WingArray;
    [SerializeField]
    private MeleeWeapon[] ClawArray;
    [SerializeField]
    private Transform[] UpperLegBoneArray;
    [SerializeField]
    private PooledPTFX PreExplodePTFX;
    [SerializeField]
    private SoundData WingFlapSound;

    private bool _IsFlappingWings;

    #region Flight
    private Vector3 FlightPos { get; set; }

    /// <summary>
    /// Each assignment of true starts another RoutineFlapWings. That routine ends at its next check
    /// once the flag reads false.
    /// </summary>
    private bool IsFlappingWings
    {
        get { return _IsFlappingWings; }
        set
        {
            _IsFlappingWings = value;
            if (value)
            {
                StartCoroutine(RoutineFlapWings());
            }
        }
    }

    /// <summary>
    /// PersonalRight is kept in this private field and never passed on to the base implementation.
    /// </summary>
    private Vector3 _PersonalRight;
    public override Vector3 PersonalRight
    {
        get
        {
            return _PersonalRight;
        }
        set
        {
            _PersonalRight = value;
        }
    }

    /// <summary>
    /// FlapSpeed counts flap-cycle units per second. RoutineFlapWings wraps the cycle at 2, so at 4
    /// one full flap takes 0.5 s.
    /// </summary>
    private const float FlapSpeedBase = 4;
    private float FlapSpeed { get; set; }
    private float FlapWeight { get; set; }
    #endregion

    #region Action
    private GargoyleActionState ActionState { get; set; }

    /// <summary>
    /// If the player is within this distance when the ranged spot is reached, the gargoyle goes
    /// back to chasing instead of roaring.
    /// </summary>
    private const float TriggerAttackDistance = 4;

    protected override bool AddsToKillCount
    {
        get { return true; }
    }

    public override MeleeWeapon GetMeleeWeaponForSwordLock
    {
        get { return ClawArray[0]; }
    }

    private float ActionTimeCounter { get; set; }
    private float ActionTimeLimit { get; set; }

    private float PitchAngle { get; set; }
    private float PitchAngleTarget { get; set; }
    /// <summary>
    /// Smooth time for the pitch swivel. PitchAngleLimit clamps the aim to ±45 degrees while
    /// chasing.
    /// </summary>
    protected virtual float PitchAngleTime
    {
        get { return 0.3f; }
    }
    protected virtual float PitchAngleLimit
    {
        get { return 45; }
    }
    float PitchAngleVel;

    /// <summary>
    /// Turns happen only when the target is more than 0.5 units away along the axis, so small
    /// crossings do not start a turn.
    /// </summary>
    private const float TurnDistanceLimit = 0.5f;
    private const float TurnDuration = 0.45f;

    /// <summary>
    /// Set once the gargoyle has turned away from its chosen screen side. SetAction clears it on
    /// every state change.
    /// </summary>
    private bool IsReadyForTailAttack { get; set; }

    /// <summary>
    /// Only ever set to 1, which places the ranged spot at +0.7 on the screen's horizontal.
    /// </summary>
    private int TargetScreenSide { get; set; }
    #endregion

    #region Stance
    /// <summary>
    /// Knockback speeds used by DamageTaken, one for heavy melee hits and one for heavy projectile
    /// hits.
    /// </summary>
    private const float TakenHeavyDamageKnockbackForce = 2.5f;
    private const float TakenProjectileHeavyDamageKnockbackForce = 1;
    #endregion

    /// <summary>
    /// The animator stays off and the terrain collider stays disabled until Spawn and Go turn them
    /// on.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        FFM.Initiate(FreeFlightUpdate, null, EnemyToken.Barricade);
        FFM.EnableTerrainCollider(false);

        Animator.enabled = false;

        ScreechAttack.Initiate(RunnerStage, Turret, AttackerType.Enemy);
        foreach (var claw in ClawArray)
        {
            claw.Initiate(RunnerStage, this);
        }
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        AddPhases(new float[] { 0.6f });

        PersonalUp = MainRouteUp;
        PersonalRight = MainRouteRight;
        PersonalForward = MainRouteForward;

        Animator.enabled = true;

        FacingDir = -1;
        IsVisible = true;

        // Colliders stay off while perched, and the take-off enables them when the boss bar
        // appears.
        EnableAllColliders(false);
    }

    public override void Deactivate()
    {
        base.Deactivate();
    }

    public void Go()
    {
        FFM.EnableTerrainCollider(true);

        SoundPlayer.PlaySound(AwakenSound);
        Animator.SetFloat("IdleSpeed", 1);
    }

    /// <summary>
    /// Runs in three stages on RunnerStage.YieldFixedUpdate steps. First comes an eased 3-unit
    /// climb over 0.8 s, then a 0.3 s hover, then an eased flight to a point 2 right and 2 up from
    /// the main route position, before StartAI.
    /// </summary>
    IEnumerator RoutineTakeOff()
    {
        IsFlappingWings = true;
        FlightPos = transform.position;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        Vector3 startPos = FlightPos;

        Vector3 initialFlightTarget = FlightPos + Vector3.up * 3;
        float initialFlightTargetDuration = 0.8f;
        float initialFlightTargetTime = 0;
        int takeOffState = 0;
        float timer = 0;
        Vector3 finalFlightTarget = Vector3.zero;
        float finalFlightSpeed = 4;
        float finalFlightDuration = 0;
        float finalFlightTime = 0;

        while (takeOffState < 3)
        {
            if (Stage.CanUpdate)
            {
                // FlapSpeed rises at 2 per second, so from 0 it reaches 4 after 2 s, and
                // FlapWeight reaches 1 within 0.7 s.
                if (FlapSpeed < FlapSpeedBase)
                {
                    FlapSpeed = Mathf.MoveTowards(FlapSpeed, FlapSpeedBase, Time.deltaTime * 2);
                }
                FlapWeight = Mathf.MoveTowards(FlapWeight, 1, Time.deltaTime / 0.7f);

                switch (takeOffState)
                {
                    case 0:
                        if (initialFlightTargetTime < 1)
                        {
                            initialFlightTargetTime = Mathf.MoveTowards(initialFlightTargetTime, 1, Time.deltaTime / initialFlightTargetDuration);
                            float easeTime = Calculations.GetEaseValue(initialFlightTargetTime, EaseType.EaseOutSine);
                            FlightPos = Vector3.Lerp(startPos, initialFlightTarget, easeTime);
                        }
                        else
                        {
                            takeOffState++;
                        }
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        if (timer >= 0.3f)
                        {
                            finalFlightTarget = RunnerStage.MainRouteData.Position + MainRouteRight * 2 + MainRouteUp * 2;
                            float distance = Vector3.Distance(FlightPos, finalFlightTarget);
                            // The duration comes from a fixed speed of 4, so a point 6 units away
                            // gives 1.5 s.
                            finalFlightDuration = distance / finalFlightSpeed;

                            timer = 0;
                            takeOffState++;

                            // The boss becomes hittable and shows its bar only here, after the
                            // hover.
                            AddBossBar(BossType.Gargoyle, false);
                            EnableAllColliders(true);
                            FFM.EnableTerrainCollider(true);
                        }
                        break;
                    case 2:
                        if (finalFlightTime < 1)
                        {
                            finalFlightTime = Mathf.MoveTowards(finalFlightTime, 1, Time.deltaTime / finalFlightDuration);
                            float easeTime = Calculations.GetEaseValue(finalFlightTime, EaseType.EaseInOutSine);
                            FlightPos = Vector3.Lerp(initialFlightTarget, finalFlightTarget, easeTime);
                        }
                        else
                        {
                            takeOffState++;
                        }

                        break;
                }

                // FlightPos goes to the rigidbody every step, including the hover, so the body
                // holds still during stage 1.
                RB.MovePosition(FlightPos);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        StartAI();
    }

    void StartAI()
    {
        FFM.EnableFreeFlight(true);
        SetAction(GargoyleActionState.MeleeAttackChase);
    }

    public override void UpdateFixed()
    {
        base.UpdateFixed();

        if (FixedUpdateFunction != null)
        {
            FixedUpdateFunction();
        }
    }

    /// <summary>
    /// Each state change clears IsReadyForTailAttack and sets up speed, targeting and animation for
    /// the new state. Death has no case here, so for it only ActionState changes.
    /// </summary>
    void SetAction(GargoyleActionState actionState)
    {
        IsReadyForTailAttack = false;

        ActionState = actionState;
        switch (actionState)
        {
            case GargoyleActionState.MeleeAttackChase:
                FFM.ChangeSpeedMultiplier(1, 0.5f);
                // Chasing lasts a random 3.5 to 5 s, counted in FreeFlightUpdate, before the
                // ranged attack starts.
                SetActionTimeLimit();
                FFM.TargetAxisOffset = Vector3.zero;

                SoundPlayer.PlaySound(WingFlapSound);

                FFM.SetTargetMode(FreeFlightTargetMode.Player);

                break;
            case GargoyleActionState.MeleeAttack:
                PlayAnim(Constants.AnimationStates.AerialAttack, 0.05f);
                FFM.ChangeSpeedMultiplier(0.4f, 0.3f);
                break;
            case GargoyleActionState.FlyToRangedAttack:
                FFM.ChangeSpeedMultiplier(1, 0.5f);

                FFM.SetTargetMode(FreeFlightTargetMode.World);

                PitchAngleTarget = 0;
                TargetScreenSide = 1;

                // Takes 0.7 along the screen's horizontal on TargetScreenSide and converts it with
                // GetScreenPos into the axis offset the flight module steers for.
                Vector3 screenPos = new Vector3(TargetScreenSide * 0.7f, 0, 0);
                FFM.TargetAxisOffset = RunnerStage.GetScreenPos(screenPos);
                break;
            case GargoyleActionState.BreathAttack:
                PlayAnim(Constants.AnimationStates.Enemy.Roar, 0.05f);
                PitchAngleTarget = 0;
                break;
        }
    }

    /// <summary>
    /// Holds the per-step logic for the two moving states. MeleeAttack and BreathAttack wait for
    /// animation events, and Death does nothing here, while the pitch smoothing at the end runs in
    /// every state.
    /// </summary>
    public void FreeFlightUpdate()
    {
        switch (ActionState)
        {
            case GargoyleActionState.MeleeAttackChase:
                ActionTimeCounter += Time.deltaTime;
                // No decision is made mid-turn, though ActionTimeCounter keeps advancing.
                if (!TurnModule.IsTurning)
                {
                    Vector2 axisDir = EnemyControl.DirToTargetAxisPositionWithAngleLimit(AxisPosition, PitchAngleLimit, -PitchAngleLimit);
                    // The angle's sign flips with FacingDir, so the same aim direction gives a
                    // mirrored pitch on either side.
                    if (FacingDir == 1)
                    {
                        PitchAngleTarget = 90 - Calculations.GetAngle(axisDir);
                    }
                    else
                    {
                        PitchAngleTarget = 90 + Calculations.GetAngle(axisDir);
                    }

                    if (ActionTimeCounter < ActionTimeLimit)
                    {
                        // Attack range grows with closing speed: with DOTVelocityToTarget at 1 the
                        // claw attack starts within 5 units. No attack starts while the gargoyle
                        // moves away (DOT 0 or less).
                        if (FFM.TargetDistance < 3 + FFM.DOTVelocityToTarget * 2 && FFM.DOTVelocityToTarget > 0)
                        {
                            SetAction(GargoyleActionState.MeleeAttack);
                        }

                        // This check still runs in the same frame in which the melee attack was
                        // chosen.
                        if (!FFM.IsFacingTarget && FFM.AxisDistanceFromTargetAbs.x > TurnDistanceLimit)
                        {
                            TurnModule.Turn(-FacingDir, TurnDuration);
                        }
                    }
                    else
                    {
                        SetAction(GargoyleActionState.FlyToRangedAttack);
                    }
                }

                break;
            case GargoyleActionState.FlyToRangedAttack:

                if (!TurnModule.IsTurning)
                {
                    // Facing is corrected toward the player on the way, except after the
                    // deliberate tail turn.
                    if (!IsReadyForTailAttack && !EnemyControl.IsFacingTarget && EnemyControl.DistanceToTargetAxisX > TurnDistanceLimit)
                    {
                        TurnModule.Turn(-FacingDir, TurnDuration);
                    }

                    // Arriving within 1.5 units, finding a wall on the way, or having finished the
                    // tail turn all lead to the decision below. The wall flag is cleared so it is
                    // not acted on twice.
                    if (FFM.TargetDistance < 1.5f || FFM.FoundWallOnWayToDestination || IsReadyForTailAttack)
                    {
                        FFM.FoundWallOnWayToDestination = false;

                        if (!IsReadyForTailAttack)
                        {
                            // Slows to a near hover only on the first arrival, not on the pass
                            // after the tail turn.
                            FFM.ChangeSpeedMultiplier(0.15f, 0.2f);
                        }

                        // A player under 4 units away restarts the chase. Facing the same side it
                        // flew to means a quick 0.2 s turn back and setting IsReadyForTailAttack.
                        // Otherwise it roars.
                        if (EnemyControl.DistanceToTarget < TriggerAttackDistance)
                        {
                            SetAction(GargoyleActionState.MeleeAttackChase);
                        }
                        else if (TargetScreenSide == FacingDir)
                        {
                            TurnModule.Turn(-TargetScreenSide, 0.2f);
                            IsReadyForTailAttack = true;
                        }
                        else
                        {
                            SetAction(GargoyleActionState.BreathAttack);
                        }
                    }
                }
                
                break;
        }

        // Runs in every state, so pitch eases toward PitchAngleTarget over PitchAngleTime, for
        // example back to 0 after death.
        PitchAngle = Mathf.SmoothDampAngle(PitchAngle, PitchAngleTarget, ref PitchAngleVel, PitchAngleTime);
        SwivelTrans.transform.localEulerAngles = new Vector3(-PitchAngle, 0, 0);

        // Transform.Rotate adds to each upper-leg bone's current local rotation, tilting the legs
        // along with the body pitch.
        foreach (var item in UpperLegBoneArray)
        {
            item.transform.Rotate(Vector3.forward, PitchAngle, Space.Self);
        }
    }

    void SetActionTimeLimit()
    {
        ActionTimeCounter = 0;
        ActionTimeLimit = Random.Range(3.5f, 5);
    }

    /// <summary>
    /// Spews bats for up to 0.65 s or 10 spawn attempts, one every 0.06 s. Each bat launches from
    /// the turret point along the swivel's flattened forward, rotated by a launch angle that steps
    /// round a ±30 degree range.
    /// </summary>
    IEnumerator RoutineSpewBats()
    {
        ScreechAttack.ActivateFlame(true, true);
        SoundPlayer.PlaySound(SpewBatsSound);

        float spawnTimer = 0;
        float spawnInterval = 0.06f;

        float overallTimer = 0;
        float overallDuration = 0.65f;

        float launchAngleLimit = 30;
        float launchAngleRange = launchAngleLimit * 2;
        float launchAngle = Random.Range(-launchAngleLimit, launchAngleLimit);
        int launchAngleProgressionDir = 1;
        int waveDir = 1;

        // A coin flip picks whether angles step up or down. The first bat's wave direction takes
        // the same sign and then alternates.
        if (Random.value >= 0.5f)
        {
            launchAngleProgressionDir = -1;
            waveDir = -1;
        }

        float angleAdditionMin = 25 * launchAngleProgressionDir;
        float angleAdditionMax = 50 * launchAngleProgressionDir;

        float waveStartDelay = 0;
        float waveStartDelayLimit = 0.6f;
        float waveDelayInterval = 0.18f;

        int spawnLimit = 10;
        int spawnCount = 0;

        while (IsAlive && overallTimer < overallDuration && spawnCount < spawnLimit)
        {
            if (Stage.CanUpdate)
            {
                spawnTimer += Time.deltaTime;
                overallTimer += Time.deltaTime;

                if (spawnTimer >= spawnInterval)
                {
                    EnemyControl enemyControl = RunnerStage.SpawnEnemy(PooledEnemyType.Bat, null, false);
                    // A failed spawn still counts toward spawnLimit and resets spawnTimer, but
                    // leaves the angle and delay unchanged.
                    if (enemyControl != null)
                    {
                        Vector3 dirFlattened = RunnerStage.GetFlattenedZDir(SwivelTrans.transform.forward, PersonalForward);
                        Vector3 positionFlattened = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                        Vector3 shootDir = Quaternion.AngleAxis(launchAngle, PersonalForward) * dirFlattened;
                        enemyControl.GetComponent<Bat>().LaunchWaveMotion(positionFlattened, shootDir, dirFlattened, waveDir, waveStartDelay);
                        waveDir = -waveDir;
                        // Steps 25 to 50 degrees in the chosen direction and wraps by 60: 20 + 30
                        // = 50 exceeds 30 and becomes -10.
                        launchAngle += Random.Range(angleAdditionMin, angleAdditionMax);
                        if (launchAngleProgressionDir == 1)
                        {
                            if (launchAngle > launchAngleLimit)
                            {
                                launchAngle -= launchAngleRange;
                            }
                        }
                        else
                        {
                            if (launchAngle < -launchAngleLimit)
                            {
                                launchAngle += launchAngleRange;
                            }
                        }

                        // Delays go 0, 0.18, 0.36, 0.54, then 0.72 wraps to 0.12, which staggers
                        // the wave starts.
                        waveStartDelay += waveDelayInterval;
                        if (waveStartDelay >= waveStartDelayLimit)
                        {
                            waveStartDelay -= waveStartDelayLimit;
                        }
                    }

                    // Resetting to 0 instead of subtracting drops the overshoot, so bats come at
                    // least 0.06 s apart.
                    spawnTimer = 0;
                    spawnCount++;
                }
            }

            yield return null;
        }

        // Stops the screech effect whether the loop ended by time, by count or by death.
        ScreechAttack.ActivateFlame(false, true);
    }

    #region Animation Events
    public override void AE_SlashStart(int i)
    {
        if (IsAlive)
        {
            // The index picks the claw, and no slash starts after death.
            ClawArray[i].Slash(MeleeAttackType.Normal, 1, 1, true);
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsAlive)
        {
            ClawArray[i].StopSlash();
        }
    }

    public override void AE_AttackHit(int i)
    {
        if (IsAlive)
        {
            // Only event index 0 starts the bat spew.
            if (i == 0)
            {
                StartCoroutine(RoutineSpewBats());
            }
        }
    }

    public override void AE_AttackFinished(int i)
    {
        if (IsAlive)
        {
            // Returns to the flying animation before choosing the next state.
            RestoreAnimation(0.1f);

            switch (ActionState)
            {
                case GargoyleActionState.MeleeAttack:
                    // After a claw attack, a player within 4 units means another chase and
                    // otherwise the ranged attack. After the roar it always chases.
                    if (EnemyControl.DistanceToTarget < 4)
                    {
                        SetAction(GargoyleActionState.MeleeAttackChase);
                    }
                    else
                    {
                        SetAction(GargoyleActionState.FlyToRangedAttack);
                    }
                    break;
                case GargoyleActionState.BreathAttack:
                    SetAction(GargoyleActionState.MeleeAttackChase);
                    break;
            }
        }
    }

    public override void AE_AnimEvent(int i)
    {
        switch (i)
        {
            case 0:
                StartCoroutine(RoutineTakeOff());
                break;
            case 1:
                RestoreAnimation(0.1f);
                break;
        }
    }

    void RestoreAnimation(float transitionDuration = 0.3f)
    {
        PlayAnim(Constants.AnimationStates.Fly, transitionDuration);
    }
    #endregion

    public override void TurnModuleUpdate(float turnAngle)
    {
        // Rotation is rebuilt from the turn angle plus 90 about PersonalUp alone, replacing any
        // other rotation.
        Rotation = Quaternion.AngleAxis(turnAngle + 90, PersonalUp);
        RB.MoveRotation(Rotation);
    }

    /// <summary>
    /// Advances flapTime at FlapSpeed per second and wraps it into 0 to 2 before posing every wing.
    /// At speed 4, a 0.02 s step adds 0.08.
    /// </summary>
    IEnumerator RoutineFlapWings()
    {
        float flapTime = 0;
        float maxValue = 2;

        while (IsFlappingWings)
        {
            if (Stage.CanUpdate)
            {
                flapTime += FlapSpeed * Time.deltaTime; // Max is 2
                if (flapTime >= maxValue)
                {
                    flapTime -= maxValue;
                }

                foreach (var item in WingArray)
                {
                    item.UpdateWingAngle(flapTime, FlapWeight);
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Also switches the separate body DamageCollider together with the hit colliders.
    /// </summary>
    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
        DamageCollider.gameObject.SetActive(com);
    }

    /// <summary>
    /// Only the flight module is frozen, and base Freeze is not called.
    /// </summary>
    public override void Freeze(bool freeze)
    {
        FFM.Freeze(freeze);
    }

    public override void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength)
    {
        foreach (var item in ClawArray)
        {
            item.ClashInternal();
        }

        // Pushes the body back, opposite to its facing, at speed 6.
        FFM.ForceVelocity(PersonalRight * -FacingDir * 6, 0.15f, 0.6f);
    }

    protected override DamageData DamageTaken(DamageData damageData)
    {
        // Only hits above Weak cause knockback along the hit direction: 2.5 for melee and 1 for
        // projectiles, with shorter times.
        if (damageData.ImpactLevel > ImpactLevelType.Weak)
        {
            if (damageData.AttackType != AttackType.Projectile)
            {
                FFM.ForceVelocity(damageData.HitDir3D * TakenHeavyDamageKnockbackForce, 0.15f, 0.4f);
            }
            else
            {
                FFM.ForceVelocity(damageData.HitDir3D * TakenProjectileHeavyDamageKnockbackForce, 0.06f, 0.075f);
            }
        }

        return base.DamageTaken(damageData);
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        SoundPlayer.PlaySound(DeathSound);
        // The Death state makes FreeFlightUpdate skip both movement branches, so only pitch
        // smoothing remains.
        SetAction(GargoyleActionState.Death);
        PlayAnim(Constants.AnimationStates.Death, 0.2f);

        // Wings beat faster during the death sequence while the speed multiplier drops to 0 and
        // the pitch levels out.
        FlapSpeed = 6;

        foreach (var weapon in ClawArray)
        {
            weapon.StopSlash();
        }

        PreExplodePTFX.Go(RunnerStage, true);

        PitchAngleTarget = 0;
        FFM.ChangeSpeedMultiplier(0, 0.5f);
        StartCoroutine(RoutineDeath());
    }

    /// <summary>
    /// Flashes for 1.3 s and shakes for 0.5 s. It then turns off flight and terrain collision,
    /// explodes, grants the reward and drops an item, and is destroyed 5 s later.
    /// </summary>
    IEnumerator RoutineDeath()
    {
        MeshFX.DamageFlash();
        yield return new WaitForSeconds(1.3f);

        MeshFX.Shaker.Shake(0.15f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        FFM.EnableFreeFlight(false);
        FFM.EnableTerrainCollider(false);
        MeshFX.StopDamageFlash();

        PreExplodePTFX.Stop();
        ExplodingPartManager.Explode(RunnerStage, CentralPoint);

        IsVisible = false;
        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
        Explode();
        DropItem(CentralPoint);

        yield return new WaitForSeconds(5);
        Destroy(gameObject);
    }

    [System.Serializable]
    public class GargoyleWing
    {
        public Transform[] WingTrans;
        public Transform WingTendonTrans;
        public int WingDir;
        public float FlapAngleUpper;
        public float FlapAngleLower;

        /// <summary>
        /// The upper segment gets a fixed 45 degree tilt about local right plus a swing about local
        /// up between FlapAngleLower and FlapAngleUpper, both scaled by flapWeight. WingDir's sign
        /// mirrors the wing.
        /// </summary>
        public void UpdateWingAngle(float flapTime, float flapWeight)
        {
            float scaledTimeUpper = Calculations.GetMotionTimeZeroToOne(flapTime, EaseType.EaseInOutSine);

            float currentAngleUpper = Mathf.Lerp(FlapAngleLower, FlapAngleUpper, scaledTimeUpper);
            WingTrans[0].transform.Rotate(Vector3.right, (45 * WingDir) * flapWeight, Space.Self);
            WingTrans[0].transform.Rotate(Vector3.up, (currentAngleUpper * WingDir) * flapWeight, Space.Self);

            // The lower segment lags the upper by 0.45 of flap time and is not scaled by
            // flapWeight.
            flapTime -= 0.45f;
            float scaledTimeLower = Calculations.GetMotionTimeZeroToOne(flapTime, EaseType.EaseInOutSine);

            float currentAngleLower = Mathf.Lerp(FlapAngleLower, FlapAngleUpper, scaledTimeLower);
            WingTrans[1].transform.Rotate(Vector3.up, currentAngleLower * WingDir, Space.Self);
        }
    }

    private enum GargoyleActionState
    {
        None,

        MeleeAttackChase,
        MeleeAttack,
        FlyToRangedAttack,
        BreathAttack,

        Death,
    }
}
