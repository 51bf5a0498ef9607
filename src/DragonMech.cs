/// <summary>
/// Runs a mechanical dragon boss fight. ET_LeapIntoBattle sets up pools, effects and back spikes.
/// SetActivity then starts one coroutine-driven activity at a time, and while PhaseCurrent is 0,
/// RunNextAction cycles Head, TailWave and CoreBeam; after that come the fly-over and the spine
/// phase. Motion routines write FlightPos, which UpdatePosition turns into a rigidbody move plus a
/// circular wobble. Animation events report back through LeapState, CoreShotFired and the
/// PlayerZoneBusy flags that the attack routines poll. UpdateNonFixed smooths neck targets that
/// UpdateLate lays onto bones after animation, and body-part damage runs through BodyPartDamaged
/// into the HP floor and the defeat sequence.
/// </summary>
public class DragonMech : Character
{
    /// <summary>
    /// Coordinator used for the battle music, for hiding objects after the first leap, and for the
    /// skull ship launched from the head at death.
    /// </summary>
    [UnityEngine.SerializeField]
    public DragonBattleManager BattleManager = null;
    [UnityEngine.SerializeField]
    private DragonMechCutscene DMCutscene = null;

    /// <summary>
    /// Head part whose turret, jaw bone and fireball effects are used by the mouth shot, the
    /// fly-over fireball volleys and the jaw rotation in UpdateLate.
    /// </summary>
    [UnityEngine.SerializeField]
    private DragonMechHead Head = null;
    [UnityEngine.SerializeField]
    private DragonMechGatlingGun GatlingGun = null;
    [UnityEngine.SerializeField]
    private DragonMechBody Body = null;
    [UnityEngine.SerializeField]
    private DragonMechTail Tail = null;

    /// <summary>
    /// Its length splits the remaining HP in LandedAtFinalPoint, so each destroyed spike removes an
    /// equal share; BackSpikeList tracks the spikes still standing.
    /// </summary>
    [UnityEngine.SerializeField]
    public DragonMechBackSpike[] BackSpikeArray = null;

    /// <summary>
    /// Supplies the wobble offset that UpdatePosition adds to FlightPos on every move.
    /// </summary>
    [UnityEngine.SerializeField]
    private CircularMotionModule CircularMotionModule = null;

    /// <summary>
    /// Bones that UpdateLate bends by the neck offset. Element 0 is also the pivot for aiming at
    /// the player, so the array must have at least one entry whenever LookStatus is
    /// LookingAtPlayer.
    /// </summary>
    [UnityEngine.SerializeField]
    private UnityEngine.Transform[] NeckBoneTransArray = null;
    /// <summary>
    /// Anchor for leap targets, the crash-down point and the ground height used by the dust effect
    /// and the landing check.
    /// </summary>
    [UnityEngine.SerializeField]
    public UnityEngine.Transform BattleCentreTrans = null;

    [UnityEngine.SerializeField]
    private DynamicBone NeckDynamicBone = null;
    [UnityEngine.SerializeField]
    public DynamicBone TailDynamicBone = null;

    /// <summary>
    /// Ground marker shown during the 1.3 s pause before the dive. ET_LeapIntoBattle detaches it
    /// from the dragon so it can sit on the battle centre.
    /// </summary>
    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem CrashDownWarningPTFX = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject CrashDownExplosionObj = null;
    [UnityEngine.SerializeField]
    private SoundData CrashDownLightningSound = null;
    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem CrashDownDivePTFX = null;
    [UnityEngine.SerializeField]
    private UnityEngine.Collider CrashDownDiveCollider = null;

    [UnityEngine.SerializeField]
    private PooledPTFX LandPTFX = null;
    [UnityEngine.SerializeField]
    private SoundData FootJetOnSound = null;
    [UnityEngine.SerializeField]
    private SoundData FootJetLoopingSound = null;

    /// <summary>
    /// Jet effects started together and stopped together by ActivateFootJets.
    /// </summary>
    [UnityEngine.SerializeField]
    private PooledPTFX[] FootJetArray = null;

    /// <summary>
    /// Indexed directly by AE_PlaySound and by RoutineMouthShot, which reads entry 3, so it needs
    /// at least four sounds.
    /// </summary>
    [UnityEngine.SerializeField]
    private SoundData[] RoarSoundArray = null;
    [UnityEngine.SerializeField]
    private SoundData BatSpewLoopingSound = null;
    [UnityEngine.SerializeField]
    private SoundData RiseToSkySound = null;
    [UnityEngine.SerializeField]
    private SoundData CrashDownSound = null;

    /// <summary>
    /// Core glow that plays while the core beam or the crash-down is pending and stops when the
    /// beam fires or the dragon lands.
    /// </summary>
    [UnityEngine.SerializeField]
    private ChargeUpFX CoreChargeUp = null;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform CoreTurret = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject CoreShotObj = null;

    /// <summary>
    /// Fireballs for the fly-over volleys. A pull that returns null skips that one shot without
    /// breaking the volley.
    /// </summary>
    [UnityEngine.SerializeField]
    private ProjectilePool DragonFireballPool = null;
    /// <summary>
    /// Initiated only when the fly-up starts, just before RoutineCrashDownLightning draws from it.
    /// </summary>
    [UnityEngine.SerializeField]
    private ProjectilePool CrashDownLightningPool = null;

    [UnityEngine.SerializeField]
    private PooledPTFX ClawSwipeGust = null;
    [UnityEngine.SerializeField]
    private PooledPTFX CollapsePTFX = null;

    [UnityEngine.SerializeField]
    private UnityEngine.ParticleSystem KickupDustPTFX = null;
    [UnityEngine.SerializeField]
    private PooledPTFX BodyContinousExplosionPTFX = null;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject DemonSkullShotObj = null;
    /// <summary>
    /// Enabled 1 s into the spine phase and disabled again on defeat.
    /// </summary>
    [UnityEngine.SerializeField]
    private UnityEngine.Collider CrushKillCollider = null;

    [UnityEngine.SerializeField]
    private EventTrigger DeathTrigger = null;

    /// <summary>
    /// Handed to every fly-over fireball through SetupIgnoreCollisions.
    /// </summary>
    [UnityEngine.SerializeField]
    private UnityEngine.Collider[] FireballIgnoreColliderArray = null;

    /// <summary>
    /// Must match the RoutineOpenMouth method name, because OpenMouth starts and stops that
    /// coroutine by string.
    /// </summary>
    private const string ROUTINE_MOUTH_OPEN = "RoutineOpenMouth";

    /// <summary>
    /// Zone bounds in degrees, for the folded angle that DetectPlayerZone computes. Front spans -19
    /// to 24, Above runs from 24 to 130, Tail lies beyond 130 or -130, and Below covers -130 to
    /// -19.
    /// </summary>
    private const float PlayerZoneFrontAngleUpper = 24f;
    private const float PlayerZoneFrontAngleLower = -19f;
    private const float PlayerZoneTailAngle = 130f;

    /// <summary>
    /// Default limits for how far the neck may aim; mouth-shot limits replace them in proportion to
    /// HeadRotTypeWeight.
    /// </summary>
    private const float LookAngleUpperBase = 45f;
    private const float LookAngleLowerBase = -45f;

    /// <summary>
    /// UpdateNonFixed rewrites these every frame, so any value set here is overwritten as soon as
    /// the fight updates.
    /// </summary>
    [UnityEngine.SerializeField]
    private float LookAngleUpperCurrent = 0f;
    [UnityEngine.SerializeField]
    private float LookAngleLowerCurrent = 0f;

    /// <summary>
    /// At full HeadRotTypeWeight the neck aims only between 0 and 45 degrees, instead of -45 to 45.
    /// </summary>
    [UnityEngine.SerializeField]
    private float LookAngleUpperMouthShot = 45f;
    [UnityEngine.SerializeField]
    private float LookAngleLowerMouthShot = 0f;
    /// <summary>
    /// Used by UpdateLate at full mouth-shot weight: per-bone share of the neck offset, plus a
    /// fixed extra turn on every bone.
    /// </summary>
    [UnityEngine.SerializeField]
    private float MouthShotNeckAngleMultiplierUpper = 0.35f;
    [UnityEngine.SerializeField]
    private float MouthShotNeckAngleMultiplierLower = 0.35f;
    [UnityEngine.SerializeField]
    private float MouthShotHeadRotOffset = 15f;

    /// <summary>
    /// SmoothDamp time for the neck offset, so changes of look state ease in over roughly half a
    /// second.
    /// </summary>
    private const float NeckAngleChangeDuration = 0.5f;
    private float NeckAngleChangeVel = 0f;

    /// <summary>
    /// Horizontal distance from BattleCentre for the first landing, the Leap activity and the
    /// return after the core beam.
    /// </summary>
    public const float StandardDistanceX = 15f;

    /// <summary>
    /// HP setter floors health at 100 until CanBeDestroyed is set, so ordinary damage can never
    /// finish the dragon; only the final spine phase enables a true kill.
    /// </summary>
    public override int HP
    {
        get { return _HP; }
        set
        {
            // Example with HPMax 1000: assigning -50 stores 100 while CanBeDestroyed is false and
            // 0 once it is true; assigning 1200 stores 1000.
            int minHP = 100;
            if (CanBeDestroyed) { minHP = 0; }
            _HP = UnityEngine.Mathf.Clamp(value, minHP, HPMax);
        }
    }

    /// <summary>
    /// Set to true only in LandedAtFinalPoint, which lowers the HP floor from 100 to 0.
    /// </summary>
    public bool CanBeDestroyed { get; set; }

    /// <summary>
    /// Last result of DetectPlayerZone. It keeps its previous value when none of the angle ranges
    /// match.
    /// </summary>
    private DragonMech.PlayerZoneType PlayerZone;

    private System.Collections.Generic.List<DragonMechBackSpike> BackSpikeList;

    /// <summary>
    /// Rest pose of the gun, captured in Initiate so UpdateLate can reset the gun to it every
    /// frame.
    /// </summary>
    private UnityEngine.Vector3 GatlingGunBaseRotation;

    private PooledPTFX CrashDownExplosionPTFX = null;
    private SoundLooper FootJetSoundLooper = null;

    private UnityEngine.Renderer KickUpDustRenderer;

    /// <summary>
    /// Six shots created in ET_LeapIntoBattle and handed to every core beam launch.
    /// </summary>
    private DragonCoreShot[] DemonSkullShotArray = null;
    /// <summary>
    /// Cleared when a core beam routine starts and set by AE_Fire(0); the beam waits for it.
    /// </summary>
    private bool CoreShotFired = false;

    /// <summary>
    /// Current activity. RoutineAllRangeAttack and RoutineFireBackSpikes end as soon as it changes
    /// away from Head.
    /// </summary>
    private DragonMech.DragonMechActivityType ActivityStatus;
    /// <summary>
    /// Set to 1, 2 or 3 by AE_AnimEvent. Leap and fly-over routines reset it to 0 and wait for 1
    /// before moving, so takeoff lines up with the animation.
    /// </summary>
    private int LeapState = 0;

