/*
 * Runs a cannon that belongs to a larger boss, keeping it hidden and unhittable until Activate
 * wakes it. From then on it tracks the player and fires a laser beam on a repeating cycle.
 * Activate passes phase values to AddPhases, sets phase 0 and starts the wake-up coroutine.
 * Wake-up enables the health bar and colliders, then turns on aiming and the four-state attack
 * loop. SetPhase sets the wait before each shot, and the attack loop reads it every frame. On
 * death, RunDeathAction notifies the parent and the attack loop shuts its beam down. After a pause
 * the loop explodes the cannon, and Explode then reports CannonPhaseFinished to the parent.
 */
using UnityEngine;

public class GorgorothCannon : Character
{
    [SerializeField]
    private Gorgoroth Parent;

    [SerializeField]
    private GameObject BeamObj;

    [SerializeField]
    private ChargeUpFX ChargeUp;

    [SerializeField]
    private PooledPTFX StartUpPTFX;

    [SerializeField]
    private ParticleSystem HeavyDamagePTFX;

    [SerializeField]
    private Material DestroyedMaterial;

    [SerializeField]
    private PooledPTFX DeathPTFXLoop;

    [SerializeField]
    private ParticleSystem ExplodePTFX;

    [SerializeField]
    private ParticleSystem LeakingPTFX;

    [SerializeField]
    private CapsuleCollider CapsuleCollider;

    [SerializeField]
    private Transform ExplodingPartCentreTrans;

    /// <summary>
    /// Pitch range in degrees for the barrel; the aiming clamp in the attack loop uses the same -10
    /// and 65 values as literals.
    /// </summary>
    private const float AimAngleLower = -10f;

    private const float AimAngleUpper = 65f;

    /// <summary>
    /// SmoothDamp velocity for the barrel angle. It must live in a field so the smoothing carries
    /// over between frames.
    /// </summary>
    private float CannonAngleVelRef;

    /// <summary>
    /// While false, TargetAngle stops updating and the barrel keeps easing toward the last target.
    /// </summary>
    public bool CanAim { get; set; }

    private float TargetAngle { get; set; }

    private float Angle { get; set; }

    private float ShotInterval { get; set; }

