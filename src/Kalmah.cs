/*
 * Runs a Kalmah elite guard as a flying fighter whose behaviour is a state machine on
 * ActionStatus. SetAction enters a state and starts its work, and FreeFlightUpdate checks range
 * and timers each frame. Coroutines run the timed missile volley and the shield cast, while the
 * AE_ animation events land slashes, launch the boomerang axe and deliver the shield; each path
 * ends in RunNextAction, which chooses what follows. Heal and alert amounts are fixed in Initiate
 * from boss status and difficulty. EliteGuardManager carries damage reports, explosions and
 * shields to the Valkyries and tells it whether one is alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Constants.AnimationStates;

public class Kalmah : EliteGuardDuo
{
    /// <summary>
    /// Melee reach on each axis, the boomerang aim cone in degrees on either side, and the cooldown
    /// in seconds after the axe is caught.
    /// </summary>
    const float
        ATTACK_RANGE_X = 1.8f,
        ATTACK_RANGE_Y = 1.7f,
        BOOMERANG_ANGLE_LIMIT = 60f,
        TIME_UNTIL_NEXT_AXE_THROW = 5f;

    // Visual Slots
    const int
        VSLOT_RUSH = 1,
        VSLOT_SWING = 2,
        VSLOT_MISSILES = 3,
        VSLOT_THROW = 4,
        VSLOT_CAST = 5,
        VSLOT_DEATH = 6;
    
    [SerializeField] GameObject AxeObj;
    [SerializeField] Transform AxeTrans;
    [SerializeField] GameObject BoomerangObj;
    /// <summary>
    /// Prefab instantiated once under CentralPointTrans in Initiate to show heals.
    /// </summary>
    [SerializeField] GameObject HealedPTFXOj;
    [SerializeField] PooledPTFX CastShieldPTFX;

    protected override ModuleType ModuleTypeDropped { get { return ModuleType.SoulOfTheTitan; } }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        // GroupList refers to the manager's shared KalmahList rather than to a copy.
        GroupList = EliteGuardManager.KalmahList;
        MissileList = new List<Entity>();
        // Bosses keep the base HPMax and heal a smaller share; Normal's 20% is also set before the
        // switch, so an unlisted difficulty still heals 20%.
        if (IsBoss)
        {
            BloodMetalValueCurrent = 0;
            HealDecimal = 0.20f;
            switch (DifficultyLevel)
            {
                case DifficultyType.Easy:
                    HealDecimal = 0.175f;
                    break;
                case DifficultyType.Normal:
                    HealDecimal = 0.20f;
                    break;
                case DifficultyType.Hard:
                    HealDecimal = 0.30f;
                    break;
                default:
                    break;
            }
            HPLossHealTriggerDecimal = 0.25f;
        }
        else
        {
            // Non-boss values at Normal difficulty: heal 0.6 × 1600 = 960 HP, and the partner is
            // alerted after 0.35 × 1600 = 560 damage.
            HPMax = 1600;
            switch (DifficultyLevel)
            {
                case DifficultyType.Easy:
                    HealDecimal = 0.45f;
                    break;
                case DifficultyType.Normal:
                    HealDecimal = 0.6f;
                    break;
                case DifficultyType.Hard:
                    HealDecimal = 0.8f;
                    break;
                default:
                    break;
            }
            HPLossHealTriggerDecimal = 0.35f;
            // The bar is offset upward by 1.8 units, reusing ATTACK_RANGE_X.
            AddMiniHealthBar(MiniHealthBarWidthType.Medium, new Vector3(0, ATTACK_RANGE_X, 0));
        }
        HealedPTFX = Instantiate(HealedPTFXOj, CentralPointTrans).GetComponent<PooledPTFX>();
        HealedPTFX.transform.localPosition = Vector3.zero;
        HealedPTFX.transform.localEulerAngles = Vector3.zero;
        // Both values derive from the final HPMax, so they must stay after the HPMax assignment
        // above.
        HealValue = Mathf.RoundToInt(HPMax * HealDecimal);
        DamageValueToTriggerPartnerAction = Mathf.RoundToInt(HPMax * HPLossHealTriggerDecimal);
    }

    public override void ET_StartAI()
    {
        // Only the boss starts its AI here: HP is refilled, the boss bar is shown, the battle is
        // announced to the manager and the missile pool is registered before the first action is
        // picked.
        if (IsBoss)
        {
            HP = HPMax;
            AddBossBar(BossType.Kalmah, false);
            EliteGuardManager.BossBattleStarted();
            CanChangeScreenTargetSide = true;
            RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.KalmahMissile, true);
            EnableAllColliders(true);
            StartFlight(VGuard.VGuardEntryMode.Normal);
            RunNextAction();
        }
    }

    public void ET_IntroTurn()
    {
        TurnModule.Turn(-1, 1.3f, 0f, false, false);
    }

    protected override void ReachedEndOfPath()
    {
        FFM.EnableTerrainCollider(true);
        EnableAllColliders(true);

    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);
        BackThruster.Go(RunnerStage, true);
        // A fresh axe is instantiated at AxeTrans on every spawn and serves both the melee swing
        // and the boomerang throw.
        Axe = Instantiate(AxeObj, AxeTrans).GetComponent<MeleeWeapon>();
        Axe.Initiate(RunnerStage, this, AxeTrans);
        Axe.transform.localEulerAngles = Vector3.zero;
        Axe.transform.localPosition = Vector3.zero;
        switch (spawnType)
        {
            // Instant spawns start shooting at once; spline-path spawns fly in first and reach
            // RangedAttack through FinishedFlyingIn.
            case SpawnType.Instant:
                SetAction(EliteGuardActionType.RangedAttack);
                break;
            case SpawnType.SplinePath:
                IsSplinePathSpawning = true;
                FFM.EnableTerrainCollider(true);
                StartCoroutine(RoutineEntranceSound());
                break;
            default:
                break;
        }
    }

    protected override void FinishedFlyingIn()
    {
        FFM.EnableTerrainCollider(true);
        DestinationTimer = 100f;
        SetAction(EliteGuardActionType.RangedAttack);
    }

    protected override Vector3 GetTargetDistance
    {
        get
        {
            // During melee, the target offset is the route's right direction scaled by camera
            // speed instead of the base standoff distance.
            if (ActionStatus == EliteGuardActionType.MeleeAttackChase || ActionStatus == EliteGuardActionType.MeleeAttack)
                return RunnerStage.MainRouteData.RightDir * RunnerStage.CamSpeed;
            else
                return base.GetTargetDistance;
        }
    }

    protected override bool CanChangeAngleToFaceTarget { get { return false; } }

    protected override float TurnDuration { get { return 0.425f; } }

    protected override float TurnDistanceLimit { get { return 0.45f; } }

    protected override float TargetDistanceMinX { get { return 4.5f; } }

    protected override float TargetDistanceMaxX { get { return 6.5f; } }

    protected override float SplinePathSpeed { get { return 5f; } }

    /// <summary>
    /// Empty override, so no late-update work runs for this type.
    /// </summary>
    public override void UpdateLate()
    {
    }

    protected override void FreeFlightUpdate()
    {
        // The cooldown and damage timers tick toward zero each frame; RunBasicNextAction and
        // PartnerWasDamaged compare them with zero.
        if (ThrowAxeCD > 0f)
            ThrowAxeCD = Mathf.MoveTowards(ThrowAxeCD, 0f, Time.deltaTime);
        ActionTimeCounter += Time.deltaTime;
        DamageTimer = Mathf.MoveTowards(DamageTimer, 0f, Time.deltaTime);
        switch (ActionStatus)
        {
            case EliteGuardActionType.MeleeAttackChase:
                {
                    if (!TurnModule.IsTurning)
                    {
                        // The chase lasts up to ActionTimeLimit, which SetAction sets to 4.5 s;
                        // after that a new action is chosen.
                        if (ActionTimeCounter < ActionTimeLimit)
                        {
                            // Reach grows with sideways speed, so a fast approach still connects:
                            // at 8 units/s along PersonalRight, 8 × 0.25 + 1.8 = 3.8.
                            float combinedX = Mathf.Abs(Vector3.Dot(RB.velocity, PersonalRight) * 0.25f) + ATTACK_RANGE_X;
                            if (FFM.AxisDistanceFromTargetAbs.x < combinedX && FFM.AxisDistanceFromTargetAbs.y < ATTACK_RANGE_Y)
                            {
                                if (!TurnModule.IsTurning && !FFM.IsFacingTarget)
                                    TurnModule.Turn(-FacingDir, TurnDuration, 0f, false, false);
                                SetAction(EliteGuardActionType.MeleeAttack);
                            }
                        }
                        else
                            RunNextAction();
                    }
                }
                break;
            case EliteGuardActionType.ThrowAxe:
                {
                    // Position is refreshed from GetCamConnectedPosition every frame while in this
                    // state.
                    Position = RunnerStage.GetCamConnectedPosition(transform.position);
                    if (AttackStatus == VGuard.VGuardAttackStatus.NotAttacking)
                    {
                        // The throw only begins inside a 7 by 4.7 box around the target; the
                        // boomerang itself is launched later by AE_AttackHit with index 0.
                        if (FFM.AxisDistanceFromTargetAbs.x < 7f && FFM.AxisDistanceFromTargetAbs.y < 4.7f)
                        {
                            if (!TurnModule.IsTurning && !FFM.IsFacingTarget)
                                TurnModule.Turn(-FacingDir, 0.325f, 0f, false, false);
                            AttackStatus = VGuard.VGuardAttackStatus.Attacking;                            
                            PlayAnimForced(Mech.ThrowWeapon, 0.05f);
                            SoundPlayer.PlaySound(VocalArray[VSLOT_THROW], CentralPoint);
                            FFM.ChangeSpeedMultiplier(0.75f, RotDuration);
                        }
                    }

                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Bosses give a pending shield cast priority, but only while a Valkyrie is alive. The first
    /// time a boss is the last guard left, it enrages: its first hit collider's damage multiplier
    /// becomes 1.6, and RoutineLaunchMissiles fires a larger, faster volley.
    /// </summary>
    protected override void RunNextAction()
    {
        if (IsBoss)
        {
            if (NeedsToCastShield && EliteGuardManager.ValkyrieIsAlive)
            {
                SetAction(EliteGuardActionType.CastShield);
            }
            else
            {
                if (!IsEnraged && EliteGuardManager.IsAlone)
                {
                    IsEnraged = true;
                    HitColliders[0].DamageMultiplier = 1.6f;
                }
                RunBasicNextAction();
            } 
        }
        else
            RunBasicNextAction();
    }

    /// <summary>
    /// With no pending partner alert, this alternates between melee chase and ranged attack; the
    /// flag starts false, so the chase comes first. A pending alert (DamageTimer above zero)
    /// instead triggers an axe throw and clears the timer.
    /// </summary>
    void RunBasicNextAction()
    {
        if (Mathf.Approximately(DamageTimer, 0f))
        {
            BasicActionAlternator = !BasicActionAlternator;
            EliteGuardActionType actionType = EliteGuardActionType.RangedAttack;
            if (BasicActionAlternator)
                actionType = EliteGuardActionType.MeleeAttackChase;
            SetAction(actionType);
        }
        else
        {
            // Resetting to Idle lets SetAction accept ThrowAxe even when that is already the
            // current action.
            ActionStatus = EliteGuardActionType.Idle;
            SetAction(EliteGuardActionType.ThrowAxe);
            DamageTimer = 0f;
        }
    }

    /// <summary>
    /// Ignored when the action is unchanged or this guard is dead, so repeated requests never
    /// restart a state. ActionStatus is set before GetTargetDistance is read, because that property
    /// depends on the new action.
    /// </summary>
    protected override void SetAction(EliteGuardActionType actionType)
    {
        if (actionType != ActionStatus && IsAlive)
        {
            ActionTimeCounter = 0f;
            ActionStatus = actionType;
            FFM.TargetAxisOffset = GetTargetDistance;
            switch (actionType)
            {
                case EliteGuardActionType.RangedAttack:
                    {
                        SetMovementModeBasedOnLoneliness();
                        PlayAnim(Fly, 0.2f);
                        FFM.ChangeSpeedMultiplier(1f, 0.3f);
                        AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
                        // The volley coroutine ends itself once ActionStatus leaves RangedAttack.
                        StartCoroutine(RoutineLaunchMissiles());
                    }
                    break;
                case EliteGuardActionType.MeleeAttackChase:
                    {
                        FFM.SetTargetMode(FreeFlightTargetMode.Player);
                        SoundPlayer.PlaySound(VocalArray[VSLOT_RUSH], CentralPoint);
                        AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
                        PlayAnim(Fly, 0.2f);
                        FFM.TargetAxisOffset = GetTargetDistance;
                        // Doubles flight speed over 0.5 s and gives the chase the 4.5 s limit
                        // checked in FreeFlightUpdate.
                        FFM.ChangeSpeedMultiplier(2f, 0.5f);
                        ActionTimeLimit = 4.5f;
                    }
                    break;
                case EliteGuardActionType.MeleeAttack:
                    {
                        FFM.SetTargetMode(FreeFlightTargetMode.Player);
                        AttackStatus = VGuard.VGuardAttackStatus.Attacking;
                        PlayAnimForced(AerialAttack, 0.05f);
                        SoundPlayer.PlaySound(VocalArray[VSLOT_SWING], CentralPoint);
                        FFM.TargetAxisOffset = GetTargetDistance;
                        FFM.ChangeSpeedMultiplier(0.55f, 0.3f);
                    }
                    break;
                case EliteGuardActionType.CastShield:
                    {
                        AttackStatus = VGuard.VGuardAttackStatus.Attacking;
                        SetMovementModeBasedOnLoneliness();
                        FFM.TargetAxisOffset = GetTargetDistance;
                        FFM.ChangeSpeedMultiplier(0.25f, 0.45f);
                        RunCastShield();
                    }
                    break;
                case EliteGuardActionType.ThrowAxe:
                    {
                        SetMovementModeBasedOnLoneliness();
                        AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
                        FFM.ChangeSpeedMultiplier(1f, RotDuration);
                        RotAngleTarget = 0f;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The manager calls this on the first Kalmah when the Valkyrie boss is low. In mid-attack it
    /// only sets NeedsToCastShield, which the boss branch of RunNextAction reads to start the cast
    /// later.
    /// </summary>
    public override void CastShieldStart()
    {
        if (AttackStatus == VGuard.VGuardAttackStatus.NotAttacking)
        {
            SetAction(EliteGuardActionType.CastShield);
        }
        else
            NeedsToCastShield = true;

    }

    void RunCastShield()
    {
        NeedsToCastShield = false;
        StartCoroutine(RoutineCastShield());
    }

    /// <summary>
    /// The cast has three stages: a 3.6 s interruptible charge, the Cast1 animation while
    /// AnimationInProgress stays true, and then a 0.8 s recovery before the next action. The shield
    /// itself lands during the animation through AE_AttackHit index 1. The loop also stops when the
    /// action changes or the guard dies, and the cleanup after it always restores knockback and
    /// stops the charge effect.
    /// </summary>
    IEnumerator RoutineCastShield()
    {
        float timer = 0f;
        int state = 0;
        // Counts heavy hits during the charge; the fourth one interrupts the cast in
        // NonLethalDamageTaken.
        HeavyDamageTakenCount = 0;
        IsInterruptible = true;
        ChargeUpArray[1].Play();
        // Cuts heavy-hit knockback during the cast to 1.8 × 0.35 = 0.63.
        KnockbackForceMultiplier = 0.35f;
        SoundPlayer.PlaySound(VocalArray[VSLOT_CAST], CentralPoint);
        PlayAnim(Enemy.CastLoop1, 0.2f);
        TurnModule.Turn(0, 0.85f, 0f, false, false);
        while (ActionStatus == EliteGuardActionType.CastShield && IsAlive && state < 3)
        {
            if (RunnerStage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        {
                            if (timer >= 3.6f)
                            {
                                timer = 0f;
                                state++;
                                IsInterruptible = false;
                                ChargeUpArray[1].Stop();
                                // If the Valkyrie died during the charge, there is nobody to
                                // shield, so a new action is chosen, and the changed ActionStatus
                                // ends the loop.
                                if (EliteGuardManager.ValkyrieIsAlive)
                                {
                                    AnimationInProgress = true;
                                    PlayAnim(Enemy.Cast1, 0f);
                                }
                                else
                                {
                                    RunNextAction();
                                }
                            }
                        }
                        break;
                    case 1:
                        // This inner wait yields every frame until AnimationInProgress is cleared.
                        while (AnimationInProgress)
                            yield return null;
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2:
                        {
                            if (timer >= 0.8f)
                            {
                                RunNextAction();
                                timer = 0f;
                                state++;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            yield return null;
        }
        KnockbackForceMultiplier = 1f;
        ChargeUpArray[1].Stop();
    }

    /// <summary>
    /// Plays the cast effect and has the manager shield the first Valkyrie.
    /// </summary>
    void CastShieldGo()
    {
        CastShieldPTFX.Go(RunnerStage, true);
        EliteGuardManager.ShieldCast();
    }

    protected override void StartAerialActions(bool firstTime)
    {

    }

    /// <summary>
    /// Runs one volley in four stages: wait, charge and turn, fire, recover. The wait is drawn
    /// between AerialFireIntervalMin and AerialFireIntervalMax and halved when this Kalmah is
    /// alone. Normally four missiles go out 0.175 s apart; when enraged, six go out 0.13 s apart,
    /// with the last two angled at ±60° and launched 2.5 units out instead of 2.2.
    /// </summary>
    IEnumerator RoutineLaunchMissiles()
    {
        float
            timer = 0f,
            missileInterval = 0f,
            waitDuration = UnityEngine.Random.Range(
                AerialFireIntervalMin,
                AerialFireIntervalMax);
        if (EliteGuardManager.IsAlone)
            waitDuration *= 0.5f;
        int
            state = 0,
            missileCount = 0;
        Vector3
            fireDir = Vector3.zero,
            baseLaunchDir = Vector3.zero;
        float[]
            angleOffsetArray,
            launchDistanceArray;
        float armedLaunchDistance = 2.2f;
        if (!IsEnraged)
        {
            missileInterval = 0.175f;
            angleOffsetArray = new float[4] { 15f, -45f, 45f, -15f };
            launchDistanceArray = new float[4] 
                {
                    armedLaunchDistance,
                    armedLaunchDistance, 
                    armedLaunchDistance, 
                    armedLaunchDistance
                };
        }
        else
        {
            missileInterval = 0.13f;
            float enragedLaunchDistance = 2.5f;
            angleOffsetArray = new float[6] { 15f, -45f, 45f, -15f, 60f, -60f };
            launchDistanceArray = new float[6] 
                {
                    armedLaunchDistance,
                    armedLaunchDistance,
                    armedLaunchDistance,
                    armedLaunchDistance,
                    enragedLaunchDistance,
                    enragedLaunchDistance
                };
        }

        while (IsAlive && ActionStatus == EliteGuardActionType.RangedAttack && state < 4)
        {
            if (RunnerStage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= waitDuration)
                        {
                            state++;
                            timer = 0f;
                            AttackStatus = VGuard.VGuardAttackStatus.Attacking;
                            SoundPlayer.PlaySound(VocalArray[VSLOT_MISSILES], CentralPoint);
                            ChargeUpArray[0].Play();
                            PlayAnim(Enemy.CastLoop1, 0.38f);
                            FFM.ChangeSpeedMultiplier(0.25f, 0.35f);
                        }
                        break; 
                    case 1:
                        // A turn toward the target can only start during the first half of the
                        // charge.
                        if (timer < AerialFireChargeDuration * 0.5f && !TurnModule.IsTurning && !FFM.IsFacingTarget)
                            TurnModule.Turn(-FacingDir, TurnDuration, 0f, false, false);
                        if (timer >= AerialFireChargeDuration)
                        {
                            state++;
                            // Presetting the timer to 10 makes the first missile fire on the next
                            // frame instead of after missileInterval.
                            timer = 10f;
                            // Missiles fire along the facing direction but are first launched
                            // backward, each rotated about the route's forward axis by its angle
                            // offset.
                            fireDir = MainRouteRight * FacingDir;
                            baseLaunchDir = MainRouteRight * -FacingDir;
                        }
                        break;
                    case 2:
                        if (timer >= missileInterval)
                        {
                            Projectile m = RunnerStage.FirePooledProjectile(PooledProjectileType.KalmahMissile, TurretPoint, fireDir, PersonalRight, Turret, AttackerType.Enemy, 17f, true, 1f);
                            // A missile the pool fails to supply still counts toward missileCount,
                            // so the volley never stalls.
                            if (m)
                            {
                                // MissileDestroyed drops the missile from MissileList when it
                                // unregisters, which keeps only live missiles there for the
                                // cleanup on death.
                                m.EntityUnregisteredFunction = MissileDestroyed;
                                Vector3 launchDir = Quaternion.AngleAxis(angleOffsetArray[missileCount], MainRouteForward) * baseLaunchDir;
                                m.SetupDroppedMissile(launchDir, launchDistanceArray[missileCount]);
                                MissileList.Add(m);
                            }
                            timer = 0f;
                            missileCount++;
                            if (missileCount == angleOffsetArray.Length)
                            {
                                state++;
                                ChargeUpArray[0].Stop();
                                FFM.ChangeSpeedMultiplier(1f, 0.6f);
                            }
                        }
                        break;
                    case 3:
                        if (timer >= RotDuration)
                        {
                            state++;
                            timer = 0f;
                            PlayAnim(Fly, RotDuration);
                            AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
                            RunNextAction();
                        }
                        break;
                    default:
                        break;
                }
            }
            yield return null;
        }
    }

    void MissileDestroyed(Entity missile)
    {
        if (MissileList.Contains(missile))
            MissileList.Remove(missile);
    }

    #region External Functions

    public override MeleeWeapon GetMeleeWeaponForSwordLock { get { return Axe; } }

    /// <summary>
    /// Passed to the boomerang as its catch callback; it returns false when this Kalmah is dead,
    /// and then the axe is not restored. A catch starts the 5 s cooldown that blocks
    /// partner-triggered throws.
    /// </summary>
    bool CaughtAxe()
    {
        if (IsAlive)
        {
            AttackStatus = VGuard.VGuardAttackStatus.NotAttacking;
            Axe.IsVisible = true;
            ThrowAxeCD = TIME_UNTIL_NEXT_AXE_THROW;
            PlayAnim(Fly, 0.2f);
            RunNextAction();
            return true;
        }
        return false;
    }

    public override void ReceiveHeal()
    {
        if (IsAlive)
        {
            // Adds the HealValue fixed in Initiate; bosses report through EntityHealedFunction,
            // and others update the mini bar.
            HP += HealValue;
            if (IsBoss)
                EntityHealedFunction(this);
            else
                MiniHealthBar.HealBar(HP, HPMax);
            HealedPTFX.Go(RunnerStage, true);
        }
    }

    /// <summary>
    /// Slash and finish events only act during MeleeAttack, so late events from an interrupted
    /// swing do nothing.
    /// </summary>
    public override void AE_SlashStart(int i)
    {
        if (IsAlive && ActionStatus == EliteGuardActionType.MeleeAttack)
        {
            Axe.Slash(MeleeAttackType.Normal, 1f, 1f, true);
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsAlive && ActionStatus == EliteGuardActionType.MeleeAttack)
        {
            Axe.StopSlash();
        }
    }

    public override void AE_AttackFinished(int i)
    {
        if (IsAlive && ActionStatus == EliteGuardActionType.MeleeAttack)
        {
            RunNextAction();
        }
    }

    public override void AE_AttackHit(int i)
    {
        if (IsAlive)
        {
            if (ActionStatus == EliteGuardActionType.ThrowAxe)
            {
                // Event 0 of the throw animation hides the held axe and launches the boomerang,
                // aimed at the target but clamped to 60° on either side.
                if (i == 0)
                {
                    Axe.SetAsInvisibleForBoomerang();
                    Vector2 dirToTarget = EnemyControl.DirToTargetAxisPositionWithAngleLimit(AxisPosition, BOOMERANG_ANGLE_LIMIT, -BOOMERANG_ANGLE_LIMIT);
                    Boomerang = Instantiate(BoomerangObj).GetComponent<BoomerangWeapon>();
                    Boomerang.BoomerangGo(RunnerStage, AxeObj, this, RunnerStage.ObjectPool.PTFXPoolDictionary[Axe.PooledImpactPTFX.PooledPTFX], 
                        AxeTrans.transform.position, 1f, FacingDir, dirToTarget, new Vector2(0.6f, 0.35f), 0.35f, CaughtAxe);
                }
            }
            else
            {
                if (ActionStatus == EliteGuardActionType.CastShield)
                {
                    // Event 1 of the cast animation is the moment the shield is delivered.
                    if (i == 1)
                    {
                        CastShieldGo();
                    }
                }
            }
        }
    }

    public override void AE_AnimationFinished(int i)
    {
        if (IsAlive)
        {
            RestoreTurnDir(0.65f);
        }
    }

    public override void ReceivedClash(Vector3 clashPoint, bool isCritical, int opponentFacingDir, int clashStrength)
    {
        Axe.ClashInternal();
        // A clash pushes this guard backward at speed 6, opposite to its facing.
        FFM.ForceVelocity(PersonalRight * -FacingDir * 6f, 0.15f, 0.6f);
    }

    /// <summary>
    /// Reacts to a damaged Valkyrie only when the axe is off cooldown and not already being thrown.
    /// A free Kalmah throws now; a busy one sets DamageTimer to 2.7 s, and if RunNextAction runs
    /// before that expires, RunBasicNextAction turns the next action into a throw.
    /// </summary>
    public override void PartnerWasDamaged(EliteGuardDuo damagedValkyrie)
    {
        DamagedPartner = damagedValkyrie;
        if (Mathf.Approximately(ThrowAxeCD, 0f) && ActionStatus != EliteGuardActionType.ThrowAxe)
        {
            if (AttackStatus == VGuard.VGuardAttackStatus.NotAttacking)
            {
                SetAction(EliteGuardActionType.ThrowAxe);
            }
            else
            {
                if (ActionStatus != EliteGuardActionType.ThrowAxe)
                    DamageTimer = 2.7f;
            }
        }
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);
        // Idle guards neither counter nor alert the partner.
        if (ActionStatus != EliteGuardActionType.Idle)
        {
            // A melee hit while not attacking gets an immediate counter swing; setting Idle first
            // lets SetAction accept MeleeAttack even when that is already the status.
            if (damageData.AttackType == AttackType.Melee && AttackStatus == VGuard.VGuardAttackStatus.NotAttacking)
            {
                ActionStatus = EliteGuardActionType.Idle;
                SetAction(EliteGuardActionType.MeleeAttack);
            }
            // Damage builds up to the threshold from Initiate, for example 560 for a Normal
            // mini-guard. The manager then asks the Valkyrie with the highest Availability to
            // respond, and the count restarts from zero.
            DamageCounter += damageData.FinalDamage;
            if (DamageCounter >= DamageValueToTriggerPartnerAction)
            {
                EliteGuardManager.KalmahDamaged(this);
                DamageCounter = 0;
            }
        }
        // Only heavy hits during the charge stage count; HeavyDamageTakenCount is reset when a
        // cast starts, so the fourth such hit in one cast interrupts it.
        if (IsInterruptible && damageData.ImpactLevel > ImpactLevelType.Weak && damageData.AttackType != default(AttackType))
        {
            HeavyDamageTakenCount++;
            if (HeavyDamageTakenCount == 4)
            {
                Interrupt();
                RunNextAction();
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        SoundPlayer.PlaySound(VocalArray[VSLOT_DEATH]);
        Axe.StopSlash();
        ReleasePTFX(BackThruster, 0.2f);
        // The axe explodes with the body only while it is visible in hand, not while it is hidden
        // for the boomerang.
        if (ImmediatelyExplodeUponDeath)
        {
            if (Axe.IsVisible)
                Axe.Explode(RunnerStage, CentralPoint, damageData);
               
        }
        base.RunDeathAction(damageData);
        PlayAnim(Death, 0.1f);

        if (IsBoss)
        {
            // When the boss falls and no guard remains, its live missiles are detonated; a copy is
            // iterated so MissileList can change during the loop.
            if (EliteGuardManager.AllEliteGuardsDefeated)
            {
                if (MissileList.Count>0)
                {
                    List<Entity> copiedList = new List<Entity>(MissileList);
                    foreach (Entity item in copiedList)
                    {
                        item.RemoveInstantlyAndExplode();
                    }
                }
            }
        }
    }

    public override void Explode()
    {
        base.Explode();
        // The explosion is relayed through the manager to the first Valkyrie.
        EliteGuardManager.KalmahExploded(this);
        if (Axe.IsVisible)
            Axe.Explode(RunnerStage, CentralPoint, default(DamageData));
    }

    protected override float DistanceLeftAlongSplineToMakeEntranceSound { get { return 20f; } }
    #endregion

    protected MeleeWeapon Axe { get; set; }
    BoomerangWeapon Boomerang { get; set; }

    PooledPTFX HealedPTFX { get; set; }
    protected List<Entity> MissileList { get; set; }

    /// <summary>
    /// Flipped on each basic action; false at start.
    /// </summary>
    bool BasicActionAlternator { get; set; }

    protected float HPLossHealTriggerDecimal { get; set; }

    float HealDecimal { get; set; }

    int HealValue { get; set; }

    /// <summary>
    /// Set when a shield request arrives mid-attack and cleared when the cast starts.
    /// </summary>
    bool NeedsToCastShield { get; set; }

    bool HasMadeEntranceSound { get; set; }

    int HeavyDamageTakenCount { get; set; }

    /// <summary>
    /// Seconds until a partner alert may trigger another throw; counted down in FreeFlightUpdate.
    /// </summary>
    float ThrowAxeCD { get; set; }
    /// <summary>
    /// Heavy-hit knockback is 1.8 scaled by KnockbackForceMultiplier, which the shield cast lowers
    /// to 0.35.
    /// </summary>
    protected override float TakenHeavyDamageKnockbackForce { get { return ATTACK_RANGE_X * KnockbackForceMultiplier; } }
}