    /// <summary>
    /// Chooses how UpdateNonFixed picks the neck target: rest, tracking the player, held aim
    /// (Locked) or the fly-over tilt.
    /// </summary>
    private DragonMech.HeadLookStateType LookStatus = HeadLookStateType.FacingDefault;

    /// <summary>
    /// One busy flag per zone, created in Spawn. An attack marks its zone busy until it ends, and
    /// the head loop starts a new attack only while Front, Above and Below are all false.
    /// </summary>
    private System.Collections.Generic.Dictionary<DragonMech.PlayerZoneType, bool> PlayerZoneBusy;

    /// <summary>
    /// Jaw opening from 0 to 1, driven by RoutineOpenMouth and eased into a jaw angle in
    /// UpdateLate.
    /// </summary>
    private float MouthOpenValue = 0f;

    private const float CrashDownZ = 4f;

    public UnityEngine.Vector3 BattleCentre
    {
        get { return BattleCentreTrans.transform.position; }
    }

    /// <summary>
    /// HP fractions handed to AddPhases. PhaseCurrent is compared with SecondPhase (1) and
    /// FinalPhase (2) to pick behaviour.
    /// </summary>
    private const float SecondPhaseDecimal = 0.45f;
    private const float FinalPhaseDecimal = 0.05f;
    private const int SecondPhase = 1;
    private const int FinalPhase = 2;

    /// <summary>
    /// 0 means normal look and 1 means mouth-shot look. UpdateNonFixed moves the weight toward its
    /// target at 1/0.75 per second, and UpdateLate and the look limits blend by it.
    /// </summary>
    private float HeadRotTypeWeight = 0f;
    private float HeadRotTypeWeightTarget = 0f;

    public override UnityEngine.Vector3 PersonalRight { get; set; }

    /// <summary>
    /// Rotation facing -PersonalForward. Every body turn is this rotation times an angle about up
    /// taken from GetAngleFromDir.
    /// </summary>
    private UnityEngine.Quaternion BaseRotation;

    /// <summary>
    /// Also the distance from the impact point at which RoutineReleaseCrashDownShots spawns its
    /// orbs.
    /// </summary>
    private const float FinalPhaseX = 2.5f;

    /// <summary>
    /// Position before the wobble. Motion routines edit this rather than Position3D, because
    /// UpdatePosition rebuilds Position3D from it each move.
    /// </summary>
    public UnityEngine.Vector3 FlightPos { get; set; }

    /// <summary>
    /// Damage dealt per destroyed spike, fixed once when the spine phase starts.
    /// </summary>
    private int SpineDestroyedDamage = 0;
    private bool KickUpDustOn = false;

    /// <summary>
    /// Neck bend in degrees, smoothed toward NeckAngleOffsetTarget in UpdateNonFixed and applied to
    /// bones in UpdateLate.
    /// </summary>
    private float NeckAngleOffset = 0f;
    private float NeckAngleOffsetTarget = 0f;

    /// <summary>
    /// Component added in Spawn that calls UpdateLate; destroying it stops all procedural bone
    /// turns.
    /// </summary>
    private LateUpdater LateUpdater;

    /// <summary>
    /// Fixes the personal axes to world up, right and forward and captures the gun pose and
    /// BaseRotation, which later turns and UpdateLate rely on.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        PersonalUp = UnityEngine.Vector3.up;
        PersonalRight = UnityEngine.Vector3.right;
        PersonalForward = UnityEngine.Vector3.forward;
        FacingDir = 0;

        GatlingGunBaseRotation = GatlingGun.transform.localEulerAngles;

        CoreChargeUp.BaseInitiate(RunnerStage);

        BaseRotation = UnityEngine.Quaternion.LookRotation(-PersonalForward);