    /// <summary>
    /// Hidden with colliders off, so nothing can hit the cannon before Activate's wake-up routine
    /// re-enables them.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        EnableAllColliders(com: false);
        IsVisible = false;
    }

    /// <summary>
    /// Only shows the cannon; the colliders stay off until the wake-up routine.
    /// </summary>
    public override void Spawn(SpawnType spawnType)
    {
        IsVisible = true;
    }

    public void Activate()
    {
        ChargeUp.BaseInitiate(RunnerStage);
        // With SetPhase below, phase 0/1/2 give shot intervals of 4, 3.2 and 2.4 seconds.
        AddPhases(new float[2] { 0.6f, 0.3f });
        SetPhase(0);
        StartCoroutine(RoutineWakeUp());
    }

    /// <summary>
    /// Staged start: after 0.5 s it plays effects, adds the health bar and enables colliders, so
    /// the cannon becomes hittable only once its bar exists. After another 0.5 s it begins aiming
    /// and attacking.
    /// </summary>
    private System.Collections.IEnumerator RoutineWakeUp()
    {
        yield return new WaitForSeconds(0.5f);
        StartUpPTFX.Go(RunnerStage, playSound: true);
        SoundPlayer.MusicController.PlayMiniBossMusic();
        AddMiniHealthBar(MiniHealthBarWidthType.Large, new Vector3(0f, 2f, 0f));
        EnableAllColliders(com: true);
        yield return new WaitForSeconds(0.5f);
        CanAim = true;
        StartCoroutine(RoutineAttack());
    }

    private System.Collections.IEnumerator RoutineAttack()
    {
        float count = 0f;
        int state = 0;
        float chargeDuration = 1.25f;
        float fireDuration = 2f;
        float afterFireWait = 0.7f;
        // One beam instance is made per attack routine and reused for every shot.
        LaserBeam laserBeam = Object.Instantiate(BeamObj).GetComponent<LaserBeam>();
        laserBeam.Initiate(RunnerStage, AttackerType.Enemy);
        // A laser sight pulled from the pool each cycle. It can be null, so every use is
        // null-checked.
        LaserBeam target = null;
        float aimDurationHigh = 0.5f;
        float aimDurationLow = 0.9f;
        float aimDurationFiring = 4.5f;
        // This smoothing time is so long that the barrel almost holds still during the cooldown
        // state.
        float aimDurationAfterFiring = 100f;
        float aimDuration = aimDurationHigh;
        // While the stage can't update, timers and state freeze, but the coroutine keeps yielding.
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                if (CanAim)
                {
                    Vector2 direction = Calculations.GetDirBetween2Vectors(AxisPosition, RunnerStage.Player.AxisPosition);
                    // The player direction's angle is shifted by 90 and clamped, so a player
                    // outside the range holds the barrel at the nearest limit.
                    TargetAngle = Mathf.Clamp(Calculations.GetAngle(direction) + 90f, -10f, 65f);
                }
                Angle = Mathf.SmoothDamp(Angle, TargetAngle, ref CannonAngleVelRef, aimDuration);
                base.transform.localEulerAngles = new Vector3(Angle, -90f, 180f);
                count += Time.deltaTime;
                // States run wait → charge → fire → cooldown → wait. At phase 0 one cycle is 4 +
                // 1.25 + 2 + 0.7 = 7.95 s; at phase 2 it is 2.4 + 1.25 + 2 + 0.7 = 6.35 s.
                switch (state)
                {
                    case 0:
                        if (count >= ShotInterval)
                        {
                            count = 0f;
                            state++;
                            aimDuration = aimDurationLow;
                            target = RunnerStage.ProjectilePoolDictionary[PooledProjectileType.LaserSight].PullLaser();
                            if (target != null)
                            {
                                target.Fire(Turret);
                            }
                            ChargeUp.Play();
                        }
                        break;
                    case 1:
                        if (count >= chargeDuration)
                        {
                            count = 0f;
                            state++;
                            aimDuration = aimDurationFiring;
                            laserBeam.Fire(Turret);
                            if (target != null)
                            {
                                target.Stop();
                            }
                            ChargeUp.Stop();
                        }
                        break;
                    case 2:
                        if (count >= fireDuration)
                        {
                            laserBeam.Stop();
                            aimDuration = aimDurationAfterFiring;
                            count = 0f;
                            state++;
                        }
                        break;
                    case 3:
                        if (count >= afterFireWait)
                        {
                            count = 0f;
                            state = 0;
                            aimDuration = aimDurationHigh;
                        }
                        break;
                }
            }
            yield return null;
        }
        // After death, the sight, beam and charge-up are stopped so none keep running. The cannon
        // explodes 2.35 s later.
        if (target != null)
        {
            target.Stop();
        }
        laserBeam.Stop();
        ChargeUp.Stop();
        yield return new WaitForSeconds(2.35f);
        Explode();
    }

    /// <summary>
    /// Switches the cannon to its wrecked state. The first mesh gets the destroyed material and the
    /// leak effect starts, which FallOff later stops. The turret is moved and the capsule reshaped,
    /// then the parent is told the cannon phase is over.
    /// </summary>
    public override void Explode(Vector3 explodePoint)
    {
        MeshFX.StopDamageFlash();
        base.Explode(explodePoint);
        ExplodePTFX.Play();
        DeathPTFXLoop.Stop(0.2f);
        MeshFX.MeshList[0].Renderer.material = DestroyedMaterial;
        LeakingPTFX.Play();
        RunnerStage.BossExplode(GorePoint);
        // Keeps the turret's local y, but sets x to 0 and z to 2.
        Turret.transform.localPosition = new Vector3(0f, Turret.transform.localPosition.y, 2f);
        CapsuleCollider.height = 4f;
        CapsuleCollider.center = new Vector3(CapsuleCollider.center.x, CapsuleCollider.center.y, 1f);
        Parent.CannonPhaseFinished();
    }

    /// <summary>
    /// Final breakup: an explosion effect and sound, the leak stopped, and exploding parts thrown
    /// from ExplodingPartCentreTrans with default damage data.
    /// </summary>
    public void FallOff()
    {
        RunnerStage.CreatePooledPTFX(PooledExplosionPTFX.PooledPTFX, CentralPoint, Quaternion.identity);
        SoundPlayer.PlaySound(ExplodeSound, GorePoint);
        LeakingPTFX.Stop();
        ExplodingPartManager.Explode(RunnerStage, ExplodingPartCentreTrans.transform.position, default(DamageData), isLightExplosion: false);
    }

    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);
        // Each phase step cuts the wait by 0.8 s: phase 1 gives 4 - 0.8 = 3.2 s.
        ShotInterval = 4f - (float)phase * 0.8f;
        if (phase == 2)
        {
            HeavyDamagePTFX.Play();
        }
    }

    /// <summary>
    /// The heavy-damage effect started in phase 2 stops here. The parent is notified, and the death
    /// loop effect runs until Explode stops it.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        HeavyDamagePTFX.Stop();
        Parent.CannonDefeated();
        MeshFX.DamageFlash();
        DeathPTFXLoop.Go(RunnerStage, playSound: true);
    }
}
