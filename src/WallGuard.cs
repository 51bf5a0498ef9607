/*
 * Runs a boss that alternates between a shielded attack cycle and a shield-down window. After
 * ET_StartAI, RoutineAttack fires bursts of soul flames, RoutineSpawnEyeStalks places stalks along
 * a ground line and a wall line, and RoutineEyeStalkAttack drives all stalks from one shared 0 to
 * 1 clock. Each stalk reports its removal to EyeStalkDestroyed. When none are left, the shield
 * defence drops and attacking stops; RoutineShieldCountdown later bursts, raises the shield,
 * resumes attacking and spawns a new set. Death waits 3 seconds before exploding, then triggers
 * the defeat event and moves the stage on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WallGuard : Character
{
    private enum WallGuardActivityType { None, Attacking, ShieldDown }

    [SerializeField] private GameObject EyeStalkObj = null;
    [SerializeField] private ParticleSystem ShieldHitPTFX = null;
    [SerializeField] private ChargeUpFX SoulFlameChargeUp = null;
    [SerializeField] private ChargeUpFX BurstChargeUp = null;
    [SerializeField] private PooledPTFX Burst = null;
    [SerializeField] private PooledPTFX PreExplodePTFX = null;
    [SerializeField] private Transform[] GroundPointArray = null;
    [SerializeField] private Transform[] WallPointArray = null;
    [SerializeField] private GameObject TerrainCollider = null;
    [SerializeField] private EventTrigger DefeatedTrigger = null;

    /// <summary>
    /// Defence level of the first hit collider while the shield is up. ShieldsDestroyed sets it to
    /// 0, and the countdown burst restores it.
    /// </summary>
    private const int ShieldUpDefenceLevel = 10;
    [SerializeField] private Transform[] EyeSpawnPointArray1 = null;
    [SerializeField] private Transform[] EyeSpawnPointArray2 = null;
    [SerializeField] private Transform[] EyeSpawnPointArray3 = null;
    [SerializeField] private bool AlreadyDefeated = false;
    /// <summary>
    /// Holds the live eye stalks. ET_StartAI creates the list, so the stalk routines and
    /// EyeStalkDestroyed need that call to have run first.
    /// </summary>
    private List<Entity> EyeStalkList { get; set; }
    private WallGuardActivityType ActivityStatus { get; set; }
    /// <summary>
    /// Set to 35% of HPMax, rounded. With HPMax 200 this is 70 damage before the shield-down wait
    /// is cut short.
    /// </summary>
    private int MaxHPLossPerPhase { get; set; }
    private int PhaseDamageCount { get; set; }
    private bool ForceShieldUp { get; set; }
    /// <summary>
    /// Shared attack clock in the range 0 to 1. RoutineEyeStalkAttack advances it over
    /// EyeStalkShotDuration seconds and it is never reset, so stalks spawned later join the cycle
    /// where it stands.
    /// </summary>
    private float EyeStalkShotTime { get; set; }
    private float EyeStalkShotDuration { get; set; }

    #region general

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // RoutineAttack and RoutineSpawnEyeStalks read PhaseCurrent, and RoutineAttack handles the
        // values 0 to 2.
        AddPhases(new float[] { 0.667f, 0.333f });
        SetPhase(0);
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);

        MaxHPLossPerPhase = Mathf.RoundToInt(HPMax * 0.35f);

        Burst.Initiate(null, RunnerStage);

        SoulFlameChargeUp.BaseInitiate(RunnerStage);
        BurstChargeUp.BaseInitiate(RunnerStage);

        PersonalUp = MainRouteUp;
        PersonalForward = MainRouteForward;

        // The pool stays for the whole fight and is removed in RoutineDefeated.
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.RisingSoulFlame, true);
        EnableAllColliders(true);

        // The fight starts with the shield up.
        HitColliders[0].DefenceLevel = ShieldUpDefenceLevel;

        IsVisible = true;
    }

    public void ET_StartAI()
    {
        AddBossBar(BossType.Hern);

        SoundPlayer.MusicController.PlayMiniBossMusic();

        EyeStalkList = new List<Entity>();

        StartCoroutine(RoutineSpawnEyeStalks());
        StartCoroutine(RoutineEyeStalkAttack());
        SetActivity(WallGuardActivityType.Attacking);
    }

    #endregion

    #region activity routines

    private void SetActivity(WallGuardActivityType newActivity)
    {
        ActivityStatus = newActivity;

        // Only Attacking starts a routine. Switching to ShieldDown ends the running RoutineAttack
        // at its next loop check, because its loop requires Attacking.
        if (newActivity == WallGuardActivityType.Attacking)
        {
            StartCoroutine(RoutineAttack());
        }
    }

    private IEnumerator RoutineAttack()
    {
        float timer = 0;
        int state = 0;
        float shotInterval = 0.09f;
        int shotCount = 0;

        int shotTotal = 0;
        float shotCD = 0;

        // PhaseCurrent is read once per routine, so a new phase only changes the cooldown (4, 3.5
        // or 3 seconds) when attacking restarts after a shield-down window.
        switch (PhaseCurrent)
        {
            case 0:
                shotTotal = 5;
                shotCD = 4;
                break;

            case 1:
                shotTotal = 5;
                shotCD = 3.5f;
                break;

            case 2:
                shotTotal = 5;
                shotCD = 3;
                break;
        }

        float shotSpeedMin = 2;
        float shotSpeedMax = 13.25f;
        float shotSpeedTimeMultiplier = 1.0f / shotTotal;
        float shotSpeedRandomOffset = 0.7f;

        while (IsAlive && ActivityStatus == WallGuardActivityType.Attacking)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    // cooldown
                    case 0:
                        if (timer >= shotCD)
                        {
                            SoulFlameChargeUp.Play();
                            timer = 0;
                            state++;
                        }
                        break;

                    // charge up
                    case 1:
                        if (timer >= 1)
                        {
                            SoulFlameChargeUp.Stop();
                            // Starting the timer above shotInterval makes the first shot fire on
                            // the next frame.
                            timer = 10;
                            // shotCount runs down from shotTotal to 0, and the burst ends when it
                            // passes 0. A shotTotal of 5 therefore gives six shots, 0.09 s apart.
                            shotCount = shotTotal;
                            state++;
                        }
                        break;

                    // shooting
                    case 2:
                        if (timer >= shotInterval)
                        {
                            timer = 0;

                            // Speed falls across the burst. The first shot (shotCount 5) gets
                            // 13.25, shotCount 3 gets 2 + 11.25 × 0.6 = 8.75, and the last
                            // (shotCount 0) gets 2, each then shifted by up to 0.7 either way.
                            float speed = Mathf.Lerp(shotSpeedMin, shotSpeedMax, shotCount * shotSpeedTimeMultiplier) + Random.Range(-shotSpeedRandomOffset, shotSpeedRandomOffset);
                            // Turns the turret direction by up to 3 degrees either way about the
                            // forward axis.
                            Vector3 shotDir = Quaternion.AngleAxis(Random.Range(-3f, 3f), PersonalForward) * TurretDir;
                            RunnerStage.FirePooledProjectile(PooledProjectileType.RisingSoulFlame, TurretPoint, shotDir, PersonalForward, Turret, AttackerType.Enemy, speed, true);

                            if (--shotCount == -1)
                            {
                                state = 0;
                            }
                        }
                        break;
                }
            }
            yield return null;
        }

        // Stops the charge effect if the loop ended during the charge-up.
        SoulFlameChargeUp.Stop();
    }

    private IEnumerator RoutineSpawnEyeStalks()
    {
        YieldInstruction spawnInterval = new WaitForSeconds(0.12f);

        int rotSlot = 0;
        float[] rotArray = new float[] { -3, 0, 6, -6, 3 };

        int scaleSlot = 0;
        float[] scaleArray = new float[] { 0.7f, 1.1f, 0.9f, 0.5f, 1.15f, 1.0f };

        // Spawns 6, 9 or 12 stalks for phases 0 to 2. The wall gets the floor of half and the
        // ground gets the rest, so 9 splits into 5 on the ground and 4 on the wall.
        int spawnTotal = 6 + PhaseCurrent * 3;
        int sideSlot = 0;

        // Picks at random whether the ground or the wall gets the first stalk. After that the
        // sides alternate until one side has its share.
        if (Random.value >= 0.5f)
        {
            sideSlot = 1;
        }

        // Reset to 3.75 seconds each time a set is spawned.
        EyeStalkShotDuration = 3.75f;
        float shotTimerInterval = 1.0f / spawnTotal;


        int[] spawnTotalArray = new int[2];

        spawnTotalArray[1] = Mathf.FloorToInt(spawnTotal / 2);
        spawnTotalArray[0] = spawnTotal - spawnTotalArray[1];

        int[] spawnCount = new int[2];


        float[] spacingArray = new float[2];

        // Divides each line's length into gaps between its stalks. For example, six ground stalks
        // on a 10-unit line sit 2 units apart.
        spacingArray[0] = Vector3.Distance(GroundPointArray[0].transform.position, GroundPointArray[1].transform.position) / (spawnTotalArray[0] - 1);
        spacingArray[1] = Vector3.Distance(WallPointArray[0].transform.position, WallPointArray[1].transform.position) / (spawnTotalArray[1] - 1);


        Vector3[] centralPoint = new Vector3[2];
        centralPoint[0] = Vector3.Lerp(GroundPointArray[0].transform.position, GroundPointArray[1].transform.position, 0.5f);
        centralPoint[1] = Vector3.Lerp(WallPointArray[0].transform.position, WallPointArray[1].transform.position, 0.5f);

        for (int n = 0; n < spawnTotal; n++)
        {
            // Once one side has its share, the remaining stalks go to the other side. With 9
            // stalks starting on the wall, the order is W G W G W G W G G.
            if (spawnCount[sideSlot] == spawnTotalArray[sideSlot])
            {
                sideSlot = 1 - sideSlot;
            }

            Transform[] posArray;

            if (sideSlot == 0)
            {
                posArray = GroundPointArray;
            }
            else
            {
                posArray = WallPointArray;
            }

            Vector3 pos = Vector3.zero;

            // Offset along the reference right axis from the line's midpoint, for this side's
            // spawnCount-th stalk.
            float offsetFromCentre = Calculations.GetSpacedPosition(spawnCount[sideSlot], spawnTotalArray[sideSlot], spacingArray[sideSlot]);

            pos = centralPoint[sideSlot];

            Vector3 referenceUp = posArray[0].transform.up;
            Vector3 referenceRight = posArray[0].transform.right;

            // Casts 3 units down from 1 unit above the line along its up axis. On a miss no stalk
            // spawns, but the counters still advance, so that slot stays empty.
            if (Physics.Raycast(pos + referenceUp + referenceRight * offsetFromCentre, -referenceUp, out RaycastHit hit, 3f, ReferenceHolder.LayerMaskBasicTerrain, QueryTriggerInteraction.Ignore))
            {
                EnemyControl spawn = RunnerStage.SpawnEnemy(EyeStalkObj);

                spawn.transform.position = hit.point;
                spawn.transform.rotation = Quaternion.LookRotation(RunnerStage.GetFlattenedZDir(hit.normal, PersonalForward)) * Quaternion.AngleAxis(90, Vector3.right) * Quaternion.AngleAxis(90, Vector3.up);

                // Registering the callback lets each stalk's removal reach EyeStalkDestroyed.
                spawn.Character.EntityUnregisteredFunction = EyeStalkDestroyed;
                // The second value is n / spawnTotal (0, 1/6 … 5/6 for six stalks) and is passed
                // along with the current shared clock value.
                spawn.GetComponent<EyeStalk>().SetupEyeStalk(scaleArray[scaleSlot], n * shotTimerInterval, EyeStalkShotTime);

                EyeStalkList.Add(spawn.Character);
            }

            if (++rotSlot == rotArray.Length)
            {
                rotSlot = 0;
            }

            if (++scaleSlot == scaleArray.Length)
            {
                scaleSlot = 0;
            }

            // Counts the side just used, before the side flips below.
            spawnCount[sideSlot]++;

            if (++sideSlot == 2)
            {
                sideSlot = 0;
            }

            yield return spawnInterval;
        }
    }

    private IEnumerator RoutineEyeStalkAttack()
    {
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // With a 3.75 second duration, the clock advances about 0.27 per second. It wraps
                // back by 1 rather than to 0, which keeps the leftover time.
                EyeStalkShotTime += Time.deltaTime / EyeStalkShotDuration;

                if (EyeStalkShotTime >= 1)
                {
                    EyeStalkShotTime -= 1;
                }

                if (EyeStalkList.Count > 0)
                {
                    foreach (EyeStalk e in EyeStalkList)
                    {
                        e.UpdateAttack(EyeStalkShotTime);
                    }
                }
            }

            yield return null;
        }
    }

    private void EyeStalkDestroyed(Entity eyeStalk)
    {
        // The Contains check ignores unknown or repeated removals, so only the removal that
        // empties the list drops the shield.
        if (EyeStalkList.Contains(eyeStalk))
        {
            EyeStalkList.Remove(eyeStalk);

            if (EyeStalkList.Count == 0)
            {
                ShieldsDestroyed();
            }
        }
    }

    /// <summary>
    /// Waits 8 seconds, or less once ForceShieldUp is set, then charges for 1.25 seconds, flashes,
    /// bursts and restores the shield. After another 0.45 seconds it resumes attacking and spawns a
    /// new set of stalks; the loop ends after this single pass.
    /// </summary>
    private IEnumerator RoutineShieldCountdown()
    {
        float timer = 0;
        int state = 0;
        float countdownDuration = 8.0f;

        while (state < 3 && IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                switch (state)
                {
                    // charging up
                    case 0:
                        if (timer >= countdownDuration || ForceShieldUp)
                        {
                            timer = 0;
                            state++;

                            BurstChargeUp.Play();
                        }
                        break;

                    // bursting
                    case 1:
                        if (timer >= 1.25f)
                        {
                            BurstChargeUp.Stop();

                            RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.2f);
                            Burst.Go(RunnerStage);
                            HitColliders[0].DefenceLevel = ShieldUpDefenceLevel;

                            timer = 0;
                            state++;
                        }
                        break;

                    // clean up
                    case 2:
                        if (timer >= 0.45f)
                        {
                            SetActivity(WallGuardActivityType.Attacking);
                            StartCoroutine(RoutineSpawnEyeStalks());

                            timer = 0;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }
    }

    #endregion

    public override void AttackWasBlocked(DamageData damageData)
    {
        ShieldHitPTFX.Play();
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        base.NonLethalDamageTaken(damageData);

        // Counts all non-lethal damage since the last shield drop. Once the tally reaches
        // MaxHPLossPerPhase, the countdown's 8 second wait is cut short.
        PhaseDamageCount += damageData.FinalDamage;

        if (PhaseDamageCount >= MaxHPLossPerPhase)
        {
            ForceShieldUp = true;
        }
    }

    private void ShieldsDestroyed()
    {
        // Resets the damage tally and the force flag, so each shield-down window gets its own full
        // budget.
        PhaseDamageCount = 0;
        ForceShieldUp = false;

        RunnerStage.UISystem.TextManager.ShowMessage("MSG_ShieldDown");

        HitColliders[0].DefenceLevel = 0;
        SetActivity(WallGuardActivityType.ShieldDown);

        StartCoroutine(RoutineShieldCountdown());
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // Stops the burst charge effect in case death came during the countdown.
        BurstChargeUp.Stop();

        PreExplodePTFX.Go(RunnerStage);

        StartCoroutine(RoutineDeath());
    }

    private IEnumerator RoutineDeath()
    {
        // Lets the pre-explode effect run for 3 seconds before the explosion.
        yield return new WaitForSeconds(3f);

        Explode();
    }

    public override void Explode()
    {
        base.Explode();
        IsVisible = false;
        HitColliders[0].SetLayer(Constants.Layers.Default);


        PreExplodePTFX.Stop(0.2f);
        RunnerStage.BossExplode(CentralPoint);


        TerrainCollider.gameObject.SetActive(false);
        SoundPlayer.MusicController.FadeOutMusic(5);


        StartCoroutine(RoutineDefeated());
    }

    /// <summary>
    /// The defeat trigger and the move to the next node come 1.5 seconds after Explode, and the
    /// projectile pool is removed 4 seconds after that.
    /// </summary>
    private IEnumerator RoutineDefeated()
    {
        yield return new WaitForSeconds(1.5f);

        DefeatedTrigger.Trigger(RunnerStage);
        RunnerStage.AutoMoveToNextNode(2.5f);


        yield return new WaitForSeconds(4.0f);

        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.RisingSoulFlame);
    }
}
