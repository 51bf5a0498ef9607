/*
 * A boss that starts fighting as soon as it spawns. It removes the listed enemies, sets up its
 * fireball pool and a bat pool, and plays a roar intro. It then alternates between two attacks for
 * as long as it lives: a fan of bats spewed from its mouth, and a spread of fireballs rising from
 * below, with each attack coroutine starting the other. Spawned bats are tracked in ProjectileList
 * so they can be cleared on death. The difficulty level sets the charge timings and the fireball
 * counts. After defeat, Finish fires the defeat trigger, and ET_Finish tears down the pools and
 * destroys the worm in two delayed steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireWorm : ShipBursterBase
{
    [SerializeField] private ProjectilePool FireballPool = null;
    [SerializeField] private Transform FireballSpawnBaseTrans = null;
    [SerializeField] private ChargeUpFX ChargeUp = null;
    [SerializeField] private GameObject FireballWarmUpObj = null;
    /// <summary>
    /// Total horizontal span that the fireballs are spread across, split into equal gaps in
    /// RoutineLaunchFireballs.
    /// </summary>
    [SerializeField] private float FireballAreaWidth = 0;
    [SerializeField] private SoundData SpewSound = null;
    [SerializeField] private EventTrigger DefeatedTrigger = null;
    /// <summary>
    /// Enemies removed instantly in Go, but only if they are still active and alive.
    /// </summary>
    [SerializeField] private EnemyToken[] EnemyRemovalArray = null;

    /// <summary>
    /// One warm-up effect per fireball slot, created in Go and indexed by launch order within a
    /// volley.
    /// </summary>
    private PooledPTFX[] FireballWarmUpArray { get; set; }
    /// <summary>
    /// Sign of the launch-angle step in each bat volley. Go sets it to 1, and -1 would reverse the
    /// step and the wrap check.
    /// </summary>
    private int LaunchAngleProgessionDir { get; set; }
    protected override float DeathBendAngle { get { return -135; } }

    /// <summary>
    /// Starts from the object's placed scene position and moves the rigidbody there so that physics
    /// agrees with Position3D.
    /// </summary>
    protected override void SetInitialPosition()
    {
        Position3D = transform.position;
        RB.MovePosition(Position3D);
    }


    /// <summary>
    /// Spawning starts the fight immediately by calling Go after the base spawn.
    /// </summary>
    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        Go();
    }

    public override void Go()
    {
        base.Go();

        PersonalForward = RunnerStage.MainRouteForward;

        LaunchAngleProgessionDir = 1;

        ChargeUp.BaseInitiate(RunnerStage);

        FireballPool.Initiate(RunnerStage, false);

        // Registers the bat pool that RoutineSpewBats draws from through SpawnEnemy. RoutineFinish
        // removes it again.
        RunnerStage.ObjectPool.AddEnemyPool(PooledEnemyType.Bat, false);

        //Remove enemies in front of Firewyrm
        foreach (EnemyToken removalToken in EnemyRemovalArray)
        {
            if (removalToken.IsActive && removalToken.EnemyControl != null && removalToken.EnemyControl.Character.IsAlive)
                removalToken.EnemyControl.Character.RemoveInstantly();
        }

        // Sized to the pool's ProjectileTotal. RoutineSpawnFireball indexes it by launch count, so
        // a volley's fireball count must not exceed that total.
        FireballWarmUpArray = new PooledPTFX[FireballPool.ProjectileTotal];
        for (int i = 0; i < FireballWarmUpArray.Length; i++)
        {
            FireballWarmUpArray[i] = Instantiate(FireballWarmUpObj).GetComponent<PooledPTFX>();
        }

        IsVisible = true;
        CanUpdate = true;

        StartCoroutine(RoutineWriggle());

        ChangeToStandardWriggle(1.25f);

        EnableAllColliders(true);

        foreach (HitCollider hitCol in HitColliders)
            hitCol.DamageMultiplier = 0.5f; // Harder to hit than the other enemies using the default value

        // The wriggle, reach and intro coroutines run side by side. Only the intro leads on into
        // the attack loop.
        StartCoroutine(RoutineReach());

        StartCoroutine(RoutineIntro());
    }

    System.Collections.IEnumerator RoutineIntro()
    {
        yield return new WaitForSeconds(0.7f);

        OpenJaws(0.8f);
        SoundPlayer.PlaySound(VocalSoundArray[0]);

        yield return new WaitForSeconds(1.5f);

        OpenJaws(0f);

        // Ends the half-damage window that Go set, so full damage applies only once the intro roar
        // is over.
        foreach (HitCollider hitCol in HitColliders)
            hitCol.DamageMultiplier = 1f;

        AddBossBar(BossType.FireWorm, false);
        RunnerStage.ActivateXylasRage(true);

        StartCoroutine(RoutineSpewBats(true));
    }



    /// <summary>
    /// A per-frame state machine. State 0 waits startUpDuration, then opens the jaws and starts the
    /// charge. State 1 waits chargeDuration, then plays the spew. State 2 spawns bats for
    /// overallDuration. Leaving the loop hands over to RoutineFireballs unless the worm has died.
    /// </summary>
    System.Collections.IEnumerator RoutineSpewBats(bool firstTime)
    {
        int state = 0;
        var timer = 0f;
        float chargeDuration = 0f;
        float startUpDuration = 0f;

        // A difficulty outside these three cases leaves both durations at 0, so the charge would
        // begin on the first frame.
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy:
                {
                    chargeDuration = 1.2f;
                    startUpDuration = 2.4f;
                }
                break;

            case DifficultyType.Normal:
                {
                    chargeDuration = 0.95f;
                    startUpDuration = 2f;
                }
                break;

            case DifficultyType.Hard:
                {
                    chargeDuration = 0.75f;
                    startUpDuration = 1.8f;
                }
                break;
        }

        // The first volley starts sooner, for example 2s × 0.7 = 1.4s on Normal.
        if (firstTime)
            startUpDuration *= 0.7f;


        var spawnTimer = 0f;
        // One bat is launched every 0.06s over 0.65s. Because spawnTimer resets to zero rather
        // than carrying over the remainder, that is at most about eleven bats, and fewer at low
        // frame rates.
        var spawnInterval = 0.06f;
        var overallDuration = 0.65f;
        var launchAngleLimit = 30f;
        var launchAngleRange = launchAngleLimit * 2;
        // The first angle is within ±30°. Each bat then adds 25–50° and wraps by 60° past the
        // limit. For example, 20° + 30° = 50°, which exceeds 30°, so it becomes -10°.
        var launchAngle = Random.Range(-launchAngleLimit, launchAngleLimit);
        var waveDir = LaunchAngleProgessionDir;
        var angleAdditionMin = 25f * LaunchAngleProgessionDir;
        var angleAdditionMax = 50f * LaunchAngleProgessionDir;
        // Each bat's wave motion starts 0.18s later than the previous one's, wrapping at 0.6s: 0,
        // 0.18, 0.36, 0.54, then 0.72 − 0.6 = 0.12.
        var waveStartDelay = 0f;
        var waveStartDelayLimit = 0.6f;
        int spawnCount = 0;

        while (IsAlive && state < 3)
        {
            timer += Time.deltaTime;

            switch (state)
            {
                case 0:
                    if (timer >= startUpDuration)
                    {
                        ChangeWriggle(0, 0.2f, chargeDuration);
                        OpenJaws();
                        SoundPlayer.PlaySound(VocalSoundArray[1]);
                        ChargeUp.Play();
                        state++;
                        timer = 0f;
                    }
                    break;

                case 1:
                    if (timer >= chargeDuration)
                    {
                        SoundPlayer.PlaySound(SpewSound);
                        ChargeUp.Stop();
                        spawnTimer = 10f; // generate one instantly
                        state++;
                        timer = 0f;
                    }
                    break;

                case 2:
                    spawnTimer += Time.deltaTime;
                    if (spawnTimer >= spawnInterval)
                    {
                        EnemyControl enemyControl = RunnerStage.SpawnEnemy(PooledEnemyType.Bat, null);
                        // When no bat is returned, the slot is still counted and the timer still
                        // resets, so the volley simply has a gap.
                        if (enemyControl != null)
                        {
                            // The turret direction and mouth position are flattened against
                            // PersonalForward before the bat is launched along them.
                            var turretFwd = RunnerStage.GetFlattenedZDir(Turret.transform.forward, PersonalForward);
                            var spawnPos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                            var angledLaunchDir = Quaternion.AngleAxis(launchAngle, PersonalForward) * turretFwd;

                            Bat bat = enemyControl.GetComponent<Bat>();
                            // The bat is tracked so that death can remove it, and the unregister
                            // callback drops it from the list if it goes away first.
                            ProjectileList.Add(bat);
                            bat.EntityUnregisteredFunction = BatDestroyed;
                            bat.LaunchWaveMotion(spawnPos, angledLaunchDir, turretFwd, waveDir, waveStartDelay);

                            // Switch wave direction and adjust launch angle
                            waveDir = -waveDir;
                            launchAngle += Random.Range(angleAdditionMin, angleAdditionMax);
                            if (LaunchAngleProgessionDir == 1)
                            {
                                if (launchAngle > launchAngleLimit)
                                    launchAngle -= launchAngleRange;
                            }
                            else
                            {
                                if (launchAngle < -launchAngleLimit)
                                    launchAngle += launchAngleRange;
                            }

                            waveStartDelay += 0.18f;
                            if (waveStartDelay >=  waveStartDelayLimit)
                                waveStartDelay -= waveStartDelayLimit;

                        }

                        spawnTimer = 0f;
                        spawnCount++;
                    }

                    if (timer >= overallDuration)
                    {
                        ChangeToStandardWriggle(0.6f);
                        OpenJaws(0f);
                        timer = 0f;
                        state++;
                    }

                    break;
            }

            yield return null;
        }

        // Stopped again here because the loop can end through death while still in state 1, with
        // the charge effect running.
        ChargeUp.Stop();

        if (IsAlive)
            StartCoroutine(RoutineFireballs());
    }

    /// <summary>
    /// Unregister callback for spawned bats. The Contains check makes a repeated call for the same
    /// bat harmless.
    /// </summary>
    private void BatDestroyed(Entity bat)
    {
        if (ProjectileList.Contains(bat))
            ProjectileList.Remove(bat);
    }


    /// <summary>
    /// Waits 2.5s, bends sideways to 30° over 1s, then snaps back in 0.45s with open jaws, a roar
    /// and a camera shake while the fireballs launch. After 1.5s it returns to spewing bats. The
    /// animation steps check IsAlive because the worm can die during any wait.
    /// </summary>
    System.Collections.IEnumerator RoutineFireballs()
    {
        yield return new WaitForSeconds(2.5f);

        float bendDuration = 1f;

        if (IsAlive)
        {
            SideBendDuration = bendDuration;
            SideBendAngleTarget = 30f;
        }

        yield return new WaitForSeconds(bendDuration);

        if (IsAlive)
        {
            SideBendDuration = 0.45f;
            SideBendAngleTarget = 0f;
            OpenJaws();
            SoundPlayer.PlaySound(VocalSoundArray[2]);
        }


        RunnerStage.ShakeCamera(0.15f, 0.3f);

        StartCoroutine(RoutineLaunchFireballs());

        yield return new WaitForSeconds(1.5f);

        if (IsAlive)
        {
            OpenJaws(0f);
            ChangeToStandardWriggle(0.6f);
            StartCoroutine(RoutineSpewBats(false));
        }
    }

    /// <summary>
    /// Computes fireballTotal evenly spaced x offsets. Then, every 0.2s of unpaused time, it fires
    /// at a randomly chosen remaining offset and removes it, so each offset is used once, in
    /// shuffled order.
    /// </summary>
    System.Collections.IEnumerator RoutineLaunchFireballs()
    {
        int fireballTotal = 0;
        switch (CurrentGameData.DifficultyLevel)
        {
            case DifficultyType.Easy: { fireballTotal = 8; } break;
            case DifficultyType.Normal: { fireballTotal = 9; } break;
            case DifficultyType.Hard: { fireballTotal = 11; } break;
        }

        var fireballCount = 0;
        var spawnInterval = 0.2f;

        var timer = 0f;

        List<float> xSpacingList = new List<float>();

        // Gap between neighbours. For example, a width of 16 on Normal gives 16 / (9 − 1) = 2
        // units.
        var xSpacingInterval = FireballAreaWidth / (fireballTotal - 1);

        for (int i = 0; i < fireballTotal; i++)
        {
            xSpacingList.Add(Calculations.GetSpacedPosition(i, fireballTotal, xSpacingInterval));
        }

        while (fireballCount < fireballTotal && IsAlive)
        {
            // The timer only advances while the stage updates, so a pause delays the rest of the
            // volley.
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= spawnInterval)
                {
                    timer = 0f;

                    int random = Random.Range(0, xSpacingList.Count);
                    // The launch count, not the offset index, picks the warm-up effect, so
                    // fireballs that overlap in time each get their own.
                    StartCoroutine(RoutineSpawnFireball(fireballCount, xSpacingList[random]));
                    xSpacingList.RemoveAt(random);
                    fireballCount++;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shows the warm-up effect at the base point shifted by posX. After 0.6s it fires a pooled
    /// fireball upward, tilted by up to ±5° about PersonalForward, with a random 8.5–11 final
    /// argument.
    /// </summary>
    System.Collections.IEnumerator RoutineSpawnFireball(int i, float posX)
    {
        var fireballPos = FireballSpawnBaseTrans.transform.position + Vector3.right * posX;
        FireballWarmUpArray[i].transform.position = fireballPos;
        FireballWarmUpArray[i].Go(RunnerStage, true);

        yield return new WaitForSeconds(0.6f);

        Projectile fireball = FireballPool.PullProjectile();
        // If the pool hands back nothing, the warm-up has already played but no fireball follows.
        if (fireball != null)
        {
            fireball.Fire(fireballPos, Quaternion.AngleAxis(Random.Range(-5f, 5f), PersonalForward) * Vector3.up,
            PersonalForward, null, AttackerType.Enemy, Random.Range(8.5f, 11f));
        }
    }

    /// <summary>
    /// After the base death handling, it removes bats until ProjectileList is empty. The loop ends
    /// only if removing a bat leads to BatDestroyed or otherwise shrinks the list.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        //remove all remaining bats
        while (ProjectileList.Count > 0)
            ProjectileList[0].RemoveInstantly();
    }


    /// <summary>
    /// Drops the Draconis weapon from the head, floating toward the player, if the player does not
    /// own it yet. Otherwise, when NewGameCurrent is above 0, a Blood of Valfaris item bursts out.
    /// Otherwise nothing drops.
    /// </summary>
    protected override void SpawnItem()
    {
        if (RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.Draconis].Owned == false)
        {
            BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
            // Spawn weapon item
            RunnerStage.SpawnWeaponItem(MeleeType.Draconis, HeadBone.transform.position, -HeadBone.transform.right, 5f,
                WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
        }
        else if (CurrentGameData.NewGameCurrent > 0)
        {
            // The position and burst direction are flattened against the main route forward, and
            // the item is thrown at 3.5 times that direction.
            var targetPos = RunnerStage.GetFlattenedZPosition(HeadBone.transform.position, MainRouteData.ForwardDir);
            var bloodDir = RunnerStage.GetFlattenedZDir(-HeadBone.transform.right, MainRouteData.ForwardDir);
            RunnerStage.SpawnPooledItem(PooledItemType.BloodOfValfaris, null, targetPos, MainRouteData.Rotation,
                bloodDir * 3.5f, FindScreenType.Off, true, ItemMovementType.BurstOut, 0);
        }
    }

    /// <summary>
    /// Hands the end of the fight over to the defeat event trigger.
    /// </summary>
    protected override void Finish()
    {
        DefeatedTrigger.Trigger(RunnerStage);
    }


    public void ET_Finish()
    {
        StartCoroutine(RoutineFinish());
    }

    /// <summary>
    /// Waits 3s, then removes the bat pool and destroys all fireballs. After 3s more, it destroys
    /// the worm itself.
    /// </summary>
    System.Collections.IEnumerator RoutineFinish()
    {
        yield return new WaitForSeconds(3f);

        RunnerStage.ObjectPool.RemoveEnemyPool(PooledEnemyType.Bat);
        FireballPool.KillAndDestroyAllProjectiles();

        yield return new WaitForSeconds(3f);
        Destroy(gameObject);
    }
}
