/*
 * Runs a flying boss through its whole battle. Entering battle sets the projectile speed by
 * difficulty, records the battle centre and two depth offsets, and flies the boss to its arrival
 * point. Starting the AI waits briefly, then pulls it to the background to summon an undead ally.
 * Re-entering brings it forward to alternate sword attacks and firing while PhaseCurrent is 0.
 * Later phases switch to a final summon that lets HP reach zero and starts coroutines spawning
 * skeleton balls and, above Easy, rings of orbs. These are tracked in lists so that death can kill
 * them. ET_EnterBattle must run first, because it sets the centre point and depth offsets that
 * every later move uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Zharn : AnvinAndZharn
{
    /// <summary>
    /// Point the boss flies to on entering battle, converted to a stage axis position before the
    /// move.
    /// </summary>
    [SerializeField] private Transform ArrivalPointTrans;
    [SerializeField] private EventTrigger IntroTrigger;
    /// <summary>
    /// Entry 0 is used by both summon paths, and entries 1 and 2 only by the Tycrid path, so the
    /// array needs at least three entries.
    /// </summary>
    [SerializeField] private PooledPTFX[] SpawnUndeadPTFXArray;
    [SerializeField] private SoundData WhirlwindOfSkullsSound;
    [SerializeField] private Transform SpawnUndeadPointTrans;
    /// <summary>
    /// Spawned when UndeadPhase is 0; UndeadTycrid is spawned otherwise.
    /// </summary>
    [SerializeField] private UndeadKykris UndeadKykris;
    [SerializeField] private UndeadTycrid UndeadTycrid;
    [SerializeField] private SpawnTestMode SpawnTest;
    /// <summary>
    /// Source of the shots in FireProjectile; initiated in ET_EnterBattle.
    /// </summary>
    [SerializeField] private ProjectilePool BigSkullPool;
    [SerializeField] private EnemyPool SkeletonBallPool;
    [SerializeField] private PooledPTFX SummonPTFX;
    [SerializeField] private Transform ExplodeCentreTrans;
    [SerializeField] private PooledPTFX SummonAttackChargeUp;
    [SerializeField] private PooledPTFX SummonAttackPTFX;

    /// <summary>
    /// Sideways distance from the battle centre, along PersonalRight, that the boss takes on
    /// re-entry, on the side opposite the player.
    /// </summary>
    private const float SidePositionDefaultX = 5.5f;
    protected override Vector3 ExplodePoint => ExplodeCentreTrans.transform.position;
    protected override int AttackCountMax => 6;
    protected override int SwordLockClashTotal => 9;
    protected override float MeleeIdealAttackDistance => 2.2f;

    protected override SwordLockerChallenge SwordLockChallengeRating => SwordLockerChallenge.Hard;

    // The attack fires its shots in a single volley.
    protected override int VolleysPerRoundMax => 1;
    /// <summary>
    /// Aim is limited to 55 degrees either side.
    /// </summary>
    protected override float AimAngleLimitUpper => 55;
    protected override float AimAngleLimitLower => -55;
    /// <summary>
    /// Seconds between shots: 0.55 on Hard, otherwise 0.85.
    /// </summary>
    protected override float ShotInterval => DifficultyLevel == DifficultyType.Hard ? 0.55f : 0.85f;

    /// <summary>
    /// Hard runs 4 shot rounds; other difficulties run 3.
    /// </summary>
    protected override int ShotRoundTotal => DifficultyLevel == DifficultyType.Hard ? 4 : 3;
    /// <summary>
    /// Movement is bounded by the Barricade's boundary box.
    /// </summary>
    protected override float LeftMovementLimit => Barricade.BoundaryXLower;
    protected override float RightMovementLimit => Barricade.BoundaryXUpper;
    protected override float UpperMovementLimit => Barricade.BoundaryYUpper;
    protected override float LowerMovementLimit => Barricade.BoundaryYLower;
    
    /// <summary>
    /// Depth component of the flight position along PersonalForward; ZOffsetV3Back lies 9 units
    /// further along that axis.
    /// </summary>
    private Vector3 ZOffsetV3Default { get; set; }
    private Vector3 ZOffsetV3Back { get; set; }
    /// <summary>
    /// 0 selects Kykris and 1 selects Tycrid; only ET_SummonTycrid sets it to 1.
    /// </summary>
    private int UndeadPhase { get; set; }
    /// <summary>
    /// Barricade position on the stage axis, used as the centre for side positions and summon
    /// points.
    /// </summary>
    private Vector3 BattleCentreAxisPoint { get; set; }
    /// <summary>
    /// Clamps to between HPMax and 1 until death is allowed, then to between HPMax and 0. For
    /// example, setting -20 yields 1 before the final summon and 0 after it.
    /// </summary>
    public override int HP
    {
        get => _HP;
        set
        {
            if (IsAllowedToDie == false)
            {
                // Always keep health at least 1.
                _HP = Mathf.Clamp(value, 1, HPMax);
            }
            else
            {
                _HP = Mathf.Clamp(value, 0, HPMax);
            }
        }
    }
    /// <summary>
    /// Stays false until ReachedFinalSummonPoint, so the boss cannot die before its final summon.
    /// </summary>
    private bool IsAllowedToDie { get; set; }
    /// <summary>
    /// Both lists stay null until their summon coroutines create them; RunDeathAction checks for
    /// that.
    /// </summary>
    private List<Entity> SpawnedEnemyList { get; set; }
    private List<Entity> SpawnedProjectileList { get; set; }
    
    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        SummonAttackPTFX.Initiate(null, RunnerStage);
        PlayAnim(Constants.AnimationStates.Fly);
    }

    /// <summary>
    /// Difficulty values not listed in the switch leave ProjectileSpeed unchanged.
    /// </summary>
    public override void ET_EnterBattle()
    {
        base.ET_EnterBattle();

        AddPhases(0.35f);

        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
            {
                ProjectileSpeed = 7.5f;
                break;
            }
            case DifficultyType.Normal:
            {
                ProjectileSpeed = 9f;
                break;
            }
            case DifficultyType.Hard:
            {
                ProjectileSpeed = 12f;
                break;
            }
        }

        Position3D = transform.position;
        FlightPos = transform.position;
        
        // Projection onto the forward axis keeps only depth. For example, forward (0,0,1) and
        // flight position (3,2,7) give (0,0,7), and the back offset becomes (0,0,16).
        ZOffsetV3Default = Vector3.Dot(PersonalForward, FlightPos) * PersonalForward;
        ZOffsetV3 = ZOffsetV3Default;
        ZOffsetV3Back = ZOffsetV3Default + (PersonalForward * 9);
        
        // These pools are removed by RoutineDeath 10 seconds after death.
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.SkullSoulShot);
        RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.BigSkullBurst, true);

        UpdateAxisPosition(PersonalRight, MainRouteUp);
        BattleCentreAxisPoint = RunnerStage.GetAxisPos(Barricade.transform.position, MainRouteUp, PersonalRight);
        var arrivalPointAxisPoint = RunnerStage.GetAxisPos(ArrivalPointTrans.transform.position, MainRouteUp, PersonalRight);

        BigSkullPool.Initiate(RunnerStage, true);
        
        TurnModule.ForceTurn(Constants.FacingDirection.FacingLeft);
        SoundPlayer.PlaySound(VocalSoundArray[0]);
        // ReachedStartPoint runs once the boss arrives at the arrival point.
        MoveTo(arrivalPointAxisPoint, 12, null, ReachedStartPoint);
    }

    private void ReachedStartPoint()
    {
        // Advances the stage to its next node and fires the intro trigger, which moves the battle
        // on.
        RunnerStage.AutoMoveToNextNode(1.5f);
        IntroTrigger.Trigger(RunnerStage);
    }

    /// <summary>
    /// Switches music and stage state, then hands control to the timed wait before the first
    /// summon.
    /// </summary>
    public override void ET_StartAI()
    {
        base.ET_StartAI();
        
        SoundPlayer.MusicController.PlayAlternateBossMusic();

        RunnerStage.ActivateXylasRage(true);
        
        StartCoroutine(RoutineBeforeSummonWait());
    }

    /// <summary>
    /// Sets UndeadPhase before running the activity, so RoutineSummon and SpawnUndead take the
    /// Tycrid branch.
    /// </summary>
    public void ET_SummonTycrid()
    {
        UndeadPhase = 1;
        RunActivity(AnvinZharnActivityType.SummonUndead);
    }

    /// <summary>
    /// After melee, phase 0 continues with firing; any later phase goes to the final summon.
    /// </summary>
    protected override void RunNextActionAfterMeleeAttack()
    {
        if (PhaseCurrent == 0)
        {
            RunActivity(AnvinZharnActivityType.Firing);
        }
        else
        {
            RunActivity(AnvinZharnActivityType.FinalSummon);
        }
    }

    /// <summary>
    /// Turns the boss toward the player's screen side and the player to the opposite side. It then
    /// moves the boss to the default depth and to the side opposite the player. For example,
    /// screenSide 1 targets the centre minus 5.5 along PersonalRight.
    /// </summary>
    public void ET_ReenterBattle()
    {
        TextTriggerArray[2].Trigger(RunnerStage);
        SoundPlayer.PlaySound(VocalSoundArray[0]);
        
        RunnerStage.AutoMoveToNextNode(1.5f);
        var moveTime = 2f;
        var screenSide = Player.ScreenSide;
        TurnModule.Turn(screenSide, moveTime, 0f, true, false);

        RunnerStage.Player.AutoTurn(-screenSide);
        
        // First foreground attack.
        MoveZOffsetDepth(ZOffsetV3Default, moveTime, ReachedForegroundPosition);
        MoveTo(BattleCentreAxisPoint + PersonalRight * SidePositionDefaultX * (float) -screenSide, 5, null);
    }

    private void ReachedForegroundPosition()
    {
        // Starts the first action only once the depth move ends, so the boss attacks from the
        // foreground.
        StartCoroutine(RoutineFirstAction());
    }

    /// <summary>
    /// Shows the boss bar and turns colliders back on after the background summon disabled them. It
    /// waits half a second before the sword attack.
    /// </summary>
    private IEnumerator RoutineFirstAction()
    {
        AddBossBar(BossType.Zharn, false);
        EnableAllColliders(true);
        
        RunnerStage.Player.AddFacingTarget(this, 0.5f);
        
        yield return new WaitForSeconds(0.5f);

        RunActivity(AnvinZharnActivityType.SwordAttack);
    }
    
    protected override void FireProjectile(Vector3 shotPos, Vector3 baseShotDir)
    {
        // When the pool is empty the pull returns nothing and that shot is skipped.
        var projectile = BigSkullPool.PullProjectile();

        if (projectile != null)
        {
            projectile.Fire(shotPos, baseShotDir, PersonalForward, Turret, AttackerType.Enemy, ProjectileSpeed);
        }
    }

    /// <summary>
    /// Mirrors the melee follow-up: phase 0 returns to the sword, and later phases go to the final
    /// summon.
    /// </summary>
    protected override void RunActivityAfterFiring()
    {
        if (PhaseCurrent == 0)
        {
            RunActivity(AnvinZharnActivityType.SwordAttack);
        }
        else
        {
            RunActivity(AnvinZharnActivityType.FinalSummon);
        }
    }

    /// <summary>
    /// The timer advances only while Stage.CanUpdate, so paused time does not count; the loop also
    /// ends early if the boss dies.
    /// </summary>
    private IEnumerator RoutineBeforeSummonWait()
    {
        var timer = 0f;
        var waitTime = 1f;

        // Wait before trying to summon Kykris.
        while (timer < waitTime && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
            }

            yield return null;
        }

        if (IsAlive)
        {
            // Colliders stay off while the boss is in the background, until RoutineFirstAction
            // turns them on again.
            EnableAllColliders(false);
            
            // Move to the back and begin spawning Kykris.
            var moveTime = 1.5f;
            TurnModule.Turn(Constants.FacingDirection.FacingCentre, 2.4f, 0f, false, false);
            SoundPlayer.PlaySound(VocalSoundArray[3]);
            
            // Depth and sideways moves start together; only the depth move's callback starts the
            // summon.
            MoveZOffsetDepth(ZOffsetV3Back, moveTime, ReachedBackgroundPosition);
            MoveTo(BattleCentreAxisPoint, 6, null);
        }
    }

    private void ReachedBackgroundPosition()
    {
        RunActivity(AnvinZharnActivityType.SummonUndead);
    }

    protected override void StartSummonUndeadSequence()
    {
        StartCoroutine(RoutineSummon());
    }

    /// <summary>
    /// Uses WaitForSeconds, so unlike the CanUpdate loops these delays keep running while the stage
    /// is paused. The Kykris branch spawns after 1 second in total. The Tycrid branch adds a second
    /// effect and advances the stage before spawning.
    /// </summary>
    private IEnumerator RoutineSummon()
    {
        // Wait some time before spawning Kykris.
        yield return new WaitForSeconds(0.5f);
        
        SpawnUndeadPTFXArray[0].Go(RunnerStage, true);
        SoundPlayer.PlaySound(WhirlwindOfSkullsSound);

        if (UndeadPhase == 0)
        {
            if (Stage.HUDOn)
            {
                TextTriggerArray[0].Trigger(RunnerStage);
            }
            
            yield return new WaitForSeconds(0.5f);

            SpawnUndead(false);
            
            yield return new WaitForSeconds(2f);
            
            SpawnUndeadPTFXArray[0].Stop(2.5f);
        }
        else
        {
            if (Stage.HUDOn)
            {
                TextTriggerArray[1].Trigger(RunnerStage);
            }
                
            yield return new WaitForSeconds(1.5f);

            SpawnUndeadPTFXArray[1].Go(RunnerStage, true);
            
            yield return new WaitForSeconds(2f);
            
            RunnerStage.AutoMoveToNextNode(2.5f);

            SpawnUndead(false);
            SpawnUndeadPTFXArray[2].Go(RunnerStage, true);
            SpawnUndeadPTFXArray[0].Stop(2.5f);
            SpawnUndeadPTFXArray[1].Stop(0.3f);
        }
    }

    /// <summary>
    /// instantSpawn only affects Kykris; Tycrid gets the spawn point and the Barricade position
    /// instead.
    /// </summary>
    private void SpawnUndead(bool instantSpawn = false)
    {
        // Spawn kykris.
        if (UndeadPhase == 0)
        {
            UndeadKykris.SpawnedByZharn(Barricade.transform.position, instantSpawn);
        }
        // Spawn Tycrid.
        else
        {
            UndeadTycrid.SpawnedByZharn(SpawnUndeadPointTrans.transform.position, Barricade.transform.position);
        }
    }

    /// <summary>
    /// Only phase 1 interrupts into the final summon; other phases continue their current action.
    /// </summary>
    protected override void CheckForActionInterupt()
    {
        if (PhaseCurrent == 1)
        {
            RunActivity(AnvinZharnActivityType.FinalSummon);
        }
    }

    protected override void StartFinalSummon()
    {
        SoundPlayer.PlaySound(VocalSoundArray[3]);
        // The target is 1.4 units above the battle centre. The halfway callback turns and animates
        // the boss, and the arrival callback starts the summon.
        MoveTo(BattleCentreAxisPoint + Vector3.up * 1.4f, 8, ReachedHalfwayToFinalSummonPoint, ReachedFinalSummonPoint);
    }

    private void ReachedHalfwayToFinalSummonPoint()
    {
        TurnModule.Turn(Constants.FacingDirection.FacingCentre, 1.5f, 0f, false, false);
        PlayAnim(Constants.AnimationStates.Enemy.Summon, 0.3f);
        RunnerStage.AutoMoveToNextNode(2.5f);

        // Reduces the damage taken through the first hit collider to 40% during the final summon.
        HitColliders[0].DamageMultiplier = 0.4f;
    }

    private void ReachedFinalSummonPoint()
    {
        // Death becomes possible only from here, because the HP setter now allows 0.
        IsAllowedToDie = true;
        RunnerStage.ObjectPool.InitiateEnemyPool(SkeletonBallPool, RunnerStage, true);

        StartCoroutine(RoutineSummonSkeletonBalls());

        // Spawn in their ball attack on harder difficulties.
        if (DifficultyLevel != DifficultyType.Easy)
        {
            StartCoroutine(RoutineSummonAttack());
        }
    }

    /// <summary>
    /// The timer starts at 10, above the interval, so the first ball spawns on the first updating
    /// frame. Spawns alternate between the right side (slot from 0) and the left side (slot from
    /// 4), each stepping through offsetArray and wrapping at 9. For example, the first offset 0
    /// gives radius 2.5 to the right, then 0.5 gives 6.5 to the left, then 0.7 gives 8.1 to the
    /// right.
    /// </summary>
    private IEnumerator RoutineSummonSkeletonBalls()
    {
        yield return new WaitForSeconds(0.5f);

        if (IsAlive)
        {
            SummonPTFX.Initiate(null, RunnerStage);
            SummonPTFX.Go(RunnerStage, true);
        }
        
        yield return new WaitForSeconds(0.5f);
        
        var timer = 10f;
        const float spawnInterval = 0.55f;
        var offsetArray = new float[] { 0f, 0.7f, 0.4f, 0.1f, 0.5f, 1, 0.3f, 0.6f, 0.2f };
        var slotArray = new[] { 0, 4 };
        var sideArray = new[] { 1, -1 };
        const float screenRadiusMin = 2.5f;
        const float screenRadiusMax = 10.5f;
        var alternator = 0;

        // A fresh list for each final summon, created before any ball registers its callback.
        SpawnedEnemyList = new List<Entity>();
        
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                if (timer >= spawnInterval)
                {
                    var pullSkeletonBall = SkeletonBallPool.PullEnemy();
                    
                    if (pullSkeletonBall != null)
                    {
                        var risingSkeletonBall = pullSkeletonBall.GetComponent<RisingSkeletonBall>();
                        var screenRadius =
                            Mathf.Lerp(screenRadiusMin, screenRadiusMax, offsetArray[slotArray[alternator]]) *
                            sideArray[alternator];
                        var skeletonSpawnPos = Barricade.transform.position + PersonalRight * screenRadius;

                        risingSkeletonBall.SetupRisingSkeletonBall(skeletonSpawnPos, PersonalForward);
                        // The callback removes the ball from the list when it unregisters, so the
                        // death routine's kill loop can shrink the list.
                        risingSkeletonBall.EntityUnregisteredFunction = SkeletonBallDestroyed;
                        SpawnedEnemyList.Add(risingSkeletonBall);
                    }

                    // Slots advance even when the pool returns no ball, keeping the position
                    // pattern in step.
                    slotArray[alternator]++;

                    if (slotArray[alternator] == offsetArray.Length)
                    {
                        slotArray[alternator] = 0;
                    }

                    alternator++;

                    if (alternator == 2)
                    {
                        alternator = 0;
                    }

                    timer = 0f;
                }
            }
            
            yield return null;
        }
        
        // Reached only after death, when the while loop ends.
        SummonPTFX.Stop(0.4f);
    }

    private void SkeletonBallDestroyed(Entity skeletonBall)
    {
        if (SpawnedEnemyList.Contains(skeletonBall))
        {
            SpawnedEnemyList.Remove(skeletonBall);
        }
    }

    /// <summary>
    /// A two-state loop. State 0 waits shotInterval and starts the charge-up effect. State 1 waits
    /// 0.7 seconds, fires the ring and returns to state 0. Easy leaves shotInterval at 0, but this
    /// routine is only started above Easy.
    /// </summary>
    private IEnumerator RoutineSummonAttack()
    {
        SpawnedProjectileList = new List<Entity>();

        var state = 0;
        var timer = 0f;

        // Set flying skull's shot interval for each difficulty.
        var shotInterval = 0f;

        switch (DifficultyLevel)
        {
            case DifficultyType.Normal:
            {
                shotInterval = 2.4f;
                break;
            }
            case DifficultyType.Hard:
            {
                shotInterval = 1.6f;
                break;    
            }
        }

        // This attack fires a ring of orbs outwards.
        var spreadShotTotal = 14;
        var spreadShotMax = 90f * 4f;
        // 360 degrees over 14 shots gives about 25.7 degrees between orbs.
        var shotAngleSpacing = spreadShotMax / (spreadShotTotal);
        var shotSpeed = 5f;
        
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch(state)
                {
                    // Wait before firing.
                    case 0:
                    {
                        if (timer >= (shotInterval))
                        {
                            SoundPlayer.PlaySound(VocalSoundArray[2]);
                            SummonAttackChargeUp.Go(RunnerStage, true);

                            timer = 0;
                            state++;
                        }

                        break;
                    }
                    
                    // Fire the orbs outwards from Zharn's core after the shot particles have rendered in.
                    case 1:
                    {
                        if (timer >= 0.7)
                        {
                            SummonAttackPTFX.Go(RunnerStage, true);

                            var shootOrigin = RunnerStage.GetFlattenedZPosition(SummonAttackPTFX.transform.position, PersonalForward);
                            // A random start angle rotates the whole ring each volley, so gaps do
                            // not line up between volleys.
                            var startingRotation = Random.Range(0, 360f);

                            for (var i = 0; i < spreadShotTotal; i++)
                            {
                                // Rotates PersonalRight about PersonalForward, keeping every shot
                                // in the screen plane.
                                var shootDir = Quaternion.AngleAxis(startingRotation + shotAngleSpacing * i
                                                                     , PersonalForward) * PersonalRight;
                            
                                var projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.PlasmaOrb
                                                                               , shootOrigin, shootDir, PersonalForward, SummonAttackPTFX.transform, AttackerType.Enemy, shotSpeed);
                            
                                if (projectile != null)
                                {
                                    // Only live projectiles are tracked and given the removal
                                    // callback.
                                    if (projectile.IsAlive)
                                    {
                                        projectile.EntityUnregisteredFunction = ProjectileDestroyed;
                                        SpawnedProjectileList.Add(projectile);
                                    }
                                }
                            }

                            timer = 0f;
                            state = 0;
                        }

                        break;
                    }
                } // Switch.
            } // If.
            
            yield return null;
        }
        
        SummonAttackChargeUp.Stop(0.2f);
        SummonAttackPTFX.Stop(0.2f);
    }
    
    /// <summary>
    /// A lost sword lock returns phase 0 to firing and sends later phases to the final summon.
    /// </summary>
    protected override void RecoverFromSwordLockLoss()
    {
        base.RecoverFromSwordLockLoss();

        // Zharn resumes firing projectiles after a sword lock loss.
        if (PhaseCurrent == 0)
        {
            RunActivity(AnvinZharnActivityType.Firing);
        }
        // When close to dying, exhaust Zharn by letting him bring out his undead to kill you first.
        else
        {
            RunActivity(AnvinZharnActivityType.FinalSummon);
        }
    }

    public override void StartSwordLock(float weight)
    {
        base.StartSwordLock(weight);
        
        // The first 2 sword locks each correspond to a banter.
        if (SwordLockCount < 2)
        {
            StartCoroutine(RoutineSwordLockText(SwordLockCount));
        }
    }

    private IEnumerator RoutineSwordLockText(int swordLockCount)
    {
        yield return new WaitForSeconds(1f);

        if (Stage.HUDOn)
        {
            TextTriggerArray[3 + swordLockCount].Trigger(RunnerStage);
        }
    }

    /// <summary>
    /// Seconds to recover from a sword lock: 2.3 on Easy, 1.9 on Normal, 1.7 on Hard, and 0 for any
    /// other value.
    /// </summary>
    protected override float GetSwordLockRecoveryTime
    {
        get
        {
            switch (RunnerStage.CurrentGameData.DifficultyLevel)
            {
                case DifficultyType.Easy: return 2.3f;
                case DifficultyType.Normal: return 1.9f;
                case DifficultyType.Hard: return 1.7f;
            }

            return 0;
        }
    }

    /// <summary>
    /// Removal callback that keeps SpawnedProjectileList to projectiles still alive.
    /// </summary>
    private void ProjectileDestroyed(Entity projectile)
    {
        if (SpawnedProjectileList.Contains(projectile))
        {
            SpawnedProjectileList.Remove(projectile);
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // When defeated shatter any spawned enemies.
        DeathSpeechTrigger.Trigger(RunnerStage);

        if (SpawnedEnemyList != null)
        {
            StartCoroutine(RoutineDestroyAllSpawnedEnemies());
        }

        if (SpawnedProjectileList != null)
        {
            // The loop ends only if each Kill removes index 0 through the ProjectileDestroyed
            // callback.
            while (SpawnedProjectileList.Count > 0)
            {
                SpawnedProjectileList[0].Kill(default);
            }
        }
        
        StartCoroutine(RoutineDeath());
    }

    /// <summary>
    /// Kills one tracked enemy every 0.11 seconds, relying on SkeletonBallDestroyed to remove each
    /// entry from the list.
    /// </summary>
    private IEnumerator RoutineDestroyAllSpawnedEnemies()
    {
        var killDamageData = new DamageData();
        
        while (SpawnedEnemyList.Count > 0)
        {
            SpawnedEnemyList[0].Kill(killDamageData);
            yield return new WaitForSeconds(0.11f);
        }
    }

    /// <summary>
    /// The 10-second delay lets the effects already in flight finish before their pools are
    /// removed.
    /// </summary>
    private IEnumerator RoutineDeath()
    {
        yield return new WaitForSeconds(10f);
        
        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.SkullSoulShot);
        RunnerStage.ObjectPool.RemovePTFXPool(PooledPTFXType.BigSkullBurst);
        SkeletonBallPool.Remove();
    }

    /// <summary>
    /// Besides the base explosion, this shatters the sword at CentralPoint and unlocks the defeat
    /// achievement.
    /// </summary>
    public override void Explode()
    {
        base.Explode();
        
        Sword.Explode(RunnerStage, CentralPoint);
        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_ZHARN);
    }
    
    /// <summary>
    /// Values for the serialized SpawnTest field.
    /// </summary>
    [System.Serializable]
    private enum SpawnTestMode
    {
        Off,
        Kykris,
        Tycrid,
        Zharn,
        ZharnEnd
    }
}
