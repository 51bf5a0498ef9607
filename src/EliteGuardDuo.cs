/*
 * Drives one of a pair of elite guards that share an EliteGuardManager, reached through
 * RunnerStage, and fly using the free-flight module FFM. Setup registers the guard with the
 * manager and picks a target mode based on whether it is alone. While in view, the guard is also
 * held in GroupList, and it leaves both the list and the manager when unregistered. The action,
 * heal and shield hooks are empty virtuals that subclasses fill in. On death a timed coroutine
 * explodes the guard; if it was a boss and the last guard standing, the coroutine also drops a
 * module item and fires the defeat trigger.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EliteGuardDuo : VGuard
{
    [SerializeField] private PooledPTFX PreExplosionPTFX;
    [SerializeField] protected PooledPTFX BackThruster;

    [SerializeField] protected SoundData[] VocalArray;
    /// <summary>
    /// Index into VocalArray for the entrance vocal, so RoutineEntranceSound needs VocalArray to
    /// hold at least one entry.
    /// </summary>
    protected const int VSLOT_APPEAR = 0;

    protected enum EliteGuardActionType
    { Idle, MeleeAttackChase, MeleeAttack, RangedAttack, Heal, ThrowAxe, Teleport, CastShield, Death }

    /// <summary>
    /// Read through RunnerStage on every access rather than stored on the guard.
    /// </summary>
    protected EliteGuardManager EliteGuardManager { get { return RunnerStage.EliteGuardManager; } }
    protected EliteGuardDuo DamagedPartner { get; set; }

    protected EliteGuardActionType ActionStatus { get; set; }

    protected override bool AddsToKillCount { get { return true; } }

    protected float ActionTimeCounter { get; set; }
    protected float ActionTimeLimit { get; set; }

    protected override bool FreezeFalls { get { return false; } }

    protected float DamageTimer { get; set; }
    protected int DamageCounter { get; set; }
    protected int DamageValueToTriggerPartnerAction { get; set; }

    protected List<EliteGuardDuo> GroupList { get; set; }
    /// <summary>
    /// Set from outside; it is the base height that GetTargetDistanceY uses whenever the target
    /// mode is not Player.
    /// </summary>
    public float GuardManagerDeterminedOffsetY { get; set; }

    /// <summary>
    /// Score written by SetAvailability.
    /// </summary>
    public int Availability { get; set; }
    protected override bool ImmediatelyExplodeUponDeath { get { return false; } }
    protected bool IsInterruptible { get; set; }
    protected float KnockbackForceMultiplier { get; set; }
    protected bool IsEnraged { get; set; }

    protected virtual ModuleType ModuleTypeDropped { get { return ModuleType.None; } }

    protected bool AnimationInProgress { get; set; }

    protected override bool UseFFMToDetermineSplinePathSpeed { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // The token's Grounded flag marks the guard as a boss, and only non-boss guards let FFM
        // set their spline path speed.
        IsBoss = EnemyToken.Grounded;

        FFM.AlwaysInBounds = true;

        UseFFMToDetermineSplinePathSpeed = !IsBoss;
    }

    public virtual void ET_StartAI()
    {

    }

    public override void VGuardSetup(Vector3 pos, Quaternion groundRotation, bool grounded, MovementBarricade barricade, int facingDir, bool isUpsideDown)
    {
        EliteGuardManager.AddNewGuard(this);
        KnockbackForceMultiplier = 1;
        FFMUpdateFunction = FreeFlightUpdate;

        // When a partner exists, the guard follows the player's X but holds a world Y. A lone
        // guard keeps FFM's current mode until SetMovementModeBasedOnLoneliness runs.
        if (!EliteGuardManager.IsAlone)
        {
            FFM.SetTargetMode(FreeFlightTargetMode.PlayerXWorldY);
        }


        // Grounded and upside-down are always passed as false, whatever arguments this method
        // receives.
        base.VGuardSetup(pos, groundRotation, false, barricade, facingDir, false);
    }

    protected virtual float DistanceLeftAlongSplineToMakeEntranceSound { get { return 0; } }

    /// <summary>
    /// Polls every frame until the spline mover passes PathLength minus
    /// DistanceLeftAlongSplineToMakeEntranceSound, then plays the appear vocal once and ends.
    /// Example: a path of 20 with 5 left triggers once DistanceAlongPath exceeds 15.
    /// </summary>
    protected IEnumerator RoutineEntranceSound()
    {
        bool hasMadeEntranceSound = false;
        SplinePath splinePath = SplineMovementModule.SplineMover.GetPath;
        float distanceUntilEntranceSound = splinePath.PathLength - DistanceLeftAlongSplineToMakeEntranceSound;

        while(hasMadeEntranceSound == false)
        {
            if(SplineMovementModule.DistanceAlongPath > distanceUntilEntranceSound)
            {
                SoundPlayer.PlaySound(VocalArray[VSLOT_APPEAR], CentralPoint);
                hasMadeEntranceSound = true;
            }
                yield return null;
        }
    }

    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
    }

    protected override float GetTargetDistanceY
    {
        get
        {
            if (FFM.TargetPositionMode == FreeFlightTargetMode.Player)
            {
                return base.GetTargetDistanceY;
            }

            // Unity's float Random.Range accepts its bounds in either order, so each read adds a
            // fresh offset between -1.5 and 1.5 to the manager's height.
            return GuardManagerDeterminedOffsetY + Random.Range(1.5f, -1.5f);
        }
    }

    public void SetMovementModeBasedOnLoneliness()
    {
        if(EliteGuardManager.IsAlone)
        {
            FFM.SetTargetMode(FreeFlightTargetMode.Player);
        }
        else
        {
            FFM.SetTargetMode(FreeFlightTargetMode.PlayerXWorldY);
        }
    }

    protected virtual void RunNextAction()
    { }

    protected virtual void SetAction(EliteGuardActionType actionStatus)
    { }

    protected virtual void FreeFlightUpdate()
    { }

    public virtual void ReceiveHeal()
    { }
    /// <summary>
    /// Higher is more available: 30 is added while not attacking, plus the rounded distance to the
    /// target axis.
    /// </summary>
    public virtual void SetAvailability(EliteGuardDuo damagedPartner)
    {
        // Recomputed from zero on each call. Example: not attacking with a target-axis distance of
        // 4.6 gives 30 + 5 = 35.
        Availability = 0;

        if (AttackStatus == VGuardAttackStatus.NotAttacking)
        {
            Availability += 30;
        }

        Availability += Mathf.RoundToInt(EnemyControl.DistanceToTargetAxis);
    }

    public virtual void CastShieldStart()
    { }

    public virtual void ReceiveShield()
    { }

    protected virtual void Interrupt()
    {
        // The flag is cleared, so a second Interrupt does nothing until other code sets
        // IsInterruptible again.
        if (IsInterruptible)
        {
            IsInterruptible = false;
            AnimationInProgress = false;
            RestoreTurnDir(0.38f);


            PlayAnimForced(Constants.AnimationStates.Damaged, 0.04f);
            // The tracked state becomes Idle even though the Damaged clip was just forced.
            AnimCurrent = Constants.AnimationStates.Idle;
        }
    }

    protected void RestoreTurnDir(float turnDuration)
    {
        // Only turns when FacingDir is 0. It faces +1 unless the guard is to the right of the
        // player, in which case it faces -1. The Fly animation and the AnimationInProgress reset
        // happen either way.
        if (FacingDir == 0)
        {
            int faceDir = 1;
            if (AxisPosition.x > RunnerStage.Player.AxisPosition.x)
            {
                faceDir = -1;
            }

            TurnModule.Turn(faceDir, turnDuration, 0, true, true);
        }
        PlayAnim(Constants.AnimationStates.Fly, 0.2f);

        AnimationInProgress = false;
    }

    protected override void SetInActiveView(bool inView)
    {
        if (inView)
        {
            // Entering view adds the guard, and leaving removes it only if present, keeping
            // GroupList in step with visibility.
            GroupList.Add(this);
        }
        else
        {
            if (GroupList.Contains(this))
            {
                GroupList.Remove(this);
            }
        }

        base.SetInActiveView(inView);
    }

    public override void Explode()
    {
        base.Explode();

        // After the base explosion, exploding parts are also thrown from the centre using a
        // default DamageData.
        ExplodingPartManager.Explode(RunnerStage, CentralPoint, new DamageData());
    }

    public virtual void KalmahExploded()
    { }

    public override void UnregisterEnemy()
    {
        // Leaves the group list and the manager before the base unregister runs.
        if (GroupList.Contains(this))
        {
            GroupList.Remove(this);
        }

        EliteGuardManager.RemoveGuard(this);

        base.UnregisterEnemy();
    }

    public virtual void PartnerWasDamaged(EliteGuardDuo damagedPartner)
    {
    }



    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        ActionStatus = EliteGuardActionType.Death;

        // AllEliteGuardsDefeated is read at the moment of death and passed in, so the 2.5 second
        // delay in the coroutine cannot change which branch it takes.
        StartCoroutine(RoutineDeath(EliteGuardManager.AllEliteGuardsDefeated));
    }

    private IEnumerator RoutineDeath(bool isLastOne)
    {
        // Speed multiplier is set to zero so the guard hangs in place while the pre-explosion
        // effect, shake and flash play.
        FFM.ChangeSpeedMultiplier(0, 1);

        PreExplosionPTFX.Go(RunnerStage, true);
        MeshFX.Shaker.Shake(0.15f, 100);
        MeshFX.DamageFlash();

        yield return new WaitForSeconds(2.5f);

        PreExplosionPTFX.Stop();
        Explode();

        if (IsBoss)
        {
            // Each boss guard grants one blood metal when it explodes, whether or not it is the
            // last one.
            CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);

            if (isLastOne)
            {
                RunnerStage.ActivateXylasRage(false);
                RunnerStage.Player.RemoveFacingTarget(false);

                RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_VALKYRIE_AND_KALMAH);

                // If this guard's module is not owned, it drops that module. Otherwise it drops
                // whichever of Banshee or Titan is the other one, if that is unowned. If both are
                // owned, nothing spawns.
                if (RunnerStage.CurrentGameData.Modules[ModuleTypeDropped].Owned == false)
                {
                    BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
                    RunnerStage.SpawnModuleItem(ModuleTypeDropped, CentralPoint, Vector3.zero, 0, WeaponDropMovementMode.FloatTowardsPlayer, BossItemCollected);
                }
                else
                {
                    ModuleType other;

                    if(ModuleTypeDropped == ModuleType.SoulOfTheBanshee)
                    {
                        other = ModuleType.SoulOfTheTitan;
                    }
                    else
                    {
                        other = ModuleType.SoulOfTheBanshee;
                    }


                    if (RunnerStage.CurrentGameData.Modules[other].Owned == false)
                    {
                        BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
                        RunnerStage.SpawnModuleItem(other, CentralPoint, Vector3.zero, 0, WeaponDropMovementMode.FloatTowardsPlayer, BossItemCollected);
                    }
                }

                RunnerStage.SoundPlayer.MusicController.FadeOutMusic(4.5f);

                // Polls each frame until the collect state leaves ItemIsFloating;
                // BossItemCollected is passed to the spawn as its callback.
                while (BossWeaponCollectState == BossItemCollectState.ItemIsFloating)
                {
                    yield return null;
                }

                // After collection, checkpoint restarts are blocked, then the defeat trigger fires
                // after 1 second and the player auto-turns 1.25 seconds later.
                RunnerStage.RestartAtLastCheckpointBlocked = true;

                yield return new WaitForSeconds(1);
                EnemyToken.DefeatedTrigger.Trigger(RunnerStage);

                yield return new WaitForSeconds(1.25f);
                RunnerStage.Player.AutoTurn(1);
            }
        }
    }
}
