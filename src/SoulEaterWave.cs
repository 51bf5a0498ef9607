/*
 * A projectile wave that travels through the stage's screen plane, grows each time it damages
 * something, and loses speed as it grows. Initiate caches the particle settings once. Go starts a
 * shot and two coroutines: a fixed-step loop that moves the Rigidbody and checks a central overlap
 * sphere for hits, and a per-frame loop that eases Size toward SizeTarget and updates the speed
 * multiplier. Hits from the central check and from the DamageColliderTicker's ImpactFunction both
 * raise SizeTarget, and UpdateSize derives speed, particle and collider scale from Size. When its
 * view rectangle leaves the camera plane, the wave fades, returns itself to WA_SoulEater and goes
 * Off, which ends both loops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoulEaterWave : MonoBehaviour
{
    [SerializeField]
    private Rigidbody RB;
    [SerializeField]
    private GameObject MuzzleFlareObj;
    [SerializeField]
    private ParticleSystem[] PTFXArray;

    [SerializeField]
    private ParticleSystem WavePTFX;
    [SerializeField]
    private ParticleSystem SkullsPTFX;
    [SerializeField]
    private ParticleSystem TrailPTFX;
    [SerializeField]
    private DamageCollider CentralCollider;
    [SerializeField]
    private Transform CentralHitPointTrans;
    [SerializeField]
    private DamageColliderTicker DamageCollider;
    [SerializeField]
    private ShakeInstruction FireShakeInstruction;

    [SerializeField]
    private SoundData FireSound;
    [SerializeField]
    private SoundData CentralImpactSound;

    [SerializeField]
    private ShakeInstruction CentralImpactShake;


    /// <summary>
    /// ParticleSystem modules are handle structs, so setting properties on these cached copies
    /// changes the live particle systems.
    /// </summary>
    private ParticleSystem.MainModule WaveMainModule;

    private ParticleSystem.EmissionModule SkullEmissionModule;
    private ParticleSystem.ShapeModule SkullShapeModule;

    private ParticleSystem.MainModule TrailMainModule;
    private ParticleSystem.ShapeModule TrailShapeModule;

    private const float FadeOutDuration = 1f;

    private enum SoulEaterWaveState
    {
        Off,
        Firing,
        Fading
    }
    private SoulEaterWaveState State { get; set; }

    private RunnerStage RunnerStage { get; set; }
    /// <summary>
    /// Camera plane rectangle used to detect when the wave has left the screen.
    /// </summary>
    private Rect CameraPlaneRect { get { return RunnerStage.ScreenController.CameraPlaneRect; } }
    private Vector2 ViewSize { get; set; }
    /// <summary>
    /// Size of the wave's visibility rectangle; UpdateSize sets it to 3 × Size on each side.
    /// </summary>
    private Vector2 ViewSizeHalf { get; set; }

    /// <summary>
    /// Cached once in Initiate so each fade does not allocate a new WaitForSeconds.
    /// </summary>
    private YieldInstruction YieldFadeOut { get; set; }

    private WA_SoulEater WASoulEater { get; set; }
    private MuzzleFlare MuzzleFlare { get; set; }
    private float Size { get; set; }
    [SerializeField]
    private float SizeMax = 3.5f;
    private float _SizeTarget;
    /// <summary>
    /// Clamped between SizeMin and SizeMax, so growth stops at the cap; for example, 3.4 plus 0.225
    /// becomes 3.5, not 3.625.
    /// </summary>
    private float SizeTarget
    {
        get { return _SizeTarget; }
        set { _SizeTarget = Mathf.Clamp(value, SizeMin, SizeMax); }
    }
    private float SpeedCurrent { get; set; }
    private float SkullEmissionBase { get; set; }
    private float SkullRadiusBase { get; set; }
    private float[] TrailSpeedBase { get; set; }
    private float[] TrailSizeBase { get; set; }
    private float TrailRadiusBase { get; set; }

    private const float SizeMin = 1f;
    /// <summary>
    /// +1 or -1; multiplies the route's right direction to set which way the wave faces.
    /// </summary>
    private int Dir { get; set; }
    private const float SpeedStart = 10f;
    private const float SpeedLossPerUnitOfScale = 0.75f;
    private float SpeedMultiplier { get; set; }
    /// <summary>
    /// Seconds of slow-down left after a critical-slash hit; while it is above zero the speed
    /// multiplier eases toward 0.6.
    /// </summary>
    private float SlowDownCounter { get; set; }
    private const float SlowDownDuration = 0.15f;
    private const float SpeedUpDuration = 0.8f;
    private const float SlowDownSpeedMultiplierTarget = 0.6f;
    /// <summary>
    /// Must run before Go. The base particle values are read once, so UpdateSize scales from fixed
    /// bases instead of compounding its own previous results. The muzzle flare is a separate
    /// instance created here and destroyed in Remove.
    /// </summary>
    public void Initiate(RunnerStage runnerStage, WA_SoulEater soulEater)
    {
        WASoulEater = soulEater;
        RunnerStage = runnerStage;

        WaveMainModule = WavePTFX.main;

        SkullEmissionModule = SkullsPTFX.emission;
        SkullEmissionBase = SkullEmissionModule.rateOverTime.constant;

        TrailMainModule = TrailPTFX.main;

        TrailShapeModule = TrailPTFX.shape;

        SkullShapeModule = SkullsPTFX.shape;
        SkullRadiusBase = SkullShapeModule.radius;

        TrailSpeedBase = new float[] { TrailMainModule.startSpeed.constantMin, TrailMainModule.startSpeed.constantMax };
        TrailSizeBase = new float[] { TrailMainModule.startSize.constantMin, TrailMainModule.startSize.constantMax };
        TrailRadiusBase = TrailShapeModule.radius;

        EnablePTFX(false);
        YieldFadeOut = new WaitForSeconds(FadeOutDuration);

        DamageCollider.ActivateEntityList();

        MuzzleFlare = Instantiate(MuzzleFlareObj).GetComponent<MuzzleFlare>();
        MuzzleFlare.InitiatePooled(RunnerStage);

        // The damage collider stays inactive until Go fires the wave.
        DamageCollider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored unless the wave is Off, so a wave in flight or still fading cannot be refired. dirV3
    /// becomes the screen-plane direction through the Vector2 conversion when passed to the fixed
    /// loop.
    /// </summary>
    public void Go(Vector3 pos3D, Vector3 dirV3, int dir, Transform muzzleFlareTrans)
    {
        if (State == SoulEaterWaveState.Off)
        {
            Dir = dir;
            SpeedMultiplier = 1f;
            SlowDownCounter = 0f;

            RunnerStage.SoundPlayer.PlaySound(FireSound);

            var rotation = Quaternion.LookRotation(RunnerStage.MainRouteData.RightDir * Dir);
            MuzzleFlare.Go(muzzleFlareTrans, pos3D, rotation, RunnerStage);

            State = SoulEaterWaveState.Firing;

            RunnerStage.ShakeCamera(FireShakeInstruction);

            // 2D position that the fixed loop advances and maps back to 3D on each step.
            var pos = (Vector2)RunnerStage.GetCamConnectedPosition(pos3D);

            // Interpolation is switched off while the transform is written directly, so the
            // Rigidbody does not interpolate from its previous spot to the firing point; it is
            // switched back on for the smooth movement that follows.
            RB.interpolation = RigidbodyInterpolation.None;
            transform.position = pos3D;
            transform.rotation = rotation;
            RB.interpolation = RigidbodyInterpolation.Interpolate;

            DamageCollider.gameObject.SetActive(true);
            // Cleared so targets hit on a previous shot can be damaged again; ImpactFunction sends
            // this collider's damage reports to HitTarget.
            DamageCollider.EntityList.Clear();
            DamageCollider.ImpactFunction = HitTarget;

            // Starts at 0.1 and grows to SizeMin at 5 units per second, which takes about 0.18
            // seconds.
            SizeTarget = SizeMin;
            Size = 0.1f;
            UpdateSize();

            EnablePTFX(true);

            StartCoroutine(RoutineUpdateFixed(pos, dirV3));
            StartCoroutine(RoutineUpdateNonFixed());
        }
    }
    /// <summary>
    /// Runs once per frame on scaled deltaTime and pauses while Stage.CanUpdate is false.
    /// </summary>
    private IEnumerator RoutineUpdateNonFixed()
    {
        float growthRate = 5f;
        while (State != SoulEaterWaveState.Off)
        {
            if (Stage.CanUpdate)
            {
                if (Size != SizeTarget)
                {
                    Size = Mathf.MoveTowards(Size, SizeTarget, Time.deltaTime * growthRate);
                    UpdateSize();
                }
                if (SlowDownCounter > 0f)
                {
                    // Moves toward 0.6 at a rate of 1 / 0.15 per second, so a full-speed wave
                    // reaches 0.6 in 0.06 seconds; afterwards it recovers to 1 in about 0.32
                    // seconds.
                    SpeedMultiplier = Mathf.MoveTowards(SpeedMultiplier, SlowDownSpeedMultiplierTarget, Time.deltaTime / SlowDownDuration);
                    SlowDownCounter = Mathf.MoveTowards(SlowDownCounter, 0f, Time.deltaTime);
                }
                else
                {
                    if (SpeedMultiplier < 1f)
                    {
                        SpeedMultiplier = Mathf.MoveTowards(SpeedMultiplier, 1f, Time.deltaTime / SpeedUpDuration);
                    }
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// Each iteration waits on the stage's fixed-update yield, so movement and the overlap checks
    /// run in step with physics.
    /// </summary>
    private IEnumerator RoutineUpdateFixed(Vector2 screenPos, Vector2 dir)
    {
        // Local to this run, so each entity takes at most one central hit per shot.
        List<Entity> entityHitList = new List<Entity>();
        float hitRadius = 1.1f;
        while (State != SoulEaterWaveState.Off)
        {
            if (Stage.CanUpdate)
            {
                // Moves along dir at the wave's speed minus CamRamSpeed; for example, SpeedCurrent
                // 10, multiplier 1 and CamRamSpeed 3 give 7 units per second.
                screenPos += (dir * ((SpeedCurrent * SpeedMultiplier) - RunnerStage.CamRamSpeed)) * Time.deltaTime;

                // Checked only while Firing, so FadeOut runs once; while Fading, the wave keeps
                // moving until State becomes Off.
                if(State == SoulEaterWaveState.Firing)
                {
                    // Rectangle centred on screenPos; at Size 1 it is 3 × 3, and once it no longer
                    // overlaps the camera plane the wave fades.
                    var rect = new Rect(screenPos - ViewSizeHalf, ViewSize);
                    if (CameraPlaneRect.Overlaps(rect) == false)
                    {
                        FadeOut();
                    }
                }

                var rotation = Quaternion.LookRotation(RunnerStage.MainRouteData.RightDir * Dir);

                RB.MovePosition(RunnerStage.GetPosition3D(screenPos));
                RB.MoveRotation(rotation);

                // Overlap sphere of radius 1.1 around the central hit point; trigger colliders are
                // included.
                var cast = Physics.OverlapSphere(CentralHitPointTrans.transform.position, hitRadius, RunnerStage.ReferenceHolder.LayerMaskEnemyHit, QueryTriggerInteraction.Collide);

                if (cast.Length > 0)
                {
                    foreach (var item in cast)
                    {
                        var hitCollider = item.GetComponent<HitCollider>();

                        if (hitCollider)
                        {
                            // The central check skips colliders that can be penetrated.
                            if (hitCollider.CanBePenetrated == false)
                            {
                                var entity = hitCollider.Parent;
                                if (entity.InHitView)
                                {
                                    if (entityHitList.Contains(entity) == false)
                                    {
                                        entityHitList.Add(entity);

                                        var result = CentralCollider.Collision(hitCollider, CentralHitPointTrans.transform.position, dir);

                                        if (result == HitResultType.Success)
                                        {
                                            RunnerStage.SoundPlayer.PlaySound(CentralImpactSound, CentralHitPointTrans.transform.position);
                                            RunnerStage.CreatePooledPTFX(PooledPTFXType.SoulEaterCentralImpact, CentralHitPointTrans.transform.position, rotation);
                                            RunnerStage.ShakeCamera(CentralImpactShake, CentralHitPointTrans.transform.position);

                                            // A successful central hit grows the wave by the same
                                            // 0.225 step that HitTarget uses.
                                            SizeTarget += 0.225f;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }
    /// <summary>
    /// Stops the particles and damage at once, while movement continues until RoutineFadeOut sets
    /// State to Off after FadeOutDuration.
    /// </summary>
    private void FadeOut()
    {
        EnablePTFX(false);
        State = SoulEaterWaveState.Fading;

        DamageCollider.gameObject.SetActive(false);

        StartCoroutine(RoutineFadeOut());
    }
    private IEnumerator RoutineFadeOut()
    {
        yield return YieldFadeOut;

        // The wave is handed back only if a WA_SoulEater was given in Initiate.
        if (WASoulEater != null)
        {
            DamageCollider.gameObject.SetActive(false);
            WASoulEater.ReturnWave(this);
        }

        // Off ends both update loops on their next check and lets Go fire again.
        State = SoulEaterWaveState.Off;
    }
    /// <summary>
    /// Called through the ticker's ImpactFunction. Only positive damage grows the wave; for
    /// example, three hits take SizeTarget from 1 to 1.675.
    /// </summary>
    private void HitTarget(DamageData damageData)
    {
        if (damageData.FinalDamage > 0)
        {
            SizeTarget += 0.225f;
            var pooledPTFX = WASoulEater.ImpactPool.PullPTFX();
            // The pool can return null, in which case no impact effect is shown.
            if (pooledPTFX != null)
            {
                pooledPTFX.Go(damageData.HitPoint, RunnerStage.MainRouteData.Rotation);
            }

            if(damageData.HardnessType == ColliderHardnessType.CauseCriticalSlash)
            {
                // A critical slash slows the wave for one damage-tick interval, measured in
                // seconds of scaled time.
                SlowDownCounter = DamageCollider.DamageTickInterval;
            }
        }
    }
    /// <summary>
    /// Everything is derived from Size; for example, at Size 2: speed 9.25, trail speed and size ×
    /// 1.3, trail radius × 1.8, skull emission and radius × 2, collider scale 4 at z -2, and a 6 ×
    /// 6 view rectangle. At SizeMax 3.5, speed is 8.125.
    /// </summary>
    private void UpdateSize()
    {
        SpeedCurrent = SpeedStart - ((Size - 1f) * SpeedLossPerUnitOfScale);

        var trailMultiplier = 1f + ((Size - 1f) * 0.3f);


        var speedMinMaxCurve = new ParticleSystem.MinMaxCurve(TrailSpeedBase[0] * trailMultiplier, TrailSpeedBase[1] * trailMultiplier);
        TrailMainModule.startSpeed = speedMinMaxCurve;
        var sizeMinMaxCurve = new ParticleSystem.MinMaxCurve(TrailSizeBase[0] * trailMultiplier, TrailSizeBase[1] * trailMultiplier);
        TrailMainModule.startSize = sizeMinMaxCurve;
        // The trail radius grows by 0.8 per unit above 1, using SpeedUpDuration's value as the
        // factor.
        TrailShapeModule.radius = TrailRadiusBase * (1f + ((Size - 1f) * SpeedUpDuration));

        SkullEmissionModule.rateOverTime = SkullEmissionBase * Size;
        SkullShapeModule.radius = SkullRadiusBase * Size;

        var waveScale = Size;
        WavePTFX.transform.localScale = new Vector3(waveScale, waveScale, waveScale);

        var scale = Size * 2f;
        DamageCollider.transform.localScale = new Vector3(scale, scale, scale);
        // Moves the collider back along local z by Size, so it trails further behind as the wave
        // grows.
        DamageCollider.transform.localPosition = new Vector3(0f, 0f, -Size);

        var damageColliderScale = Size * 3f;
        ViewSize = new Vector2(damageColliderScale, damageColliderScale);
        ViewSizeHalf = ViewSize * 0.5f;
    }
    /// <summary>
    /// true plays every particle system in PTFXArray and false stops them.
    /// </summary>
    private void EnablePTFX(bool com)
    {
        foreach (var item in PTFXArray)
        {
            if (com) { item.Play(); } else { item.Stop(); }
        }
    }
    /// <summary>
    /// The muzzle flare was instantiated separately in Initiate, so it is destroyed explicitly
    /// here.
    /// </summary>
    public void Remove()
    {
        Destroy(MuzzleFlare.gameObject);
        Destroy(gameObject);
    }
}
