/*
 * Runs a boss character that fires rings of flame projectiles, speeds up by phase, and plays a
 * staged explosion when it dies. ET_StartAI, fired from an event, adds the boss bar, enables
 * colliders and, 2.5 seconds later, starts RoutineAttack, which alternates a wait of
 * AttackInterval with a charge-up ending in a ring of 10 flames. Once the phase reaches 2 it hands
 * off to a continuous frenzy spiral and, on Hard, a repeating aimed beam. Every flame is tracked
 * in FlameShotList and removed through its unregister callback, so death can kill those still
 * flying. On death, pre-explosion effects run for 2.5 seconds before the body bursts into parts;
 * the last part's ground impact smashes the floor and resumes route movement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LightGiver : Character
{
    [SerializeField] private FlickeringLight FlamePTFX;
    [SerializeField] private ChargeUpFX ChargeUpFX;
    [SerializeField] private Transform BeamTurret;
    [SerializeField] private ProjectilePool FlamePool;
    [SerializeField] private Transform ArmTerrainCollider;
    [SerializeField] private PooledPTFX PreExplodePTFX;
    [SerializeField] private Transform ExplodeCentreTrans;
    [SerializeField] private MeshRenderer BaseRenderer;
    [SerializeField] private GameObject FloorObj;
    [SerializeField] private GameObject FloorSmashedObj;
    [SerializeField] private PooledPTFX ExplodePTFX;
    [SerializeField] private PooledPTFX BowlFireExplosionPTFX;
    [SerializeField] private ExplodingPartManager GroundExplodingParts;
    [SerializeField] private Transform GroundExplodingPartsCentreTrans;
    [SerializeField] private GameObject[] GroundExplodeHideObjArray;
    [SerializeField] private SoundData BigFlameBurstSound;
    [SerializeField] private SoundData FrenzyFlameSound;

    [SerializeField] private DamageCollider FlameDamageCollider;

    [SerializeField] private bool KillTest;

    /// <summary>
    /// Flames in flight: FireFlameShot adds each one and FlameDestroyed removes it, so
    /// RunDeathAction can kill whichever remain.
    /// </summary>
    private List<Entity> FlameShotList { get; set; }
    /// <summary>
    /// Seconds between ring attacks in RoutineAttack; SetPhase sets it per difficulty for phases 0
    /// and 1 only.
    /// </summary>
    private float AttackInterval { get; set; }

    private bool ReadyToEnterFinalPhase { get; set; }

    protected override bool AddsToKillCount { get { return true; } }
    /// <summary>
    /// Counts exploded-part callbacks, never going past LightGiverBitGroundHitTotal.
    /// </summary>
    private int LightGiverBitExplodedCount { get; set; }
    private const int LightGiverBitGroundHitTotal = 5;

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        FlamePTFX.Initiate();
        ChargeUpFX.BaseInitiate(runnerStage);
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);
        ForceFacingDir(-1);
        AddPhases(0.78f, 0.36f);
        // A fresh list on each spawn, so tracking starts empty.
        FlameShotList = new List<Entity>();
        FlamePool.Initiate(RunnerStage, false);
        // Phase 0 sets the starting AttackInterval for the current difficulty.
        SetPhase(0);
        PersonalForward = MainRouteForward;
        FlamePTFX.Play();
        IsVisible = true;
    }

    public void ET_StartAI() // Event_Trigger
    {
        RunnerStage.RemoveVGuardChampion();
        AddBossBar(BossType.LightGiver, false);
        RunnerStage.ActivateXylasRage(true);
        EnableAllColliders(true);
        StartCoroutine(RoutineStartAI());
    }

    /// <summary>
    /// Extends the base so the flame damage collider switches on and off with the others.
    /// </summary>
    public override void EnableAllColliders(bool com)
    {
        base.EnableAllColliders(com);
        FlameDamageCollider.gameObject.SetActive(com);
    }

    IEnumerator RoutineStartAI()
    {
        // The IsAlive check keeps a boss that died during this wait from starting attacks.
        yield return new WaitForSeconds(2.5f);
        if (IsAlive)
        {
            StartCoroutine(RoutineAttack());
        }
    }

    IEnumerator RoutineAttack()
    {
        // Starting at 10 exceeds every AttackInterval set in SetPhase (at most 3.3), so the first
        // charge-up begins on the first updated frame.
        float timer = 10f;
        int state = 0;
        float chargeUpTime = 0.75f;
        int autoSpiralDir = 1;
        // state 0 waits, 1 charges up, and 3 means control has passed to the frenzy routines,
        // which ends this loop.
        while (IsAlive && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= AttackInterval)
                        {
                            // The phase is only checked when a wait finishes, so the switch to
                            // frenzy never interrupts a charge-up already under way.
                            if (PhaseCurrent < 2)
                            {
                                timer = 0f;
                                state++;
                                FlamePTFX.Stop();
                                ChargeUpFX.Play();
                            }
                            else
                            {
                                state = 3;
                                StartCoroutine(RoutineFrenzyAttack());
                                if (DifficultyLevel == DifficultyType.Hard)
                                {
                                    StartCoroutine(RoutineFrenzyBeam());
                                }
                            }
                        }
                        break;

                    case 1:
                        if (timer >= chargeUpTime)
                        {
                            int shotTotal = 10;
                            // 360 / 10 = 36 degrees between shots; the random start angle turns
                            // the whole ring differently each time.
                            float anglePerShot = 360f / shotTotal;
                            float startAngle = Random.Range(0f, 360f);
                            Vector3 firePoint = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                            RunnerStage.ShakeCamera(0.12f, 0.22f);
                            SoundPlayer.PlaySound(BigFlameBurstSound);
                            for (int i = 0; i < shotTotal; i++)
                            {
                                float fireAngle = startAngle + (anglePerShot * i);
                                FireFlameShot(firePoint, fireAngle, autoSpiralDir);
                            }
                            // Flips the AutoSpiralDir handed to the next ring's flames, so
                            // consecutive rings get opposite values.
                            autoSpiralDir = -autoSpiralDir;
                            ChargeUpFX.Stop();
                            FlamePTFX.Play();
                            timer = 0f;
                            state = 0;
                        }
                        break;
                }
            }
            yield return null;
        }

        // Dying mid charge-up leaves the charge effect playing, so it is stopped here; leaving
        // through state 3 happens only from state 0, after ChargeUpFX has already been stopped.
        if (!IsAlive)
        {
            ChargeUpFX.Stop();
        }
    }

    IEnumerator RoutineFrenzyAttack()
    {
        float timer = 0f;
        // 0.11 seconds gives about 9 shots per second, each turned 35 degrees from the last; e.g.
        // 350 becomes 385, which wraps to 25.
        float frenzyShotInterval = 0.11f;
        float frenzyShotAngle = Random.Range(0f, 360f);
        int autoSpiralDir = 1;
        // The looper fades in here and fades out once the boss dies; DestroyOnFadeOut is set first
        // so it is removed when the fade ends.
        SoundLooper soundLooper = RunnerStage.CreateSoundLooper(FrenzyFlameSound, transform, false);
        soundLooper.FadeIn(0.15f);
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= frenzyShotInterval)
                {
                    timer = 0f;
                    Vector3 firePoint = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                    FireFlameShot(firePoint, frenzyShotAngle, autoSpiralDir);
                    frenzyShotAngle += 35f;
                    if (frenzyShotAngle >= 360f)
                    {
                        frenzyShotAngle -= 360f;
                    }
                }
            }
            yield return null;
        }
        soundLooper.DestroyOnFadeOut = true;
        soundLooper.FadeOut(0.5f);
    }

    /// <summary>
    /// A null from the pool means no flame is available, and that shot is skipped. The direction
    /// rotates Vector3.up by fireAngle about PersonalForward, so angle 0 fires straight up and
    /// other angles sweep around the plane facing forward. The unregister callback is set before
    /// firing so FlameShotList can drop the flame whenever it ends.
    /// </summary>
    void FireFlameShot(Vector3 firePoint, float fireAngle, int autoSpiralDir)
    {
        Projectile flameShot = FlamePool.PullProjectile();
        if (flameShot != null)
        {
            Vector3 dir = Quaternion.AngleAxis(fireAngle, PersonalForward) * Vector3.up;
            flameShot.EntityUnregisteredFunction = FlameDestroyed;
            FlameShotList.Add(flameShot);
            flameShot.Fire(firePoint, dir, PersonalForward, transform, AttackerType.Enemy, 0f);
            flameShot.AutoSpiralDir = autoSpiralDir;
        }
    }

    IEnumerator RoutineFrenzyBeam()
    {
        float timer = 0f;
        int state = 0;
        LaserBeam aimingLaser = null;
        // Computed once before the loop and reused for every aim.
        Vector3 turretAxisPos = RunnerStage.GetAxisPos(BeamTurret.transform.position, Vector3.up, PersonalRight);
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        // Each cycle waits 2 seconds, aims the turret and shows a laser sight,
                        // then 1.2 seconds later swaps the sight for a rail cannon beam: one shot
                        // every 3.2 seconds.
                        if (timer >= 2f)
                        {
                            Vector3 targetPos = EnemyControl.TargetAxisPosition;
                            Vector2 aimVector = EnemyControl.DirToTargetBezLimit(turretAxisPos, targetPos);
                            // Turns the aim angle into a rotation about PersonalForward: an angle
                            // of 270 from GetAngle gives a rotation of 0.
                            float angleChange = 270f - Calculations.GetAngle(aimVector);
                            BeamTurret.transform.rotation = Quaternion.AngleAxis(angleChange, PersonalForward);
                            aimingLaser = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, BeamTurret, 1f, true, false, 0f, null);
                            timer = 0f;
                            state++;
                        }
                        break;

                    case 1:
                        if (timer >= 1.2f)
                        {
                            if(aimingLaser)
                            {
                                aimingLaser.Stop();
                                aimingLaser = null;
                            }
                            RunnerStage.FirePooledLaserBeam(PooledProjectileType.TankRailCannon, BeamTurret, 1f, true, false, 0f, null);
                            timer = 0f;
                            state = 0;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Death can end the loop mid-aim, while the sight is still showing.
        if (aimingLaser != null && aimingLaser.IsFiring)
        {
            aimingLaser.Stop();
        }
    }

    /// <summary>
    /// Phase 2 sets no interval; instead, RoutineAttack moves to the frenzy routines once
    /// PhaseCurrent reaches 2.
    /// </summary>
    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);
        switch (phase)
        {
            case 0:
                switch (DifficultyLevel)
                {
                    case DifficultyType.Easy:
                        AttackInterval = 3.3f;
                        break;

                    case DifficultyType.Normal:
                        AttackInterval = 3f;
                        break;

                    case DifficultyType.Hard:
                        AttackInterval = 2.4f;
                        break;
                }
                break;

            case 1:
                switch (DifficultyLevel)
                {
                    case DifficultyType.Easy:
                        AttackInterval = 2.8f;
                        break;

                    case DifficultyType.Normal:
                        AttackInterval = 2.25f;
                        break;

                    case DifficultyType.Hard:
                        AttackInterval = 1.7f;
                        break;
                }
                break;

            case 2:
                ReadyToEnterFinalPhase = true;
                break;
        }
    }

    /// <summary>
    /// Set by FireFlameShot as each flame's EntityUnregisteredFunction.
    /// </summary>
    void FlameDestroyed(Entity flameShot)
    {
        if (FlameShotList.Contains(flameShot))
        {
            FlameShotList.Remove(flameShot);
        }
    }

#region Death
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        // Iterates over a copy because killing a flame may call FlameDestroyed, which removes it
        // from FlameShotList and would break a foreach over the original list.
        List<Entity> flameCopyList = new List<Entity>(FlameShotList);
        if (flameCopyList.Count > 0)
        {
            foreach (Entity flameShot in flameCopyList)
            {
                flameShot.Kill();
            }
        }
        MeshFX.DamageFlash();
        FlamePTFX.Stop();
        PreExplodePTFX.Go(RunnerStage);
        StartCoroutine(RoutineExplode());
    }

    IEnumerator RoutineExplode()
    {
        // The pre-explosion effect and damage flash started in RunDeathAction play for 2.5 seconds
        // before the burst.
        yield return new WaitForSeconds(2.5f);
        RunnerStage.AutoMoveToNextNode(2f);
        HitColliders[0].SetLayer(Constants.Layers.Default);
        ArmTerrainCollider.gameObject.SetActive(false);
        FlamePTFX.Stop();
        ExplodePTFX.Go(RunnerStage);
        RunnerStage.ActivateXylasRage(false);
        RunnerStage.CreateStandardBloomExplosion();
        RunnerStage.DramaticSlowDown(0.85f);
        MeshFX.StopDamageFlash();
        PreExplodePTFX.Stop();
        DamageData dir = new DamageData();
        // Blast direction is up, tilted 7.5 degrees about PersonalForward.
        dir.HitDir3D = Quaternion.AngleAxis(7.5f, PersonalForward) * Vector3.up;
        ExplodingPartManager.SetExplodedFunction(LightGiverBitExploded);
        // Order matters: SetExplodedFunction gives every part the shared callback first, then the
        // last part in the list is switched to BowlHitGround.
        ExplodingPartManager.ExplodingPartList[ExplodingPartManager.ExplodingPartList.Count - 1].ExplodedFunction = BowlHitGround;
        ExplodingPartManager.Explode(RunnerStage, ExplodeCentreTrans.transform.position, dir, false);
        IsVisible = false;
        BaseRenderer.enabled = true;
    }

    void LightGiverBitExploded(Vector3 impactPoint)
    {
        if (LightGiverBitExplodedCount < LightGiverBitGroundHitTotal)
        {
            LightGiverBitExplodedCount++;
        }
    }

    void BowlHitGround(Vector3 impactPoint)
    {
        FloorSmashedObj.gameObject.SetActive(true);
        FloorObj.gameObject.SetActive(false);
        RunnerStage.DramaticSlowDown(0.5f);
        BowlFireExplosionPTFX.transform.position = impactPoint;
        BowlFireExplosionPTFX.Go(RunnerStage);
        GroundExplodingParts.Explode(RunnerStage, GroundExplodingPartsCentreTrans.position, default(DamageData));
        RunnerStage.CamStage.CamFX.BloomExplosion(new BloomExplosionData(20f, 8f, 0.2f, 0.6f, 0.7f, BloomColourType.Purple, null));
        // Null entries in the array are skipped.
        foreach (GameObject groundHideObj in GroundExplodeHideObjArray)
        {
            if (groundHideObj != null)
            {
                groundHideObj.gameObject.SetActive(false);
            }
        }
        StartCoroutine(RoutineFinish());
    }

    IEnumerator RoutineFinish()
    {
        // Waits 1.5 seconds after the floor breaks before the route moves on.
        yield return new WaitForSeconds(1.5f);
        RunnerStage.ContinueRouteMovement(1.5f);
    }
#endregion
}
