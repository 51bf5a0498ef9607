/*
 * Runs a flying boss mech fight plus the scripted scenes around it. Event methods named ET_ place
 * and animate the mech for the gate, wall and fly-in scenes, and ET_StartAI begins the fight.
 * RunActivity stores ActivityStatus and starts one coroutine per activity. Each coroutine loops
 * only while ActivityStatus still names its own activity, so setting a new status ends it; when
 * finished it calls RunNextActivity to pick what comes next. Animation events (AE_ methods) fire
 * the arm lightning, sickle shots and blade swings. ClawAliveArray decides which claw grabs and
 * whether grabbing is still possible, and ProjectileList tracks tracked projectiles so they can be
 * killed on death.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boss mech that overrides the BossMech hooks for movement bounds, sword lock tuning, thruster
/// visuals and death, and adds its own grab, missile and shot attacks.
/// </summary>
public class Garrex : BossMech
{
    [SerializeField]
    private ResistanceFighterManager ResistanceFighterManager;
    [SerializeField]
    private FlickeringLight BackBoosterLight;
    [SerializeField]
    private PooledPTFX DownwardThrusterLight;
    [SerializeField]
    private SoundData JetSound;
    [SerializeField]
    private Transform[] ArmTurretArray;
    [SerializeField]
    private ChargeUpFX[] ChargeUpArray;
    [SerializeField]
    private EnemyGrabTrigger ClawGrabTrigger;
    [SerializeField]
    private Transform[] ClawTransArray;
    [SerializeField]
    private PooledPTFX ClawGrabPTFX;
    [SerializeField]
    private SoundData ClawExplodeSound;
    [SerializeField]
    private ParticleSystem[] SmokingClawPTFXArray;
    [SerializeField]
    private GarrexSpineData[] SpineArray;
    [SerializeField]
    private GameObject SickleObj;
    [SerializeField]
    private SoundData[] HydraulicsSoundArray;
    [SerializeField]
    private GameObject LightningObj;
    [SerializeField]
    private Transform SickleShotTurret;
    [SerializeField]
    private GarrexGrabManager GrabManager;
    [SerializeField]
    private DamageCollider ClawGrabDamageCollider;
    [SerializeField]
    private Transform BattleSurfaceCentreTrans;
    [SerializeField]
    private MovementBarricade Barricade;
    [SerializeField]
    private PooledPTFX BigThrusterPTFX;
    [SerializeField]
    private EventTrigger IntroSpeechTrigger;
    [SerializeField]
    private EventTrigger DeathSpeechTrigger;

    /// <summary>
    /// Created once in Spawn and reused after respawns; ActivateBackBooster fades it in and out, so
    /// Spawn must run before any thruster change.
    /// </summary>
    private SoundLooper JetSoundLoop { get; set; }
    /// <summary>
    /// Two strikes, one per arm turret, built in ET_StartAI; AE_ChargeUp and AE_Fire index them
    /// with the animation event slot 0 or 1.
    /// </summary>
    private LightningStrike[] LightningStrikeArray { get; set; }
    /// <summary>
    /// Current activity. Every activity coroutine checks this each frame and exits once it changes,
    /// so assigning a new value is how a running attack is cancelled.
    /// </summary>
    private GarrexActivityType ActivityStatus { get; set; }
    /// <summary>
    /// Last turn angle received by TurnModuleUpdate; UpdateFixed passes it back in each physics
    /// step so changes to AimAngle are applied even when the mech is not turning.
    /// </summary>
    private float TurnAngle { get; set; }
    protected override float TurnDuration
    {
        get
        {
            return AimChangeDurationDefault;
        }
    }
    /// <summary>
    /// Guards AddMissilesToPool so the spine missile pool is added once, even though both the wall
    /// scene and the fly-in call it.
    /// </summary>
    private bool HasAddedMissilesToPool { get; set; }
    /// <summary>
    /// Projectiles this boss fired that are still registered. ProjectileDestroyed removes entries
    /// as they unregister, and RunDeathAction kills whatever is left.
    /// </summary>
    private List<Entity> ProjectileList { get; set; }
    /// <summary>
    /// Set only by ET_FlyIn_ALT; at the end of RoutineFlyIn it makes the fight start directly
    /// instead of through the intro speech trigger.
    /// </summary>
    private bool SkipIntroSpeech { get; set; }
    /// <summary>
    /// The shot routines clamp the aim pitch to this ±35 degree range before applying the facing
    /// sign.
    /// </summary>
    protected override float AimAngleLimitUpper
    {
        get
        {
            return 35;
        }
    }

    protected override float AimAngleLimitLower
    {
        get
        {
            return -35;
        }
    }
    /// <summary>
    /// Velocity state for Mathf.SmoothDamp; it must persist between frames for the smoothing to
    /// stay continuous.
    /// </summary>
    private float AimAngleVelRef = 0;
    private const float AimChangeDurationDefault = 0.5f;
    /// <summary>
    /// Used while the double shot fires and for the turn before the spine missile launch, so the
    /// aim follows the player more slowly.
    /// </summary>
    private const float AimChangeDurationSlow = 0.9f;
    /// <summary>
    /// Smoothing time for AimAngle in UpdateNonFixed. RoutineDoubleShot switches it to the slow
    /// value while firing and restores the default on every exit.
    /// </summary>
    private float AimChangeDuration { get; set; }
    /// <summary>
    /// Set by animation event 0 in AE_AnimEvent and consumed and cleared by RoutineDoubleShot state
    /// 1, which waits on it instead of on a timer.
    /// </summary>
    private bool DoubleShotAnimFinished { get; set; }
    /// <summary>
    /// Target openness per claw, from 0 (closed) to 1 (open). RunActivity resets both to 0 at the
    /// start of every activity.
    /// </summary>
    private float[] ClawAngleTargetArray { get; set; }
    /// <summary>
    /// Current openness per claw. It moves toward the target at 4 units per second, so a full open
    /// or close takes 0.25 s. UpdateClawAngles maps it between 5 and 50 degrees; for example 0.8
    /// gives 5 + 0.8 × 45 = 41 degrees.
    /// </summary>
    private float[] ClawAngleArray { get; set; }
    /// <summary>
    /// The two claws are mirrored: claw 0 uses −128 degrees on X and claw 1 uses +128.
    /// </summary>
    private const float ClawAngleX = 128;
    private const float ClawClosedAngle = 5;
    private const float ClawOpenAngle = 50;
    /// <summary>
    /// Only checked against 0, so the grab tutorial text appears on the first grab alone.
    /// </summary>
    private int GrabCount { get; set; }

    /// <summary>
    /// Which claws are still attached. GrabFailed sets an entry to false when that claw is blown
    /// off, which removes it from GetClawSlot.
    /// </summary>
    [SerializeField]
    private bool[] ClawAliveArray;
    /// <summary>
    /// Claw 1 is the one used to grab the Xyla mech at the gate, and GrabSuccess falls back to it
    /// when the grabbed character is not the player.
    /// </summary>
    private const int XylaGrabClawSlot = 1;
    /// <summary>
    /// Prefers claw 0, then claw 1, and returns −1 when both are gone. RunNextActivity only picks
    /// GrabDive while this is 0 or more.
    /// </summary>
    private int GetClawSlot
    {
        get
        {
            if (ClawAliveArray[0])
            {
                return 0;
            }
            if (ClawAliveArray[XylaGrabClawSlot])
            {
                return 1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Blades indexed by the slot passed to the slash animation events. IsSlashing reads indices 0
    /// to 3, so the array needs at least four entries.
    /// </summary>
    [SerializeField]
    private MeleeWeapon[] BladeArray;


    /// <summary>
    /// Blade slot of the most recent slash start; ClashInternal sends the clash to that blade.
    /// </summary>
    private int MeleeAttackSlot { get; set; }

    public override bool IsSlashing
    {
        get
        {
            return BladeArray[0].IsSwinging || BladeArray[1].IsSwinging || BladeArray[2].IsSwinging || BladeArray[3].IsSwinging;
        }
    }

    /// <summary>
    /// Blade 1 is the weapon the sword lock is played with.
    /// </summary>
    public override MeleeWeapon GetMeleeWeaponForSwordLock
    {
        get
        {
            return BladeArray[1];
        }
    }

    protected override int AttackCountMax
    {
        get
        {
            return 2;
        }
    }

    protected override int SwordLockClashTotal
    {
        get
        {
            return 12;
        }
    }

    protected override float MeleeIdealAttackDistance
    {
        get
        {
            return 3;
        }
    }

    protected override float MeleeAttackDistanceX
    {
        get
        {
            return 1.8f;
        }
    }

    protected override float MeleeAttackDistanceY
    {
        get
        {
            return 2.5f;
        }
    }

    /// <summary>
    /// Toggles between 0 and 1 after each spine missile run, so SlicerShot and DoubleShot take
    /// turns.
    /// </summary>
    private int AttackCycle { get; set; }
    protected override SwordLockerChallenge SwordLockChallengeRating
    {
        get
        {
            return SwordLockerChallenge.Hard;
        }
    }

    /// <summary>
    /// Horizontal movement is kept one unit inside the barricade bounds on each side.
    /// </summary>
    protected override float LeftMovementLimit
    {
        get
        {
            return Barricade.BoundaryXLower + 1;
        }
    }

    protected override float RightMovementLimit
    {
        get
        {
            return Barricade.BoundaryXUpper - 1;
        }
    }

    /// <summary>
    /// Vertical movement is kept between 3 and 12 units above the battle surface centre.
    /// </summary>
    protected override float UpperMovementLimit
    {
        get
        {
            return BattleSurfaceCentreTrans.position.y + 12;
        }
    }

    protected override float LowerMovementLimit
    {
        get
        {
            return BattleSurfaceCentreTrans.position.y + 3;
        }
    }

    /// <summary>
    /// Indexes into VocalSoundArray for each voice line.
    /// </summary>
    private const int VocalSlot_Entrance = 0;
    private const int VocalSlot_Charge = 1;
    private const int VocalSlot_DoubleShot = 2;
    private const int VocalSlot_SlicerShot = 3;
    private const int VocalSlot_SpineLaunch = 4;
    private const int VocalSlot_Pain = 5;
    private const int VocalSlot_Death = 6;

    protected override float AfterDeathTriggerWaitTime
    {
        get
        {
            return 0.8f;
        }
    }

    /// <summary>
    /// The blades are initiated after the base call and receive the stage through the RunnerStage
    /// property, with this mech as their owner.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        for (int i = 0; i < BladeArray.Length; i++)
        {
            BladeArray[i].Initiate(RunnerStage, this, null);
        }
    }

    /// <summary>
    /// Resets per-spawn state: thrusters set for flying, aim speed at default, both claws closed,
    /// and every spine ready at full size. The grab trigger stays off until the dash in
    /// RoutineClawGrabDash turns it on. Spawn must run before UpdateNonFixed, which loops over the
    /// claw arrays created here.
    /// </summary>
    public override void Spawn(SpawnType spawnType)
    {
        if (JetSoundLoop == null)
        {
            JetSoundLoop = RunnerStage.CreateSoundLooper(JetSound, transform, true, true, false);
        }
        SetThrustersForFlying();
        AimChangeDuration = AimChangeDurationDefault;
        ClawGrabTrigger.GrabbedFunction = GrabbedByClaw;
        ClawGrabTrigger.gameObject.SetActive(false);
        ClawAngleArray = new float[2];
        ClawAngleTargetArray = new float[2];
        for (int i = 0; i < SpineArray.Length; i++)
        {
            SpineArray[i].Initiate();
        }
    }

    /// <summary>
    /// Starts the fight. The player is set to face this mech, projectile tracking is reset, and one
    /// lightning strike per arm turret is built outside the object pool. Setting the first hit
    /// collider's damage multiplier to 1 undoes the 0.2 set during the wall scene. The fight always
    /// opens with a grab dive.
    /// </summary>
    public override void ET_StartAI()
    {
        Player.AddFacingTarget(this, 0.5f);
        BigThrusterPTFX.Initiate(null, RunnerStage);
        ProjectileList = new List<Entity>();
        LightningStrikeArray = new LightningStrike[2];
        RunnerStage.AutoMoveToNextNode(1.7f);
        // Creates one strike for each of the first two arm turrets, aimed along this mech's
        // forward axis.
        for (int i = 0; i < 2; i++)
        {
            var strike = Instantiate(LightningObj).GetComponent<LightningStrike>();
            strike.InitiateNonPooled(RunnerStage, AttackerType.Enemy);
            strike.SetupSplines(ArmTurretArray[i], PersonalForward);
            LightningStrikeArray[i] = strike;
        }

        // Pools are added before the first attack, so the homing plasma fired in AE_Fire has
        // pooled instances ready.
        RunnerStage.ObjectPool.AddPTFXPool(PooledPTFXType.GreenExplosionLarge, false);
        RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.GreenHomingPlasma, false);

        SoundPlayer.MusicController.PlayBossMusic();
        AddBossBar(BossType.Garrex, false);
        RunnerStage.ActivateXylasRage(true);
        EnableAllColliders(true);
        HitColliders[0].DamageMultiplier = 1;
        RunActivity(GarrexActivityType.GrabDive);
    }

    private void AddMissilesToPool()
    {
        if (!HasAddedMissilesToPool)
        {
            HasAddedMissilesToPool = true;
            RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.GarrexSpineMissile, true);
        }
    }

    /// <summary>
    /// Smooths the aim pitch each frame and moves each claw's openness toward its target by 4 ×
    /// deltaTime.
    /// </summary>
    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();
        AimAngle = Mathf.SmoothDamp(AimAngle, AimAngleTarget, ref AimAngleVelRef, AimChangeDuration);
        for (int i = 0; i < ClawAngleTargetArray.Length; i++)
        {
            ClawAngleArray[i] = Mathf.MoveTowards(ClawAngleArray[i], ClawAngleTargetArray[i], Time.deltaTime * 4);
        }
    }

    /// <summary>
    /// Rotation and claw poses are written on the physics step because TurnModuleUpdate rotates
    /// through the rigidbody.
    /// </summary>
    public override void UpdateFixed()
    {
        base.UpdateFixed();
        TurnModuleUpdate(TurnAngle);
        UpdateClawAngles();
    }

    /// <summary>
    /// Claw openness is turned into the local Z rotation by interpolating between the closed and
    /// open angles.
    /// </summary>
    private void UpdateClawAngles()
    {
        ClawTransArray[0].transform.localEulerAngles = new Vector3(-ClawAngleX, 0, Mathf.Lerp(ClawClosedAngle, ClawOpenAngle, ClawAngleArray[0]));
        ClawTransArray[1].transform.localEulerAngles = new Vector3(ClawAngleX, 0, Mathf.Lerp(ClawClosedAngle, ClawOpenAngle, ClawAngleArray[1]));
    }

    /// <summary>
    /// Both claw targets are closed before the switch, so a claw left open by a previous activity
    /// closes; activities that need it open then set their own value.
    /// </summary>
    private void RunActivity(GarrexActivityType activityType)
    {
        ActivityStatus = activityType;
        ClawAngleTargetArray[0] = 0;
        ClawAngleTargetArray[1] = 0;
        switch (activityType)
        {
            case GarrexActivityType.SpineMissilesIntro:
                StartCoroutine(RoutineSpineMissilesIntro());
                break;
            case GarrexActivityType.GrabDive:
                CircularMotionModule.EnableCircularMotion(0, 1);
                StartCoroutine(RoutineClawGrabPrepare());
                break;
            // Movement stops and any burn is cooled before the grab. GrabManager receives the claw
            // slot, the player and three callbacks: grab progress, success and failure. The grab
            // trigger is switched off so it cannot fire again mid-grab.
            case GarrexActivityType.Grabbed:
                SetMovementType(MechMovementType.None);
                if (BurnHandler)
                {
                    BurnHandler.CoolOff();
                }
                int clawSlot = GetClawSlot;
                StartGrab(clawSlot);
                GrabManager.Go(clawSlot, Player, UpdateGrabTime, GrabSuccess, GrabFailed);
                StartCoroutine(RoutineShowHitButtonText());
                ClawGrabTrigger.gameObject.SetActive(false);
                // GrabCount goes from 0 to 1 here, so this text routine only ever starts once.
                if (GrabCount == 0)
                {
                    GrabCount++;
                    StartCoroutine(RoutineGrabText());
                }
                StartCoroutine(RoutineGrabbed());
                break;
            case GarrexActivityType.SlicerShot:
                SetMovementType(MechMovementType.FlyingAround);
                StartCoroutine(RoutineSlicersShot());
                break;
            case GarrexActivityType.DoubleShot:
                SetMovementType(MechMovementType.FlyingAround);
                StartCoroutine(RoutineDoubleShot());
                break;
            case GarrexActivityType.AttackCombo:
                SetMovementType(MechMovementType.FlyingAround);
                StartCoroutine(RoutinePositionForSwordAttack());
                break;
            case GarrexActivityType.SpineMissiles:
                SetMovementType(MechMovementType.FlyingAround);
                StartCoroutine(RoutineSpineMissiles());
                break;
            case GarrexActivityType.SwordLocked:
                SetMovementType(MechMovementType.SwordLocked);
                break;
            case GarrexActivityType.LostSwordLock:
                // Knocked back opposite to the facing direction with force 9, then set to land.
                LoseSwordLock(Vector2.right * -FacingDir, 9);
                SetMovementType(MechMovementType.Landing);
                break;
            // These scene states start no coroutine here; the event methods start their own
            // routines.
            case GarrexActivityType.InsideWallIntro:
            case GarrexActivityType.TopOfWallIntro:
                break;
        }
    }

    /// <summary>
    /// Picks the next activity from the one that just ended. Trace: GrabDive → SpineMissiles →
    /// SlicerShot → AttackCombo → SpineMissiles → DoubleShot → GrabDive, or → AttackCombo once no
    /// claw is left. A won sword lock restarts AttackCombo through
    /// RoutineRestartAttackAfterSwordLockWin instead.
    /// </summary>
    private void RunNextActivity()
    {
        switch (ActivityStatus)
        {
            case GarrexActivityType.GrabDive:
            case GarrexActivityType.Grabbed:
                RunActivity(GarrexActivityType.SpineMissiles);
                break;
            case GarrexActivityType.SpineMissiles:
                // AttackCycle is read before it is flipped, so the first spine run leads to
                // SlicerShot and the second to DoubleShot.
                if (AttackCycle == 0)
                {
                    RunActivity(GarrexActivityType.SlicerShot);
                    AttackCycle = 1;
                }
                else
                {
                    RunActivity(GarrexActivityType.DoubleShot);
                    AttackCycle = 0;
                }
                break;
            case GarrexActivityType.SlicerShot:
                RunActivity(GarrexActivityType.AttackCombo);
                break;
            case GarrexActivityType.AttackCombo:
            case GarrexActivityType.SwordLocked:
            case GarrexActivityType.LostSwordLock:
                RunActivity(GarrexActivityType.SpineMissiles);
                break;
            case GarrexActivityType.DoubleShot:
                if (GetClawSlot >= 0)
                {
                    RunActivity(GarrexActivityType.GrabDive);
                }
                else
                {
                    RunActivity(GarrexActivityType.AttackCombo);
                }
                break;
        }
    }

    /// <summary>
    /// Scene version of the spine attack. It waits 0.8 s, fires four spines 0.4 s apart, waits 0.6
    /// s and stops. It does not call RunNextActivity, and its missiles are not added to
    /// ProjectileList.
    /// </summary>
    private IEnumerator RoutineSpineMissilesIntro()
    {
        int state = 0;
        float timer = 0;
        float shotInterval = 0.4f;
        int shotTotal = 4;
        int shotCurrent = 0;

        while (IsAlive && ActivityStatus == GarrexActivityType.SpineMissilesIntro && state < 3)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (timer >= 0.8f)
                        {
                            state++;
                            // Setting the timer to 10 makes it already past shotInterval, so the
                            // first spine fires on the next update instead of 0.4 s later.
                            timer = 10;
                        }
                        break;
                    case 1:
                        if (timer >= shotInterval)
                        {
                            timer = 0;
                            // Uses SpineArray indices 0 to 3, so at least four spines are needed.
                            FireSpineMissile(SpineArray[shotCurrent], false);
                            shotCurrent++;
                            if (shotCurrent == shotTotal)
                            {
                                state++;
                            }
                        }
                        break;
                    case 2:
                        if (timer >= 0.6f)
                        {
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Moves to a point 3 units above the stage axis position, then launches every spine in turn.
    /// After that it turns back toward the target and starts regrowing the spines. On Hard, every
    /// second spine also fires a burst of four green plasma shots downward.
    /// </summary>
    private IEnumerator RoutineSpineMissiles()
    {
        int state = 0;
        float timer = 0;
        float shotInterval = 0.18f;
        int shotCurrent = 0;

        // While this routine runs, the mech steers toward AxisTarget instead of the player; the
        // target type goes back to the player after the loop.
        TargetType = MechTargetType.AxisPosition;
        AxisTarget = RunnerStage.AxisPosition + Vector3.up * 3;
        ChangeMoveSpeedMultiplier(1.5f, 0.5f);

        Vector3[] lowerShotDirArray = null;
        if (DifficultyLevel == DifficultyType.Hard)
        {
            // The four downward directions are tilted ±20 and ±60 degrees about the forward axis.
            lowerShotDirArray = new Vector3[]{
            Quaternion.AngleAxis(20, PersonalForward) * Vector3.down,
            Quaternion.AngleAxis(-20, PersonalForward) * Vector3.down,
            Quaternion.AngleAxis(60, PersonalForward) * Vector3.down,
            Quaternion.AngleAxis(-60, PersonalForward) * Vector3.down
        };
        }

        int lowerShotAlternator = 0;

        while (IsAlive && ActivityStatus == GarrexActivityType.SpineMissiles && state < 5)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        // The launch waits until the mech is within 2 units of its target point
                        // and at least a second has passed.
                        if (DistanceToTarget < 2 && timer > 1)
                        {
                            ChangeMoveSpeedMultiplier(0.2f, 1.2f);
                            TurnModule.Turn(0, AimChangeDurationSlow, 0f, false, false);
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SpineLaunch]);
                            PlayAnim(Constants.AnimationStates.Mech.LaunchMissiles, 0.5f);
                            CircularMotionModule.EnableCircularMotion(1, 0.75f);
                            timer = 0;
                            state++;
                        }
                        break;
                    case 1:
                        if (timer >= 1.2f)
                        {
                            BigThrusterPTFX.Go(RunnerStage, true);
                            // Starting the timer at 1 (past the 0.18 s interval) makes the first
                            // missile fire on the next update.
                            timer = 1;
                            state++;
                        }
                        break;
                    case 2:
                        if (timer >= shotInterval)
                        {
                            FireSpineMissile(SpineArray[shotCurrent], true);
                            // The alternator goes 0, 1, 0, 1…, so the downward burst comes with
                            // spines 0, 2, 4 and so on.
                            if (lowerShotDirArray != null && lowerShotAlternator == 0)
                            {
                                // The burst starts from the central point flattened onto the play
                                // plane, and each shot is pushed 0.5 units out along its own
                                // direction.
                                Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(CentralPoint, PersonalForward);
                                foreach (Vector3 lowerShotDir in lowerShotDirArray)
                                {
                                    RunnerStage.FirePooledProjectile(PooledProjectileType.GreenPlasmaShot, spawnPos + lowerShotDir * 0.5f, lowerShotDir, PersonalForward, CentralPointTrans, AttackerType.Enemy, 10, false);
                                }
                            }
                            lowerShotAlternator++;
                            if (lowerShotAlternator == 2)
                            {
                                lowerShotAlternator = 0;
                            }
                            timer = 0;
                            shotCurrent++;
                            // shotCurrent advances even when FireSpineMissile skips a spine that
                            // is not ready, so the loop always ends after one pass over the array.
                            if (shotCurrent == SpineArray.Length)
                            {
                                state++;
                            }
                        }
                        break;
                    case 3:
                        if (timer >= 1)
                        {
                            // Turns to face the target side: left when the mech is to the right of
                            // the target, otherwise right.
                            int dir = 1;
                            if (AxisPosition.x > EnemyControl.TargetAxisPosition.x)
                            {
                                dir = -1;
                            }
                            BigThrusterPTFX.Stop(0.2f);
                            TurnModule.Turn(dir, 0.8f, 0, true, false);
                            RestoreAnimationState(0.5f);
                            ChangeMoveSpeedMultiplier(1, 1);
                            CircularMotionModule.EnableCircularMotion(0, 0.75f);
                            timer = 0;
                            state++;
                        }
                        break;
                    case 4:
                        if (timer >= 0.5f)
                        {
                            // Spines regrow in a separate coroutine, so the next activity can
                            // start while they are still growing.
                            StartCoroutine(RoutineRestoreSpines());
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }

        TargetType = MechTargetType.Player;

        if (IsAlive)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// Only a ready spine fires. Its mesh is hidden and it stays not ready until
    /// RoutineRestoreIndividualSpine has fully regrown it. Passing false (as the intro does) skips
    /// tracking, so those missiles are not killed on death.
    /// </summary>
    private void FireSpineMissile(GarrexSpineData spine, bool addToProjectileList)
    {
        if (spine.SpineIsReady)
        {
            Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.GarrexSpineMissile, spine.Turret.transform.position, spine.Turret.transform.forward, PersonalForward, spine.Turret, AttackerType.Enemy, 0, true);
            spine.SpineMeshRenderer.enabled = false;
            spine.SpineIsReady = false;
            if (addToProjectileList)
            {
                ProjectileList.Add(projectile);
                projectile.EntityUnregisteredFunction = ProjectileDestroyed;
            }
        }
    }

    /// <summary>
    /// Starts a regrow for each spine that is not ready, 0.12 s apart, so the spines reappear one
    /// after another.
    /// </summary>
    private IEnumerator RoutineRestoreSpines()
    {
        if (IsAlive)
        {
            YieldInstruction interval = new WaitForSeconds(0.12f);
            foreach (GarrexSpineData spine in SpineArray)
            {
                if (!spine.SpineIsReady)
                {
                    StartCoroutine(RoutineRestoreIndividualSpine(spine));
                    yield return interval;
                }
            }
        }
    }

    /// <summary>
    /// Regrows one spine by scaling Y from 0 to full over 0.2 s; at 60 fps that is about 0.083 per
    /// frame, or about 12 frames. The spine counts as ready only after it reaches full scale.
    /// </summary>
    private IEnumerator RoutineRestoreIndividualSpine(GarrexSpineData spine)
    {
        spine.SpineMeshRenderer.enabled = true;
        spine.UpdateScale(0);
        float timer = 0;
        float duration = 0.2f;
        while (timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                spine.UpdateScale(timer);
            }
            yield return null;
        }
        spine.SpineIsReady = true;
    }

    /// <summary>
    /// Fires two slicer volleys. Each volley waits until the mech faces the player from a valid
    /// distance, then plays the animation. Animation event 2 in AE_Fire actually launches the
    /// sickles, and the aim keeps tracking the player until the volley starts.
    /// </summary>
    private IEnumerator RoutineSlicersShot()
    {
        float counter = 0;
        int state = 0;
        bool canAim = true;
        // Because xOffsetMin is negative, the window lets the mech be up to 0.5 units past the
        // target. Facing right, it fires when its x is between target − 10 and target + 0.5.
        float xOffsetMin = -0.5f;
        int shotTotal = 2;
        int shotCount = 0;
        float initialWaitTime = 0.55f;
        float furthestDistance = 10;
        while (IsAlive && ActivityStatus == GarrexActivityType.SlicerShot && state < 2)
        {
            if (Stage.CanUpdate)
            {
                // Turning toward the player is only allowed while waiting to fire, not during the
                // firing animation.
                if (state == 0)
                {
                    TurnCheck();
                }

                // The counter pauses while the mech is turning, so the waits only count time spent
                // facing the player.
                if (!IsTurning)
                {
                    counter += Time.deltaTime;
                }

                switch (state)
                {
                    case 0:
                        if (counter >= initialWaitTime)
                        {
                            bool canFire = false;
                            if (FacingDir == 1)
                            {
                                if (AxisPosition.x < EnemyControl.TargetAxisPosition.x - xOffsetMin &&
                                    AxisPosition.x > EnemyControl.TargetAxisPosition.x - furthestDistance)
                                {
                                    canFire = true;
                                }
                            }
                            else
                            {
                                if (AxisPosition.x > EnemyControl.TargetAxisPosition.x + xOffsetMin &&
                                    AxisPosition.x < EnemyControl.TargetAxisPosition.x + furthestDistance)
                                {
                                    canFire = true;
                                }
                            }

                            if (canFire)
                            {
                                canAim = false;
                                counter = 0;
                                state++;
                                SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SlicerShot]);
                                PlayAnimForced(Constants.AnimationStates.Mech.SlicerShots, 0.05f);
                            }
                        }
                        break;
                    case 1:
                        if (counter >= 1)
                        {
                            // After a volley the counter restarts at 0.25, so the next volley
                            // needs only 0.3 s more before the range check instead of 0.55 s.
                            counter = initialWaitTime - 0.3f;
                            shotCount++;
                            if (shotCount < shotTotal)
                            {
                                state = 0;
                                canAim = true;
                            }
                            else
                            {
                                // RunNextActivity changes ActivityStatus, which also ends this
                                // loop; the next activity's routine has already started before
                                // this one exits.
                                RunNextActivity();
                                state++;
                            }
                        }
                        break;
                }

                // Rotates the direction to the player by 90 degrees times the facing direction,
                // turns it into an angle, clamps it to ±35 and applies the facing sign. The pitch
                // then points the guns toward the player on either side.
                if (canAim)
                {
                    Vector2 dir = Quaternion.AngleAxis(90 * FacingDir, Vector3.forward) * Calculations.GetDirBetween2Vectors(AxisPosition, Player.AxisPosition);
                    AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(dir), AimAngleLimitLower, AimAngleLimitUpper) * FacingDir;
                }
            }
            yield return null;
        }
        // The aim returns to level whenever the routine ends, whether it finished or was
        // cancelled.
        AimAngleTarget = 0;
    }

    /// <summary>
    /// Fires one double shot. The range check only requires the target to be ahead, with up to 0.5
    /// units of overlap. The routine waits for the animation event instead of a timer. Movement is
    /// slowed to 0.35 for the whole routine and the aim keeps tracking throughout, more slowly
    /// while firing.
    /// </summary>
    private IEnumerator RoutineDoubleShot()
    {
        float counter = 0;
        int state = 0;
        float xOffsetMin = -0.5f;
        int shotTotal = 1;
        int shotCount = 0;
        DoubleShotAnimFinished = false;
        ChangeMoveSpeedMultiplier(0.35f, 1);
        while (IsAlive && ActivityStatus == GarrexActivityType.DoubleShot && state < 2)
        {
            if (Stage.CanUpdate)
            {
                if (state == 0)
                {
                    TurnCheck();
                }

                if (!IsTurning)
                {
                    counter += Time.deltaTime;
                }

                switch (state)
                {
                    case 0:
                        if (counter >= 0.2f)
                        {
                            bool canFire = false;
                            if (FacingDir == 1)
                            {
                                if (AxisPosition.x < EnemyControl.TargetAxisPosition.x - xOffsetMin)
                                {
                                    canFire = true;
                                }
                            }
                            else
                            {
                                if (AxisPosition.x > EnemyControl.TargetAxisPosition.x + xOffsetMin)
                                {
                                    canFire = true;
                                }
                            }

                            if (canFire)
                            {
                                AimChangeDuration = AimChangeDurationSlow;
                                counter = 0;
                                state++;
                                SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_DoubleShot]);
                                PlayAnimForced(Constants.AnimationStates.Mech.DoubleShot, 0.05f);
                            }
                        }
                        break;
                    case 1:
                        if (DoubleShotAnimFinished)
                        {
                            AimChangeDuration = AimChangeDurationDefault;
                            DoubleShotAnimFinished = false;
                            counter = 0;
                            shotCount++;
                            if (shotCount < shotTotal)
                            {
                                state = 0;
                            }
                            else
                            {
                                RunNextActivity();
                                state++;
                            }
                        }
                        break;
                }

                Vector2 dir = Quaternion.AngleAxis(90 * FacingDir, Vector3.forward) * Calculations.GetDirBetween2Vectors(AxisPosition, Player.AxisPosition);
                AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(dir), AimAngleLimitLower, AimAngleLimitUpper) * FacingDir;
            }
            yield return null;
        }
        // Aim speed, movement speed and aim pitch are restored on any exit, including cancellation
        // by a new activity.
        AimChangeDuration = AimChangeDurationDefault;
        ChangeMoveSpeedMultiplier(1, 1);
        AimAngleTarget = 0;
    }

    /// <summary>
    /// Opens the claw to 0.8 (about 41 degrees) and disables all colliders so the mech cannot be
    /// hit while holding a target. The grab effect is parented to that slot's grab point and reset
    /// to its local origin before it plays.
    /// </summary>
    private void StartGrab(int clawSlot)
    {
        ClawAngleTargetArray[clawSlot] = 0.8f;
        EnableAllColliders(false);
        ClawGrabPTFX.transform.SetParent(GrabManager.GrabPointTransArray[clawSlot].transform);
        ClawGrabPTFX.transform.localPosition = Vector3.zero;
        ClawGrabPTFX.transform.localEulerAngles = Vector3.zero;
        ClawGrabPTFX.Go(RunnerStage, true);
        SetThrustersForFlying();
    }

    /// <summary>
    /// Flies freely and keeps turning to face the player for 0.5 s before the dash starts.
    /// </summary>
    protected IEnumerator RoutineClawGrabPrepare()
    {
        SetMovementType(MechMovementType.FlyingAround);
        float timer = 0;
        while (IsAlive && timer < 0.5f)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                TurnCheck();
            }
            yield return null;
        }
        if (IsAlive)
        {
            StartCoroutine(RoutineClawGrabDash());
        }
    }

    /// <summary>
    /// Dash grab in three states. State 0 (0.8 s) backs away from the aim direction at speed 5.5.
    /// State 1 charges along it at speed 17, arms the grab trigger after 0.3 s, and ends once the
    /// mech is more than 5 units past the player and 1.3 s have passed. State 2 slows to a stop
    /// over 1 s.
    /// </summary>
    protected IEnumerator RoutineClawGrabDash()
    {
        SetMovementType(MechMovementType.None);

        // Relies on at least one claw remaining; GrabDive is only chosen from RunNextActivity when
        // GetClawSlot is 0 or more, or as the opening move.
        int clawSlot = GetClawSlot;
        ClawAngleTargetArray[clawSlot] = 1;
        float animChangeDuration = 0.4f;
        if (clawSlot == 0)
        {
            PlayAnim(Constants.AnimationStates.Mech.ReadyClawL, animChangeDuration);
        }
        else
        {
            PlayAnim(Constants.AnimationStates.Mech.ReadyClawR, animChangeDuration);
        }

        float timer = 0;
        int state = 0;
        Vector3 targetDir = Vector3.zero;

        float dashAngleLimit = 15;
        float dashDotLimit = 5f;
        bool hasActivatedGrabTrigger = false;
        while (IsAlive && state < 3 && ActivityStatus == GarrexActivityType.GrabDive)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;

                // The aim and dash direction are only updated during the wind-up and the charge,
                // and are clamped to ±15 degrees.
                if (state < 2)
                {
                    Vector2 dir = Quaternion.AngleAxis(90 * FacingDir, Vector3.forward) * Calculations.GetDirBetween2Vectors(AxisPosition, Player.AxisPosition);
                    AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(dir), -dashAngleLimit, dashAngleLimit) * FacingDir;

                    // Turns the aim pitch into a flat direction. Facing right with AimAngleTarget
                    // 10, the rotation is 350 degrees about Z, so the dash points 10 degrees below
                    // horizontal. Facing left, the angle is applied to the left vector.
                    if (FacingDir == 1)
                    {
                        targetDir = Quaternion.AngleAxis(360 - AimAngleTarget, Vector3.forward) * Vector3.right;
                    }
                    else
                    {
                        targetDir = Quaternion.AngleAxis(AimAngleTarget, Vector3.forward) * -Vector3.right;
                    }
                }

                switch (state)
                {
                    case 0:
                        Velocity = Vector3.MoveTowards(Velocity, targetDir * -5.5f, Time.deltaTime * 15);
                        if (timer >= 0.8f)
                        {
                            SetThrustersForDashAndSwordLock();
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Charge]);
                            if (clawSlot == 0)
                            {
                                PlayAnim(Constants.AnimationStates.Mech.ChargeClawL, animChangeDuration);
                            }
                            else
                            {
                                PlayAnim(Constants.AnimationStates.Mech.ChargeClawR, animChangeDuration);
                            }
                            timer = 0;
                            state++;
                        }
                        break;
                    case 1:
                        if (!hasActivatedGrabTrigger &&
                            timer >= 0.3f)
                        {
                            hasActivatedGrabTrigger = true;
                            ClawGrabTrigger.gameObject.SetActive(true);
                        }
                        Velocity = Vector3.MoveTowards(Velocity, targetDir * 17, Time.deltaTime * 30);
                        // A positive diff means the mech is to the right of the player; facing
                        // right, it counts as past once diff is above 5.
                        float diff = AxisPosition.x - RunnerStage.Player.AxisPosition.x;
                        bool charPastTaret = false;
                        if (FacingDir == -1)
                        {
                            if (diff < -dashDotLimit)
                            {
                                charPastTaret = true;

                            }
                        }
                        else
                        {
                            if (diff > dashDotLimit)
                            {
                                charPastTaret = true;
                            }
                        }

                        if (charPastTaret && timer >= 1.3f)
                        {
                            timer = 0;
                            state++;
                            RestoreAnimationState(0.35f);
                            ClawGrabTrigger.gameObject.SetActive(false);
                            SetMovementType(MechMovementType.FlyingAround);
                        }
                        break;
                    case 2:
                        Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, Time.deltaTime * 10);
                        TurnCheck();
                        if (timer >= 1)
                        {
                            timer = 0;
                            state++;
                        }
                        break;
                }

                // The routine moves the mech itself only while the movement type is None. Once
                // state 1 switches to FlyingAround this block stops, and state 2's velocity
                // changes no longer move the mech here.
                if (MovementType == MechMovementType.None)
                {
                    AxisPosition += Velocity * Time.deltaTime;

                    FlightPos = GetPosition3DFromAxisPosition;
                    Position3D = FlightPos;
                    UpdatePosition3DFromCircularMotion();
                    UpdateCollisions();

                    RB.MovePosition(Position3D);
                }
            }
            // Waits for the fixed update because the routine moves the rigidbody directly.
            yield return RunnerStage.YieldFixedUpdate;
        }
        // The trigger is switched off on every exit, including when a successful grab changes the
        // activity.
        ClawGrabTrigger.gameObject.SetActive(false);

        // If the grab caught someone, ActivityStatus is already Grabbed, so the grab path decides
        // what happens next.
        if (IsAlive && ActivityStatus == GarrexActivityType.GrabDive)
        {
            RunNextActivity();
        }
    }

    /// <summary>
    /// Called by the claw trigger. It only counts when the mech and player face opposite ways,
    /// which means they are facing each other.
    /// </summary>
    private void GrabbedByClaw()
    {
        if (FacingDir != Player.FacingDir)
        {
            if (IsAlive)
            {
                RunActivity(GarrexActivityType.Grabbed);
            }
        }
    }

    /// <summary>
    /// Drives the animator's "Grab" parameter with the progress GrabManager reports.
    /// </summary>
    private void UpdateGrabTime(float grabTime)
    {
        Animator.SetFloat("Grab", grabTime);
    }

    /// <summary>
    /// Applies the claw damage collider to the grabbed character. For the player the claw closes
    /// and the button-mash prompt is cancelled; any other character (the Xyla mech in the gate
    /// scene) is treated as held in claw 1.
    /// </summary>
    private void GrabSuccess(Character targetCharacter)
    {
        ClawGrabDamageCollider.Collision(targetCharacter.HitColliders[0], targetCharacter.CentralPoint, transform.forward);
        int clawSlot = GetClawSlot;
        if (targetCharacter.IsPlayer)
        {
            ClawAngleTargetArray[clawSlot] = 0;
            Stage.UISystem.TextManager.CancelHitAttackRepeatedly();
        }
        else
        {
            clawSlot = XylaGrabClawSlot;
            ClawAngleTargetArray[1] = 0;
        }
        float animChangeDuration = 0.3f;
        if (clawSlot == 0)
        {
            PlayAnim(Constants.AnimationStates.Mech.ClawGrabSuccessL, animChangeDuration);
        }
        else
        {
            PlayAnim(Constants.AnimationStates.Mech.ClawGrabSuccessR, animChangeDuration);
        }
    }

    /// <summary>
    /// The target broke free and the claw is destroyed: it is scaled to zero, starts smoking and
    /// explodes with a flash and a camera shake. One blood metal is awarded, colliders come back
    /// on, and the claw is marked dead, so the next GetClawSlot moves to the other claw or returns
    /// −1. The mech is then knocked back.
    /// </summary>
    private void GrabFailed()
    {
        float animChangeDuration = 0.35f;
        int clawSlot = GetClawSlot;
        if (clawSlot == 0)
        {
            PlayAnim(Constants.AnimationStates.Mech.ClawGrabFailL, animChangeDuration);
        }
        else
        {
            PlayAnim(Constants.AnimationStates.Mech.ClawGrabFailR, animChangeDuration);
        }

        ClawTransArray[clawSlot].transform.localScale = Vector3.zero;
        SmokingClawPTFXArray[clawSlot].Play();
        SoundPlayer.PlaySound(ClawExplodeSound);

        RunnerStage.CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
        EnableAllColliders(true);
        RunnerStage.CreatePooledPTFX(PooledPTFXType.ExplosionMedium, SmokingClawPTFXArray[clawSlot].transform.position, Quaternion.identity);
        RunnerStage.CreateFlashFade(FaderColour.White, 0.3f, 0.14f);
        RunnerStage.ShakeCamera(0.17f, 0.45f);
        ClawAliveArray[clawSlot] = false;
        LoseSwordLock(PersonalRight * -FacingDir, 9);
        Stage.UISystem.TextManager.CancelHitAttackRepeatedly();
    }

    /// <summary>
    /// Holds the mech while grabbing. Velocity drops quickly to zero and the x position creeps back
    /// toward a band around the stage centre at 2 units per second. With the stage at x = 0 and no
    /// camera extension, the band is −5.5 to 5.5. The loop ends when ActivityStatus changes.
    /// </summary>
    private IEnumerator RoutineGrabbed()
    {
        AimAngleTarget = 0;

        const float extraLeftRightOffset = 4;
        const float leftRightExtensionLimit = 9.5f;
        float xLowerLimit = RunnerStage.AxisPosition.x - leftRightExtensionLimit - RunnerStage.CamRouteData.CamExtensionData.ExtensionPercentBackward + extraLeftRightOffset;
        float xUpperLimit = RunnerStage.AxisPosition.x + leftRightExtensionLimit + RunnerStage.CamRouteData.CamExtensionData.ExtensionPercentForward - extraLeftRightOffset;
        float adjustPosVelocity = 2;
        while (IsAlive && ActivityStatus == GarrexActivityType.Grabbed)
        {
            if (Stage.CanUpdate)
            {
                Velocity = Vector3.MoveTowards(Velocity, Vector3.zero, Time.deltaTime * 35);

                // xVelocity holds the x position being clamped, not a speed.
                float xVelocity = AxisPosition.x;
                if (AxisPosition.x < xLowerLimit)
                {
                    xVelocity = Mathf.MoveTowards(xVelocity, xLowerLimit, Time.deltaTime * adjustPosVelocity);
                }
                else if (AxisPosition.x > xUpperLimit)
                {
                    xVelocity = Mathf.MoveTowards(xVelocity, xUpperLimit, Time.deltaTime * adjustPosVelocity);
                }
                AxisPosition = new Vector3(xVelocity, AxisPosition.y, AxisPosition.z);
                AxisPosition += Velocity * Time.deltaTime;

                FlightPos = GetPosition3DFromAxisPosition;
                Position3D = FlightPos;
                UpdatePosition3DFromCircularMotion();
                UpdateCollisions();

                RB.MovePosition(Position3D);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Adds the charge voice line when the sword approach starts.
    /// </summary>
    protected override void StartSwordApproach()
    {
        base.StartSwordApproach();
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Charge]);
    }

    /// <summary>
    /// Each swing turns toward the target first, then forces the aerial attack animation.
    /// </summary>
    public override void Attack()
    {
        TurnCheck();
        PlayAnimForced(Constants.AnimationStates.AerialAttack, 0.02f);
    }

    /// <summary>
    /// Animation event at the end of a swing. AttackCount counts down; while swings remain, the
    /// next one starts if the target is alive, otherwise the mech goes straight to spine missiles.
    /// When none remain, RunNextActivity also leads to spine missiles.
    /// </summary>
    public override void AE_AttackFinished(int i)
    {
        if (IsAlive && ActivityStatus == GarrexActivityType.AttackCombo)
        {
            AttackCount--;
            if (AttackCount > 0)
            {
                if (EnemyControl.Target.IsAlive)
                {
                    Attack();
                }
                else
                {
                    RunActivity(GarrexActivityType.SpineMissiles);
                }
            }
            else
            {
                RunNextActivity();
            }
        }
    }

    /// <summary>
    /// Slot i picks both the blade and its voice line, and is stored so a later clash goes to this
    /// blade. Both this event and the slash finish are ignored outside AttackCombo.
    /// </summary>
    public override void AE_SlashStart(int i)
    {
        if (IsAlive &&
            ActivityStatus == GarrexActivityType.AttackCombo)
        {
            MeleeAttackSlot = i;
            SoundPlayer.PlaySound(SlashVocalSoundArray[i]);
            BladeArray[i].Slash(MeleeAttackType.Normal, 1, 1, true);
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsAlive &&
            ActivityStatus == GarrexActivityType.AttackCombo)
        {
            BladeArray[i].StopSlash();
        }
    }

    /// <summary>
    /// A win pushes the mech back with force 4 and restarts the combo 0.3 s later; a loss goes
    /// through LostSwordLock.
    /// </summary>
    public override void FinishSwordLock(bool win)
    {
        base.FinishSwordLock(win);

        if (win)
        {
            PushAway(Vector2.right * -FacingDir, 4);
            StartCoroutine(RoutineRestartAttackAfterSwordLockWin());
            SetMovementType(MechMovementType.Landing);
        }
        else
        {
            RunActivity(GarrexActivityType.LostSwordLock);
        }
    }

    private IEnumerator RoutineRestartAttackAfterSwordLockWin()
    {
        yield return new WaitForSeconds(0.3f);
        RestoreAnimationState(0.25f);
        RunActivity(GarrexActivityType.AttackCombo);
    }

    /// <summary>
    /// Clashes can only become sword locks during the melee combo.
    /// </summary>
    protected override bool ClashCanResultInSwordLock
    {
        get
        {
            return ActivityStatus == GarrexActivityType.AttackCombo;
        }
    }

    protected override void ClashInternal()
    {
        BladeArray[MeleeAttackSlot].ClashInternal();
    }

    /// <summary>
    /// Every blade stops slashing and the status is set to SwordLocked before the base call. While
    /// SwordLockCount is below 2, text entry 1 + SwordLockCount is shown a second later.
    /// </summary>
    public override void StartSwordLock(float weight)
    {
        foreach (MeleeWeapon weapon in BladeArray)
        {
            weapon.StopSlash();
        }
        RunActivity(GarrexActivityType.SwordLocked);
        base.StartSwordLock(weight);

        if (SwordLockCount < 2)
        {
            StartCoroutine(RoutineSwordLockText(SwordLockCount));
        }
    }

    /// <summary>
    /// The delayed text is skipped if the HUD is off when the second ends.
    /// </summary>
    private IEnumerator RoutineSwordLockText(int swordLockCount)
    {
        yield return new WaitForSeconds(1);
        if (Stage.HUDOn)
        {
            TextTriggerArray[1 + swordLockCount].Trigger(RunnerStage);
        }
    }

    /// <summary>
    /// Shows the first-grab text from TextTriggerArray slot 0 after one second, only if the HUD is
    /// on.
    /// </summary>
    private IEnumerator RoutineGrabText()
    {
        yield return new WaitForSeconds(1);
        if (Stage.HUDOn)
        {
            TextTriggerArray[0].Trigger(RunnerStage);
        }
    }

    protected override void LoseSwordLock(Vector3 dir, float force)
    {
        base.LoseSwordLock(dir, force);
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Pain]);
    }

    /// <summary>
    /// After losing a sword lock, the cycle resumes with spine missiles.
    /// </summary>
    protected override void RecoverFromSwordLockLoss()
    {
        RestoreAnimationState(0.35f);
        RunActivity(GarrexActivityType.SpineMissiles);
    }

    /// <summary>
    /// Builds the rotation from the route rotation, a yaw of 90 + turnAngle about PersonalUp, then
    /// a pitch of AimAngle about the local X axis. With turnAngle 0 and AimAngle 0, the mech is
    /// yawed 90 degrees from the route.
    /// </summary>
    public override void TurnModuleUpdate(float turnAngle)
    {
        TurnAngle = turnAngle;
        Quaternion newRotation = MainRouteData.Rotation * Quaternion.AngleAxis(90 + turnAngle, PersonalUp) * Quaternion.AngleAxis(AimAngle, Vector3.right);
        RB.MoveRotation(newRotation);
    }

    /// <summary>
    /// Slot i (0 or 1) starts that arm's charge effect and its targeting lightning.
    /// </summary>
    public override void AE_ChargeUp(int i)
    {
        if (IsAlive)
        {
            TurnCheck();
            ChargeUpArray[i].Play();
            LightningStrikeArray[i].FireTargetingLightning(true);
        }
    }

    /// <summary>
    /// Slots 0 and 1 fire that arm's lightning and, except on Easy, a homing plasma shot tracked in
    /// ProjectileList. Slot 2 fires sickles from the sickle turret: one straight shot, or on Hard
    /// three spread at 0 and ±27 degrees.
    /// </summary>
    public override void AE_Fire(int i)
    {
        if (IsAlive)
        {
            switch (i)
            {
                case 0:
                case 1:
                    ChargeUpArray[i].Stop();
                    LightningStrikeArray[i].FireStrikeLightning(true, true, 0.45f);
                    if (DifficultyLevel != DifficultyType.Easy)
                    {
                        Transform arm = ArmTurretArray[i];
                        Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(arm.transform.position, PersonalForward);
                        Vector3 dir = RunnerStage.GetFlattenedZDir(arm.transform.forward, PersonalForward);
                        Projectile projectile = RunnerStage.FirePooledProjectile(PooledProjectileType.GreenHomingPlasma, spawnPos, dir, PersonalForward, arm, AttackerType.Enemy, 0, false);
                        if (projectile != null && projectile.IsAlive)
                        {
                            ProjectileList.Add(projectile);
                            projectile.EntityUnregisteredFunction = ProjectileDestroyed;
                        }
                    }
                    break;
                case 2:
                    {
                        Vector3 spawnPos = RunnerStage.GetFlattenedZPosition(SickleShotTurret.transform.position, PersonalForward);
                        Vector3 dir = RunnerStage.GetFlattenedZDir(SickleShotTurret.transform.forward, PersonalForward);
                        int totalShotCount = 1;
                        // A one-element array holds angle 0, so the default single shot goes
                        // straight along the turret direction.
                        float[] angleArray = new float[1];
                        if (DifficultyLevel == DifficultyType.Hard)
                        {
                            totalShotCount = 3;
                            angleArray = new float[] { 0, -27, 27 };
                        }
                        for (int j = 0; j < totalShotCount; j++)
                        {
                            Vector3 finalDir = Quaternion.AngleAxis(angleArray[j], PersonalForward) * dir;
                            Projectile projectile = RunnerStage.FireProjectile(SickleObj, spawnPos, finalDir, PersonalForward, SickleShotTurret, AttackerType.Enemy, 15, true);
                            if (projectile != null && projectile.IsAlive)
                            {
                                ProjectileList.Add(projectile);
                                projectile.EntityUnregisteredFunction = ProjectileDestroyed;
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Event 0 marks the end of the double shot animation for RoutineDoubleShot.
    /// </summary>
    public override void AE_AnimEvent(int i)
    {
        if (IsAlive)
        {
            if (i == 0)
            {
                DoubleShotAnimFinished = true;
            }
        }
    }

    /// <summary>
    /// Gate scene: appears 9 units to the right of the Xyla mech's floor position with claw 1 open
    /// and the back booster on. It then moves to that position at speed 20 while facing left.
    /// RoutineApproachXyla grabs once it gets close.
    /// </summary>
    public void ET_GateEntrance(EventMessage eventMessage)
    {
        Appear();
        ClawAngleTargetArray[1] = 1;
        PlayAnim(Constants.AnimationStates.Mech.ChargeClawR, 0);
        SetThrustersForDashAndSwordLock();
        Vector3 xylaPositionFloor = eventMessage.Object2.transform.position;
        SetPosition3D(xylaPositionFloor + PersonalRight * 9);
        MoveTo(xylaPositionFloor, 20, GateEntranceReachedHalfway, null);
        TurnModule.ForceTurn(-1);
        StartCoroutine(RoutineApproachXyla());
    }

    /// <summary>
    /// Halfway through the approach, the Xyla mech turns to face the boss.
    /// </summary>
    private void GateEntranceReachedHalfway()
    {
        ResistanceFighterManager.XylaMech.TurnModule.Turn(1, 0.45f);
    }

    /// <summary>
    /// Starting at infinity makes the loop run at least once. The distance is measured along the
    /// route's right axis, and the grab starts once it is 3.25 or less.
    /// </summary>
    private IEnumerator RoutineApproachXyla()
    {
        float distanceToXylaDot = float.PositiveInfinity;
        while (distanceToXylaDot > 3.25f)
        {
            if (Stage.CanUpdate)
            {
                distanceToXylaDot = Vector3.Dot(FlightPos - ResistanceFighterManager.XylaMech.FlightPos, MainRouteRight);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
        int clawSlot = 1;
        StartGrab(clawSlot);
        // No failure callback is passed, so this grab has no failure handling.
        GrabManager.Go(clawSlot, ResistanceFighterManager.XylaMech, UpdateGrabTime, GrabSuccess, null);
    }

    public void ET_DestroyXyla()
    {
        StartCoroutine(RoutineDestroyXyla());
    }

    /// <summary>
    /// After 1.45 s the stage moves to the next node and resistance event 1 is triggered.
    /// </summary>
    private IEnumerator RoutineDestroyXyla()
    {
        yield return new WaitForSeconds(1.45f);
        RunnerStage.AutoMoveToNextNode(1);
        ResistanceFighterManager.TriggerEvent(1);
    }

    /// <summary>
    /// Flies 12 units to the right at speed 12 and deactivates instantly when it arrives.
    /// </summary>
    public void ET_FlyAwayAtGate()
    {
        RestoreAnimationState(0.4f);
        SoundPlayer.PlaySound(HydraulicsSoundArray[0]);
        MoveTo(AxisPosition + Vector3.right * 12, 12, null, FinishedReturningInsideGate);
    }

    private void FinishedReturningInsideGate()
    {
        EnemyControl.Activate(false, SpawnType.Instant);
    }

    /// <summary>
    /// Wall scene: appears at the event object's position, floats in place facing left, and takes
    /// only 0.2 of normal damage on the first hit collider until ET_StartAI restores it.
    /// </summary>
    public void ET_InsideWallAppear(EventMessage eventMessage)
    {
        Appear();
        AddMissilesToPool();
        EnableAllColliders(true);
        HitColliders[0].DamageMultiplier = 0.2f;
        SetMovementType(MechMovementType.FloatingInPlace);
        SetPosition3D(eventMessage.Object2.transform.position);
        CircularMotionModule.EnableCircularMotion(1, 0);
        TurnModule.ForceTurn(-1);
    }

    public void ET_InsideWallAttack()
    {
        RunActivity(GarrexActivityType.SpineMissilesIntro);
    }

    /// <summary>
    /// Setting InsideWallIntro also ends RoutineSpineMissilesIntro, whose loop needs
    /// SpineMissilesIntro.
    /// </summary>
    public void ET_InsideWallFlyAway(EventMessage eventMessage)
    {
        ActivityStatus = GarrexActivityType.InsideWallIntro;
        CircularMotionModule.EnableCircularMotion(0, 1);
        StartCoroutine(RoutineFlyUpWall());
    }

    /// <summary>
    /// Drifts left while sinking for about 0.78 s (until the vertical speed reaches −2.5 at 3.2 per
    /// second). It then climbs, speeding up to 15 at 7 per second, and deactivates once it is 20
    /// units above its starting height.
    /// </summary>
    private IEnumerator RoutineFlyUpWall()
    {
        int state = 0;
        float velY = 0;
        float velX = 0;
        float downwardVelTargetY = -2.5f;
        float flyUpVelTargetY = 15;
        float endY = FlightPos.y + 20;
        while (ActivityStatus == GarrexActivityType.InsideWallIntro)
        {
            if (Stage.CanUpdate)
            {
                switch (state)
                {
                    case 0:
                        velX = Mathf.MoveTowards(velX, -4, Time.deltaTime * 4);
                        velY = Mathf.MoveTowards(velY, downwardVelTargetY, Time.deltaTime * 3.2f);
                        if (Mathf.Approximately(velY, downwardVelTargetY))
                        {
                            state++;
                        }
                        break;
                    case 1:
                        velX = Mathf.MoveTowards(velX, 0, Time.deltaTime * 1.5f);
                        velY = Mathf.MoveTowards(velY, flyUpVelTargetY, Time.deltaTime * 7);
                        break;
                }
                Vector3 vel = velX * PersonalRight + velY * PersonalUp;
                FlightPos += vel * Time.deltaTime;

                if (FlightPos.y > endY)
                {
                    // Setting None here ends the loop on its next check.
                    EnemyControl.Activate(false, SpawnType.Instant);
                    ActivityStatus = GarrexActivityType.None;
                }
            }

            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void ET_FlyIn(EventMessage eventMessage)
    {
        FlyInPrivate(eventMessage.Object2.transform.position);
    }

    /// <summary>
    /// The flag is set after FlyInPrivate starts the fly-in coroutine, which only reads it after
    /// its loop, so it takes effect.
    /// </summary>
    public void ET_FlyIn_ALT(EventMessage eventMessage)
    {
        FlyInPrivate(eventMessage.Object2.transform.position);
        SkipIntroSpeech = true;
    }

    /// <summary>
    /// Activates the enemy, marks the fly-in scene, adds the missile pool and fires the back
    /// booster before the scripted flight starts.
    /// </summary>
    private void FlyInPrivate(Vector3 targetPos)
    {
        EnemyControl.Activate(true, SpawnType.Instant);
        ActivityStatus = GarrexActivityType.TopOfWallIntro;
        Appear();
        AddMissilesToPool();
        SetThrustersForDashAndSwordLock();
        StartCoroutine(RoutineFlyIn(targetPos));
    }

    /// <summary>
    /// Starts 24 units left of the target and 5.5 units back along the forward axis, and flies in
    /// over 2.5 s. Z eases out across the whole flight, while X only starts easing in once 46% of
    /// the time has passed. Y stays at its starting value.
    /// </summary>
    private IEnumerator RoutineFlyIn(Vector3 targetPoint)
    {
        TurnModule.ForceTurn(1);

        SetMovementType(MechMovementType.FloatingInPlace);
        ForceAnimationDir(new Vector2(1, 0));

        Vector3 startPos = targetPoint - PersonalRight * 24;
        startPos -= PersonalForward * 5.5f;
        SetPosition3D(startPos);

        float timer = 0;
        int state = 0;
        float duration = 2.5f;
        float changeDepthAfterTime = 0.46f;
        float changeDepthState2Time = 1 - changeDepthAfterTime;
        // Rescales the remaining 0.54 of the timeline to 0–1. The multiplier is about 1.85, so at
        // timer 0.73 the ease input is (0.73 − 0.46) × 1.85 ≈ 0.5.
        float changeDepthTimeMultiplier = 1 / changeDepthState2Time;
        float posY = startPos.y;
        float posDepth = startPos.x;
        while (ActivityStatus == GarrexActivityType.TopOfWallIntro && timer < 1)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                switch (state)
                {
                    case 0:
                        // At 46% the booster gives way to the flying thrusters, the entrance line
                        // plays and the mech turns to face left.
                        if (timer >= changeDepthAfterTime)
                        {
                            state++;
                            SetThrustersForFlying();
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Entrance]);
                            CircularMotionModule.EnableCircularMotion(1, 2);
                            AnimationDirTarget = new Vector2(-1, 0);
                            TurnModule.Turn(-1, 1.2f, 0, false, false);
                        }
                        break;
                    case 1:
                        if (timer >= 0.8f)
                        {
                            AnimationDirTarget = Vector2.zero;
                            state++;
                        }
                        break;
                }

                if (timer >= changeDepthAfterTime)
                {
                    float changeDepthStateWeight = Calculations.GetEaseValue((timer - changeDepthAfterTime) * changeDepthTimeMultiplier, EaseType.EaseInOutSine);
                    posDepth = Mathf.Lerp(startPos.x, targetPoint.x, changeDepthStateWeight);
                }


                float posZWeight = Calculations.GetEaseValue(timer, EaseType.EaseOutSine);
                float posZ = Mathf.Lerp(startPos.z, targetPoint.z, posZWeight);

                FlightPos = new Vector3(posDepth, posY, posZ);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }

        // Keeps only the part of the final position along PersonalForward as the depth offset.
        ZOffsetV3 = Vector3.Dot(PersonalForward, FlightPos) * PersonalForward;

        if (!SkipIntroSpeech)
        {
            IntroSpeechTrigger.Trigger(RunnerStage);
        }
        else
        {
            ET_StartAI();
        }
    }


    /// <summary>
    /// When a spline path ends, the wall scene deactivates the mech, while the fly-in switches it
    /// to hovering with the entrance line.
    /// </summary>
    protected override void ReachedEndOfSplinePath()
    {
        base.ReachedEndOfSplinePath();
        switch (ActivityStatus)
        {
            case GarrexActivityType.InsideWallIntro:
                EnemyControl.Activate(false, SpawnType.Instant);
                ActivityStatus = GarrexActivityType.None;
                break;
            case GarrexActivityType.TopOfWallIntro:
                SetThrustersForFlying();
                CircularMotionModule.EnableCircularMotion(1, 1.5f);
                SetMovementType(MechMovementType.FloatingInPlace);
                SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Entrance]);
                break;
        }
    }

    protected override void SetAllThrustersOff()
    {
        ActivateDownwardThruster(false);
        ActivateBackBooster(false);
    }

    /// <summary>
    /// Flying uses only the downward thruster, while dash and sword lock use only the back booster
    /// and its jet sound.
    /// </summary>
    protected override void SetThrustersForFlying()
    {
        ActivateDownwardThruster(true);
        ActivateBackBooster(false);
    }

    protected override void SetThrustersForDashAndSwordLock()
    {
        ActivateDownwardThruster(false);
        ActivateBackBooster(true);
    }

    protected override void ActivateDownwardThruster(bool com)
    {
        if (com)
        {
            DownwardThrusterLight.Go(RunnerStage, true);
        }
        else
        {
            DownwardThrusterLight.Stop(0.2f);
        }
    }

    protected override void ActivateBackBooster(bool com)
    {
        if (com)
        {
            BackBoosterLight.Play();
            JetSoundLoop.FadeIn(0.2f);
        }
        else
        {
            BackBoosterLight.Stop();
            JetSoundLoop.FadeOut(0.2f);
        }
    }

    /// <summary>
    /// Registered as each tracked projectile's unregister callback, so ProjectileList only holds
    /// projectiles that are still registered.
    /// </summary>
    private void ProjectileDestroyed(Entity projectile)
    {
        if (ProjectileList.Contains(projectile))
        {
            ProjectileList.Remove(projectile);
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();
        SetAllThrustersOff();
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);
        BigThrusterPTFX.Stop(0.2F);
        RestoreAnimationState(0.3f);

        // Iterates over a copy: if killing a projectile unregisters it, ProjectileDestroyed
        // removes it from ProjectileList without changing the list being enumerated.
        foreach (var projectile in new List<Entity>(ProjectileList))
        {
            projectile.Kill(new DamageData());
        }

        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Death]);

        RunnerStage.AutoMoveToNextNode(3.5f);
        foreach (LightningStrike strike in LightningStrikeArray)
        {
            strike.Stop();
        }
        float maxDeathPathDeviation = 4.5f;
        // The death point stays within 4.5 units of the stage's x and 1.5 units above it. For
        // example, with the stage at x = 10 and the mech at 16, it flies to x = 14.5.
        float deathPathXPos = Mathf.Clamp(AxisPosition.x, RunnerStage.AxisPosition.x - maxDeathPathDeviation, RunnerStage.AxisPosition.x + maxDeathPathDeviation);
        Vector3 deathPos = new Vector3(deathPathXPos, RunnerStage.AxisPosition.y + 1.5f, DepthZ);
        MoveTo(deathPos, 7, ReachedHalfwayToDeathPoint, ReachedDeathPoint);

        foreach (var chargeUp in ChargeUpArray)
        {
            chargeUp.Stop();
        }
    }

    /// <summary>
    /// Recovery time after a sword lock shortens with difficulty; any other difficulty value gives
    /// 0.
    /// </summary>
    protected override float GetSwordLockRecoveryTime
    {
        get
        {
            switch (RunnerStage.CurrentGameData.DifficultyLevel)
            {
                case DifficultyType.Easy:
                    return 2.2f;
                case DifficultyType.Normal:
                    return 1.8f;
                case DifficultyType.Hard:
                    return 1.6f;
            }
            return 0;
        }
    }

    private void ReachedHalfwayToDeathPoint()
    {
    }

    /// <summary>
    /// The death speech starts when the mech reaches its death point.
    /// </summary>
    private void ReachedDeathPoint()
    {
        DeathSpeechTrigger.Trigger(RunnerStage);
    }

    /// <summary>
    /// Turns off the thrusters and the claw smoke, bursts the exploding parts from the central
    /// point, and unlocks the defeat achievement.
    /// </summary>
    public override void Explode()
    {
        base.Explode();
        SetAllThrustersOff();
        ExplodingPartManager.Explode(RunnerStage, CentralPoint, new DamageData(), false);
        for (int i = 0; i < SmokingClawPTFXArray.Length; i++)
        {
            SmokingClawPTFXArray[i].Stop();
        }
        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_GARREX);
    }

    /// <summary>
    /// A launchable spine. The first Initiate records the spine's base scale; later calls re-show
    /// the mesh at full scale. Scaling only changes Y, so a regrowing spine extends lengthwise.
    /// </summary>
    [System.Serializable]
    private class GarrexSpineData
    {
        public Transform Turret;
        public MeshRenderer SpineMeshRenderer;
        public Transform SpineTrans;

        private bool HasBeenInitiated { get; set; }
        public bool SpineIsReady { get; set; }
        private Vector3 ScaleBase { get; set; }

        public void Initiate()
        {
            SpineIsReady = true;
            if (!HasBeenInitiated)
            {
                HasBeenInitiated = true;
                ScaleBase = SpineTrans.transform.localScale;
            }
            else
            {
                SpineMeshRenderer.enabled = true;
                UpdateScale(1);
            }
        }

        public void UpdateScale(float scale)
        {
            float newScaleY = ScaleBase.y * scale;
            SpineTrans.transform.localScale = new Vector3(ScaleBase.x, newScaleY, ScaleBase.z);
        }
    }

    /// <summary>
    /// Activity states. The intro and scene values are set by event methods, while the rest are
    /// chosen by RunActivity and RunNextActivity.
    /// </summary>
    private enum GarrexActivityType
    {
        None,
        SpineMissilesIntro,
        InsideWallIntro,
        TopOfWallIntro,
        GrabDive,
        Grabbed,
        SlicerShot,
        DoubleShot,
        SpineMissiles,
        AttackCombo,
        SwordLocked,
        LostSwordLock,
    }
}
