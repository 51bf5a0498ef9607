/*
 * Runs a fortress enemy whose health is the sum of its gatling turrets. It staggers their fire and
 * sends out tanks one at a time through gates. Spawn must run before Go: it spawns the turrets,
 * wires their damage and death callbacks, and totals their health. When every turret and every
 * tank is gone, the fortress marks itself dead once. It then fades the music, triggers a route
 * node and starts the Anvin battle. ET_StartOffDestroyed kills the turrets up front, so Go goes
 * straight to that defeat check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuardFortress : Character
{
    [SerializeField]
    private SlidingDoor GateUpper;

    [SerializeField]
    private SlidingDoor GateLower;

    [SerializeField]
    private EnemyToken[] TurretTokenArray;

    [SerializeField]
    private EnemySpawnTrigger FighterSpawnTrigger;

    [SerializeField]
    private EnemyToken TankToken;

    [SerializeField]
    private Collider UpperPlayerCollider;

    [SerializeField]
    private RouteSplineEventNode DefeatedRouteTrigger;

    [SerializeField]
    private Anvin Anvin;

    [SerializeField]
    private bool AlreadyDestroyedTest;

    private List<GatlingTurret> GatlingTurretList { get; set; }

    private List<VrollTank> TankList { get; set; }

    private bool AlreadyDestroyed { get; set; }

    public override int PhaseCurrent { get; set; }

    private float AimTime { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
    }

    public override void Spawn(SpawnType spawnType)
    {
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.GatlingTurretShot, instant: true);
        // HPMax starts at 0 and gains each turret's HPMax, so three turrets of 100 give 300.
        HPMax = 0;
        TankList = new List<VrollTank>();
        GatlingTurretList = new List<GatlingTurret>();
        for (int i = 0; i < TurretTokenArray.Length; i++)
        {
            GatlingTurret turret = RunnerStage.SpawnEnemy(TurretTokenArray[i].SpawnObj, TurretTokenArray[i], canBeChampion: false).GetComponent<GatlingTurret>();
            // The fortress drives firing itself from RoutineUpdateTurrets.
            turret.AutomaticallyFires = false;
            turret.EntityTakenDamageFunction = TurretDamaged;
            turret.EntityDeathFunction = TurretDestroyed;
            HPMax += turret.HPMax;
            GatlingTurretList.Add(turret);
        }
        HP = HPMax;
    }

    public void ET_StartOffDestroyed()
    {
        // Guarded so a second call does nothing.
        if (!AlreadyDestroyed)
        {
            AlreadyDestroyed = true;
            // Iterates a copy, so the loop is unaffected if a kill removes an entry from the list.
            foreach (GatlingTurret item in new List<GatlingTurret>(GatlingTurretList))
            {
                item.KillOnAwake();
            }
            GatlingTurretList.Clear();
        }
    }

    public void Go()
    {
        if (GatlingTurretList.Count > 0)
        {
            // AimTime must be set before the turret routine divides by it.
            UpdateRemainingTurrets();
            StartCoroutine(RoutineGoDelay());
        }
        else
        {
            EverythingDestroyedCheck();
        }
    }

    private IEnumerator RoutineGoDelay()
    {
        yield return new WaitForSeconds(0.7f);
        SoundPlayer.MusicController.PlayMiniBossMusic();
        AddBossBar(BossType.AncientFortress);
        StartCoroutine(RoutineUpdateTurrets());
        StartCoroutine(RoutineUpdateTanks());
    }

    /// <summary>
    /// Each turret's timer is a shared clock plus 0.6, minus 0.2 per list index, wrapped to below
    /// 1. A turret fires when its timer wraps, that is, when it falls below last frame's value.
    /// With 3 turrets and AimTime 3, they start at 0.6, 0.4 and 0.2 and first fire after 1.2, 1.8
    /// and 2.4 s. Each then fires every 3 s.
    /// </summary>
    private IEnumerator RoutineUpdateTurrets()
    {
        float overallTimer = 0f;
        while (IsAlive && GatlingTurretList.Count > 0)
        {
            if (Stage.CanUpdate)
            {
                overallTimer += Time.deltaTime / AimTime;
                int turretIndex = 0;
                foreach (GatlingTurret gatlingTurret in GatlingTurretList)
                {
                    gatlingTurret.UpdateAim();
                    // Index is the position in the current list, so removing a turret shifts the
                    // offsets of those after it.
                    float turretTimer = overallTimer + 0.6f - (float)turretIndex * 0.2f;
                    while (turretTimer >= 1f)
                    {
                        turretTimer -= 1f;
                    }
                    gatlingTurret.Timer = turretTimer;
                    if (gatlingTurret.Timer < gatlingTurret.TimerRec)
                    {
                        gatlingTurret.ChargeUpAndFire();
                    }
                    gatlingTurret.TimerRec = gatlingTurret.Timer;
                    turretIndex++;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// The timer only advances while no tank is alive. After 2.5 s without one, the gates open, a
    /// single tank spawns, and the gates close 3 s later.
    /// </summary>
    private IEnumerator RoutineUpdateTanks()
    {
        float timer = 0f;
        float min = 2.5f;
        while (IsAlive)
        {
            if (TankList.Count == 0)
            {
                timer += Time.deltaTime;
            }
            if (timer < min)
            {
                yield return null;
                continue;
            }
            timer = 0f;
            if (!IsAlive)
            {
                break;
            }
            OpenGates(com: true);
            VrollTank tank = RunnerStage.SpawnEnemy(TankToken.SpawnObj, TankToken, canBeChampion: true).GetComponent<VrollTank>();
            // The tank gives no blood metal on death.
            tank.BloodMetalValueCurrent = 0;
            tank.EntityDeathFunction = TankDestroyed;
            TankList.Add(tank);
            yield return new WaitForSeconds(3f);
            OpenGates(com: false);
        }
    }

    private void OpenGates(bool com)
    {
        if (com)
        {
            GateUpper.Open();
            GateLower.Open();
        }
        else
        {
            GateUpper.Close();
            GateLower.Close();
        }
    }

    private IEnumerator RoutineUpdateFighters()
    {
        float[] offsetYArray = new float[3] { 1f, 0.2f, 1.8f };
        int offsetSlot = 0;
        while (IsAlive)
        {
            yield return new WaitForSeconds(13f);
            if (IsAlive)
            {
                FighterSpawnTrigger.OverallOffset = new Vector2(0f, offsetYArray[offsetSlot]);
                FighterSpawnTrigger.Trigger(RunnerStage);
                offsetSlot++;
                if (offsetSlot >= offsetYArray.Length)
                {
                    offsetSlot = 0;
                }
            }
        }
    }

    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);
    }

    /// <summary>
    /// Recomputes HP from the turrets still in the list, so destroyed ones add nothing. It then
    /// passes the event on to the fortress's own listener.
    /// </summary>
    private void TurretDamaged(Entity entity)
    {
        HP = 0;
        foreach (GatlingTurret gatlingTurret in GatlingTurretList)
        {
            HP += gatlingTurret.HP;
        }
        if (EntityTakenDamageFunction != null)
        {
            EntityTakenDamageFunction(this);
        }
    }

    /// <summary>
    /// Fewer turrets shorten AimTime, so the survivors fire more often.
    /// </summary>
    private void TurretDestroyed(Entity entity)
    {
        GatlingTurret turret = entity.GetComponent<GatlingTurret>();
        GatlingTurretList.Remove(turret);
        UpdateRemainingTurrets();
        if (GatlingTurretList.Count == 0)
        {
            EverythingDestroyedCheck();
        }
    }

    private void TankDestroyed(Entity entity)
    {
        VrollTank tank = entity.GetComponent<VrollTank>();
        TankList.Remove(tank);
        EverythingDestroyedCheck();
    }

    /// <summary>
    /// 3, 2 and 1 turrets give 3, 2.5 and 2 s per firing cycle; any other count leaves AimTime
    /// unchanged.
    /// </summary>
    private void UpdateRemainingTurrets()
    {
        switch (GatlingTurretList.Count)
        {
            case 3:
                AimTime = 3f;
                break;
            case 2:
                AimTime = 2.5f;
                break;
            case 1:
                AimTime = 2f;
                break;
        }
    }

    /// <summary>
    /// Called after each turret or tank death. The IsAlive check makes defeat start only once. If
    /// turrets fall while a tank lives, defeat waits for that tank's death.
    /// </summary>
    private void EverythingDestroyedCheck()
    {
        if (IsAlive && GatlingTurretList.Count == 0 && TankList.Count == 0)
        {
            IsAlive = false;
            StartCoroutine(RoutineDefeated());
        }
    }

    private IEnumerator RoutineDefeated()
    {
        // The music fades over 6 s. After 0.5 s the route trigger fires and Anvin is switched on
        // and sent into battle.
        SoundPlayer.MusicController.FadeOutMusic(6f);
        yield return new WaitForSeconds(0.5f);
        DefeatedRouteTrigger.Trigger(RunnerStage);
        Anvin.EnemyControl.Activate(com: true);
        Anvin.ET_EnterBattle();
    }

    /// <summary>
    /// Opens the gates again once Anvin is beaten.
    /// </summary>
    public void ET_AnvinDefeated()
    {
        OpenGates(com: true);
    }
}
