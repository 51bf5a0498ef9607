/*
 * Drives a dragon boss's energy shot in three modes, chosen by which launch method is called and
 * by the serialized ShotType. Launch sends a body shot along a curved path toward a target point.
 * Once it passes the battle centre, it releases a staggered column of mini shots from a
 * caller-supplied array, and each of those runs its own movement through LaunchMiniShot.
 * LaunchMouthShot grows and advances a shot until it has travelled far enough or nears terrain,
 * then fires fanned projectile volleys. All movement coroutines advance only while Stage.CanUpdate
 * is true, and RunDeathAction picks effects and cleanup by ShotType.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragonCoreShot : Entity
{
    /// <summary>
    /// Picks the death effects in RunDeathAction; it does not pick the launch path, which depends
    /// on the method called.
    /// </summary>
    private enum DragonCoreShotType
    {
        Body,
        Mouth,
        DemonSkulls,
    }

    [SerializeField] private ParticleSystem PTFX;
    [SerializeField] private FlickeringLight FlickeringLight;
    [SerializeField] private LightControl Light;
    [SerializeField] private SoundData FireSound;
    [SerializeField] private DamageCollider DamageCollider;
    [SerializeField] private PooledPTFX ExplodePTFX;

    /// <summary>
    /// Must match how the instance is launched, because RunDeathAction only destroys Body and Mouth
    /// shots.
    /// </summary>
    [SerializeField] private DragonCoreShotType ShotType;
    /// <summary>
    /// Origin of the mouth shot's projectile volleys; it is also passed as the owner to
    /// FirePooledProjectile.
    /// </summary>
    [SerializeField] private Transform Turret;
    [SerializeField] private SoundData DemonSkullLaunchSound;

    /// <summary>
    /// Accumulated only by the mouth shot, and compared against its 3.5 and 12 unit thresholds.
    /// </summary>
    private float DistanceTravelled { get; set; }

    /// <summary>
    /// The light components are optional here, so each is initiated only when assigned.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (FlickeringLight != null)
        {
            FlickeringLight.Initiate();
        }

        if (Light != null)
        {
            Light.Initiate();
        }
    }

    /// <summary>
    /// The array must hold at least as many shots as the current difficulty's skull count, because
    /// each skull is taken from it by launch order.
    /// </summary>
    public void Launch(DragonCoreShot[] coreMiniShotArray, Vector3 battleCentre, Vector3 startPoint, Vector3 targetPoint, 
        Vector3 shotDir, float duration, Vector3 forward)
    {
        PersonalForward = forward;
        PTFX.Play();
        FlickeringLight.Play();
        SoundPlayer.PlaySound(FireSound);

        RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.25f);
        RunnerStage.ShakeCamera(0.4f, 0.5f);
        transform.position = startPoint;
        RB.interpolation = RigidbodyInterpolation.Interpolate;
        ExplodePTFX.Initiate(null, RunnerStage);
        StartCoroutine(RoutineMoveToTarget(coreMiniShotArray, battleCentre, startPoint, targetPoint, shotDir, duration));
    }

    /// <summary>
    /// Progress runs from 0 to 1 at 1/duration per second of updated time. Meanwhile the lerp's
    /// start height moves toward the target height at 1 unit per second, so the path bends
    /// vertically instead of running straight. The shot is killed once progress reaches 1.
    /// </summary>
    private IEnumerator RoutineMoveToTarget(DragonCoreShot[] coreMiniShotArray, Vector3 battleCentre, 
        Vector3 startPoint, Vector3 targetPoint, Vector3 dir, float duration)
    {
        float timer = 0.0f;
        bool hasLaunchedDemonSkulls = false;

        while (timer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1.0f, Time.deltaTime / duration);
                startPoint.y = Mathf.MoveTowards(startPoint.y, targetPoint.y, Time.deltaTime * 1.0f);
                var targetPos = Vector3.Lerp(startPoint, targetPoint, timer);

                if (hasLaunchedDemonSkulls == false)
                {
                    // A dot product below -20 means the shot is more than 20 units past the battle
                    // centre along dir; the flag makes the skulls launch only once.
                    if (Vector3.Dot(battleCentre - targetPos, dir) < -20.0f)
                    {
                        hasLaunchedDemonSkulls = true;
                        // The skulls fly back along -dir toward the battle centre and are spread
                        // around the target height.
                        StartCoroutine(RoutineLaunchDemonSkulls(coreMiniShotArray, battleCentre, -dir, targetPoint.y));
                        StartCoroutine(RoutineDemonSkullSoundDelay());
                    }
                }

                RB.MovePosition(targetPos);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        Kill();
    }

    private IEnumerator RoutineDemonSkullSoundDelay()
    {
        yield return new WaitForSeconds(0.8f);
        SoundPlayer.PlaySound(DemonSkullLaunchSound);
    }

    /// <summary>
    /// Skull count and interval scale with difficulty; any unmatched level keeps 6 skulls at 0.1 s.
    /// The spacing is 2/skullCount, for example 0.5 for four skulls. Each offset from
    /// GetSpacedPosition is multiplied by 5 and added to yCentre.
    /// </summary>
    private IEnumerator RoutineLaunchDemonSkulls(DragonCoreShot[] coreMiniShotArray, Vector3 battleCentre, Vector3 shotDir, float yCentre)
    {
        var interval = 0.1f;
        // Starting the timer at the interval makes the first skull fire on the first updated
        // frame.
        var timer = interval;
        var skullCount = 6;
        var shotCount = 0;
        var spacing = 1.0f;

        switch (DifficultyLevel)
        {
            case DifficultyType.Easy: 
                skullCount = 4;
                interval = 0.13f;
                break;
            case DifficultyType.Normal:
                skullCount = 5;
                interval = 0.115f;
                break;
            case DifficultyType.Hard: 
                skullCount = 6;
                interval = 0.1f;
                break;
        }

        const float ySpacingMultiplier = 5.0f;
        spacing = 2.0f / skullCount;
        var ySpacingList = new List<float>();

        for (var i = 0; i < skullCount; i++)
        {
            var ySpacing = Calculations.GetSpacedPosition(i, skullCount, spacing);
            ySpacingList.Add(ySpacing);
        }
        
        // Each launch removes one offset, so the loop ends after exactly skullCount launches and
        // no height is used twice.
        while (ySpacingList.Count > 0)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                if (timer >= interval)
                {
                    timer = 0.0f;
                    var index = UnityEngine.Random.Range(0, ySpacingList.Count);

                    // The first skull always takes the last offset in the list; the rest are
                    // picked at random from what remains.
                    if (shotCount == 0)
                    {
                        index = ySpacingList.Count - 1;
                    }
                                        
                    var coreMiniShot = coreMiniShotArray[shotCount];
                    var newPos = yCentre + ySpacingList[index] * ySpacingMultiplier;
                            
                    ySpacingList.RemoveAt(index);
                    
                    coreMiniShot.LaunchMiniShot(battleCentre, transform.position, Quaternion.LookRotation(shotDir), 
                        shotDir, newPos);
                    
                    shotCount++;
                }
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// The two coroutines run together: one grows the shot, and the other moves it and triggers the
    /// volleys.
    /// </summary>
    public void LaunchMouthShot(Vector3 dir, Vector3 forward)
    {
        PTFX.Play();
        PersonalForward = forward;
        ExplodePTFX.Initiate(null, RunnerStage);
        FlickeringLight.Play();
        SoundPlayer.PlaySound(FireSound);
        
        RunnerStage.CreateFlashFade(FaderColour.White, 0.2f, 0.2f);
        RunnerStage.ShakeCamera(0.2f, 0.4f);
        
        RB.interpolation = RigidbodyInterpolation.Interpolate;

        StartCoroutine(RoutineMouthShotUpdate(dir));
        StartCoroutine(RoutineMouthShotLaunch(dir));
    }

    /// <summary>
    /// Scale eases from 0.2 to 1 over 0.8 s of updated time with ease-out sine. It stops early if
    /// the shot dies first.
    /// </summary>
    private IEnumerator RoutineMouthShotUpdate(Vector3 dir)
    {
        var scaleStart = 0.2f;
        UpdateScale(scaleStart);
        
        var scaleTimer = 0.0f;
        var scaleGrowthDuration = 0.8f;

        while (IsAlive && scaleTimer < 1.0f)
        {
            if (Stage.CanUpdate)
            {
                scaleTimer = Mathf.MoveTowards(scaleTimer, 1.0f, Time.deltaTime / scaleGrowthDuration);
                var scaleTimerEase = Calculations.GetEaseValue(scaleTimer, EaseType.EaseOutSine);
                var currentScale = Mathf.Lerp(scaleStart, 1.0f, scaleTimerEase);
                UpdateScale(currentScale);
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// Fires two volleys 0.4 s apart, at speeds 7.5 then 5. Each volley is a fan of angles about
    /// PersonalForward around the reversed travel direction, so the shots spread back the way the
    /// shot came. Harder levels add one orb to each volley.
    /// </summary>
    private IEnumerator RoutineReleaseShots(Vector3 dir)
    {
        var shotSpeed = new[] { 7.5f, 5.0f };
        float[][] shotAngleArray = null;

        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                shotAngleArray = new[]
                {
                    new[] { 60.0f, 0.0f, -60.0f },
                    new[] { 90.0f, 30.0f, -30.0f, -90.0f }
                };
                break;
            case DifficultyType.Normal:
                shotAngleArray = new[]
                {
                    new[] { 60.0f, 20.0f, -20.0f, -60.0f },
                    new[] { 80.0f, 40.0f, 0.0f, -40.0f, -80.0f }
                };
                break;
            case DifficultyType.Hard:
                shotAngleArray = new[]
                {
                    new[] { 60.0f, 30.0f, 0.0f, -30.0f, -60.0f },
                    new[] { 75.0f, 45.0f, 15.0f, -15.0f, -45.0f, -75.0f }
                };
                break;
        }

        var volleyCount = 0;

        while (volleyCount < shotAngleArray.Length)
        {
            // The turret position and direction are flattened again for each volley, so the second
            // volley starts from where the turret is then.
            var posFlattened = RunnerStage.GetFlattenedZPosition(Turret.transform.position, PersonalForward);
            var dirFlattened = RunnerStage.GetFlattenedZDir(-dir, PersonalForward);

            for (var i = 0; i < shotAngleArray[volleyCount].Length; i++)
            {
                var shotRot = Quaternion.AngleAxis(shotAngleArray[volleyCount][i], PersonalForward);
                var shotDir = shotRot * dirFlattened;
                // Each orb spawns half a unit out from the turret along its own fan direction.
                var shotPosition = posFlattened + shotDir * 0.5f;

                RunnerStage.FirePooledProjectile(PooledProjectileType.ElectricOrb, shotPosition, shotDir, 
                    PersonalForward, Turret, AttackerType.Enemy, shotSpeed[volleyCount], true, 1.0f);
            }

            yield return new WaitForSeconds(0.4f);
            volleyCount++;
        }
    }
    
    private void UpdateScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }
    
    private IEnumerator RoutineMouthShotLaunch(Vector3 dir)
    {
        var pos = transform.position;
        // At 7 units per second, terrain checks begin after about 0.5 s (3.5 units), and the shot
        // releases at the latest after about 1.7 s (12 units).
        var speed = 7.0f;
        
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Move dragon shot towards direction
                var dist = speed * Time.deltaTime;
                DistanceTravelled += dist;
                pos += dir * dist;
                RB.MovePosition(pos);

                // If dragon shot is near to terrain, shoot projectiles
                var isNearTerrain = false;
            
                if (DistanceTravelled > 3.5f)
                {
                    var hitArray = Physics.OverlapSphere(pos, 1.25f, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain, 
                        QueryTriggerInteraction.Ignore);

                    if (hitArray != null && hitArray.Length > 0)
                    {
                        isNearTerrain = true;
                    }
                }
            
                // Volleys are started on this object just before Kill, so they are released from
                // the shot's final position.
                if (DistanceTravelled > 12.0f || isNearTerrain)
                {
                    StartCoroutine(RoutineReleaseShots(dir));
                    Kill();
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Fully resets a reused mini shot, restoring life, colliders, damage and HP, so the same
    /// instance can fly again after RemoveInstantly or death.
    /// </summary>
    public void LaunchMiniShot(Vector3 battleCentre, Vector3 spawnPoint, Quaternion rot, Vector3 shotDir, float targetY)
    {
        // Interpolation is off while the transform is placed at the spawn point, then turned back
        // on for movement.
        RB.interpolation = RigidbodyInterpolation.None;
        transform.position = spawnPoint;
        transform.rotation = rot;
        
        PTFX.Play();
        Light.FadeInLight(0.3f);

        RB.interpolation = RigidbodyInterpolation.Interpolate;
        IsAlive = true;
        EnableAllColliders(true);
        DamageCollider.gameObject.SetActive(true);
        HP = HPMax;
        StartCoroutine(RoutineMiniShotMovement(battleCentre, spawnPoint, shotDir, targetY));
    }
    
    /// <summary>
    /// Speed rises linearly from 0 to 14 over 1 s. Height settles on targetY by SmoothDamp with a
    /// 0.6 s smooth time. The loop ends when IsAlive becomes false.
    /// </summary>
    private IEnumerator RoutineMiniShotMovement(Vector3 battleCentre, Vector3 pos, Vector3 shotDir,
        float targetY)
    {
        var speed = 0.0f;
        var speedTarget = 14.0f;
        var accDuration = 1.0f;
        var accTime = 0.0f;
        
        var yMoveDuration = 0.6f;
        var posYVel = 0.0f;
        var xKillDistance = -35.0f;
        
        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // Calculate speed
                if (accTime < 1.0f)
                {
                    accTime = Mathf.MoveTowards(accTime, 1.0f, Time.deltaTime / accDuration);
                    speed = Mathf.Lerp(0.0f, speedTarget, accTime);
                }
            
                // Move y position
                pos.y = Mathf.SmoothDamp(pos.y, targetY, ref posYVel, yMoveDuration);
            
                // Shooting forward
                pos += shotDir * speed * Time.deltaTime;
                RB.MovePosition(pos);

                // Destroy shot if too far from player
                if (Vector3.Dot(battleCentre - pos, shotDir) < xKillDistance)
                {
                    RemoveInstantly();
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Clearing IsAlive ends every movement loop that checks it.
    /// </summary>
    public override void RemoveInstantly()
    {
        UnregisterEnemy();
        IsAlive = false;
        DamageCollider.gameObject.SetActive(false);
        PTFX.Stop();
    }

    /// <summary>
    /// Only Body and Mouth shots are destroyed, after a 6 s delay. DemonSkulls spawn a pooled
    /// explosion and keep their object, which LaunchMiniShot can later reset.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        
        if (ExplodePTFX)
        {
            ExplodePTFX.Go(RunnerStage);
        }
        
        switch (ShotType)
        {
            case DragonCoreShotType.Body:
                RunnerStage.CreateFlashFade(FaderColour.White, 0.4f, 0.25f);
                var bloomExplosionData = new BloomExplosionData(14.0f, 6.0f, 0.20f, 0.50f, 0.50f);
                RunnerStage.CamStage.CamFX.BloomExplosion(bloomExplosionData);
                Destroy(gameObject, 6.0f);
                break;
            case DragonCoreShotType.Mouth:
                RunnerStage.CreateFlashFade(FaderColour.White, 0.2f, 0.2f);
                Destroy(gameObject, 6.0f);
                break;
            case DragonCoreShotType.DemonSkulls:
                RunnerStage.CreatePooledPTFX(PooledPTFXType.BigPurplePlasmaExplosion, CentralPoint, transform.rotation);
                break;
        }
        
        DamageCollider.gameObject.SetActive(false);
        PTFX.Stop();
        
        // The light components are optional, so each is checked before use.
        if (FlickeringLight)
        {
            FlickeringLight.Stop();
        }

        if (Light)
        {
            Light.FadeOutLight(0.3f);
        }
    }
}
