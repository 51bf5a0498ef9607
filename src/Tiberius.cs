/*
 * Runs a boss mech that first stands on a ship, leaps off, then loops through melee, spin,
 * chest-beam and ion-cannon attacks. ET_EnterBattle activates the mech and starts a coroutine that
 * pins it to the ship each fixed step. Animation event 0 ends that coroutine and calls ET_StartAI,
 * which launches the mech and starts the first sword attack after a delay. ActivityStatus is the
 * shared state: each activity coroutine loops only while the status still matches, so RunActivity
 * ends the old routine just by changing it. RunNextActivity chooses what follows from the current
 * status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tiberius : BossMech
{
    // Player melee attack:
    protected override float MeleeIdealAttackDistance => 3;
    protected override float MeleeAttackDistanceX => 1.8f;
    protected override float MeleeAttackDistanceY => 2.5f;
    protected override SwordLockerChallenge SwordLockChallengeRating => SwordLockerChallenge.Medium;
    /// <summary>
    /// Reads indices 0 and 1 directly, so ChainBladeArray needs at least two blades.
    /// </summary>
    public override bool IsSlashing => ChainBladeArray[0].IsSwinging || ChainBladeArray[1].IsSwinging;
    /// <summary>
    /// Set in AE_SlashStart to the blade that started a single-blade slash, so ClashInternal
    /// forwards the clash to that blade.
    /// </summary>
    private int MeleeAttackSlot { get; set; }
    public override MeleeWeapon GetMeleeWeaponForSwordLock => ChainBladeArray[1];
    protected override int AttackCountMax => 3;
    protected override int SwordLockClashTotal => 11;

    /// <summary>
    /// Every activity coroutine checks this in its loop condition, so assigning a new value stops
    /// whichever routine is running.
    /// </summary>
    private TiberiusActivityType ActivityStatus { get; set; }
    [SerializeField]
    private MeleeWeapon[] ChainBladeArray;

    [SerializeField]
    private SoundData SwordSpinSound;
    [SerializeField]
    private PooledPTFX BackJetPTFX;
    [SerializeField]
    private ChargeUpFX ChestChargeUp;
    [SerializeField]
    private GameObject ChestBeamObj;
    [SerializeField]
    private GameObject IonCannonBeamObj;

    [SerializeField]
    private TiberiusShip TiberiusShip;
    [SerializeField]
    private Transform BattleCentreTrans;
    [SerializeField]
    private Collider TerrainBodyCollider;

    /// <summary>
    /// Advanced both by RoutineChestBeam and by animation events 1 and 2. States 2 and 4 have no
    /// case in the routine's switch, so only those events move the beam on: 2 becomes 3 (fire) and
    /// 4 becomes 5 (stop).
    /// </summary>
    private int ChestBeamState { get; set; }
    /// <summary>
    /// Cached by TurnModuleUpdate so UpdateFixed can reapply the rotation each step with the latest
    /// smoothed AimAngle.
    /// </summary>
    private float TurnAngle { get; set; }
    [SerializeField]
    public EventTrigger[] IntroTextTriggerArray;
    public MovementTrigger IntroPlayerMovementTrigger;

    [SerializeField]
    private EventTrigger DeathSpeechTrigger;

    /// <summary>
    /// SmoothDamp velocity for AimAngle. It must persist between UpdateFixed calls, so it is a
    /// field and not a local.
    /// </summary>
    private float AimAngleVelRef = 0f;
    protected override float AimAngleLimitUpper => 45f;
    protected override float AimAngleLimitLower => -45f;
    protected override float TurnDuration => 0.5f;
    /// <summary>
    /// Infinite values mean these limits never bind in any comparison.
    /// </summary>
    protected override float LeftMovementLimit => Mathf.NegativeInfinity;
    protected override float RightMovementLimit => Mathf.Infinity;
    protected override float UpperMovementLimit => Mathf.Infinity;
    protected override float LowerMovementLimit => Mathf.NegativeInfinity;

    private const TiberiusActivityType FirstActivity = TiberiusActivityType.SwordAttack;
    /// <summary>
    /// Toggles 0, 1, 0, ... on each spin attack. On 1 the swords are offset by half a step, and on
    /// Normal difficulty no swords are fired at all.
    /// </summary>
    private int SwordAngleSlot { get; set; }
    /// <summary>
    /// Created in ET_StartAI. Holds the live spiralling swords and hard-mode plasma balls so
    /// RunDeathAction can kill whatever remains. Entries leave through the SwordDestroyed callback.
    /// </summary>
    private List<Entity> SpirallingSwordList { get; set; }

    /// <summary>
    /// Indices into VocalSoundArray, one per voiced moment.
    /// </summary>
    private const int VocalSlot_Entrance = 0;
    private const int VocalSlot_CallTroops = 1;
    private const int VocalSlot_Charge = 2;
    private const int VocalSlot_SpinAttack = 3;
    private const int VocalSlot_SummonIonCannon = 4;
    private const int VocalSlot_FireChestBeam = 5;
    private const int VocalSlot_Pain = 6;
    private const int VocalSlot_Death = 7;

    /// <summary>
    /// Returns 1 when the player's x is zero or more and -1 otherwise, so x = 0 counts as the right
    /// side.
    /// </summary>
    private int PlayerScreenSide
    {
        get
        {
            if (Player.Position.x >= 0) return 1;
            return -1;
        }
    }

    private IonCannonBeam IonCannonBeam { get; set; }

    /// <summary>
    /// Alternates 0 and 1 after each spin attack: 0 picks the chest beam and 1 picks the ion
    /// cannon.
    /// </summary>
    private int AttackCycle { get; set; }

    /// <summary>
    /// Blades start hidden and all colliders are disabled. Awaken shows the blades and ET_StartAI
    /// re-enables the colliders.
    /// </summary>
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);
        foreach (MeleeWeapon weapon in ChainBladeArray)
        {
            weapon.Initiate(RunnerStage, this);
            weapon.IsVisible = false;
        }
        BackJetPTFX.Initiate(null, runnerStage);
        EnableAllColliders(false);
    }

    /// <summary>
    /// Setting ActivityStatus to None ends any running activity or ship coroutine at its next loop
    /// check.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();
        IsVisible = false;
        ActivityStatus = TiberiusActivityType.None;
        foreach(MeleeWeapon weapon in ChainBladeArray)
        {
            weapon.IsVisible = false;
        }
    }

    public void PlayEntranceSound()
    {
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Entrance]);
    }

    /// <summary>
    /// Guarded by EnemyControl.IsActive, so only the first call does anything. It registers the
    /// projectile pool the spin attack pulls from and creates the ion cannon beam before the mech
    /// is attached to the ship.
    /// </summary>
    public override void ET_EnterBattle()
    {
        if (!EnemyControl.IsActive)
        {
            RunnerStage.ObjectPool.AddProjectilePool(PooledProjectileType.TitusSpirallingSword, true);
            Awaken();
            IonCannonBeam = Instantiate(IonCannonBeamObj).GetComponent<IonCannonBeam>();
            IonCannonBeam.Initiate(RunnerStage);
            // Calls Awaken again, which does nothing here because EnemyControl is already active.
            ConnectToShip(TiberiusShip.TiberiusEdgeStandPointTrans);
        }
    }
    
    /// <summary>
    /// One-time activation, also reachable through ConnectToShip on its own. It faces the mech
    /// toward -1 and makes the blades visible.
    /// </summary>
    private void Awaken()
    {
        if (!EnemyControl.IsActive)
        {
            EnemyControl.Activate(true);
            ChestChargeUp.BaseInitiate(RunnerStage);
            TurnModule.ForceTurn(-1);
            base.ET_EnterBattle();
            foreach (MeleeWeapon weapon in ChainBladeArray)
            {
                weapon.IsVisible = true;
            }
        }
    }

    public void ConnectToShip(Transform standPointTrans)
    {
        Awaken();
        StartCoroutine(RoutineConnectToShip(standPointTrans));
    }

    /// <summary>
    /// Each fixed step it casts a ray 5 units down from 0.5 above the stand point and, on a hit,
    /// places the mech there while matching the ship's rotation. A step with no hit leaves the
    /// position unchanged. The loop ends once ActivityStatus leaves StandingOnShip.
    /// </summary>
    private IEnumerator RoutineConnectToShip(Transform standPointTrans)
    {
        ActivityStatus = TiberiusActivityType.StandingOnShip;
        bool firstTime = true;
        while (ActivityStatus == TiberiusActivityType.StandingOnShip)
        {
            if (global::Stage.CanUpdate && Physics.Raycast(standPointTrans.transform.position + Vector3.up * 0.5f, 
                Vector3.down, out RaycastHit hit, 5f, ReferenceHolder.LayerMaskBasicTerrain))
            {
                // Offsets by the negated CollisionLower. For example, if CollisionLower is -1.5,
                // the mech's position is 1.5 above the hit point.
                FlightPos = hit.point + Vector3.up * -CollisionLower;
                if(firstTime)
                {
                    // On the first hit, interpolation is switched off while teleporting so the
                    // body jumps to the ship instead of blending from its old position, then
                    // switched back on.
                    RB.interpolation = RigidbodyInterpolation.None;
                    transform.position = FlightPos;
                    transform.rotation = TiberiusShip.transform.rotation;
                    RB.interpolation = RigidbodyInterpolation.Interpolate;
                    firstTime = false;
                }
                Position3D = FlightPos;
                RB.MovePosition(Position3D);
                RB.MoveRotation(TiberiusShip.transform.rotation);
            }
            yield return RunnerStage.YieldFixedUpdate;
        }
    }

    public void ActivateTerrainBodyCollider(bool com)
    {
        TerrainBodyCollider.gameObject.SetActive(com);
    }

    public override void AE_AnimEvent(int i)
    {
        if (IsAlive)
        {
            switch (i)
            {
                // Changing ActivityStatus here also ends RoutineConnectToShip.
                case 0:
                    // On leave ship
                    ActivityStatus = TiberiusActivityType.LeapingFromShip;
                    // Collider needs to be deactivated when he leaves the ship, so he can reach the ground
                    ActivateTerrainBodyCollider(false);

                    ET_StartAI();
                    break;
                // Cases 1 and 2 must arrive in order, because each simply advances ChestBeamState
                // by one.
                case 1:     // Chest beam get ready
                case 2:     // Chest beam arm extend 
                    ChestBeamState++;
                    break;
                case 4:     // Spin attack
                    SoundPlayer.PlaySound(SwordSpinSound);
                    bool activateSwords = true;
                    // The slot still toggles below even when no swords are fired.
                    if (CurrentGameData.DifficultyLevel == DifficultyType.Normal && SwordAngleSlot == 1) activateSwords = false;
                    
                    if (activateSwords)
                    {
                        // Eight swords spaced 45 degrees apart around PersonalForward. With slot 1
                        // the offset is 22.5, giving 22.5, 67.5 and so on up to 337.5 degrees.
                        int totalSwords = 8;
                        float angDiv = 360f / totalSwords;
                        float angOffset = 0f;
                        if (SwordAngleSlot == 1) angOffset = angDiv * 0.5f;

                        Vector3 pos = RunnerStage.GetFlattenedZPosition(CentralPoint, PersonalForward);

                        for (int i2 = 0; i2 < totalSwords; i2++)
                        {
                            Projectile sword = ProjectilePoolDictionary[PooledProjectileType.TitusSpirallingSword].PullProjectile() as Projectile;
                            // A null result skips that sword, so fewer than eight may fire.
                            if (sword != null)
                            {
                                Vector3 dir = Quaternion.AngleAxis(angOffset + angDiv * i2, PersonalForward) * Vector3.up;
                                // The unregister callback removes the sword from
                                // SpirallingSwordList when it leaves play.
                                sword.EntityUnregisteredFunction = SwordDestroyed;
                                SpirallingSwordList.Add(sword);
                                sword.Fire(pos, dir, PersonalForward, transform,
                                    AttackerType.Enemy, 0, false);
                                sword.AutoSpiralDir = -FacingDir;
                            }
                        }
                    }
                    SwordAngleSlot++;
                    if (SwordAngleSlot == 2) SwordAngleSlot = 0;

                    break;
            }
        }
    }

    /// <summary>
    /// Shared by swords and plasma balls. It tolerates entities that are no longer in the list.
    /// </summary>
    private void SwordDestroyed(Entity sword)
    {
        if (SpirallingSwordList.Contains(sword)) SpirallingSwordList.Remove(sword);
    }

    public void ET_TakeOff()
    {
        TurnModule.ForceTurn(-1);
        RunnerStage.CamStage.ShiftWeightToCinematicCam(false, 2.25f);
        TiberiusShip.IntroCamState = 2;
        PlayAnim(Constants.AnimationStates.Mech.TakeOff, 0.05f);
    }

    /// <summary>
    /// Launches the mech upward at speed 5 into free flight, creates the projectile list used by
    /// later attacks, sends the ship away, starts boss music and the boss bar, and enables
    /// colliders. It must run before any activity that adds to SpirallingSwordList.
    /// </summary>
    public override void ET_StartAI()
    {
        // Keeps only the part of FlightPos along PersonalForward. For example, forward (0,0,1) and
        // FlightPos (3,2,7) give (0,0,7).
        ZOffsetV3 = Vector3.Dot(PersonalForward, FlightPos) * PersonalForward;

        Velocity = new Vector3(0, 5f, 0);
        SetMovementType(MechMovementType.FlyingAround);
        SpirallingSwordList = new List<Entity>();
        TiberiusShip.FlyAway();
        Player.AddFacingTarget(this, 0.5f);

        SoundPlayer.MusicController.PlayBossMusic();
        AddBossBar(BossType.Carnack);
        RunnerStage.ActivateXylasRage(true);
        EnableAllColliders(true);

        StartCoroutine(RoutineStartFirstAttackDelay());
    }

    /// <summary>
    /// Rechecks IsAlive after the one-second wait, because the mech may have died in the meantime.
    /// </summary>
    private IEnumerator RoutineStartFirstAttackDelay()
    {
        yield return new WaitForSeconds(1f);
        if (IsAlive)
            RunActivity(TiberiusActivityType.SwordAttack);
    }

    /// <summary>
    /// Sequence: sword attack, spin, chest beam, sword attack, spin, ion cannon, and repeat. Any
    /// sword-lock outcome leads to the spin. None, StandingOnShip and LeapingFromShip have no
    /// successor.
    /// </summary>
    private void RunNextActivity()
    {
        switch (ActivityStatus)
        {
            case TiberiusActivityType.SwordAttack:
            case TiberiusActivityType.SwordLocked:
            case TiberiusActivityType.LostSwordLock:
                RunActivity(TiberiusActivityType.SpinAttack);
                break;
            case TiberiusActivityType.SpinAttack:
                // AttackCycle is read before it is incremented, so the first cycle after launch
                // uses the chest beam.
                if (AttackCycle == 0) RunActivity(TiberiusActivityType.ChestBeam);
                else RunActivity(TiberiusActivityType.IonCannon);
                AttackCycle++;
                if (AttackCycle == 2) AttackCycle = 0;
                break;
            case TiberiusActivityType.ChestBeam:
            case TiberiusActivityType.IonCannon:
                RunActivity(TiberiusActivityType.SwordAttack);
                break;
        }
    }

    // Melee attacks:
    private void RunActivity(TiberiusActivityType newActivity)
    {
        // Asking for the current activity is ignored, which stops a second coroutine for the same
        // activity from starting.
        if (newActivity != ActivityStatus)
        {
            ActivityStatus = newActivity;

            switch (ActivityStatus)
            {
                case TiberiusActivityType.SwordAttack:
                    SetMovementType(MechMovementType.FlyingAround);
                    StartCoroutine(RoutinePositionForSwordAttack());
                    break;
                case TiberiusActivityType.ChestBeam:
                    SetMovementType(MechMovementType.FlyingAround);
                    StartCoroutine(RoutineChestBeam());
                    break;
                case TiberiusActivityType.SpinAttack:
                    SetMovementType(MechMovementType.FlyingAround);
                    StartCoroutine(RoutineSpinAttackApproach());
                    break;

                // Sword Lock Action:
                case TiberiusActivityType.SwordLocked:
                    SetMovementType(MechMovementType.SwordLocked);
                    break;
                case TiberiusActivityType.LostSwordLock:
                    // Knocked backward, opposite FacingDir, with force 9, compared with 4 when the
                    // mech wins the lock.
                    LoseSwordLock(Vector2.right * (-FacingDir), 9);
                    SetMovementType(MechMovementType.Landing);
                    break;

                // Ion cannon
                case TiberiusActivityType.IonCannon:
                    // Uses MoveTo inside the routine instead of setting a movement type.
                    StartCoroutine(RoutineIonCannonApproach());
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// AimAngle eases toward AimAngleTarget over about 0.5 seconds, then the rotation is rebuilt
    /// with the cached TurnAngle.
    /// </summary>
    public override void UpdateFixed()
    {
        base.UpdateFixed();
        AimAngle = Mathf.SmoothDamp(AimAngle, AimAngleTarget, ref AimAngleVelRef, 0.5f);
        TurnModuleUpdate(TurnAngle);
    }

    private IEnumerator RoutineChestBeam()
    {
        // counter grows only while not turning, so each timed wait in the switch pauses during a
        // turn.
        float counter = 0;
        bool canAim = false;
        // xOffsetMin is -0.5. Facing right with a target at x = 4, charging starts while the
        // mech's x is below 4.5. Facing left, it starts while x is above 3.5.
        float xOffsetMin = 0.5f * -1;
        float chargeUpDuration = 0.5f;
        LaserBeam chestBeam = null;
        ChestBeamState = 0;

        while (IsAlive && ActivityStatus == TiberiusActivityType.ChestBeam)
        {
            if (global::Stage.CanUpdate)
            {
                // Turning is allowed only before the beam animation starts, so the beam is not
                // swung around by a turn.
                if (ChestBeamState == 0 || ChestBeamState == 1) TurnCheck();

                if(!IsTurning) counter += Time.deltaTime;

                switch (ChestBeamState)
                {
                    case 0: // Before charging weapon
                        if (counter >= 0.85f)
                        {
                            bool beginCharge = false;
                            if (FacingDir == 1)
                            {
                                if (AxisPosition.x < EnemyControl.TargetAxisPosition.x - xOffsetMin) beginCharge = true;
                            }
                            else
                            {
                                if (AxisPosition.x > EnemyControl.TargetAxisPosition.x + xOffsetMin) beginCharge = true;
                            }

                            if (beginCharge)
                            {
                                canAim = true;
                                counter = 0;
                                // Slows the mech while it charges and fires; case 5 restores the
                                // multiplier to 1.
                                ChangeMoveSpeedMultiplier(0.4f, 1.15f);
                                ChestBeamState++;
                                ChestChargeUp.Play();
                            }
                        }
                        break;
                    case 1: // Charging weapon
                        if (counter >= chargeUpDuration)
                        {
                            counter = 0;
                            ChestBeamState++;
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_FireChestBeam]);
                            PlayAnimForced(Constants.AnimationStates.Mech.ChestBeam, 0.05f);
                        }
                        break;
                    // Reached only after animation event 1 has advanced ChestBeamState from 2.
                    case 3: // Fire the beam
                        ChestChargeUp.Stop();
                        chestBeam = Instantiate(ChestBeamObj).GetComponent<LaserBeam>();
                        chestBeam.InitiateAndFire(RunnerStage, Turret, AttackerType.Enemy, true, false, 0);
                        // On Hard, two homing plasma balls also fire at -70 and +70 degrees from
                        // the turret's flattened forward direction.
                        if (CurrentGameData.DifficultyLevel == DifficultyType.Hard)
                        {
                            float[] angleArray = new []{-70f, 70f };
                            Vector3 firingDir = RunnerStage.GetFlattenedZDir(Turret.transform.forward, PersonalForward);
                            Vector3 pos = RunnerStage.GetFlattenedZPosition(TurretPoint, PersonalForward);
                            for(int i = 0; i < angleArray.Length; i++)
                            {
                                Vector3 dir = Quaternion.AngleAxis(angleArray[i], PersonalForward) * firingDir;
                                Projectile plasmaBall = RunnerStage.FirePooledProjectile(PooledProjectileType.PurpleHomingPlasma, pos, dir,
                                        PersonalForward, Turret, AttackerType.Enemy, 0, true);
                                if (plasmaBall.IsAlive)
                                {
                                    // Tracked in the sword list so the death action also kills any
                                    // plasma balls still alive.
                                    plasmaBall.EntityUnregisteredFunction = SwordDestroyed;
                                    SpirallingSwordList.Add(plasmaBall);
                                }
                            }
                        }
                        counter = 0;
                        ChestBeamState++;
                        break;
                    // Reached only after animation event 2 has advanced ChestBeamState from 4.
                    case 5: // Cancel beam
                        canAim = false;
                        chestBeam.Stop();
                        chestBeam = null;
                        ChangeMoveSpeedMultiplier(1f, 0.8f);
                        counter = 0;
                        ChestBeamState++;
                        break;
                    case 6: // Begin dealing with post beam
                        if (counter >= 0.3f)
                        {
                            AimAngleTarget = 0f;
                            counter = 0f;
                            ChestBeamState++;
                        }
                        break;
                    case 7: // Continue with post beam
                        if (counter >= 0.45f)
                        {
                            counter = 0;
                            ChestBeamState++;
                            // RunNextActivity changes ActivityStatus, so the loop exits. State 8
                            // has no case.
                            RunNextActivity();
                        }
                        break;
                }

                // Aims only while the player is in front of the mech. The angle is clamped to plus
                // or minus 45 degrees, then multiplied by FacingDir so a left-facing mech mirrors
                // it.
                if (canAim)
                {
                    if ((FacingDir == 1 && Player.AxisPosition.x > AxisPosition.x) ||
                        (FacingDir == -1 && Player.AxisPosition.x < AxisPosition.x))
                    {
                        Vector2 dir = Quaternion.AngleAxis(90 * FacingDir, Vector3.forward) * Calculations.GetDirBetween2Vectors(AxisPosition, Player.AxisPosition);
                        AimAngleTarget = Mathf.Clamp(Calculations.GetAngle(dir), AimAngleLimitLower, AimAngleLimitUpper) * FacingDir;
                    }
                }
            }
            yield return null;
        }
        // Runs whether the loop ended by death or by an activity change. It stops any charge,
        // resets the aim and stops a beam that was still live.
        ChestChargeUp.Stop();
        AimAngleTarget = 0f;
        if (chestBeam != null) chestBeam.Stop();
    }

    /// <summary>
    /// While standing on the ship, the ship coroutine controls rotation instead. Otherwise the
    /// rotation is the route rotation, then a yaw of 90 plus turnAngle about PersonalUp, then a
    /// pitch of AimAngle about the x axis.
    /// </summary>
    public override void TurnModuleUpdate(float turnAngle)
    {
        TurnAngle = turnAngle;
        if (ActivityStatus != TiberiusActivityType.StandingOnShip)
        {
            Quaternion rot = MainRouteData.Rotation * Quaternion.AngleAxis(90 + turnAngle, PersonalUp) * Quaternion.AngleAxis(AimAngle, Vector3.right);
            RB.MoveRotation(rot);
        }
    }

    // Movement:
    protected override void SetAllThrustersOff()
    {
        // This mech has one jet effect, so every thruster mode switches that same effect on or
        // off.
        ActivateDownwardThruster(false);
    }

    protected override void SetThrustersForFlying()
    {
        ActivateDownwardThruster(true);
    }

    protected override void SetThrustersForDashAndSwordLock()
    {
        ActivateDownwardThruster(true);
    }

    protected override void ActivateDownwardThruster(bool com)
    {
        if (com) BackJetPTFX.Go(RunnerStage);
        else BackJetPTFX.Stop();
    }

    // Swing attack.
    protected override void StartSwordApproach()
    {
        base.StartSwordApproach();
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Charge]);
    }

    /// <summary>
    /// The animation then drives the blades through AE_SlashStart, AE_SlashFinish and
    /// AE_AttackFinished.
    /// </summary>
    public override void Attack()
    {
        TurnCheck();
        PlayAnimForced(Constants.AnimationStates.AerialAttack, 0.05f);
    }

    public override void AE_AttackFinished(int i)
    {
        // Only single-blade events (i of 0 or 1) during a sword attack count toward AttackCount.
        if (IsAlive && ActivityStatus == TiberiusActivityType.SwordAttack && i < 2)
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
                    // When the target has died mid-combo, the remaining swings are skipped and the
                    // chest beam runs directly.
                    RunActivity(TiberiusActivityType.ChestBeam);
                }
            }
            else
            {
                RunNextActivity();
            }
        }
    }

    public override void AE_SlashStart(int i)
    {
        if (IsAlive)
        {
            // Indices 0 and 1 are single-blade swings that happen only during a sword attack. Any
            // higher index swings every blade at once.
            if(i < 2)
            {
                if (ActivityStatus == TiberiusActivityType.SwordAttack)
                {
                    MeleeAttackSlot = i;
                    SoundPlayer.PlaySound(SlashVocalSoundArray[i]);
                    ChainBladeArray[i].Slash(MeleeAttackType.Normal, 1, 1, true);
                }
                
            }
            else
            {
                foreach(MeleeWeapon bladeAttack in ChainBladeArray)
                {
                    bladeAttack.Slash(MeleeAttackType.Normal, 1, 1, false);
                }
            }
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsAlive)
        {
            if (i < 2)
            {
                if (ActivityStatus == TiberiusActivityType.SwordAttack) ChainBladeArray[i].StopSlash();
            }
            else
            {
                foreach (MeleeWeapon bladeAttack in ChainBladeArray)
                {
                    bladeAttack.StopSlash();
                }
            }
        }
    }

    // Spin Attack:
    private bool IsSpinAttacking { get; set; }
    /// <summary>
    /// State 0 flies to the stage's axis position until within 2 units. State 1 slows down and
    /// waits. State 2 spins for 2 seconds, then hands over to the next activity.
    /// </summary>
    private IEnumerator RoutineSpinAttackApproach()
    {
        int state = 0;
        TargetType = MechTargetType.AxisPosition;
        float counter = 0;

        while (IsAlive && ActivityStatus == TiberiusActivityType.SpinAttack && state < 3)
        {
            if (global::Stage.CanUpdate)
            {
                // Refreshed every frame so the approach follows the stage's axis position as it
                // moves.
                AxisTarget = RunnerStage.AxisPosition;

                counter += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        if (DistanceToTarget < 2)
                        {
                            ChangeMoveSpeedMultiplier(0.2f, 1.2f);
                            state++;
                        }
                        break;
                    case 1:
                        // counter is not reset when leaving state 0. If the approach already took
                        // 1.25 seconds or more, the spin starts at once.
                        if (counter >= 1.25f)
                        {
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SpinAttack]);
                            PlayAnimForced(Constants.AnimationStates.Mech.SpinAttack, 0);
                            IsSpinAttacking = true;
                            counter = 0;
                            state++;
                        }
                        break;
                    case 2:
                        if (counter >= 2)
                        {
                            TargetType = MechTargetType.Player;
                            ChangeMoveSpeedMultiplier(1, 0.75f);
                            // This changes ActivityStatus, and state 3 also ends the loop;
                            // IsSpinAttacking is then cleared.
                            RunNextActivity();
                            counter = 0;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        IsSpinAttacking = false;
    }

    // Sword Lock:
    public override void FinishSwordLock(bool win)
    {
        base.FinishSwordLock(win);
        // A win pushes the mech back with force 4 and restarts the sword attack after 0.3 seconds.
        // A loss runs LostSwordLock.
        if (win)
        {
            PushAway(Vector2.right * (-FacingDir), 4);
            StartCoroutine(RoutineRestartAttackAfterSwordLockWin());
            SetMovementType(MechMovementType.Landing);
        }
        else
        {
            RunActivity(TiberiusActivityType.LostSwordLock);
        }
    }

    private IEnumerator RoutineRestartAttackAfterSwordLockWin()
    {
        yield return new WaitForSeconds(0.3f);
        RestoreAnimationState(0.25f);
        // ActivityStatus is still SwordLocked here, so this request is not ignored as a repeat.
        RunActivity(TiberiusActivityType.SwordAttack);
    }

    /// <summary>
    /// Only clashes during a sword attack can start a sword lock.
    /// </summary>
    protected override bool ClashCanResultInSwordLock => ActivityStatus == TiberiusActivityType.SwordAttack;
    protected override void ClashInternal()
    {
        ChainBladeArray[MeleeAttackSlot].ClashInternal();
    }

    public override void StartSwordLock(float weight)
    {
        // Both blades stop slashing, and the status becomes SwordLocked before the base lock logic
        // runs.
        foreach (MeleeWeapon bladeAttack in ChainBladeArray)
        {
            bladeAttack.StopSlash();
        }
        RunActivity(TiberiusActivityType.SwordLocked);
        base.StartSwordLock(weight);
        // Only the first two locks, counts 0 and 1, show text one second later, and only if the
        // HUD is on.
        if(SwordLockCount < 2) StartCoroutine(RoutineSwordLockText(SwordLockCount));
    }

    private IEnumerator RoutineSwordLockText(int swordLockCount)
    {
        yield return new WaitForSeconds(1);
        if(global::Stage.HUDOn) TextTriggerArray[swordLockCount].Trigger(RunnerStage);
    }

    protected override void LoseSwordLock(Vector3 dir, float force)
    {
        base.LoseSwordLock(dir, force);
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Pain]);
    }

    protected override void RecoverFromSwordLockLoss()
    {
        RestoreAnimationState(0.35f);
        // After losing a lock, the mech goes straight to the spin attack.
        RunActivity(TiberiusActivityType.SpinAttack);
    }

    // Ion Attack.
    private IEnumerator RoutineIonCannonApproach()
    {
        int state = 0;
        float timer = 0;

        // Moves to the side opposite the player. For example, a player at x = 3 gives side -1, so
        // the target is 8 units to the left of the stage's axis position.
        int side = ((-PlayerScreenSide));

        AxisTarget = RunnerStage.AxisPosition + Vector3.right * side * 8;

        MoveTo(AxisTarget, 7.5f);

        while (IsAlive && ActivityStatus == TiberiusActivityType.IonCannon)
        {
            if (global::Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0:
                        // While flying across, the mech turns back toward the centre once it is
                        // more than 2.5 units past it in its facing direction.
                        float dotXDiff = AxisPosition.x - RunnerStage.AxisPosition.x;

                        if (FacingDir == 1)
                        {
                            if (dotXDiff > 2.5f) TurnModule.Turn(-1, TurnDuration);
                        }
                        else
                        {
                            if (dotXDiff < -2.5f) TurnModule.Turn(1, TurnDuration);
                        }

                        if (DistanceToTarget < 1.5f)
                        {
                            timer = 0;
                            state++;
                            PlayAnim(Constants.AnimationStates.Mech.FlyPoint, 0.25f);
                            SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_SummonIonCannon]);
                            // Faces -side, back toward the player's half.
                            TurnModule.Turn(-side, TurnDuration);
                        }
                        break;
                    case 1:
                        if (timer >= 0.3f)
                        {
                            // Choose location
                            float playerDot = 0;
                            float maxPos = 8;
                            float minPos = 1.0f;

                            // The strike x is clamped into the player's original half, 1 to 8
                            // units from centre. With side 1 it uses [-8, -1]: a player at -0.4
                            // gives -1, at -12 gives -8, and a player who has crossed to 3 gives
                            // -1.
                            if (side == 1)
                            {
                                playerDot = Mathf.Clamp(Player.Position.x, -maxPos, -minPos);
                            }
                            else
                            {
                                playerDot = Mathf.Clamp(Player.Position.x, minPos, maxPos);
                            }
                            
                            // The beam starts 20 units up and points straight down.
                            Vector3 fireOrigin = RunnerStage.GetPosition3D(new Vector2(playerDot, 20));
                            IonCannonBeam.Go(fireOrigin, Quaternion.LookRotation(Vector3.down));
                            timer = 0;
                            state++;
                        }
                        break;
                    case 2:
                        // The beam stays on for 4 seconds before it is cancelled.
                        if (timer >= 4)
                        {
                            IonCannonBeam.CancelBeam();
                            RestoreAnimationState(0.3f);
                            timer = 0;
                            state++;
                        }
                        break;
                    case 3:
                        if (timer >= 0.3f)
                        {
                            RunNextActivity();
                            timer = 0;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // Cancels the beam even when the routine is cut short by death or an activity change.
        IonCannonBeam.CancelBeam();
    }

    /// <summary>
    /// Plays the pointing pose and vocal, then returns to idle 2.35 seconds later.
    /// </summary>
    public void CommandFromTopOfShip()
    {
        PlayAnim(Constants.AnimationStates.Mech.StandPoint, 0.25f);
        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_CallTroops]);
        StartCoroutine(RoutineCommandFromTopOfShip());
    }

    private IEnumerator RoutineCommandFromTopOfShip()
    {
        yield return new WaitForSeconds(2.35f);
        PlayAnim(Constants.AnimationStates.Idle, 0.45f);
    }

    /// <summary>
    /// The spin attack cannot be interrupted by knockback.
    /// </summary>
    protected override bool CanBeKnockedBack => !IsSpinAttacking;
    protected override void RunDeathAction(DamageData damageData)
    {
        base.RunDeathAction(damageData);

        // Destroy plasma spikes
        List<Entity> spikeList = new List<Entity>(SpirallingSwordList);
        
        if(spikeList.Count > 0)
        {
            foreach(Entity sword in spikeList)
            {
                sword.Kill(default);
            }
        }

        SoundPlayer.PlaySound(VocalSoundArray[VocalSlot_Death]);
        ChestChargeUp.Stop();
        AimAngleTarget = 0;
        RestoreAnimationState(0.2f);
        DeathSpeechTrigger.Trigger(RunnerStage);
    }

    protected override void DropWeapon()
    {
        // If the player does not own this weapon type, blade 0 drops as a floating pickup and
        // blade 1 explodes. Otherwise both blades explode.
        if (!RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.SwordOfCarnage].Owned)
        {
            MeleeWeapon weapon = ChainBladeArray[0];
            BossWeaponCollectState = BossItemCollectState.ItemIsFloating;
            RunnerStage.SpawnWeaponItem(MeleeType.SwordOfCarnage, weapon.CentralPointTrans.position, -weapon.transform.right, 2, WeaponDropMovementMode.BurstOutAndFloatTowardsPlayer, BossItemCollected);
            weapon.Remove();

            // Other weapon explodes
            ChainBladeArray[1].Explode(RunnerStage, CentralPoint, default);
        }
        else
        {
            foreach (MeleeWeapon weapon in ChainBladeArray)
            {
                weapon.Explode(RunnerStage, CentralPoint, default);
            }
        }
    }

    public override void Explode(Vector3 explodePoint)
    {
        base.Explode(explodePoint);
        RunnerStage.AchievementManager.UnlockAchievement(AchievementType.DEFEATED_CARNACK);
    }

    protected override void MechHasExploded()
    {
        // Removes the projectile pool added in ET_EnterBattle, then resumes route movement.
        RunnerStage.ObjectPool.RemoveProjectilePool(PooledProjectileType.TitusSpirallingSword);
        RunnerStage.ContinueRouteMovement(1.5f);
    }

    /// <summary>
    /// Deactivate sets None. StandingOnShip and LeapingFromShip come before the attack cycle that
    /// RunNextActivity drives.
    /// </summary>
    private enum TiberiusActivityType
    {
        None = 0,
        StandingOnShip = 1,
        LeapingFromShip = 2,
        SwordAttack = 3,
        SpinAttack = 4,
        ChestBeam = 5,
        IonCannon = 6,
        SwordLocked = 7,
        LostSwordLock = 8,
    }
}
