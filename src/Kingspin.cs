/*
 * Runs a boss that spins three attack heads around a pivot and cycles them through timed attack
 * patterns. Spawn builds the heads, adds their HP together into the boss's HP and hooks their
 * damage and death callbacks back into this class. ET_StartAI starts the fight. Each attack is a
 * coroutine state machine that sets spin targets, drives the heads and, on finishing normally,
 * calls RunNextActivity to chain the next attack by how many heads remain. UpdateFixed turns the
 * body toward the current spin target each physics step. A head's death or the boss's death
 * changes ActivityStatus, which ends the running coroutine without chaining.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Kingspin : Character
{
    [SerializeField]
    private GameObject HeadObj;

    [SerializeField]
    private Transform PivotTrans;

    [SerializeField]
    private SoundData ShotSound;

    [SerializeField]
    public Collider TerrainCollider;

    [SerializeField]
    private Collider DestroyedTerrainCollider;

    [SerializeField]
    private PooledPTFX PreExplodePTFX;

    [SerializeField]
    private PooledPTFX DestroyedPTFX;

    [SerializeField]
    private AlarmSystem AlarmSystem;

    [SerializeField]
    private LightningGenerator DeathLightningGenerator;

    private const float Angle360 = 360f;

    [SerializeField]
    private EventTrigger DeathTrigger;

    private const string SHAKE_ID = "SPINNER";

    /// <summary>
    /// Heads still alive; HeadDestroyed removes entries, so attack routines and the HP sum only see
    /// live heads.
    /// </summary>
    private List<KingspinHead> HeadList
    {
        get;
        set;
    }

    /// <summary>
    /// Every head ever spawned, kept after deaths so RoutineDeath can destroy all head objects.
    /// </summary>
    private List<KingspinHead> HeadPermanentList
    {
        get;
        set;
    }

    public override Vector3 PersonalRight
    {
        get;
        set;
    }

    /// <summary>
    /// Current signed spin rate in degrees per second, eased toward SpinSpeedTarget by SpinSpeedAcc
    /// in UpdateFixed.
    /// </summary>
    private float SpinSpeed
    {
        get;
        set;
    }

    private float SpinSpeedTarget
    {
        get;
        set;
    }

    private float SpinSpeedAcc
    {
        get;
        set;
    }

    /// <summary>
    /// Seconds left before the next attack starts after a head is lost; zero means no countdown is
    /// running.
    /// </summary>
    private float HeadDestroyedCounter
    {
        get;
        set;
    }

    /// <summary>
    /// Spin angle in degrees, kept within [0, 360) by UpdateFixed.
    /// </summary>
    private float Angle
    {
        get;
        set;
    }

    /// <summary>
    /// Either 1 or -1. RunActivity negates it before each attack, so consecutive attacks spin in
    /// opposite directions.
    /// </summary>
    private int SpinDir
    {
        get;
        set;
    }

    private Quaternion BaseRot
    {
        get;
        set;
    }

    /// <summary>
    /// Every attack coroutine keeps looping only while this still names its own attack, so writing
    /// another value stops it.
    /// </summary>
    private KingspinActivityType ActivityStatus
    {
        get;
        set;
    }

    /// <summary>
    /// Holds only TerrainCollider. The heads pass it to their projectiles and flamethrowers so
    /// shots ignore the boss's own terrain.
    /// </summary>
    public Collider[] IgnoreColliderArray
    {
        get;
        set;
    }

    public List<Collider> IgnoreColliderList
    {
        get;
        set;
    }

    /// <summary>
    /// Set per difficulty in Spawn. It scales both target speed and acceleration, so the time
    /// needed to reach a target does not change.
    /// </summary>
    private float SpinSpeedMultiplier
    {
        get;
        set;
    }

    public override void Initiate(RunnerStage runnerStage)
    {
        // The spin starts from the pivot's current local z angle instead of from zero.
        Angle = PivotTrans.transform.localEulerAngles.z;
        base.Initiate(runnerStage);
    }

    public override void Spawn(SpawnType spawnType)
    {
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                SpinSpeedMultiplier = 0.75f;
                break;
            case DifficultyType.Normal:
                SpinSpeedMultiplier = 1f;
                break;
            case DifficultyType.Hard:
                SpinSpeedMultiplier = 1.35f;
                break;
        }
        IgnoreColliderArray = new Collider[]
        {
            TerrainCollider
        };
        IgnoreColliderList = new List<Collider>();
        IgnoreColliderList.Add(TerrainCollider);
        SpinDir = 1;
        PersonalForward = MainRouteForward;
        PersonalRight = MainRouteRight;
        PersonalUp = MainRouteUp;
        // UpdateFixed spins about the local forward axis on top of this base, which faces the
        // route forward and is turned 180 degrees about up.
        BaseRot = Quaternion.LookRotation(PersonalForward) * Quaternion.AngleAxis(180f, Vector3.up);
        UpdateAxisPosition(PersonalRight, PersonalUp);
        IsVisible = true;
        HeadList = new List<KingspinHead>();
        HeadPermanentList = new List<KingspinHead>();
        // The boss has no HP of its own. Its maximum is the sum of the heads' maximums, added up
        // in the loop below.
        HPMax = 0;
        for (int i = 0; i < 3; i++)
        {
            KingspinHead component = Instantiate(HeadObj, PivotTrans).GetComponent<KingspinHead>();
            component.transform.localPosition = Vector3.zero;
            // Heads sit at 0, 120 and 240 degrees around the pivot's z axis.
            component.transform.localEulerAngles = new Vector3(0f, 0f, (float)i * 120f);
            component.Initiate(RunnerStage);
            component.EntityDeathFunction = new EntityFunction(HeadDestroyed);
            component.EntityTakenDamageFunction = new EntityFunction(HeadTakenDamage);
            component.gameObject.name = "head " + i.ToString();
            HeadList.Add(component);
            HeadPermanentList.Add(component);
            HPMax += component.HPMax;
        }
        HP = HPMax;
        // Registers the pool used by the one-head spiralling flame attack. The last step of
        // RoutineDeath removes it.
        this.RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.SpirallingGreenFlame, true);
    }

    public void ET_StartAI()
    {
        RunnerStage.SoundPlayer.MusicController.PlayMiniBossMusic();
        AddBossBar(BossType.Kingspin, false);
        RunnerStage.ActivateXylasRage(true);
        RunnerStage.Player.AddFacingTarget(this, 0.5f);
        foreach (KingspinHead head in HeadList)
        {
            head.Go(this);
        }
        // SpinDir is 1 after Spawn, so this first attack flips it to -1 and spins in the negative
        // direction.
        RunActivity(KingspinActivityType.PlasmaBalls);
    }

    /// <summary>
    /// Sets the status before starting the coroutine, because each coroutine checks it from its
    /// first loop. Values with no case here (None, HeadDestroyed, Death) only record the status.
    /// SpirallingFlame sets its own spin target here because its coroutine does not.
    /// </summary>
    private void RunActivity(KingspinActivityType activityStatus)
    {
        ActivityStatus = activityStatus;
        switch (activityStatus)
        {
            case KingspinActivityType.PlasmaBalls:
                SpinDir = -SpinDir;
                StartCoroutine(RoutineFirePlasmaBalls());
                break;
            case KingspinActivityType.Flamethrower:
                SpinDir = -SpinDir;
                StartCoroutine(RoutineFireFlamethrower());
                break;
            case KingspinActivityType.Bombs:
                SpinDir = -SpinDir;
                StartCoroutine(RoutineFireBombs());
                break;
            case KingspinActivityType.SpirallingFlame:
                SpinDir = -SpinDir;
                SetSpinTarget(65f, 30f);
                StartCoroutine(RoutineFireSpirallingFlames());
                break;
        }
    }

    /// <summary>
    /// Picks the next attack from the remaining head count. Three heads: PlasmaBalls, then
    /// Flamethrower, then Bombs, then repeat. Two heads: start with PlasmaBalls after the loss,
    /// then alternate with Flamethrower, so Bombs is dropped. One head: SpirallingFlame only. Zero
    /// heads, or any status not listed for a count, starts nothing.
    /// </summary>
    private void RunNextActivity()
    {
        switch (HeadList.Count)
        {
            case 3:
                switch (ActivityStatus)
                {
                    case KingspinActivityType.PlasmaBalls:
                        RunActivity(KingspinActivityType.Flamethrower);
                        break;
                    case KingspinActivityType.Flamethrower:
                        RunActivity(KingspinActivityType.Bombs);
                        break;
                    case KingspinActivityType.Bombs:
                        RunActivity(KingspinActivityType.PlasmaBalls);
                        break;
                }
                break;
            case 2:
                switch (ActivityStatus)
                {
                    case KingspinActivityType.HeadDestroyed:
                        RunActivity(KingspinActivityType.PlasmaBalls);
                        break;
                    case KingspinActivityType.PlasmaBalls:
                        RunActivity(KingspinActivityType.Flamethrower);
                        break;
                    case KingspinActivityType.Flamethrower:
                        RunActivity(KingspinActivityType.PlasmaBalls);
                        break;
                }
                break;
            case 1:
                if (ActivityStatus == KingspinActivityType.SpirallingFlame || ActivityStatus == KingspinActivityType.HeadDestroyed)
                {
                    RunActivity(KingspinActivityType.SpirallingFlame);
                }
                break;
        }
    }

    /// <summary>
    /// State machine: 0 waits 0.3 s, 1 starts charging, 2 stops charging after 0.5 s, 3 fires
    /// volleys, 4 rests 1 s, and 5 ends the loop. Setting the timer to 10 makes the next state fire
    /// on its first check.
    /// </summary>
    private IEnumerator RoutineFirePlasmaBalls()
    {
        float timer = 0f;
        int state = 0;
        int burstTotal = 9;
        float burstInterval = 0.1f;
        float chargeDuration = 0.5f;
        int shotCount = 0;
        int shotPerBurstTotal = 3;
        float shotInterval = 0.16f;
        float shotSpeed = 8f;
        SetSpinTarget(65f, 30f);
        // With three heads there are 9 bursts of 3 volleys each. With fewer heads there is one
        // burst of 40 volleys, 0.16 s apart, about 6.4 s.
        if (HeadList.Count < 3)
        {
            shotPerBurstTotal = 40;
            burstInterval = 0.12f;
            burstTotal = 1;
        }
        while (IsAlive && state < 5 && ActivityStatus == KingspinActivityType.PlasmaBalls)
        {
            if (global::Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= 0.3f)
                        {
                            timer = 10f;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= burstInterval)
                        {
                            foreach (KingspinHead head in HeadList)
                            {
                                head.ChargeUp(play: true, 0);
                            }
                            timer = 0f;
                            shotCount = 0;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= chargeDuration)
                        {
                            foreach (KingspinHead head2 in HeadList)
                            {
                                head2.ChargeUp(play: false, 0);
                            }
                            timer = 10f;
                            state++;
                        }
                        break;
                    case 3:
                        if (timer >= shotInterval)
                        {
                            if (HeadList.Count > 0)
                            {
                                SoundPlayer.PlaySound(ShotSound);
                            }
                            foreach (KingspinHead head3 in HeadList)
                            {
                                head3.FireShot(0, shotSpeed, false);
                            }
                            timer = 0f;
                            // After a burst ends, state 1 waits burstInterval from a timer reset
                            // to 0 before charging again. After the last burst the boss spins
                            // down.
                            if (++shotCount == shotPerBurstTotal)
                            {
                                if (--burstTotal == 0)
                                {
                                    state++;
                                    SetSpinTarget(0f, 20f);
                                }
                                else
                                {
                                    state = 1;
                                }
                            }
                        }
                        break;
                    case 4:
                        if (timer >= 1f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Also runs when the loop ends early because a head died, so no charge effect is left
        // playing.
        foreach (KingspinHead head4 in HeadList)
        {
            head4.ChargeUp(play: false, 0);
        }
        // Chaining happens only when the attack finished on its own. If the status changed, the
        // head-loss countdown or death handles what comes next.
        if (IsAlive && ActivityStatus == KingspinActivityType.PlasmaBalls)
        {
            RunNextActivity();
        }
    }

    private IEnumerator RoutineFireFlamethrower()
    {
        float timer = 0f;
        int state = 0;
        // Spin targets differ with head count: 80 deg/s at 22 deg/s² with three heads, otherwise
        // 100 at 24.
        if (HeadList.Count == 3)
        {
            SetSpinTarget(80f, 22f);
        }
        else
        {
            SetSpinTarget(100f, 24f);
        }
        // Timeline: wait 0.8 s, then charge 1.2 s, then flame for 7.5 s, then stop and spin down,
        // then rest 1.5 s.
        while (IsAlive && ActivityStatus == KingspinActivityType.Flamethrower && state < 4)
        {
            if (global::Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= 0.8f)
                        {
                            timer = 0f;
                            state++;
                            foreach (KingspinHead head in HeadList)
                            {
                                head.ChargeUp(play: true, 1);
                            }
                        }
                        break;
                    case 1:
                        if (timer >= 1.2f)
                        {
                            timer = 0f;
                            state++;
                            // Only the first head plays the flame sound, so the heads don't stack
                            // the same sound.
                            bool playSound = true;
                            foreach (KingspinHead head2 in HeadList)
                            {
                                head2.ChargeUp(play: false, 1);
                                head2.FireFlamethrower(playSound);
                                playSound = false;
                            }
                        }
                        break;
                    case 2:
                        if (timer >= 7.5f)
                        {
                            timer = 0f;
                            state++;
                            foreach (KingspinHead head3 in HeadList)
                            {
                                head3.StopFlamethrower();
                            }
                            SetSpinTarget(0f, 20f);
                        }
                        break;
                    case 3:
                        if (timer >= 1.5f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Stops the charge effect and the flames even when a head loss cut the attack short
        // mid-flame.
        foreach (KingspinHead head4 in HeadList)
        {
            head4.ChargeUp(play: false, 1);
            head4.StopFlamethrower();
        }
        if (IsAlive && ActivityStatus == KingspinActivityType.Flamethrower)
        {
            RunNextActivity();
        }
    }

    private IEnumerator RoutineFireBombs()
    {
        // Starting at 10 lets state 0 pass on its first check. Later rounds return to state 0 with
        // the timer at 0, so they wait the full 0.5 s.
        float timer = 10f;
        int state = 0;
        float spinAcc = 170f;
        // Acceleration is twice the target speed, so the spin-up takes 0.5 s whatever the
        // multiplier: Hard gives 114.75 deg/s reached at 229.5 deg/s². The spin duration set by
        // difficulty decides how far the heads turn before the spin-down.
        float spinSpeed = 85f;
        float spinDuation = 0f;
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                spinDuation = 0.8f;
                break;
            case DifficultyType.Normal:
                spinDuation = 0.6f;
                break;
            case DifficultyType.Hard:
                spinDuation = 0.475f;
                break;
        }
        int shotTotal = 4;
        while (IsAlive && ActivityStatus == KingspinActivityType.Bombs && state < 4)
        {
            if (global::Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= 0.5f)
                        {
                            SetSpinTarget(spinSpeed, spinAcc);
                            state++;
                            timer = 0f;
                        }
                        break;
                    case 1:
                        if (timer >= spinDuation)
                        {
                            SetSpinTarget(0f, spinAcc);
                            foreach (KingspinHead head in HeadList)
                            {
                                head.ChargeUp(play: true, 0);
                            }
                            state++;
                            timer = 0f;
                        }
                        break;
                    case 2:
                        if (timer >= 0.5f)
                        {
                            bool playSound = true;
                            foreach (KingspinHead head2 in HeadList)
                            {
                                // Bomb speed depends on how vertical the turret points. Pointing
                                // straight up or down, the dot product is 1 and the speed is 9.5 -
                                // 4.2 = 5.3. Pointing sideways, the dot product is 0 and the speed
                                // is 9.5.
                                float value = Mathf.Abs(Vector3.Dot(head2.Turret.transform.forward, Vector3.up));
                                head2.ChargeUp(play: false, 0);
                                head2.FireShot(1, 9.5f - value * 4.2f, playSound);
                                playSound = false;
                            }
                            timer = 0f;
                            // Four rounds of spin, charge and fire, then a 1 s rest in state 3.
                            // SpinDir is not flipped between rounds.
                            if (--shotTotal <= 0)
                            {
                                state++;
                            }
                            else
                            {
                                state = 0;
                            }
                        }
                        break;
                    case 3:
                        if (timer >= 1f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        foreach (KingspinHead head3 in HeadList)
        {
            head3.ChargeUp(play: false, 0);
        }
        if (IsAlive && ActivityStatus == KingspinActivityType.Bombs)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// Fires from the first remaining head every 0.35 s, after a 0.8 s delay. state stays 0, so the
    /// loop runs until the boss dies or the status changes. This routine never calls
    /// RunNextActivity.
    /// </summary>
    private IEnumerator RoutineFireSpirallingFlames()
    {
        float timer = 10f;
        int state = 0;
        int shotTotal = 24;
        float shotInterval = 0.35f;
        yield return new WaitForSeconds(0.8f);
        while (IsAlive && ActivityStatus == KingspinActivityType.SpirallingFlame && state < 4)
        {
            if (global::Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= shotInterval)
                {
                    timer = 0f;
                    // SpinDir (±1) is passed as the speed argument. KingspinHead uses only its
                    // sign to pick the spiral direction, so the flames curl the same way the boss
                    // spins.
                    HeadList[0].FireShot(2, SpinDir, true);
                    shotTotal--;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Reads SpinDir at call time, so RunActivity has already flipped it. Example: SpinDir -1 on
    /// Hard with (65, 30) gives a target of -87.75 and an acceleration of 40.5.
    /// </summary>
    private void SetSpinTarget(float spinSpeedTarget, float spinAcc)
    {
        SpinSpeedTarget = spinSpeedTarget * (float)SpinDir * SpinSpeedMultiplier;
        SpinSpeedAcc = spinAcc * SpinSpeedMultiplier;
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        // The heads are updated here by the boss, not on their own.
        foreach (KingspinHead head in HeadList)
        {
            head.UpdateNonFixed();
        }
        // Counts down the 1.5 s pause set by HeadDestroyed. When it ends, the status is still
        // HeadDestroyed, so RunNextActivity starts PlasmaBalls with two heads or SpirallingFlame
        // with one.
        if (HeadDestroyedCounter > 0f)
        {
            HeadDestroyedCounter -= Time.deltaTime;
            if (HeadDestroyedCounter <= 0f)
            {
                HeadDestroyedCounter = 0f;
                RunNextActivity();
            }
        }
    }

    public override void UpdateFixed()
    {
        // MoveTowards changes the speed by at most SpinSpeedAcc × deltaTime per step and never
        // overshoots the target.
        SpinSpeed = Mathf.MoveTowards(SpinSpeed, SpinSpeedTarget, Time.deltaTime * SpinSpeedAcc);
        Angle += SpinSpeed * Time.deltaTime;
        // One wrap per step is enough while a single step turns less than 360 degrees.
        if (Angle >= 360f)
        {
            Angle -= 360f;
        }
        else if (Angle < 0f)
        {
            Angle += 360f;
        }
        Quaternion rot = BaseRot * Quaternion.AngleAxis(Angle, Vector3.forward);
        // The rotation is applied through the rigidbody instead of the transform.
        RB.MoveRotation(rot);
    }

    private void HeadTakenDamage(Entity headEntity)
    {
        // Rebuilds the boss HP from the live heads only, then reports the damage as the boss's
        // own. Example: heads at 40, 25 and 0 give 65.
        int num = 0;
        foreach (KingspinHead head in HeadList)
        {
            num += head.HP;
        }
        HP = num;
        EntityTakenDamageFunction(this);
        if (HP == 0)
        {
            Kill(default(DamageData));
        }
    }

    /// <summary>
    /// The countdown set here is what restarts attacks. The running coroutine sees the new status,
    /// cleans up and stops without chaining.
    /// </summary>
    private void HeadDestroyed(Entity headEntity)
    {
        KingspinHead component = headEntity.GetComponent<KingspinHead>();
        if (HeadList.Contains(component))
        {
            HeadList.Remove(component);
        }
        // The alarm starts when only one head remains.
        if (HeadList.Count == 1)
        {
            AlarmSystem.Go();
        }
        ActivityStatus = KingspinActivityType.HeadDestroyed;
        SetSpinTarget(0f, 30f);
        HeadDestroyedCounter = 1.5f;
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // Death matches no attack and is not handled by RunNextActivity, so every attack loop ends
        // and nothing chains.
        ActivityStatus = KingspinActivityType.Death;
        StartCoroutine(RoutineDeath());
    }

    /// <summary>
    /// Timeline: after 2 s, move on, fade the music and flash and shake for 3 s. Then hide the
    /// mesh, remove all heads, swap the terrain colliders and explode. After 3 more s, release the
    /// player's facing target and fire the death trigger. After 6 more s, stop the effects and
    /// remove the flame pool.
    /// </summary>
    private IEnumerator RoutineDeath()
    {
        yield return new WaitForSeconds(2f);
        RunnerStage.AutoMoveToNextNode(2.5f);
        RunnerStage.SoundPlayer.MusicController.FadeOutMusic(9f);
        PreExplodePTFX.Go(RunnerStage);
        MeshFX.DamageFlash(0);
        // Starts and stops use the same id, so StopShake ends this shake.
        MeshFX.Shaker.Shake(0.1f, 0f, "SPINNER");
        yield return new WaitForSeconds(3f);
        MeshFX.StopDamageFlash();
        MeshFX.Shaker.StopShake("SPINNER");
        MeshFX.MeshList[0].Renderer.enabled = false;
        foreach (KingspinHead head in HeadPermanentList)
        {
            Destroy(head.gameObject);
        }
        // The intact terrain collider moves to the default layer, and the destroyed-terrain
        // collider is switched on in its place.
        TerrainCollider.gameObject.layer = Constants.Layers.Default;
        DestroyedTerrainCollider.gameObject.SetActive(value: true);
        RunnerStage.ActivateXylasRage(false);
        Explode();
        RunnerStage.BossExplode(CentralPoint);
        DestroyedPTFX.Go(RunnerStage);
        DeathLightningGenerator.Go(RunnerStage);
        PreExplodePTFX.Stop(0.2f);
        AlarmSystem.Stop();
        yield return new WaitForSeconds(3f);
        RunnerStage.Player.RemoveFacingTarget(true);
        DeathTrigger.Trigger(RunnerStage);
        yield return new WaitForSeconds(6f);
        DestroyedPTFX.Stop(5f);
        DeathLightningGenerator.Stop();
        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.SpirallingGreenFlame);
    }

    /// <summary>
    /// HeadDestroyed and Death are pause and end states with no coroutine of their own.
    /// </summary>
    private enum KingspinActivityType
    {
        None,
        PlasmaBalls,
        Flamethrower,
        Bombs,
        SpirallingFlame,
        HeadDestroyed,
        Death
    }
}