        DMCutscene.Initiate();
    }

    public override void Spawn(SpawnType spawnType)
    {
        // The dictionary is indexed without checks by every attack routine, so all four zones are
        // added up front, all free.
        PlayerZoneBusy = new System.Collections.Generic.Dictionary<DragonMech.PlayerZoneType, bool>();
        PlayerZoneBusy[DragonMech.PlayerZoneType.Above] = false;
        PlayerZoneBusy[DragonMech.PlayerZoneType.Below] = false;
        PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = false;
        PlayerZoneBusy[DragonMech.PlayerZoneType.Tail] = false;

        // Foot-jet loop created once here and faded in and out by ActivateFootJets.
        FootJetSoundLooper = RunnerStage.CreateSoundLooper(FootJetLoopingSound, CentralPointTrans, true, false, false);

        // Hooks UpdateLate into the late update, so its bone turns land after the animator has
        // posed the skeleton.
        LateUpdater = gameObject.AddComponent<LateUpdater>();
        LateUpdater.LateUpdateFunction = UpdateLate;
    }

    /// <summary>
    /// Starts the battle: registers the boss bar and the pools, builds the effects and spikes,
    /// starts the music, then picks an entry path.
    /// </summary>
    public void ET_LeapIntoBattle()
    {
        AddBossBar(BossType.DragonMech);

        RunnerStage.ActivateXylasRage(true);

        RunnerStage.ObjectPool.AddEnemyPool(PooledEnemyType.Bat);
        DragonFireballPool.Initiate(RunnerStage, false);

        // Detached so the dust stays in world space; UpdateKickUpDustPos then places it on the
        // ground under the dragon.
        KickupDustPTFX.transform.SetParent(null);
        KickUpDustRenderer = KickupDustPTFX.GetComponent<UnityEngine.Renderer>();

        CrashDownWarningPTFX.transform.SetParent(null);
        // One explosion instance is made here and reused for every crash-down landing.
        CrashDownExplosionPTFX = UnityEngine.Object.Instantiate(CrashDownExplosionObj).GetComponent<PooledPTFX>();
        CrashDownExplosionPTFX.Initiate(null, RunnerStage);

        AddPhases(SecondPhaseDecimal, FinalPhaseDecimal);

        Tail.SetupSparks();

        ClawSwipeGust.Initiate(null, RunnerStage);

        EnableAllColliders(true);
        // BodyPartDamaged and ProjectileDestroyed both use this list, so it has to exist before
        // any damage arrives.
        ProjectileList = new System.Collections.Generic.List<Entity>();

        BackSpikeList = new System.Collections.Generic.List<DragonMechBackSpike>();
        // Spike colliders start off, and every spike goes into BackSpikeList, which SpikeDestroyed
        // shrinks as spikes fall.
        foreach (DragonMechBackSpike spike in BackSpikeArray)
        {
            spike.EnableAllColliders(false);
            BackSpikeList.Add(spike);
        }

        // Hard difficulty also needs the PurplePlasmaShot projectile pool.
        if (DifficultyLevel == DifficultyType.Hard)
        {
            RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.PurplePlasmaShot);
        }

        EnableDynamicBone(TailDynamicBone, true, 1f);
        Head.SetupHead();
        Body.SetupBody();

        // Six skull shots are built up front, so each core beam launch reuses the same set instead
        // of creating new ones.
        DemonSkullShotArray = new DragonCoreShot[6];
        for (int i = 0; i < DemonSkullShotArray.Length; i++)
        {
            DemonSkullShotArray[i] = UnityEngine.Object.Instantiate(DemonSkullShotObj).GetComponent<DragonCoreShot>();
            DemonSkullShotArray[i].Initiate(RunnerStage);
        }

        BattleManager.PlayDragonBattleMusic();

        // skipTo picks the entry path. 0 leaps in normally, 1 starts the fly-over with HP set near
        // the second-phase mark, and 2 jumps to the spine phase. skipToLowHP makes those paths set
        // HP just above the next threshold instead.
        int skipTo = 0;

        bool skipToLowHP = false;

        switch (skipTo)
        {
            case 0:
                // The first leap lands StandardDistanceX to the right of the centre facing -1,
                // then FinishedFirstLeap starts the head activity.
                LeapTo(BattleCentre + (PersonalRight * StandardDistanceX), -1, null, FinishedFirstLeap);
                break;
            case 1:
                StartCoroutine(RoutineSkipToSecondPhase(skipToLowHP));
                break;
            case 2:
                RunnerStage.AutoMoveToNextNode(0.7f);
                StartCoroutine(RoutineSkipToFinalPhase(skipToLowHP));
                break;
        }
    }

    /// <summary>
    /// Example with HPMax 2000: the normal path sets HP to 900 - 10 = 890, just under the 45% mark;
    /// lowHP sets 100 + 100 = 200, just above the 5% mark.
    /// </summary>
    private System.Collections.IEnumerator RoutineSkipToSecondPhase(bool lowHP)
    {
        yield return new UnityEngine.WaitForSeconds(0.7f);

        if (lowHP) { HP = UnityEngine.Mathf.FloorToInt(HPMax * FinalPhaseDecimal) + 100; }
        else { HP = UnityEngine.Mathf.FloorToInt(HPMax * SecondPhaseDecimal) - 10; }

        RunnerStage.Player.AddFacingTarget(this, 1f);

        SetActivity(DragonMech.DragonMechActivityType.FlyOver);
    }

    /// <summary>
    /// Places the player 12 units above the centre and the dragon 4 units forward of it, facing
    /// angle 0, then starts the spine phase directly.
    /// </summary>
    private System.Collections.IEnumerator RoutineSkipToFinalPhase(bool lowHP)
    {
        yield return new UnityEngine.WaitForSeconds(0.7f);

        Player player = RunnerStage.Player;
        player.SetPosition3D(BattleCentre + (UnityEngine.Vector3.up * 12f));
        player.SetPosition2DFromPosition3D();

        // Interpolation is turned off while the body is moved instantly, and turned back on
        // afterwards.
        RB.interpolation = UnityEngine.RigidbodyInterpolation.None;
        SetPosition3D(BattleCentre + (PersonalForward * 4f));
        float angle = 0f;
        Rotation = BaseRotation * UnityEngine.Quaternion.AngleAxis(angle, UnityEngine.Vector3.up);
        transform.rotation = Rotation;

        // 100 is the HP floor while CanBeDestroyed is false. The other branch sets HP 10 under the
        // 5% mark, e.g. 2000 × 0.05 - 10 = 90, which the setter lifts to 100.
        if (lowHP) { HP = 100; }
        else { HP = UnityEngine.Mathf.FloorToInt(HPMax * FinalPhaseDecimal) - 10; }

        RB.interpolation = UnityEngine.RigidbodyInterpolation.Interpolate;

        RunnerStage.Player.AddFacingTarget(this, 1f);

        EnableAllColliders(false);
        LandedAtFinalPoint();
    }

    /// <summary>
    /// Callback for the opening leap: hides battle objects, makes the player face the dragon, and
    /// starts the head activity after 0.7 s.
    /// </summary>
    public void FinishedFirstLeap()
    {
        BattleManager.HideObjects();
        RunnerStage.Player.AddFacingTarget(this, 1f);
        StartCoroutine(RoutineStartFirstActivity());
    }

    private System.Collections.IEnumerator RoutineStartFirstActivity()
    {
        yield return new UnityEngine.WaitForSeconds(0.7f);
        SetActivity(DragonMech.DragonMechActivityType.Head);
    }

    /// <summary>
    /// Keeps FlightPos in step with the new position, so the next UpdatePosition does not pull the
    /// body back to an old target.
    /// </summary>
    public override void SetPosition3D(UnityEngine.Vector3 pos)
    {
        FlightPos = pos;

        base.SetPosition3D(pos);
    }

    /// <summary>
    /// Starts an eased straight-line flight to the target at the given speed.
    /// </summary>
    public void MoveTo(UnityEngine.Vector3 targetPoint, float speed, EaseType easeType = EaseType.EaseInOutSine, Function reachedDestinationFunction = null)
    {
        StartCoroutine(RoutineMoveTo(targetPoint, speed, easeType, reachedDestinationFunction));
    }

    /// <summary>
    /// Duration is distance divided by speed: 10 units at speed 4 takes 2.5 s. The timer only
    /// advances while Stage.CanUpdate, so pauses freeze the flight, and the callback runs once the
    /// target is reached.
    /// </summary>
    private System.Collections.IEnumerator RoutineMoveTo(UnityEngine.Vector3 targetPoint, float speed, EaseType easeType = EaseType.EaseInOutSine, Function reachedDestinationFunction = null)
    {
        UnityEngine.Vector3 startPoint = FlightPos;

        float dist = UnityEngine.Vector3.Distance(startPoint, targetPoint);
        float duration = dist / speed;

        float timer = 0f;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / duration);
                float easedWeight = Calculations.GetEaseValue(timer, easeType);

                FlightPos = UnityEngine.Vector3.Lerp(startPoint, targetPoint, easedWeight);

                UpdatePosition(1f);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        if (reachedDestinationFunction != null) { reachedDestinationFunction(); }
    }

    public override void UpdatePosition(float velocityMultiplier = 1f)
    {
        // Adds the circular wobble, built on PersonalUp and PersonalRight, to FlightPos;
        // MovePosition moves the body there through the rigidbody.
        Position3D = FlightPos + CircularMotionModule.UpdateCircularMotion(PersonalUp, PersonalRight);

        RB.MovePosition(Position3D);
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        // The look limits blend from ±45 toward the mouth-shot range as HeadRotTypeWeight rises.
        LookAngleUpperCurrent = UnityEngine.Mathf.Lerp(LookAngleUpperBase, LookAngleUpperMouthShot, HeadRotTypeWeight);
        LookAngleLowerCurrent = UnityEngine.Mathf.Lerp(LookAngleLowerBase, LookAngleLowerMouthShot, HeadRotTypeWeight);

        // Locked has no case, so NeckAngleOffsetTarget keeps its last value and the head holds its
        // aim while a shot fires.
        switch (LookStatus)
        {
            case DragonMech.HeadLookStateType.FacingDefault:
                NeckAngleOffsetTarget = 0f;
                break;
            case DragonMech.HeadLookStateType.LookingAtPlayer:
                // The neck base is projected onto the play axis, and the direction to the player
                // is clamped to the current look limits before it becomes a bend angle.
                UnityEngine.Vector3 neckAxisPos = RunnerStage.GetAxisPos(NeckBoneTransArray[0].transform.position, PersonalUp, PersonalRight);
                UnityEngine.Vector2 neckToPlayerDir = EnemyControl.DirToTargetAxisPositionWithAngleLimit(neckAxisPos, LookAngleUpperCurrent, LookAngleLowerCurrent);
                float angleOffset = 0f;
                if (FacingDir == 1)
                {
                    angleOffset = 90f - Calculations.GetAngle(neckToPlayerDir);
                }
                else
                {
                    angleOffset = Calculations.GetAngle(neckToPlayerDir) + 90f;
                }
                NeckAngleOffsetTarget = angleOffset;
                break;
            case DragonMech.HeadLookStateType.FlyOver:
                NeckAngleOffsetTarget = 30f;
                break;
        }

        // SmoothDamp eases toward the target, so LookStatus switches never snap the neck. The
        // weight moves linearly and takes 0.75 s to go from 0 to 1.
        NeckAngleOffset = UnityEngine.Mathf.SmoothDamp(NeckAngleOffset, NeckAngleOffsetTarget, ref NeckAngleChangeVel, NeckAngleChangeDuration);
        HeadRotTypeWeight = UnityEngine.Mathf.MoveTowards(HeadRotTypeWeight, HeadRotTypeWeightTarget, UnityEngine.Time.deltaTime / 0.75f);
    }

    /// <summary>
    /// Runs after animation and adds procedural turns on top of the animated pose: the neck bones,
    /// the gatling gun and the jaw.
    /// </summary>
    public override void UpdateLate()
    {
        // Example: an offset of 40 at weight 0 turns each neck bone 40 × 0.25 = 10 degrees; at
        // weight 1 with the defaults it is 40 × 0.35 + 15 = 29 degrees.
        float neckUpperMultiplier = UnityEngine.Mathf.Lerp(0.25f, MouthShotNeckAngleMultiplierUpper, HeadRotTypeWeight);
        float neckLowerMultiplier = UnityEngine.Mathf.Lerp(0.25f, MouthShotNeckAngleMultiplierLower, HeadRotTypeWeight);
        float rotOffset = UnityEngine.Mathf.Lerp(0f, MouthShotHeadRotOffset, HeadRotTypeWeight);

        // Each bone gets the same world-space turn about Vector3.forward; the offset's sign picks
        // the upper or lower multiplier.
        foreach (UnityEngine.Transform neckTrans in NeckBoneTransArray)
        {
            if (NeckAngleOffset > 0f)
                neckTrans.transform.Rotate(UnityEngine.Vector3.forward, NeckAngleOffset * neckUpperMultiplier + rotOffset, UnityEngine.Space.World);
            else
                neckTrans.transform.Rotate(UnityEngine.Vector3.forward, NeckAngleOffset * neckLowerMultiplier + rotOffset, UnityEngine.Space.World);
        }

        // The gun is reset to its rest pose first, so the turn below is absolute rather than
        // adding up frame after frame. An offset of 40 gives 40 × 0.05 + 10 = 12 degrees, and -20
        // gives -20 × -0.4 + 10 = 18.
        GatlingGun.transform.localEulerAngles = GatlingGunBaseRotation;
        if (NeckAngleOffset > 0f)
        {
            GatlingGun.transform.Rotate(UnityEngine.Vector3.up, NeckAngleOffset * 0.05f + 10f, UnityEngine.Space.World);
        }
        else
        {
            GatlingGun.transform.Rotate(UnityEngine.Vector3.up, NeckAngleOffset * -0.4f + 10f, UnityEngine.Space.World);
        }


        // Eased so the jaw speeds up and slows down at both ends; fully open is 38 degrees.
        float easedMouthOpen = Calculations.GetEaseValue(MouthOpenValue, EaseType.EaseInOutSine);

        Head.JawBone.transform.Rotate(UnityEngine.Vector3.forward, easedMouthOpen * -38f, UnityEngine.Space.World);
    }

    /// <summary>
    /// Created again each time SetActivity starts the fly-over, before RoutineFlyOver fades it in.
    /// </summary>
    private SoundLooper BatSpewSoundLooper;

    /// <summary>
    /// Runs on fixed updates. State 0 waits for takeoff, state 1 swings back to centre z + 12.5
    /// while turning to angle 0, and state 2 pauses 0.6 s. States 3 to 5 spew bat and fireball
    /// volleys, 10 and 11 fire missiles, and 20 to 23 climb, warn, dive and land. Separately,
    /// flyState steers vel: in 1 the launch velocity eases to zero, in 2 the dragon chases the
    /// player, and in 10 it climbs.
    /// </summary>
    private System.Collections.IEnumerator RoutineFlyOver()
    {
        PlayAnim(Constants.AnimationStates.Leap);

        LeapState = 0;

        float timer = 0f;

        float posZBase = FlightPos.z;
        float posZBack = BattleCentre.z + 12.5f;
        float posZ = posZBase;
        float posZChangeDuration = 1.85f;

        float reachedHighestPointHeight = 32f;
        float crashDownStartHeight = 32f;
        float minimumHeight = 2f;

        UnityEngine.Vector3 crashDownStartPos = UnityEngine.Vector3.zero;

        bool hasStartedLandAnimation = false;

        // The swing starts from the current side's angle and eases to 0 during state 1.
        float angleStart = GetAngleFromDir(-ScreenSide);

        Rotation = BaseRotation * UnityEngine.Quaternion.AngleAxis(angleStart, UnityEngine.Vector3.up);

        // Launch velocity is 10 units/s along up, tilted 65 degrees about PersonalForward with the
        // sign of ScreenSide. velTarget starts at zero, so flyState 1 only slows it down.
        UnityEngine.Vector3 vel = UnityEngine.Quaternion.AngleAxis(65f * ScreenSide, PersonalForward) * UnityEngine.Vector3.up * 10f;
        UnityEngine.Vector3 velTarget = new UnityEngine.Vector2(0f, 0f);
        float velAcc = 5f;

        int state = 0;
        int flyState = 0;
        int batWaveDir = 1;

        // A volley spawns 30 bats 0.07 s apart, about 2.1 s. Each bat heads 60 to 120 degrees on
        // from the last one. waveStartDelay steps by 0.18 and wraps below 0.6, giving 0, 0.18,
        // 0.36, 0.54, then 0.12.
        float batSpawnInterval = 0.07f;
        int batSpawnTotal = 30;
        int batSpawnRemaining = 0;
        float batSpawnAngle = UnityEngine.Random.Range(0f, 360f);
        float waveStartDelay = 0f;
        float waveStartDelayLimit = 0.6f;
        float waveDelayInterval = 0.18f;

        // Wait before each volley, shorter on harder difficulties.
        float betweenBatSpawnInterval = 0f;
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                betweenBatSpawnInterval = 2.4f;
                break;
            case DifficultyType.Normal:
                betweenBatSpawnInterval = 1.8f;
                break;
            case DifficultyType.Hard:
                betweenBatSpawnInterval = 1.5f;
                break;
        }

        // Three fireballs per volley, 120 degrees apart, every 0.8 s while bats spew. The pattern
        // turns 60 degrees each volley, so each volley lands between the shots of the one before.
        float fireballTimer = 0f;
        float fireballInterval = 0.8f;
        int fireballsPerVolley = 3;
        float fireballAngleSpacing = 360f / fireballsPerVolley;
        float fireballAngle = 0f;

        int batVolleyCount = 0;
        int batVolleyTotal = 3;

        bool startFlyUp = false;
        bool hasPlayedFlyUpSound = false;

        // The loop ends when state reaches 24, right after state 23 starts the spine phase.
        while (state < 24)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        // Waits for AE_AnimEvent 1 to set LeapState, so the jets and the swing
                        // start on the takeoff frame.
                        if (LeapState != 1) { break; }

                        ActivateFootJets(true);
                        ActivateKickUpDust(true);
                        FacingDir = 0;

                        flyState = 1;
                        state++;

                        break;
                    case 1:
                        // The swing back and the turn share one eased 1.85 s timer.
                        timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / posZChangeDuration);
                        float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                        posZ = UnityEngine.Mathf.Lerp(posZBase, posZBack, easeValue);

                        float angle = UnityEngine.Mathf.Lerp(angleStart, 0f, easeValue);
                        Rotation = BaseRotation * UnityEngine.Quaternion.AngleAxis(angle, UnityEngine.Vector3.up);

                        RB.MoveRotation(Rotation);

                        // MoveTowards lands exactly on 1, so this fires on the step that finishes
                        // the swing.
                        if (UnityEngine.Mathf.Approximately(timer, 1f))
                        {
                            LookStatus = HeadLookStateType.FlyOver;
                            timer = 0f;
                            state++;
                        }
                        break;

                    case 2:
                        timer += UnityEngine.Time.deltaTime;
                        if (timer >= 0.6f)
                        {
                            // Once in the final phase, the dragon skips the volleys and climbs
                            // straight away.
                            if (PhaseCurrent < FinalPhase)
                            {
                                CircularMotionModule.EnableCircularMotion(1f, 1f);
                                // Starting the timer at the interval minus 0.75 makes the first
                                // volley open the mouth 0.75 s from now rather than after a full
                                // interval.
                                timer = betweenBatSpawnInterval - 0.75f;
                                state++;
                                flyState = 2;
                            }
                            else
                            {
                                startFlyUp = true;
                            }
                        }
                        break;

                    case 3:
                        timer += UnityEngine.Time.deltaTime;
                        if (timer >= betweenBatSpawnInterval)
                        {
                            OpenMouth(true);
                            Head.ActivateFlameChargeUp(true);
                            timer = 0f;
                            state++;
                        }
                        break;

                    case 4:
                        timer += UnityEngine.Time.deltaTime;
                        // The mouth charges for 0.7 s. timer is set to 100 so the first bat spawns
                        // on the very next step of state 5.
                        if (timer >= 0.7f)
                        {
                            BatSpewSoundLooper.FadeIn(0.3f);
                            batSpawnRemaining = batSpawnTotal;

                            fireballAngle = UnityEngine.Random.Range(0f, 360f);
                            fireballTimer = 0f;

                            timer = 100f;
                            state++;
                        }
                        break;

                    case 5:
                        timer += UnityEngine.Time.deltaTime;
                        fireballTimer += UnityEngine.Time.deltaTime;

                        if (fireballTimer >= fireballInterval)
                        {
                            Head.LaunchFireballPTFX.Go(this.RunnerStage, true);
                            fireballTimer = 0f;

                            // Fireballs and bats start from the head turret, flattened onto the
                            // play plane.
                            UnityEngine.Vector3 fireballSpawnPos = RunnerStage.GetFlattenedZPosition(Head.Turret.transform.position, PersonalForward);

                            for (int i = 0; i < fireballsPerVolley; i++)
                            {
                                Projectile shot = DragonFireballPool.PullProjectile();

                                if (shot != null)
                                {
                                    float angleOffset = i * fireballAngleSpacing;
                                    UnityEngine.Vector3 shotDir = UnityEngine.Quaternion.AngleAxis(fireballAngle + angleOffset, PersonalForward) * UnityEngine.Vector3.up;
                                    shot.SetupIgnoreCollisions(FireballIgnoreColliderArray);
                                    shot.Fire(fireballSpawnPos, shotDir, PersonalForward, Head.Turret, AttackerType.Enemy, 8f, false);
                                }
                            }

                            // Example: angle 330 plus 60 gives 390, which wraps to 30.
                            fireballAngle += fireballAngleSpacing * 0.5f;
                            if (fireballAngle >= 360f) { fireballAngle -= 360f; }
                        }

                        if (timer >= batSpawnInterval)
                        {
                            timer = 0f;

                            EnemyControl enemy = RunnerStage.SpawnEnemy(PooledEnemyType.Bat, null);
                            if (enemy != null)
                            {
                                batSpawnAngle += UnityEngine.Random.Range(60f, 120f);
                                if (batSpawnAngle >= 360f) { batSpawnAngle -= 360f; }

                                UnityEngine.Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(Head.Turret.transform.position, PersonalForward);
                                UnityEngine.Vector3 spawnDir = UnityEngine.Quaternion.AngleAxis(batSpawnAngle, PersonalForward) * UnityEngine.Vector3.up;
                                enemy.GetComponent<Bat>().LaunchWaveMotion(spawnPos, spawnDir, spawnDir, batWaveDir, waveStartDelay);

                                batWaveDir = -batWaveDir;

                                waveStartDelay += waveDelayInterval;
                                if (waveStartDelay >= waveStartDelayLimit)
                                {
                                    waveStartDelay -= waveStartDelayLimit;
                                }
                            }

                            // The count drops even when no bat could be spawned, so a volley
                            // always ends after 30 attempts.
                            batSpawnRemaining--;

                            if (batSpawnRemaining == 0)
                            {
                                BatSpewSoundLooper.FadeOut(0.4f);
                                OpenMouth(false);
                                Head.ActivateFlameChargeUp(false);

                                batVolleyCount++;

                                // Outside the final phase there are three volleys, each returning
                                // to state 3, followed by missiles in state 10; in the final phase
                                // the dragon climbs after the current volley.
                                if (PhaseCurrent < FinalPhase)
                                {
                                    if (batVolleyCount < batVolleyTotal)
                                    {
                                        state = 3;
                                    }
                                    else
                                    {
                                        state = 10;
                                    }
                                }
                                else
                                {
                                    startFlyUp = true;
                                }
                            }
                        }
                        break;

                    case 10:
                        timer += UnityEngine.Time.deltaTime;
                        if (timer >= 0.2f)
                        {
                            Body.StartFiringMissiles();
                            state++;
                        }
                        break;

                    case 11:
                        // Waits for Body to finish its missiles, then starts a fresh set of three
                        // volleys. This repeats until PhaseCurrent reaches FinalPhase.
                        if (Body.IsFiringMissiles == false)
                        {
                            if (PhaseCurrent < FinalPhase)
                            {
                                timer = 0f;
                                batVolleyCount = 0;
                                state = 3;
                            }
                            else
                            {
                                startFlyUp = true;
                            }
                        }
                        break;

                    case 20:
                        // Climbs until 32 units above the centre, then jumps to 32 above and 4
                        // forward of the centre, ready for the dive, and stops the jets and the
                        // dust.
                        if (FlightPos.y > BattleCentre.y + reachedHighestPointHeight)
                        {
                            flyState = 0;
                            ActivateKickUpDust(false);
                            ActivateFootJets(false);
                            FlightPos = BattleCentre + (UnityEngine.Vector3.up * crashDownStartHeight) + (PersonalForward * 4f);

                            crashDownStartPos = FlightPos;
                            crashDownStartPos.y = BattleCentre.y;

                            CrashDownWarningPTFX.transform.position = BattleCentre;
                            CrashDownWarningPTFX.Play();
                            timer = 0f;

                            state++;
                        }
                        break;

                    case 21:
                        timer += UnityEngine.Time.deltaTime;
                        // The warning marker plays alone for 1.3 s before the dive starts.
                        if (timer >= 1.3f)
                        {
                            CrashDownDivePTFX.Play();
                            CrashDownDiveCollider.gameObject.SetActive(true);
                            this.SoundPlayer.PlaySound(CrashDownSound);
                            timer = 0f;

                            state++;
                        }
                        break;
                    case 22:
                        // At 40 units/s a dive from 32 above takes 0.8 s, and the land animation
                        // starts once the dragon is under 9 above, about (32 - 9) / 40 = 0.575 s
                        // in.
                        float fallSpeed = 40f;

                        FlightPos = FlightPos - UnityEngine.Vector3.up * fallSpeed * UnityEngine.Time.deltaTime;

                        if (hasStartedLandAnimation == false && FlightPos.y < (BattleCentre.y + 9f))
                        {
                            hasStartedLandAnimation = true;
                            PlayAnim(Constants.AnimationStates.Land, 0.2f);
                            CrashDownWarningPTFX.Stop();
                        }

                        // On reaching the ground: snap to the centre's height, end the dive
                        // effects, and start the lightning fan and the explosion at the strike
                        // point, which uses the centre's z.
                        if (FlightPos.y < BattleCentre.y)
                        {
                            CoreChargeUp.Stop();

                            AnimCurrent = Constants.AnimationStates.Idle;
                            FlightPos = new UnityEngine.Vector3(FlightPos.x, BattleCentre.y, FlightPos.z);

                            CrashDownDivePTFX.Stop();
                            CrashDownDiveCollider.gameObject.SetActive(false);

                            UnityEngine.Vector3 crashDownStrikePos = new UnityEngine.Vector3(FlightPos.x, BattleCentre.y, BattleCentre.z);
                            UnityEngine.Vector3 lightningFireCentre = crashDownStrikePos + (UnityEngine.Vector3.up * 1f);
                            StartCoroutine(RoutineCrashDownLightning(lightningFireCentre));

                            CrashDownExplosionPTFX.transform.position = crashDownStrikePos;
                            CrashDownExplosionPTFX.Go(RunnerStage, true);

                            timer = 0f;
                            state++;
                        }

                        UpdatePosition();

                        break;
                    case 23:
                        timer += UnityEngine.Time.deltaTime;
                        if (timer >= 1f)
                        {
                            // The fall hands over to the final phase: colliders are switched off
                            // and the spine-destruction phase begins.
                            EnableAllColliders(false);
                            LandedAtFinalPoint();
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }

            // Steering that runs every step while flyState is above 0, including while the switch
            // above is waiting.
            if (flyState > 0)
            {
                UnityEngine.Vector3 axisPos = RunnerStage.GetAxisPos(FlightPos + (UnityEngine.Vector3.up * 5f), PersonalUp, PersonalRight);
                UnityEngine.Vector3 playerDir = Calculations.GetDirBetween2Vectors(axisPos, RunnerStage.Player.AxisPosition);
                // Example: a player 12 units from the point 5 above FlightPos gives (12 - 2) ×
                // 0.35 = 3.5 units/s. Anything nearer than 2 units gives 0, and the speed is
                // capped at 6.
                float distance = UnityEngine.Vector2.Distance(axisPos, RunnerStage.Player.AxisPosition) - 2f;
                float moveSpeed = distance * 0.35f;
                moveSpeed = UnityEngine.Mathf.Clamp(moveSpeed, 0f, 6f);

                switch (flyState)
                {
                    case 2:
                        velTarget = playerDir * moveSpeed;
                        break;
                    case 10:
                        velTarget = new UnityEngine.Vector3(0f, 30f);
                        if (hasPlayedFlyUpSound == false && vel.y >= 5f)
                        {
                            hasPlayedFlyUpSound = true;
                            this.SoundPlayer.PlaySound(RiseToSkySound);
                        }

                        break;
                }

                // Example: at FlightPos.y 2.5 the factor is (2.5 - 2) × 0.5 = 0.25, so a downward
                // target keeps a quarter of vel.y each step. At 4 or above the factor is 1, and
                // below 2 it is 0, which stops any further sinking.
                float minimumHeightProportion = UnityEngine.Mathf.Clamp((FlightPos.y - minimumHeight) * 0.5f, 0f, 1f);

                // Vector2.MoveTowards drops vel's z; z is taken from posZ on the next line anyway.
                // Acceleration is 5 units/s², or 7 once climbing.
                vel = UnityEngine.Vector2.MoveTowards(vel, velTarget, UnityEngine.Time.deltaTime * velAcc);
                if (velTarget.y < 0f)
                    vel.y *= minimumHeightProportion;

                FlightPos += vel * UnityEngine.Time.deltaTime;
                FlightPos = new UnityEngine.Vector3(FlightPos.x, FlightPos.y, posZ);

                UpdatePosition(1f);
            }

            // Handled after the switch so any state can request it. It moves the camera route on,
            // switches to the climb (state 20, flyState 10, target 30 up), readies the lightning
            // pool, charges the core and changes the wobble settings.
            if (startFlyUp)
            {
                startFlyUp = false;
                RunnerStage.AutoMoveToNextNode(2f);
                timer = 0f;
                state = 20;
                flyState = 10;
                velAcc = 7f;
                LookStatus = HeadLookStateType.FacingDefault;
                CrashDownLightningPool.Initiate(RunnerStage, false);
                CoreChargeUp.Play();

                CircularMotionModule.EnableCircularMotion(0f, 1.5f);
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Two rings of electric orbs from the impact point. The first has 6 orbs at ±40 to 80 degrees
    /// off up at speed 7.5; 0.4 s later comes a second of 8 orbs at ±30 to 90 degrees at speed 5.
    /// Each orb starts 2.5 units out along its own direction.
    /// </summary>
    private System.Collections.IEnumerator RoutineReleaseCrashDownShots(UnityEngine.Vector3 impactPos)
    {
        UnityEngine.Vector3 shotDirBase = UnityEngine.Vector3.up;
        float outerDistanceSpawn = FinalPhaseX;

        float[] shotSpeed = new float[] { 7.5f, 5f };

        float[][] shotAngleArray = new float[][] {
            new float[] { 80f, 60f, 40f, -40f, -60f, -80f},
            new float[] { 90f, 70f, 50f, 30f, -30f, -50f, -70f, -90f}
        };

        for (int volleyCount = 0; volleyCount < shotAngleArray.Length; volleyCount++)
        {
            UnityEngine.Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(impactPos, PersonalForward);

            for (int i = 0; i < shotAngleArray[volleyCount].Length; i++)
            {
                UnityEngine.Vector3 shotDir = UnityEngine.Quaternion.AngleAxis(shotAngleArray[volleyCount][i], PersonalForward) * shotDirBase;
                UnityEngine.Vector3 outerSpawnPos = spawnPos + (shotDir * outerDistanceSpawn);
                RunnerStage.FirePooledProjectile(PooledProjectileType.ElectricOrb, outerSpawnPos, shotDir, PersonalForward, null, AttackerType.Enemy, shotSpeed[volleyCount]);
            }

            yield return new UnityEngine.WaitForSeconds(0.4f);
        }
    }

    /// <summary>
    /// Twelve strikes whose angles come from Calculations.GetSpacedPosition at a 15-degree interval
    /// plus ±3 degrees of jitter. Angles are drawn at random and removed, so each is used once, one
    /// every 0.13 s. Each strike aims first and strikes 1.15 s later, so the last lands about 11 ×
    /// 0.13 + 1.15 ≈ 2.6 s after the first aim.
    /// </summary>
    private System.Collections.IEnumerator RoutineCrashDownLightning(UnityEngine.Vector3 impactPos)
    {
        float interval = 0.13f;

        int lightningTotal = 12;
        float angleInterval = 180f / lightningTotal;

        System.Collections.Generic.List<float> lightningAngleList = new System.Collections.Generic.List<float>();
        for (int i = 0; i < lightningTotal; i++)
        {
            lightningAngleList.Add(Calculations.GetSpacedPosition(i, lightningTotal, angleInterval) + UnityEngine.Random.Range(-3f, 3f));
        }

        for (int i = 0; i < lightningTotal; i++)
        {
            int randomIndex = UnityEngine.Random.Range(0, lightningAngleList.Count);
            UnityEngine.Vector3 shotDir = UnityEngine.Quaternion.AngleAxis(lightningAngleList[randomIndex], PersonalForward) * UnityEngine.Vector3.up;
            lightningAngleList.RemoveAt(randomIndex);

            LightningStrike lightningStrike = CrashDownLightningPool.PullLightningStrike();

            if (lightningStrike != null)
            {
                lightningStrike.SetupSplines(impactPos + (shotDir * 2f), shotDir, PersonalForward, true);
                lightningStrike.FireTargetingLightning(true);

                StartCoroutine(RoutineLightningIndividual(lightningStrike, i));
            }

            yield return new UnityEngine.WaitForSeconds(interval);
        }
    }

    private System.Collections.IEnumerator RoutineLightningIndividual(LightningStrike lightningStrike, int i)
    {
        yield return new UnityEngine.WaitForSeconds(1.15f);

        // Only the first strike plays the sound, so twelve overlapping copies are not heard.
        if (i == 0)
        {
            this.SoundPlayer.PlaySound(CrashDownLightningSound);
        }

        lightningStrike.FireStrikeLightning(true, false, 0f);
    }

    /// <summary>
    /// Starts a leap to the target; the start callback fires at takeoff and the finish callback
    /// after the landing pause.
    /// </summary>
    public void LeapTo(UnityEngine.Vector3 targetPoint, int targetDir, Function startedLeapFunction, Function finishedLeapFunction)
    {
        StartCoroutine(RoutineLeap(targetPoint, targetDir, startedLeapFunction, finishedLeapFunction));
    }

    /// <summary>
    /// -1 gives 90, 1 gives -90, and any other value gives 0, which with BaseRotation faces along
    /// -PersonalForward.
    /// </summary>
    private float GetAngleFromDir(int facingDir)
    {
        switch (facingDir)
        {
            case -1: return 90f;
            case 1: return -90f;
        }
        return 0f;
    }

    private System.Collections.IEnumerator RoutineLeap(UnityEngine.Vector3 targetPoint, int targetDir, Function startedLeapFunction, Function finishedLeapFunction)
    {
        float timer = 0f;
        int state = 0;

        float leapDuration = 1.8f;
        float startY = 0f;
        float targetY = 0f;
        float leapHeight = 5.3f;

        UnityEngine.Vector3 startPoint = FlightPos;

        bool turns = false;
        float startAngle = 0f;
        float targetAngle = 0f;

        // The body only turns when the facing changes; FacingDir itself is updated once the whole
        // leap is done.
        if (targetDir != FacingDir)
        {
            turns = true;
            startAngle = GetAngleFromDir(FacingDir);
            targetAngle = GetAngleFromDir(targetDir);
        }

        float landAnimationDuration = 0.6f;

        // With a 1.8 s leap and a 0.6 s landing this is 1 - 0.333 = 0.667, so the jets cut and the
        // land animation starts two-thirds of the way through.
        float landAnimationStartTime = 1f - (landAnimationDuration / leapDuration);
        bool hasStartedLanding = false;

        PlayAnim(Constants.AnimationStates.Leap);

        LeapState = 0;

        while (state < 3)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        if (LeapState != 1) { break; }

                        if (startedLeapFunction != null) startedLeapFunction();

                        ActivateFootJets(true);
                        state++;

                        break;
                    case 1:
                        timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / leapDuration);

                        if (turns)
                        {
                            float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                            float angle = UnityEngine.Mathf.Lerp(startAngle, targetAngle, easeValue);
                            Rotation = BaseRotation * UnityEngine.Quaternion.AngleAxis(angle, UnityEngine.Vector3.up);
                            RB.MoveRotation(Rotation);
                        }

                        // startY and targetY are both 0, so this reduces to the arc 5.3 × (1 -
                        // (|0.5 - t| / 0.5)²): 0 at t = 0 and t = 1, 5.3 at t = 0.5, and 3.975 at
                        // t = 0.25. The horizontal part of the move is linear in t.
                        float yPos = startY + ((targetY - startY) * timer) + (leapHeight * (1f - ((UnityEngine.Mathf.Abs(0.5f - timer) / 0.5f) * (UnityEngine.Mathf.Abs(0.5f - timer) / 0.5f))));

                        FlightPos = UnityEngine.Vector3.Lerp(startPoint, targetPoint, timer) + (UnityEngine.Vector3.up * yPos);

                        if (!hasStartedLanding && timer >= landAnimationStartTime)
                        {
                            hasStartedLanding = true;
                            ActivateFootJets(false);
                            PlayAnim(Constants.AnimationStates.Land, 0.2f);
                        }

                        if (UnityEngine.Mathf.Approximately(timer, 1f))
                        {
                            // On touchdown the landing effect plays, and state 2 then holds for 1
                            // s before returning to Idle.
                            LandPTFX.Go(RunnerStage, true);
                            timer = 0f;
                            state++;
                        }

                        UpdatePosition(1f);

                        break;
                    case 2:
                        timer += UnityEngine.Time.deltaTime;
                        if (timer >= 1f)
                        {
                            AnimCurrent = Constants.AnimationStates.Idle;
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        FacingDir = targetDir;

        // The finish callback is skipped if the dragon has died during the leap.
        if (IsAlive && finishedLeapFunction != null) finishedLeapFunction();
    }

    /// <summary>
    /// Turning the jets on also plays the ignition sound and shakes the camera; turning them off
    /// fades the loop over 0.25 s.
    /// </summary>
    private void ActivateFootJets(bool com)
    {
        if (com)
        {
            foreach (PooledPTFX footJet in FootJetArray)
            {
                footJet.Go(RunnerStage, true);
            }

            FootJetSoundLooper.FadeIn(0.1f);

            this.SoundPlayer.PlaySound(FootJetOnSound);
            RunnerStage.ShakeCamera(0.25f, 0.33f);
        }
        else
        {
            FootJetSoundLooper.FadeOut(0.25f);
            foreach (PooledPTFX footJet in FootJetArray)
            {
                footJet.Stop();
            }
        }
    }

    /// <summary>
    /// Callback for the Leap activity: waits 1 s, then asks RunNextAction for the next activity.
    /// </summary>
    private void FinishedLeap()
    {
        StartCoroutine(RoutineTestLeapWait());
    }

    private System.Collections.IEnumerator RoutineTestLeapWait()
    {
        yield return new UnityEngine.WaitForSeconds(1f);
        RunNextAction();
    }

    /// <summary>
    /// Cycles Head, TailWave, CoreBeam and back to Head; any other status leaves the activity
    /// unchanged.
    /// </summary>
    public void RunNextAction()
    {
        switch (this.ActivityStatus)
        {
            case DragonMech.DragonMechActivityType.Head:
                SetActivity(DragonMech.DragonMechActivityType.TailWave);
                break;
            case DragonMech.DragonMechActivityType.TailWave:
                SetActivity(DragonMech.DragonMechActivityType.CoreBeam);
                break;
            case DragonMech.DragonMechActivityType.CoreBeam:
                SetActivity(DragonMech.DragonMechActivityType.Head);
                break;
        }
    }

    /// <summary>
    /// Records the activity first, because the routines it starts loop only while ActivityStatus
    /// keeps its value.
    /// </summary>
    private void SetActivity(DragonMech.DragonMechActivityType activityType)
    {
        this.ActivityStatus = activityType;
        switch (this.ActivityStatus)
        {
            case DragonMech.DragonMechActivityType.Head:
                // Resetting the alternator makes each head round start with the gatling gun when
                // the gun is alive.
                HeadAttackAlternator = false;
                StartCoroutine(RoutineAllRangeAttack());
                break;
            case DragonMech.DragonMechActivityType.Leap:
                LeapTo(BattleCentre + UnityEngine.Vector3.right * -ScreenSide * StandardDistanceX, ScreenSide, null, FinishedLeap);
                break;
            case DragonMech.DragonMechActivityType.FlyOver:
                // The bat-spew loop must exist before RoutineFlyOver fades it in.
                BatSpewSoundLooper = RunnerStage.CreateSoundLooper(BatSpewLoopingSound, transform, false, true, false);
                StartCoroutine(RoutineFlyOver());
                break;
            case DragonMech.DragonMechActivityType.CoreBeam:
                CoreChargeUp.Play();
                // The core-beam spot is 40 units out on the ScreenSide side, facing back.
                // StartedCoreBeamLeap starts the beam routine at takeoff, so the camera moves
                // during the leap.
                LeapTo(BattleCentre + (UnityEngine.Vector3.right * ScreenSide) * 40f, -ScreenSide, StartedCoreBeamLeap, LandedAtCoreBeamPoint);
                break;
            case DragonMech.DragonMechActivityType.TailWave:
                // With the tail intact the dragon waves it from 13 units away; otherwise it slams
                // from 11.
                if (Tail.IsAlive)
                {
                    LeapTo(BattleCentre + (UnityEngine.Vector3.right * -ScreenSide) * 13f, -ScreenSide, null, LandedAtTailWavePoint);
                }
                else
                {
                    LeapTo(BattleCentre + (UnityEngine.Vector3.right * -ScreenSide) * 11f, -ScreenSide, null, LandedAtTailSlamPoint);
                }
                break;
            case DragonMech.DragonMechActivityType.Missiles:
                // The Missiles activity skips straight to the spine phase.
                EnableAllColliders(false);
                RunnerStage.AutoMoveToNextNode(2f);
                LandedAtFinalPoint();
                break;
        }
    }

    /// <summary>
    /// Sorts the player by angle around CentralPoint, mirrored by FacingDir, after folding angles
    /// above 180 into negatives. Example: 200 becomes -160, which is Tail; 30 is Above; -50 is
    /// Below.
    /// </summary>
    private void DetectPlayerZone()
    {
        UnityEngine.Vector3 playerDir = Calculations.GetDirBetween2Vectors(CentralPoint, EnemyControl.TargetAxisPosition);

        float zDir = 0f;
        if (FacingDir == 1)
        {
            zDir = 90f - Calculations.GetAngle(playerDir.x, playerDir.y);
        }
        else
        {
            zDir = 90f + Calculations.GetAngle(playerDir.x, playerDir.y);
        }

        if (zDir > 180f)
        {
            zDir = -(360f - zDir);
        }

        if (zDir <= DragonMech.PlayerZoneFrontAngleUpper && zDir >= DragonMech.PlayerZoneFrontAngleLower)
        {
            PlayerZone = DragonMech.PlayerZoneType.Front;
        }
        else if (zDir > DragonMech.PlayerZoneFrontAngleUpper && zDir < DragonMech.PlayerZoneTailAngle)
        {
            PlayerZone = DragonMech.PlayerZoneType.Above;
        }
        else if (zDir >= DragonMech.PlayerZoneTailAngle || zDir <= -130f)
        {
            PlayerZone = DragonMech.PlayerZoneType.Tail;
        }
        else if (zDir > -130f && zDir < DragonMech.PlayerZoneFrontAngleLower)
        {
            PlayerZone = DragonMech.PlayerZoneType.Below;
        }

        // A Front reading with a negative angle becomes Below when the player is less than 14
        // units ahead along transform.forward, so close targets get the claw swipe.
        if (PlayerZone == DragonMech.PlayerZoneType.Front && zDir < 0f)
        {
            if (UnityEngine.Vector3.Dot(transform.forward, RunnerStage.Player.Position3D - FlightPos) < 14f)
            {
                PlayerZone = DragonMech.PlayerZoneType.Below;
            }
        }
    }

    /// <summary>
    /// Flipped before each frontal attack while the gun is alive, so gatling and mouth shots take
    /// turns.
    /// </summary>
    private bool HeadAttackAlternator = false;

    /// <summary>
    /// Head loop, run every frame. State 0 starts an attack for the player's zone only while Front,
    /// Above and Below are all free, until finishTime passes. State 1 waits for every zone, Tail
    /// included, to clear. Then the next activity starts: RunNextAction in phase 0, or the fly-over
    /// once a phase has passed.
    /// </summary>
    private System.Collections.IEnumerator RoutineAllRangeAttack()
    {
        float timer = 0f;
        float finishTime = 19f;
        if (!Tail.IsAlive) { finishTime = 24.5f; }

        int state = 0;

        while (ActivityStatus == DragonMech.DragonMechActivityType.Head && state < 2)
        {
            if (Stage.CanUpdate)
            {
                timer += UnityEngine.Time.deltaTime;

                if (state == 0)
                {
                    DetectPlayerZone();

                    // In the second phase the loop ends as soon as no head attack is running,
                    // which sends the dragon into the fly-over.
                    if (PhaseCurrent == DragonMech.SecondPhase && !PlayerZoneBusy[DragonMech.PlayerZoneType.Front] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Above] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Below])
                    {
                        state = 2;
                    }
                    else if (PlayerZone == DragonMech.PlayerZoneType.Front)
                    {
                        if (!PlayerZoneBusy[DragonMech.PlayerZoneType.Front] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Below] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Above])
                        {
                            if (GatlingGun.IsAlive)
                            {
                                HeadAttackAlternator = !HeadAttackAlternator;
                                if (HeadAttackAlternator)
                                {
                                    StartCoroutine(RoutineGatlingTurret());
                                }
                                else
                                {
                                    StartCoroutine(RoutineMouthShot());
                                }
                            }
                            else
                            {
                                StartCoroutine(RoutineMouthShot());
                            }
                        }
                    }
                    else if (PlayerZone == DragonMech.PlayerZoneType.Below)
                    {
                        if (!PlayerZoneBusy[DragonMech.PlayerZoneType.Front] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Below] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Above])
                        {
                            HeadAttackAlternator = false;
                            // Below stays busy until AE_AttackFinished(1) reports that the claw
                            // animation has finished.
                            PlayerZoneBusy[DragonMech.PlayerZoneType.Below] = true;
                            PlayAnimForced(Constants.AnimationStates.DragonMech.ClawSwipe, 0.05f);
                            AnimCurrent = Constants.AnimationStates.Idle;
                        }
                    }
                    else if (PlayerZone == DragonMech.PlayerZoneType.Above)
                    {
                        if (!PlayerZoneBusy[DragonMech.PlayerZoneType.Front] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Below] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Above])
                        {
                            HeadAttackAlternator = false;
                            // Above stays busy until AE_AttackFinished(2) reports that the bite
                            // has finished.
                            PlayerZoneBusy[DragonMech.PlayerZoneType.Above] = true;
                            PlayAnimForced(Constants.AnimationStates.DragonMech.BiteUp, 0.15f);
                            AnimCurrent = Constants.AnimationStates.Idle;

                            Head.AboveAttack();
                        }
                    }

                    timer += UnityEngine.Time.deltaTime;

                    if (timer >= finishTime)
                    {
                        timer = 0f;
                        state = 1;
                    }
                }
                else if (state == 1)
                {
                    if (!PlayerZoneBusy[DragonMech.PlayerZoneType.Front] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Below] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Above] && !PlayerZoneBusy[DragonMech.PlayerZoneType.Tail])
                    {
                        state = 2;
                    }
                }
            }

            yield return null;
        }

        if (PhaseCurrent == 0)
        {
            RunNextAction();
        }
        else
        {
            SetActivity(DragonMech.DragonMechActivityType.FlyOver);
        }
    }

    /// <summary>
    /// Shared by the gatling and mouth-shot routines; the Front busy flag keeps them from running
    /// at the same time.
    /// </summary>
    private bool ActionHasFinished = false;

    /// <summary>
    /// Timeline: track the player for 0.2 s, start the gun, keep tracking for 0.7 s, lock the aim
    /// until the gun reports done, then track for 0.2 s more and release Front.
    /// </summary>
    private System.Collections.IEnumerator RoutineGatlingTurret()
    {
        int state = 0;
        float timer = 0f;

        PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = true;

        LookStatus = DragonMech.HeadLookStateType.LookingAtPlayer;
        HeadRotTypeWeightTarget = 0f;

        while (state < 4)
        {
            if (Stage.CanUpdate)
            {
                timer += UnityEngine.Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= 0.2f)
                        {
                            timer = 0f;
                            state++;

                            // The lambda routes the gun's completion through HeadActionFinished,
                            // which sets ActionHasFinished for state 2.
                            if (GatlingGun.IsAlive) GatlingGun.ChargeUpAndFire(() => this.HeadActionFinished());
                        }
                        break;
                    case 1:
                        if (timer >= 0.7f)
                        {

                            LookStatus = DragonMech.HeadLookStateType.Locked;

                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2:
                        // Also ends if the gun is destroyed mid-burst, so the routine does not
                        // wait on a callback from a dead gun.
                        if (ActionHasFinished || !GatlingGun.IsAlive)
                        {
                            ActionHasFinished = false;

                            LookStatus = DragonMech.HeadLookStateType.LookingAtPlayer;

                            timer = 0f;
                            state++;
                        }
                        break;
                    case 3:
                        if (timer >= 0.2f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }

        ActionHasFinished = false;

        LookStatus = DragonMech.HeadLookStateType.FacingDefault;

        PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = false;
    }

    public void HeadActionFinished()
    {
        ActionHasFinished = true;
    }

    /// <summary>
    /// Timeline: after 0.2 s the mouth opens with a roar and the head charges, the aim locks 0.8 s
    /// later, the routine waits for HeadActionFinished, closes the mouth 0.3 s after that, and
    /// holds for 0.8 s before releasing Front.
    /// </summary>
    private System.Collections.IEnumerator RoutineMouthShot()
    {
        int state = 0;
        float timer = 0f;

        // Raises the weight to 1, so the look limits, neck multipliers and head offset blend to
        // their mouth-shot values over 0.75 s.
        HeadRotTypeWeightTarget = 1f;
        PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = true;

        LookStatus = DragonMech.HeadLookStateType.LookingAtPlayer;

        while (state < 5)
        {
            if (Stage.CanUpdate)
            {
                timer += UnityEngine.Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= 0.2f)
                        {
                            timer = 0f;
                            state++;

                            OpenMouth(true);

                            this.SoundPlayer.PlaySound(RoarSoundArray[3]);

                            Head.ChargeUpAndFire();
                        }
                        break;
                    case 1:
                        if (timer >= 0.8f)
                        {
                            LookStatus = DragonMech.HeadLookStateType.Locked;

                            timer = 0f;
                            state++;
                        }
                        break;
                    case 2:
                        if (ActionHasFinished)
                        {
                            ActionHasFinished = false;

                            timer = 0f;
                            state++;
                        }
                        break;
                    case 3:
                        if (timer >= 0.3f)
                        {
                            OpenMouth(false);

                            PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = true;

                            timer = 0f;
                            state++;
                        }
                        break;
                    case 4:
                        if (timer >= 0.8f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }

        ActionHasFinished = false;

        LookStatus = DragonMech.HeadLookStateType.FacingDefault;

        PlayerZoneBusy[DragonMech.PlayerZoneType.Front] = false;
    }

    /// <summary>
    /// Plays the recoil over the current pose, then sets AnimCurrent back to Idle as the other
    /// forced attacks do.
    /// </summary>
    public void ShotRecoil()
    {
        PlayAnimForced(Constants.AnimationStates.DragonMech.Recoil, 0.05f);
        AnimCurrent = Constants.AnimationStates.Idle;
    }

    private void LandedAtTailWavePoint()
    {
        Tail.StartWavingTail();
    }

    private void LandedAtTailSlamPoint()
    {
        Tail.StartTailSlam();
    }

    /// <summary>
    /// Fires the back spikes in array order 0.2 s apart, skipping destroyed ones, then keeps Above
    /// busy for 2 s more. timer starts at 1, so the first spike fires on the first step. The
    /// routine stops early if the dragon dies or leaves the Head activity.
    /// </summary>
    private System.Collections.IEnumerator RoutineFireBackSpikes()
    {
        float fireInterval = 0.2f;
        float timer = 1f;
        int spikeCurrent = 0;

        PlayerZoneBusy[DragonMech.PlayerZoneType.Above] = true;


        int state = 0;

        while (IsAlive && ActivityStatus == DragonMech.DragonMechActivityType.Head && state < 2)
        {
            if (Stage.CanUpdate)
            {
                timer += UnityEngine.Time.deltaTime;

                switch (state)
                {
                    case 0:
                        if (timer >= fireInterval)
                        {
                            if (BackSpikeArray[spikeCurrent].IsAlive)
                            {
                                BackSpikeArray[spikeCurrent].ChargeUpAndFire();
                            }
                            timer = 0f;
                            spikeCurrent++;

                            if (spikeCurrent == BackSpikeArray.Length)
                            {
                                state++;
                            }
                        }
                        break;
                    case 1:
                        if (timer >= 2f)
                        {
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }

            yield return null;
        }

        PlayerZoneBusy[DragonMech.PlayerZoneType.Above] = false;
    }

    /// <summary>
    /// Stops any running mouth coroutine before starting a new one, so an open and a close never
    /// fight over MouthOpenValue.
    /// </summary>
    private void OpenMouth(bool open)
    {
        StopCoroutine(ROUTINE_MOUTH_OPEN);
        StartCoroutine(ROUTINE_MOUTH_OPEN, open);
    }

    /// <summary>
    /// Moves from the current value, so a half-open mouth (0.5) closes in 0.5 × 0.65 = 0.325 s; a
    /// full open takes 0.5 s.
    /// </summary>
    private System.Collections.IEnumerator RoutineOpenMouth(bool open)
    {
        bool openingInProgress = true;

        float openDuration = 0.5f;
        float closeDuration = 0.65f;

        while (openingInProgress)
        {
            if (Stage.CanUpdate)
            {
                if (open)
                {
                    if (MouthOpenValue < 1f)
                    {
                        MouthOpenValue = UnityEngine.Mathf.MoveTowards(MouthOpenValue, 1f, UnityEngine.Time.deltaTime / openDuration);
                    }
                    else
                    {
                        openingInProgress = false;
                    }
                }
                else
                {
                    if (MouthOpenValue > 0f)
                    {
                        MouthOpenValue = UnityEngine.Mathf.MoveTowards(MouthOpenValue, 0f, UnityEngine.Time.deltaTime / closeDuration);
                    }
                    else
                    {
                        openingInProgress = false;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Called at takeoff of the core-beam leap.
    /// </summary>
    private void StartedCoreBeamLeap()
    {
        StartCoroutine(RoutineCoreShotFire());
    }

    /// <summary>
    /// Swings the cinematic camera in, waits at least 2.8 s and until AE_Fire(0) sets
    /// CoreShotFired, then fires the beam. It sweeps the camera across over 2.1 s, waits 1.6 s,
    /// leaps back, and returns the camera 0.1 s after the leap starts.
    /// </summary>
    private System.Collections.IEnumerator RoutineCoreShotFire()
    {
        CoreShotFired = false;

        CamStage camStage = RunnerStage.CamStage;
        CamMotionModule cineCamModule = camStage.CinematicModule;

        float camAngleX_Start = 55f;
        float camAngleZ_Start = 13f;
        float camAngleX_End = -55f;
        float camAngleZ_End = -13f;
        // Side offset of 2.5 units, mirrored during the sweep so the camera ends on the opposite
        // side.
        UnityEngine.Vector3 cineOffset = MainRouteRight * ScreenSide * -2.5f;

        UnityEngine.Quaternion cinematicRotation = camStage.CamRouteData.ViewRotation * UnityEngine.Quaternion.AngleAxis(camAngleX_Start * ScreenSide, UnityEngine.Vector3.up)
            * UnityEngine.Quaternion.AngleAxis(camAngleZ_Start * ScreenSide, UnityEngine.Vector3.forward);

        cineCamModule.ForceFOV(50f);
        cineCamModule.ForceRotationAndTarget(cinematicRotation);
        cineCamModule.ForceDepth(10f);
        cineCamModule.ForcePosition(cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position) + cineOffset);

        float camChangeDuration = 2.4f;
        float minFireTime = 2.8f;

        camStage.ShiftWeightToCinematicCam(true, camChangeDuration);

        RunnerStage.AutoMoveToPreviousNode(camChangeDuration);

        float timer = 0f;

        // Both conditions are required: the minimum wait and the fire frame from the animation.
        while (timer < 1f || !CoreShotFired)
        {
            if (Stage.CanUpdate)
            {
                timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / minFireTime);
            }

            yield return null;
        }

        CoreChargeUp.Stop();

        UnityEngine.Vector3 nozzlePos = CoreTurret.transform.position;
        // The beam points back across the arena, opposite ScreenSide, and lands 35 units out and 5
        // up from the centre.
        UnityEngine.Vector3 beamDir = PersonalRight * (-ScreenSide);

        DragonCoreShot dragonCoreShot = UnityEngine.Object.Instantiate(CoreShotObj, nozzlePos, UnityEngine.Quaternion.LookRotation(beamDir)).GetComponent<DragonCoreShot>();
        dragonCoreShot.Initiate(RunnerStage);

        UnityEngine.Vector3 impactPos = BattleCentre + (PersonalUp * 5f) + (beamDir * 35f);

        dragonCoreShot.Launch(DemonSkullShotArray, BattleCentre, nozzlePos, impactPos, beamDir, 1.9f, PersonalForward);

        float camShiftDuration = 2.1f;

        timer = 0f;

        // Angles ease from 55/13 to -55/-13, mirrored by ScreenSide, while the offset slides from
        // one side to the other.
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / camShiftDuration);
                float easedWeight = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);

                float currAngleX = UnityEngine.Mathf.Lerp(camAngleX_Start, camAngleX_End, easedWeight);
                float currAngleZ = UnityEngine.Mathf.Lerp(camAngleZ_Start, camAngleZ_End, easedWeight);

                cinematicRotation = camStage.CamRouteData.ViewRotation * UnityEngine.Quaternion.AngleAxis(currAngleX * ScreenSide, UnityEngine.Vector3.up)
                    * UnityEngine.Quaternion.AngleAxis(currAngleZ * ScreenSide, UnityEngine.Vector3.forward);

                cineCamModule.ForceRotationAndTarget(cinematicRotation);

                UnityEngine.Vector3 cinemaPos = cineCamModule.GetPositionFromFocusPoint(camStage.MainRouteData.Position);
                cineCamModule.ForcePosition(UnityEngine.Vector3.Lerp(cinemaPos + cineOffset, cinemaPos - cineOffset, easedWeight));
            }

            yield return RunnerStage.YieldFixedUpdate;
        }

        yield return new UnityEngine.WaitForSeconds(1.6f);

        // The return leap's finish callback is RunNextAction, which moves on from CoreBeam to
        // Head.
        LeapTo(BattleCentre + UnityEngine.Vector3.right * ScreenSide * StandardDistanceX, -ScreenSide, null, RunNextAction);

        yield return new UnityEngine.WaitForSeconds(0.1f);

        camStage.ShiftWeightToCinematicCam(false, 2.7f);

        RunnerStage.AutoMoveToNextNode(2.7f);
    }

    /// <summary>
    /// Animation event 0 marks the frame where the core beam should leave the nozzle.
    /// </summary>
    public override void AE_Fire(int i)
    {
        if (i == 0)
        {
            CoreShotFired = true;
        }
    }

    private void LandedAtCoreBeamPoint()
    {
        PlayAnim(Constants.AnimationStates.DragonMech.CoreFire, 0.05f);
    }

    /// <summary>
    /// Opens the spine phase: HP can now reach 0, the dragon crouches, each spike is started, and
    /// the missiles and messages follow after 1 s.
    /// </summary>
    private void LandedAtFinalPoint()
    {
        CanBeDestroyed = true;
        PlayAnim(Constants.AnimationStates.DragonMech.Crouch, 0.2f);

        // Example: HP 500 with 6 spikes gives ceil(83.3) + 2 = 86 per spike. Six spikes deal 516,
        // which the setter clamps to 0, so destroying every spike is enough to finish the boss.
        SpineDestroyedDamage = UnityEngine.Mathf.CeilToInt((float)HP / (float)BackSpikeArray.Length) + 2;

        foreach (DragonMechBackSpike backSpike in BackSpikeArray)
        {
            backSpike.Go();
        }

        StartCoroutine(RoutineFinalPhaseStart());
    }

    private System.Collections.IEnumerator RoutineFinalPhaseStart()
    {
        yield return new UnityEngine.WaitForSeconds(1f);

        CrushKillCollider.gameObject.SetActive(true);
        RunnerStage.UISystem.TextManager.ShowMessage("MSG_DestroySpines", true, UnityEngine.TextAnchor.UpperCenter);

        Body.StartFiringMissiles();

        if (DifficultyLevel == DifficultyType.Hard)
        {
            StartCoroutine(RoutineSpineFire());
        }
    }

    /// <summary>
    /// Hard only: after 1.5 s, fires one spike every 1.5 s in turn from those still standing, until
    /// the dragon dies or no spikes are left. timer starts at 10 so the first shot is immediate.
    /// </summary>
    private System.Collections.IEnumerator RoutineSpineFire()
    {
        yield return new UnityEngine.WaitForSeconds(1.5f);

        float timer = 10f;
        float shotInterval = 1.5f;

        int spikeCurrent = 0;

        while (IsAlive && BackSpikeList.Count > 0)
        {
            if (Stage.CanUpdate)
            {
                timer += UnityEngine.Time.deltaTime;

                if (timer >= shotInterval)
                {
                    // Checked before each shot, so removals from BackSpikeList cannot push the
                    // index past the end.
                    if (spikeCurrent >= BackSpikeList.Count)
                    {
                        spikeCurrent = 0;
                    }

                    BackSpikeList[spikeCurrent].ChargeUpAndFire();
                    spikeCurrent++;
                    timer = 0f;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Deals the fixed per-spike share through BodyPartDamaged, then drops the spike from the
    /// firing rotation.
    /// </summary>
    public void SpikeDestroyed(DragonMechBackSpike spike)
    {
        BodyPartDamaged(SpineDestroyedDamage);

        if (BackSpikeList.Contains(spike))
        {
            BackSpikeList.Remove(spike);
        }
    }

    // anim events
    public override void AE_PlaySound(int i)
    {
        // The index comes straight from the animation event, so it must be within RoarSoundArray.
        SoundPlayer.PlaySound(RoarSoundArray[i]);
    }

    /// <summary>
    /// Events 1 to 3 advance LeapState (3 also returns to Idle), 4 to 6 drive the tail slam, 15
    /// starts the collapse effect, 10 plays the death sound, and 11 starts the final removal.
    /// </summary>
    public override void AE_AnimEvent(int i)
    {
        switch (i)
        {
            case 1:
                LeapState = 1;
                break;
            case 2:
                LeapState = 2;
                break;
            case 3:
                LeapState = 3;
                PlayAnim(Constants.AnimationStates.Idle);
                break;
            case 4:
                Tail.AE_StartRise();
                break;
            case 5:
                Tail.AE_StartFall();
                break;
            case 6:
                Tail.AE_FinalFall();
                break;
            case 15:
                CollapsePTFX.Go(RunnerStage, true);
                break;
            case 10:
                this.SoundPlayer.PlaySound(DeathSound);
                break;
            case 11:
                StartCoroutine(RoutineDeathAfterRearUp());
                break;
        }
    }

    /// <summary>
    /// Hit frames: 0 is the tail slam impact, 1 the claw swipe (gust effect and player push), and 2
    /// the bite.
    /// </summary>
    public override void AE_AttackHit(int i)
    {
        switch (i)
        {
            case 0:
                Tail.SlamImpact();
                break;
            case 1:
                ClawSwipeGust.Go(RunnerStage, true);
                StartCoroutine(RoutineClawWindGust());
                break;
            case 2:
                Head.AE_Bite();
                break;
        }
    }

    /// <summary>
    /// For 0.65 s, pushes the player along FacingDir with pressure 22 whenever they are lower than
    /// 5 units above FlightPos.
    /// </summary>
    private System.Collections.IEnumerator RoutineClawWindGust()
    {
        float duration = 0.65f;
        float timer = 0f;

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / duration);

                if (RunnerStage.Player.Position3D.y < FlightPos.y + 5f)
                {
                    RunnerStage.Player.SetWindPressure(22f, UnityEngine.Vector2.right * FacingDir);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Clears the busy flags set by the claw swipe (1) and the upward bite (2), letting the head
    /// loop start its next attack.
    /// </summary>
    public override void AE_AttackFinished(int i)
    {
        switch (i)
        {
            case 1:
                PlayerZoneBusy[DragonMech.PlayerZoneType.Below] = false;
                break;
            case 2:
                PlayerZoneBusy[DragonMech.PlayerZoneType.Above] = false;
                break;
        }
    }

    /// <summary>
    /// A duration of 0 applies the result at once; otherwise the blend weight fades from its
    /// current value over the duration.
    /// </summary>
    public void EnableDynamicBone(DynamicBone dynamicBone, bool on, float duration)
    {
        if (UnityEngine.Mathf.Approximately(duration, 0f))
        {
            if (on)
            {
                dynamicBone.m_BlendWeight = 1f;
            }
            else
            {
                dynamicBone.m_BlendWeight = 0f;
                dynamicBone.enabled = false;
            }
            return;
        }

        StartCoroutine(RoutineEnableDynamicBone(dynamicBone, on, duration));
    }

    /// <summary>
    /// Turning on enables the bone before the fade; turning off disables it only after the weight
    /// has reached 0.
    /// </summary>
    private System.Collections.IEnumerator RoutineEnableDynamicBone(DynamicBone dynamicBone, bool on, float duration)
    {
        float timer = 0f;
        float start = dynamicBone.m_BlendWeight;
        float target = 1f;

        if (!on)
        {
            target = 0f;
        }
        else
        {
            dynamicBone.enabled = true;
        }

        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = UnityEngine.Mathf.MoveTowards(timer, 1f, UnityEngine.Time.deltaTime / duration);
                dynamicBone.m_BlendWeight = UnityEngine.Mathf.Lerp(start, target, timer);
            }
            yield return null;
        }

        if (!on)
        {
            dynamicBone.enabled = false;
        }
    }

    /// <summary>
    /// Ignores repeat calls, so a second RoutineKickUpDust never starts while one is running; that
    /// coroutine ends once the flag is cleared.
    /// </summary>
    private void ActivateKickUpDust(bool com)
    {
        if (KickUpDustOn == com) { return; }

        KickUpDustOn = com;

        if (com)
        {
            UpdateKickUpDustPos();

            KickupDustPTFX.Play();

            StartCoroutine(RoutineKickUpDust());
        }
        else
        {
            KickupDustPTFX.Stop();
        }
    }

    private System.Collections.IEnumerator RoutineKickUpDust()
    {
        while (KickUpDustOn)
        {
            if (Stage.CanUpdate)
            {
                UpdateKickUpDustPos();
            }

            yield return null;
        }
    }

    /// <summary>
    /// Opacity fades with height: at 4 units or less above the ground it is 1, at 6 it is 0.5, and
    /// at 8 or more it is 0. Alpha is half of that.
    /// </summary>
    private void UpdateKickUpDustPos()
    {
        float heightDif = UnityEngine.Mathf.Abs(BattleCentre.y - FlightPos.y);

        float opacityPercentage = 1f - UnityEngine.Mathf.Clamp((heightDif - 4f) * 0.25f, 0f, 1f);

        UnityEngine.Color particleColour = UnityEngine.Color.white;
        particleColour.a = 0.5f * opacityPercentage;

        // Renderer.material gives this renderer its own material instance, so the tint change
        // affects only the dust.
        KickUpDustRenderer.material.SetColor("_TintColor", particleColour);
        KickupDustPTFX.transform.position = new UnityEngine.Vector3(FlightPos.x, BattleCentre.y, FlightPos.z) - PersonalForward * 4f;
    }

    /// <summary>
    /// Projectiles the boss has out. They are all killed when it is defeated.
    /// </summary>
    public System.Collections.Generic.List<Entity> ProjectileList;

    public void ProjectileDestroyed(Entity projectile)
    {
        if (ProjectileList.Contains(projectile))
        {
            ProjectileList.Remove(projectile);
        }
    }

    /// <summary>
    /// HP can reach 0 only after LandedAtFinalPoint, because of the setter's floor. The phase
    /// manager sees the new HP after every hit.
    /// </summary>
    public void BodyPartDamaged(int damageAmount)
    {
        HP -= damageAmount;
        EntityTakenDamageFunction(this);
        PhaseManager.UpdatePhase(HP, HPMax);

        // IsAlive is checked and then cleared, so the defeat runs once even if more damage arrives
        // afterwards.
        if (HP == 0 && IsAlive)
        {
            foreach (BodyPart bodyPart in BodyPartList)
            {
                if (bodyPart.IsAlive)
                {
                    bodyPart.EnableAllColliders(false);
                }
            }

            CrushKillCollider.gameObject.SetActive(false);

            IsAlive = false;

            StartCoroutine(RoutineDefeated());
            RunnerStage.CurrentGameData.KillCount++;

            // Each pass kills the first entry. The loop depends on that kill removing the entry
            // from ProjectileList, as ProjectileDestroyed does.
            while (ProjectileList.Count > 0)
            {
                ProjectileList[0].Kill(new DamageData());
            }
        }
    }

    /// <summary>
    /// Crouches with continuous explosions while the tail physics fades out, then rears up; the
    /// RearUp animation's event 11 starts RoutineDeathAfterRearUp.
    /// </summary>
    private System.Collections.IEnumerator RoutineDefeated()
    {
        PlayAnim(Constants.AnimationStates.DragonMech.Crouch, 0.2f);
        BodyContinousExplosionPTFX.Go(RunnerStage, true);
        EnableDynamicBone(TailDynamicBone, false, 0.5f);

        yield return new UnityEngine.WaitForSeconds(1f);

        PlayAnim(Constants.AnimationStates.DragonMech.RearUp, 0.05f);
    }

    private System.Collections.IEnumerator RoutineDeathAfterRearUp()
    {
        yield return new UnityEngine.WaitForSeconds(1f);

        // Removing the LateUpdater stops UpdateLate from bending bones while the collapse
        // animation plays.
        UnityEngine.Object.Destroy(LateUpdater);
        BodyContinousExplosionPTFX.Stop();

        BattleManager.DragonSkullShip.LaunchFromHead(Head.transform);
        
        // The gun leaves BodyPartList before it is removed, so later loops over the list, such as
        // RemoveInstantly, skip it.
        BodyPartList.Remove(GatlingGun);
        GatlingGun.Remove();
        Head.RemoveForVrollShipLaunch();

        DeathTrigger.Trigger(RunnerStage);

        RunnerStage.ActivateXylasRage(false);

        PlayAnim(Constants.AnimationStates.DragonMech.Collapse, 0f);

        yield return new UnityEngine.WaitForSeconds(4f);

        EnemyControl.Activate(false, SpawnType.Instant);
    }

    /// <summary>
    /// Unregisters every body part as an enemy before the base removal.
    /// </summary>
    public override void RemoveInstantly()
    {
        foreach (BodyPart bodyPart in BodyPartList)
        {
            bodyPart.UnregisterEnemy();
        }

        base.RemoveInstantly();
    }

    /// <summary>
    /// Activities chosen by SetActivity; RunNextAction cycles only Head, TailWave and CoreBeam.
    /// </summary>
    private enum DragonMechActivityType
    {
        Intro = 0,
        Head = 1,
        TailWave = 2,
        Leap = 3,
        FlyOver = 4,
        CoreBeam = 5,
        Missiles = 6,
    }

    /// <summary>
    /// How UpdateNonFixed picks the neck target. Locked holds the last one.
    /// </summary>
    private enum HeadLookStateType
    {
        FacingDefault = 0,
        LookingAtPlayer = 1,
        Locked = 2,
        FlyOver = 3,
    }

    /// <summary>
    /// Regions around the dragon sorted by DetectPlayerZone, each with a busy flag in
    /// PlayerZoneBusy.
    /// </summary>
    private enum PlayerZoneType
    {
        Front = 0,
        Above = 1,
        Below = 2,
        Tail = 3,
    }
}
