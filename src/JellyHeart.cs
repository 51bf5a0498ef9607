/*
 * Runs a boss heart that pulses on a loop, drifts around its spawn point and grows a boil that
 * hurts it when destroyed. Spawn sets HP from difficulty, enters phase 0 and starts the motion
 * coroutine. ET_Go then starts boil regrowth, jelly and worm spawning, and the delayed player
 * facing. Each hit can move the heart to a new phase through SetPhase, which speeds up the
 * heartbeat, the drift and the pipe pulsing; in phase 3 the second heart's beat fires rings of
 * shots. ShotList and JellyList track live spawns through unregister callbacks so that death can
 * kill them. Spawn must run before ET_Go, because ET_Go reads BasePosition.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JellyHeart : Character
{
    #region Serialized Variables

    [SerializeField] MovementBarricade Barricade;
    [SerializeField] JellyHeartBoil Boil;
    [SerializeField] DamageCollider BoilDamage;
    [SerializeField] Transform[] HeartTransArray;
    [SerializeField] Collider TerrainCollider;
    [SerializeField] EnemySpawnPoint[] JellyWormSpawnPointArray;
    [SerializeField] CircularMotionModule CircularMotionModule;
    [SerializeField] HangingPipeManager HangingPipeManager;
    [SerializeField] SoundData[] HeartBeatSoundArray;
    [SerializeField] ParticleSystem HeartbeatPTFX;
    [SerializeField] SoundData WormEmergeSound;
    [SerializeField] ParticleSystem DamagedPTFX;
    [SerializeField] PooledPTFX PreExplodePTFX;
    [SerializeField] LightControl Light;
    [SerializeField] PooledPTFX ExplodePTFX;
    [SerializeField] EventTriggerBase DeathTrigger;

    #endregion

    #region Local Variables

    /// <summary>
    /// Number of precomputed shot rings that volleys cycle through; the second ring is rotated by
    /// half the gap between shots so that consecutive volleys interleave.
    /// </summary>
    const int ShotSlotTotal = 2;
    /// <summary>
    /// Phase in which shooting starts; worm spawning in RoutineAI runs only below this phase.
    /// </summary>
    const int PhaseFinal = 3;

    #endregion

    #region Properties

    /// <summary>
    /// Keeps RoutineUpdateMotion looping; CT_Explode clears it, which stops both the pulsing and
    /// the drift.
    /// </summary>
    bool CanUpdate { get; set; }
    public override Vector3 PersonalRight {  get; set; }

    // motion
    Vector3 BasePosition { get; set; }

    // heartbeat
    float HeartBeatDuration { get; set; }

    // attack
    int ShotTotal { get; set; }
    /// <summary>
    /// Origin for every shot and every jelly target point, computed once in ET_Go from
    /// BasePosition.
    /// </summary>
    Vector3 ShotPos { get; set; }
    /// <summary>
    /// Indexed [slot][shot]; filled in SetPhase(3) from ShotTotal.
    /// </summary>
    Vector3[][] ShotDirArray { get; set; }
    int ShotSlot { get; set; }
    Collider[] IgnoreColliderArray { get; set; }
    /// <summary>
    /// Flipped on every final-phase beat of the second heart, so a volley fires on every other
    /// beat.
    /// </summary>
    bool FireAlternator { get; set; }
    /// <summary>
    /// Live projectiles and jellies; ShotDestroyed and JellyDestroyed remove entries, and the death
    /// code depends on that to empty these lists.
    /// </summary>
    List<Entity> ShotList { get; set; }
    List<Entity> JellyList { get; set; }

    // handling phases
    int PhasePrivate { get; set; }

    #endregion

    #region Implementation of Character

    protected override bool AddsToKillCount { get { return true; } }
    int HitsRemaining { get; set; }

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        Boil.Initiate(runnerStage);
        Light.Initiate();
        Light.IsVisible = false;
    }

    public override void Spawn(SpawnType spawnType)
    {
        IsVisible = true;

        BasePosition = transform.position;

        ExplodePTFX.Initiate(null, RunnerStage);

        // Handed to every fired projectile as its ignore list.
        IgnoreColliderArray = new Collider[] { TerrainCollider };

        CanUpdate = true;

        PersonalRight = Barricade.transform.right;
        PersonalUp = Vector3.up;
        PersonalForward = Barricade.transform.forward;

        // set up pipes
        HangingPipeManager.SetupHangingPipes();

        // The HP thresholds in DamageTaken are chosen to fit these maxima. With no default branch,
        // any other difficulty leaves HPMax as it was.
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                HPMax = 6;
                break;
            case DifficultyType.Normal:
                HPMax = 7;
                break;
            case DifficultyType.Hard:
                HPMax = 8;
                break;
        }

        HP = HPMax;

        // Must run before the motion coroutine starts, because RoutineUpdateMotion divides by
        // HeartBeatDuration, which SetPhase(0) sets to 1.5.
        SetPhase(0);
        CircularMotionModule.EnableCircularMotion(1f, 1.5f);

        StartCoroutine(RoutineUpdateMotion());
    }

    /// <summary>
    /// Activates the fight. ShotTotal set here is read later by SetPhase(3) to build the shot
    /// rings, and the lists created below must exist before any jelly or shot is added.
    /// </summary>
    public void ET_Go()
    {
        EnemyControl.Activate(true, SpawnType.Instant);
        Light.FadeInLight(1.5f);

        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                ShotTotal = 6;
                break;
            case DifficultyType.Normal:
                ShotTotal = 8;
                break;
            case DifficultyType.Hard:
                ShotTotal = 10;
                break;
        }

        // enable colliders
        EnableAllColliders(true);

        // add boss bar
        AddBossBar(BossType.JellyHeart, false);

        // camera mods
        RunnerStage.ActivateXylasRage(true);
        RunnerStage.RemoteControlCamRouteSpeed = 2f;
        RunnerStage.ChangeToRemoteControl(true, 1.5f);

        // BasePosition is flattened along PersonalForward, so shots and jellies start from one
        // fixed point while the heart itself keeps drifting.
        ShotPos = RunnerStage.GetFlattenedZPosition(BasePosition, PersonalForward);
        ShotList = new List<Entity>();
        JellyList = new List<Entity>();

        // All three coroutines check IsAlive, so they end after death.
        StartCoroutine(RoutineBoilSpawning());
        StartCoroutine(RoutineStartUp());
        StartCoroutine(RoutineAI());
    }

    IEnumerator RoutineStartUp()
    {
        // Two-second delay before the player faces the heart; it is skipped if the heart has
        // already died.
        yield return new WaitForSeconds(2f);

        if (IsAlive)
        {
            RunnerStage.Player.AddFacingTarget(this, 1);
        }
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        Boil.UpdateNonFixed();
    }

    public override void UpdateLate()
    {
        Boil.UpdateLate();
    }

    /// <summary>
    /// Regrows the boil in a new spot each time the old one is gone. The timer advances only while
    /// the boil is dead, and it starts at 1.2, so the first boil appears 1.8 s in and each later
    /// one 3 s after the previous boil died.
    /// </summary>
    IEnumerator RoutineBoilSpawning()
    {
        float angle = 0;
        float interval = 3;
        float timer = interval - 1.8f;
        float offsetY = 1.1f;
        Vector3 targetPos;

        while (IsAlive)
        {
            if (Stage.CanUpdate && !Boil.IsAlive)
            {
                timer += Time.deltaTime;

                if (timer >= interval)
                {
                    // Rotates PersonalUp around PersonalForward by the current angle; the result,
                    // times 1.1, is the boil's local position, and its z rotation uses the same
                    // angle.
                    targetPos = Quaternion.AngleAxis(angle, PersonalForward) * PersonalUp;
                    Boil.GrowBoil(targetPos * offsetY, new Vector3(0, 0, angle));

                    // Each step is random between 90 and 225 degrees, then wrapped; for example
                    // 300 + 100 = 400 becomes 40.
                    angle += Random.Range(90f, 225f);

                    if (angle >= 360f)
                    {
                        angle -= 360f;
                    }

                    timer = 0;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Updates the heart beat and bone motion
    /// </summary>
    IEnumerator RoutineUpdateMotion()
    {
        // Each heart scales relative to its own starting x scale, so the two hearts can differ in
        // size.
        float[] scaleBaseArray = new float[2] { HeartTransArray[0].transform.localScale.x,
            HeartTransArray[1].transform.localScale.x };
        // The second heart runs 0.17 of a cycle behind the first, so its beat lands slightly
        // later.
        float[] heartbeatCounterOffset = new float[]{ 0, 0.17f };
        // Per-heart flags so that the beat effects fire once per cycle, on entering the shrink
        // part.
        bool[] startedShrinking = new bool[2];

        float timer = 0f;
        float shrinkAfterTime = 0.75f;
        // Each cycle grows for its first 0.75 and shrinks in the last 0.25; the multipliers map
        // those spans onto 0..1 (×1.333 and ×4).
        float shrinkTimeEnd = 1f - shrinkAfterTime;
        float beforeShrinkTimeMultiplier = 1f / shrinkAfterTime;
        float afterShrinkTimeMultiplier = 1f / shrinkTimeEnd;
        float scaleMultMin = 0.77f;
        float scaleMultMax = 1f;

        while (CanUpdate)
        {
            if (Stage.CanUpdate)
            {
                int counter = 0;
                // timer is the fraction of the current beat, so a shorter HeartBeatDuration gives
                // a faster beat.
                timer += Time.deltaTime / HeartBeatDuration;

                if (timer >= 1)
                {
                    timer--;
                }

                foreach (Transform tr in HeartTransArray)
                {
                    // heartbeat sine function
                    float index = timer + heartbeatCounterOffset[counter];

                    // Wraps the offset phase back into 0..1; for example timer 0.9 plus 0.17 gives
                    // 1.07, which becomes 0.07.
                    while (index >= 1)
                    {
                        index--;
                    }

                    float scaleMultValue = 0;

                    if (index < shrinkAfterTime)
                    {
                        scaleMultValue = index * beforeShrinkTimeMultiplier;
                        scaleMultValue = Calculations.GetEaseValue(scaleMultValue, EaseType.EaseInOutSine);
                        if (startedShrinking[counter])
                        {
                            startedShrinking[counter] = false;
                        }
                    }
                    else
                    {
                        // The first frame past 0.75 counts as the beat: the sound plays, then the
                        // first heart emits particles and the second heart runs the attack event.
                        if (!startedShrinking[counter])
                        {
                            startedShrinking[counter] = true;

                            // sound effect
                            SoundPlayer.PlaySound(HeartBeatSoundArray[counter], CentralPoint);

                            if (counter == 0)
                            {
                                HeartbeatPTFX.Play();
                            }
                            else
                            {
                                RunHeartbeatEvent();
                            }
                        }

                        // Counts down from 1 to 0 over the shrink span; for example index 0.8
                        // gives (0.25 − 0.05) × 4 = 0.8 before easing.
                        scaleMultValue = (shrinkTimeEnd - (index - shrinkAfterTime)) * afterShrinkTimeMultiplier;
                        scaleMultValue = Calculations.GetEaseValue(scaleMultValue, EaseType.EaseInQuad);
                    }

                    // scale transform
                    float val = Mathf.Lerp(scaleMultMin, scaleMultMax, scaleMultValue) * scaleBaseArray[counter];
                    // Scale runs between 0.77 and 1 of the heart's base scale.
                    tr.transform.localScale = new Vector3(val, val, val);

                    // rotate inner bone
                    if (counter == 1)
                    {
                        // The second heart spins faster as it shrinks: 5 deg/s at full scale and
                        // 40 deg/s at the smallest.
                        float rotSpeed = (((1f - scaleMultValue) * 35f) + 5f);
                        tr.transform.Rotate(Vector3.up, rotSpeed * Time.deltaTime, Space.Self);
                    }

                    counter++;
                }

                // Drift is an offset from BasePosition in the up/right plane, applied through the
                // rigidbody in step with the fixed update this loop yields on.
                Position3D = BasePosition + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);

                RB.MovePosition(Position3D);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Spawns jellies at a difficulty-based interval for the whole fight, and worms every 7 s only
    /// in phases 1 and 2.
    /// </summary>
    IEnumerator RoutineAI()
    {
        float jellyTimer = 0;
        float jellySpawnInterval = 0;
        float jellySpawnAngle = Random.Range(0f, 360f);

        float wormTimer = 0;
        int jellywormSlot = 0;
        float wormSpawnInterval = 7f;

        float jellySpeedMin = 0;
        float jellySpeedMax = 0;
        float jellyWaveMotionDuration = 0;

        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                jellySpeedMin = 1.7f;
                jellySpeedMax = 2.1f;
                jellyWaveMotionDuration = 1.9f;
                jellySpawnInterval = 0.7f;
                break;
            case DifficultyType.Normal:
                jellySpeedMin = 2f;
                jellySpeedMax = 2.45f;
                jellyWaveMotionDuration = 1.6f;
                jellySpawnInterval = 0.55f;
                break;
            case DifficultyType.Hard:
                jellySpeedMin = 2.4f;
                jellySpeedMax = 2.8f;
                jellyWaveMotionDuration = 1.3f;
                jellySpawnInterval = 0.42f;
                break;
        }

        while (IsAlive)
        {
            if (Stage.CanUpdate)
            {
                // jellyfish spawning
                jellyTimer += Time.deltaTime;

                if (jellyTimer >= jellySpawnInterval)
                {
                    jellyTimer = 0;

                    // A null result skips this spawn; the timer has already been reset and the
                    // angle is not advanced.
                    EnemyControl enemyControl = RunnerStage.SpawnEnemy(PooledEnemyType.Jelly, null, false);

                    if (enemyControl != null)
                    {
                        // calculate target pos
                        Vector3 targetDirection = Quaternion.AngleAxis(jellySpawnAngle, PersonalForward) * PersonalUp;
                        // Each jelly heads for a point one unit out from ShotPos in the rotated
                        // direction.
                        Vector3 targetPos = ShotPos + (targetDirection * 1f);

                        Jelly jelly = enemyControl.GetComponent<Jelly>();
                        jelly.SetAsWaveMovement(targetPos, targetDirection, Random.Range(jellySpeedMin, jellySpeedMax),
                            jellyWaveMotionDuration, PersonalForward, PersonalRight, PersonalUp, TerrainCollider);
                        jelly.BloodMetalValueCurrent = 0;
                        // Lets the jelly remove itself from JellyList when it unregisters.
                        jelly.EntityUnregisteredFunction = JellyDestroyed;
                        JellyList.Add(jelly);

                        // Each step is random between 70 and 130 degrees, wrapped into 0..360.
                        jellySpawnAngle += Random.Range(70f, 130f);

                        if (jellySpawnAngle >= 360f)
                        {
                            jellySpawnAngle -= 360f;
                        }
                    }
                }

                // jellyworms spawning
                if (PhasePrivate > 0 && PhasePrivate < PhaseFinal)
                {
                    wormTimer += Time.deltaTime;

                    if (wormTimer >= wormSpawnInterval)
                    {
                        // jellyworm spawning
                        SoundPlayer.PlaySound(WormEmergeSound);
                        // Spawn points are used in turn, wrapping back to the first.
                        JellyWormSpawnPointArray[jellywormSlot].Go(RunnerStage);
                        jellywormSlot++;

                        if (jellywormSlot == JellyWormSpawnPointArray.Length)
                        {
                            jellywormSlot = 0;
                        }

                        wormTimer = 0;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called on the second heart's beat. In the final phase it fires on alternate calls and
    /// switches rings each volley; for example with ShotTotal 8 the shots are 45° apart and ring 1
    /// is offset by 22.5°.
    /// </summary>
    void RunHeartbeatEvent()
    {
        // attacks
        if (PhasePrivate == PhaseFinal && IsAlive)
        {
            if (FireAlternator)
            {
                // fire projectiles
                foreach (Vector3 dir in ShotDirArray[ShotSlot])
                {
                    // Each shot starts 1.5 units out from ShotPos along its own direction.
                    Vector3 shotPos = ShotPos + (dir * 1.5f);

                    Projectile projectile = RunnerStage.FirePooledProjectile(
                        PooledProjectileType.JellySpitShot,
                        shotPos, dir, PersonalForward,
                        CentralPointTrans, AttackerType.Enemy, ProjectileSpeed,
                        false, IgnoreColliderArray, 1f);

                    // Only projectiles that came back alive are tracked and given the removal
                    // callback.
                    if (projectile != null && projectile.IsAlive)
                    {
                        projectile.EntityUnregisteredFunction = ShotDestroyed;
                        ShotList.Add(projectile);
                    }
                }

                // increment counter
                ShotSlot++;

                if (ShotSlot == ShotSlotTotal)
                {
                    ShotSlot = 0;
                }
            }

            FireAlternator = !FireAlternator;
        }
    }

    void ShotDestroyed(Entity shot)
    {
        if (ShotList.Contains(shot))
        {
            ShotList.Remove(shot);
        }
    }

    void JellyDestroyed(Entity jelly)
    {
        if (JellyList.Contains(jelly))
        {
            JellyList.Remove(jelly);
        }
    }

    /// <summary>
    /// Called by the boil when it dies. Builds damage from BoilDamage, forces FinalDamage to the
    /// base value and a successful result, then applies it to the heart.
    /// </summary>
    public void BoilDestroyed()
    {
        // damage jelly heart
        DamageData damageData = BoilDamage.SetDamageData(CentralPoint, Boil.transform.up, CurrentGameData);
        damageData.FinalDamage = damageData.BaseDamage;
        damageData.HitResult = HitResultType.Success;
        Hit(damageData);
    }

    /// <summary>
    /// The switch reads HP as it stands before base.DamageTaken runs; for example on Easy, with
    /// HPMax 6, the hit that lands at HP 5 enters phase 1.
    /// </summary>
    protected override DamageData DamageTaken(DamageData damageData)
    {
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:

                switch (HP)
                {
                    case 5:
                        SetPhase(1);
                        break;
                    case 3:
                        SetPhase(2);
                        break;
                    case 1:
                        SetPhase(3);
                        break;
                }
                break;
            case DifficultyType.Normal:

                switch (HP)
                {
                    case 6:
                        SetPhase(1);
                        break;
                    case 4:
                        SetPhase(2);
                        break;
                    case 2:
                        SetPhase(3);
                        break;
                }
                break;
            case DifficultyType.Hard:

                switch (HP)
                {
                    case 7:
                        SetPhase(1);
                        break;
                    case 5:
                        SetPhase(2);
                        break;
                    case 2:
                        SetPhase(3);
                        break;
                }
                break;
        }

        return base.DamageTaken(damageData);
    }

    /// <summary>
    /// Phase 1 changes only PhasePrivate, which enables worm spawning; phases 2 and 3 speed up the
    /// heartbeat, the drift and the pipes over a 1.3 transition.
    /// </summary>
    protected override void SetPhase(int phase)
    {
        PhasePrivate = phase;
        float speed = 1.3f;

        switch (phase)
        {
            case 0:
                HeartBeatDuration = 1.5f;
                HangingPipeManager.ChangePulsateSpeed(0.4f, 0);
                HangingPipeManager.ChangePulsateBoneScales(0.8f, 1.4f, 0);
                break;
            case 1:
                break;
            case 3:
                DamagedPTFX.Play();
                CircularMotionModule.ChangeSpeed(145f, speed);
                HeartBeatDuration = 0.8f;
                HangingPipeManager.ChangePulsateSpeed(0.6f, speed);
                HangingPipeManager.ChangePulsateBoneScales(0.6f, 1.6f, speed);

                // calculate shot directions
                float anglePerShot = 360f / ShotTotal;
                // ShotTotal comes from ET_Go; for example 8 gives 45° per shot and ring offsets of
                // 0 and 22.5°.
                float[] shotSlotRotations = new float[] { 0, anglePerShot * 0.5f };

                ShotDirArray = new Vector3[ShotSlotTotal][];

                for (int i = 0; i < ShotDirArray.Length; i++)
                {
                    ShotDirArray[i] = new Vector3[ShotTotal];

                    for (int j = 0; j < ShotDirArray[i].Length; j++)
                    {
                        // Shot j points along PersonalUp rotated around PersonalForward, so every
                        // ring lies in the heart's facing plane.
                        ShotDirArray[i][j] = Quaternion.AngleAxis(j * anglePerShot + shotSlotRotations[i],
                            PersonalForward) * PersonalUp;
                    }
                }
                break;
            case 2:
                HeartBeatDuration = 1.15f;
                CircularMotionModule.ChangeSpeed(120f, speed);
                HangingPipeManager.ChangePulsateSpeed(0.5f, speed);
                HangingPipeManager.ChangePulsateBoneScales(0.7f, 1.5f, speed);
                break;
        }
    }

    /// <summary>
    /// Jellies are killed gradually by a coroutine, while live shots are killed at once below.
    /// </summary>
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // music fade out
        SoundPlayer.MusicController.FadeOutMusic(10f);

        // kill all jellies
        StartCoroutine(RoutineKillAllJellies());

        // kill all projectiles
        while (ShotList.Count > 0)
        {
            // The loop ends only because each Kill leads to ShotDestroyed removing index 0 from
            // the list.
            ShotList[0].Kill(default(DamageData));
        }

        // PTFX
        PreExplodePTFX.Go(RunnerStage, true);

        // player auto movement
        RunnerStage.MainRouteTraveller.SlowDown(RunnerStage.DistanceAlongRoute,
            2);

        // exploding trigger
        DeathTrigger.Trigger(RunnerStage);
    }

    /// <summary>
    /// Kills one jelly every 0.07 s; like the shot loop, it ends only because JellyDestroyed
    /// removes each killed jelly.
    /// </summary>
    IEnumerator RoutineKillAllJellies()
    {
        YieldInstruction killInterval = new WaitForSeconds(0.07f);
        DamageData damageData = default(DamageData);

        while (JellyList.Count > 0)
        {
            JellyList[0].Kill(damageData);
            yield return killInterval;
        }
    }

    #endregion

    #region Connection to Timeline

    /// <summary>
    /// Timeline event: ends the motion loop, plays the explosion, hides the heart, disables its
    /// terrain collider and unlocks the achievement.
    /// </summary>
    public void CT_Explode()
    {
        CanUpdate = false;
        RunnerStage.BossExplode(CentralPoint);
        RunnerStage.ActivateXylasRage(false);
        HangingPipeManager.BreakApart();
        DamagedPTFX.Stop();
        PreExplodePTFX.Stop(0.2f);
        ExplodePTFX.Go(RunnerStage, true);
        IsVisible = false;
        TerrainCollider.gameObject.SetActive(false);

        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_JELLY_HEART);
    }

    #endregion
}
