/*
 * An elite-guard enemy that flies freely, fires paired laser shots, heals its partner and, as a
 * boss, teleports after taking a burst of damage. SetAction chooses one of three coroutines:
 * RoutineFire, RoutineHeal or RoutineTeleport. Each ends by calling RunNextAction, which picks
 * Heal while a partner-damage window is open and RangedAttack otherwise. Animation events move the
 * teleport through its steps and launch the heal orb. Damage handling adds a shield that absorbs a
 * set number of hits, counts damage toward alerting the partner, and can interrupt a heal cast
 * during its charge.
 */
using UnityEngine;

public class Valkyrie : EliteGuardDuo
{
    [SerializeField] private GameObject HealOrbObj = null;
    [SerializeField] private ChargeUpFX ChargeUpHeal = null;
    [SerializeField] private PooledPTFX CastHealPTFX = null;
    [SerializeField] private Transform HeadTrans = null;
    [SerializeField] private PooledPTFX ShieldPTFX = null;
    [SerializeField] private PooledPTFX ShieldShatterPTFX = null;
    [SerializeField] private PooledPTFX TeleportPTFX = null;
    [SerializeField] private SoundData TeleportSound = null;

    /// <summary>
    /// The ranged-attack coroutine is started and stopped by this name, so a new ranged attack can
    /// stop one that is still running before restarting it.
    /// </summary>
    private const string ROUTINE_ATTACK = "RoutineFire";
    /// <summary>
    /// Indices into VocalArray for the two aim calls, the pain, heal and death sounds.
    /// </summary>
    private const int VSLOT_AIM_1 = 1;
    private const int VSLOT_AIM_2 = 2;
    private const int VSLOT_PAIN = 3;
    private const int VSLOT_HEAL = 4;
    private const int VSLOT_DEATH = 5;

    /// <summary>
    /// While IsTeleporting is set, HP cannot drop below 1, so damage during the vanish cannot kill
    /// her. Otherwise HP is clamped to 0..HPMax.
    /// </summary>
    public override int HP { get { return _HP; } set { int min = 0; if (IsTeleporting) { min = 1; } _HP = Mathf.Clamp(value, min, HPMax); } }

    protected override bool UseFFMToDetermineSplinePathSpeed { get { return false; } }
    protected override float SplinePathSpeed { get { return 6f; } }

    /// <summary>
    /// The horizontal distance kept from the target is 6.5–8.5 while the partner lives and 4.5–6.5
    /// when alone.
    /// </summary>
    protected override float TargetDistanceMinX { get { if (EliteGuardManager.IsAlone == false) { return 6.5f; } return 4.5f; } }
    protected override float TargetDistanceMaxX { get { if (EliteGuardManager.IsAlone == false) { return 8.5f; } return 6.5f; } }

    /// <summary>
    /// Shield hits left, where zero means no shield. ReceiveShield sets it to 8, and each
    /// non-lethal hit removes one, or two for a SuperPowerful impact.
    /// </summary>
    protected int ShieldRemainingHP { get; set; }
    /// <summary>
    /// The fraction of HPMax of damage taken that alerts the partner. Initiate converts it into
    /// DamageValueToTriggerPartnerAction.
    /// </summary>
    private float TriggerKalmahAxeThrowHPDecimal { get; set; }

    protected override float TakenHeavyDamageKnockbackForce { get { return 3f * KnockbackForceMultiplier; } }

    private float AnimDirX { get; set; }
    private float AnimDirTargetX { get; set; }

    protected override float BodyPitchAngleMultiplier { get { return 0.5f; } }
    protected override float ArmPitchMultplier { get { return 0f; } }

    protected override ModuleType ModuleTypeDropped { get { return ModuleType.SoulOfTheBanshee; } }

    /// <summary>
    /// TeleportDamage collects boss damage toward this limit. TeleportDamageCountdown discards that
    /// total after 3 seconds without a hit. TeleportState is the step shared by RoutineTeleport and
    /// AE_AnimEvent.
    /// </summary>
    private int TeleportDamageLimit { get; set; }
    private int TeleportDamage { get; set; }
    private float TeleportDamageCountdown { get; set; }
    private int TeleportState { get; set; }
    private bool IsTeleporting { get; set; }

    protected override float DistanceLeftAlongSplineToMakeEntranceSound { get { return 15f; } }


    /*****************************************************************************************/

    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        if (IsBoss == true)
        {
            BloodMetalValueCurrent = 0;

            TriggerKalmahAxeThrowHPDecimal = 0.20f;
            // This is 17% of the boss's HPMax. For example, an HPMax of 10000 gives a limit of
            // 1700.
            TeleportDamageLimit = Mathf.RoundToInt((float)HPMax * 0.17f);

            // Registers a single phase threshold at 30% of HP.
            AddPhases(new float[] { 0.300f });
        }
        else
        {
            // Non-bosses get a fixed HPMax of 1200. That alerts the partner every round(1200 ×
            // 0.125) = 150 damage and sets a teleport limit of 540, although only bosses collect
            // teleport damage.
            HPMax = 1200;
            TriggerKalmahAxeThrowHPDecimal = 0.125f;
            TeleportDamageLimit = Mathf.RoundToInt((float)HPMax * 0.45f);
        }

        // GroupList is set to the manager's Valkyrie list.
        GroupList = EliteGuardManager.ValkyrieList;
        DamageValueToTriggerPartnerAction = Mathf.RoundToInt((float)HPMax * TriggerKalmahAxeThrowHPDecimal);
        ChargeUpHeal.BaseInitiate(RunnerStage);
    }

    public void ET_IntroTurn()
    {
        TurnModule.Turn(-1, 1.7f, 0f, false, false);
    }

    public override void ET_StartAI()
    {
        if (IsBoss == true)
        {
            // Bosses start the AI at full HP.
            HP = HPMax;
        }

        if (IsBoss == true)
        {
            AddBossBar(BossType.Valkyrie, false);
            CanChangeScreenTargetSide = true;
        }

        EnableAllColliders(true);

        StartFlight(VGuardEntryMode.Normal);
        
        // Starts the first action. This is RangedAttack unless DamageTimer is already nonzero.
        RunNextAction();
    }

    protected override void ReachedEndOfPath()
    {
        FFM.EnableTerrainCollider(true);
        EnableAllColliders(true);
    }

    protected override void FinishedFlyingIn()
    {
        FFM.EnableTerrainCollider(true);
        DestinationTimer = 100f;
        SetAction(EliteGuardActionType.RangedAttack);
    }

    public override void Spawn(SpawnType spawnType)
    {
        base.Spawn(spawnType);
        switch (spawnType)
        {
            case SpawnType.Instant:
                SetAction(EliteGuardActionType.RangedAttack);
                break;
            case SpawnType.SpawnAnimation:
                break;
            case SpawnType.SplinePath:
                IsSplinePathSpawning = true;
                FFM.EnableTerrainCollider(true);
                // The entrance sound plays when there is no token, or when the token's minimum
                // difficulty is Easy.
                if (EnemyToken == null || (EnemyToken != null && EnemyToken.MinimumDifficultyMode == DifficultyType.Easy))
                {
                    StartCoroutine(RoutineEntranceSound());
                }
                break;
        }

        // The back thruster runs for every spawn type.
        BackThruster.Go(RunnerStage, true);
    }

    public override void VGuardSetup(Vector3 pos, Quaternion groundRotation, bool grounded, MovementBarricade barricade, int facingDir, bool isUpsideDown)
    {
        // Hooks FreeFlightUpdate, which counts down DamageTimer and the teleport damage window,
        // into the free-flight movement.
        FFMUpdateFunction = FreeFlightUpdate;
        base.VGuardSetup(pos, groundRotation, grounded, barricade, facingDir, isUpsideDown);
    }

    public override void UpdateNonFixed()
    {
        base.UpdateNonFixed();

        if (IsAlive == true)
        {
            // Takes sideways velocity along PersonalRight, scales it by 0.3 and mirrors it by
            // facing to get a -1..1 blend target. For example, 2 units/s to the right while facing
            // right gives 0.6.
            AnimDirTargetX = Mathf.Clamp((Vector3.Dot(PersonalRight, RB.velocity) * 0.3f) * FacingDir, -1f, 1f);
        }
        else
        {
            AnimDirTargetX = 0f;
        }

        // Lerping by deltaTime × 5 each frame smooths the DirX blend so sudden velocity changes do
        // not snap the pose.
        AnimDirX = Mathf.Lerp(AnimDirX, AnimDirTargetX, Time.deltaTime * 5f);
        Animator.SetFloat("DirX", AnimDirX);   
    }

    public override void UpdateLate()
    {
        // Bends both segments of each arm by a fifth of RotAngle, mirrored by FacingDir.
        float angle = RotAngle * 0.2f * FacingDir;
        LeftArmArray[0].transform.Rotate(Vector3.forward, angle, Space.Self);
        LeftArmArray[1].transform.Rotate(Vector3.forward, angle, Space.Self);

        RightArmArray[0].transform.Rotate(Vector3.forward, angle, Space.Self);
        RightArmArray[1].transform.Rotate(Vector3.forward, angle, Space.Self);
    }

    protected override void RunNextAction()
    {
        // DamageTimer is the 3.5 s window set by PartnerWasDamaged and counted down in
        // FreeFlightUpdate. While it is still running the next action is a heal, and clearing it
        // makes the action after the heal a ranged attack.
        if (Mathf.Approximately(DamageTimer, 0f) == true)
        {
            SetAction(EliteGuardActionType.RangedAttack);
            return;
        }
        else
        {
            SetAction(EliteGuardActionType.Heal);
            DamageTimer = 0f;
        }
    }

    protected override void SetAction(EliteGuardActionType actionType)
    {
        // The rotation target is reset even when the request is then ignored.
        RotAngleTarget = 0f;
        EliteGuardActionType previousActionStatus = ActionStatus;
        // A repeat of the current action, or any request once dead, is ignored. To restart an
        // action, a caller sets ActionStatus to Idle first, as RoutineFire and
        // NonLethalDamageTaken do.
        if (actionType == ActionStatus || IsAlive == false)
        {
            return;
        }

        ActionStatus = actionType;

        switch (actionType)
        {
            case EliteGuardActionType.RangedAttack:
                SetMovementModeBasedOnLoneliness();
                PlayAnim(Constants.AnimationStates.Fly, 0.2f);
                FFM.ChangeSpeedMultiplier(1f, 0.3f);
                AttackStatus = VGuardAttackStatus.NotAttacking;
                StopCoroutine(ROUTINE_ATTACK);
                // The previous status is passed in so RoutineFire can shorten its wait right after
                // a teleport.
                StartCoroutine(ROUTINE_ATTACK, previousActionStatus);
                break;
            case EliteGuardActionType.Heal:
                SetMovementModeBasedOnLoneliness();
                FFM.ChangeSpeedMultiplier(RotDuration, RotDuration);
                AttackStatus = VGuardAttackStatus.Attacking;
                // The heal coroutine is started without a name and is not stopped here. It leaves
                // its loop on its own once ActionStatus stops being Heal.
                StartCoroutine(RoutineHeal());
                break;
            case EliteGuardActionType.Teleport:
                RunTeleport();
                break;
        }       
    }

    private System.Collections.IEnumerator RoutineHeal()
    {
        // Steps: 0 charges for castTime, 1 waits for the cast animation to end, 2 pauses 0.5 s and
        // then calls RunNextAction. The loop also exits if she dies or the action changes, for
        // example after an interrupt.
        int state = 0;
        float timer = 0f;
        SoundPlayer.PlaySound(VocalArray[VSLOT_HEAL], CentralPoint);
        ChargeUpHeal.Play();
        // Damage can interrupt the cast only while this flag is set, which is during the charge
        // step.
        IsInterruptible = true;
        PlayAnimForced(Constants.AnimationStates.Enemy.CastLoop1, 0.3f);
        TurnModule.Turn(0, 0.7f, 0f, false, false);

        // A harder difficulty means a shorter heal charge, from 2.8 s on Easy to 2.1 s on Hard.
        float castTime = 0f;
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                castTime = 2.8f;
                break;
            case DifficultyType.Normal:
                castTime = 2.4f;
                break;
            case DifficultyType.Hard:
                castTime = 2.1f;
                break;
        }

        while (IsAlive == true && state < 3 && ActionStatus == EliteGuardActionType.Heal)
        {
            if (Stage.CanUpdate == true)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0: // wait
                        if (timer >= castTime)
                        {
                            PlayAnimForced(Constants.AnimationStates.Enemy.Cast1, 0f);
                            AnimationInProgress = true;
                            ChargeUpHeal.Stop();
                            IsInterruptible = false;
                            timer = 0f;
                            state++;
                        }
                        break;
                    case 1: // Wait for anim to finish
                        // AnimationInProgress is cleared outside this routine. Until then the
                        // routine yields here every frame.
                        while (AnimationInProgress == true)
                        {
                            yield return null;
                        }
                        timer = 0f;
                        state++;
                        break;
                    case 2: // Wait a bit before set motion action
                        if (timer >= 0.5f)
                        {
                            RunNextAction();
                            timer = 0f;
                            state++;
                        }
                        break;
                }
            }
            yield return null;
        }
        // This cleanup runs on every exit path, including an interrupt or a death during the
        // charge.
        IsInterruptible = false;
        ChargeUpHeal.Stop();
    }

    protected override void FreeFlightUpdate()
    {
        // DamageTimer falls by one per second and stops at zero.
        DamageTimer = Mathf.MoveTowards(DamageTimer, 0f, Time.deltaTime);

        if (IsBoss == true && TeleportDamageCountdown > 0f)
        {
            // After 3 seconds without damage, the teleport damage collected so far is discarded.
            TeleportDamageCountdown = Mathf.MoveTowards(TeleportDamageCountdown, 0f, Time.deltaTime);
            if (Mathf.Approximately(TeleportDamageCountdown, 0f) == true)
            {
                TeleportDamage = 0;
            }
        }
    }

    public override void AE_AttackHit(int i)
    {
        // An orb is spawned only if she and the damaged partner are both alive.
        if (IsAlive == true && DamagedPartner != null && DamagedPartner.IsAlive == true)
        {
            CastHealPTFX.Go(RunnerStage, true);
            ValkyrieHealOrb heal = GameObject.Instantiate(HealOrbObj, CentralPoint, Quaternion.identity).GetComponent<ValkyrieHealOrb>();

            // Set initial rotation so that it has a nice radial explosion before sucking in
            Vector3 dir = RunnerStage.GetFlattenedZDir(Calculations.GetDirBetween2Vectors(CentralPoint, DamagedPartner.CentralPoint), PersonalForward);
            // When the partner is higher, rotDir flips the 130° launch rotation about
            // PersonalForward. The orb first swings outward, then ValkyrieHealOrb steers it back
            // to the partner.
            int rotDir = 1;
            if (DamagedPartner.AxisPosition.y > AxisPosition.y)
            {
                rotDir = -1;
            }
            Vector3 newRot = Quaternion.AngleAxis(130f * rotDir, PersonalForward) * dir;
            heal.Go(DamagedPartner, newRot);
        }
    }

    public override void AE_AttackFinished(int i)
    {
        if (IsAlive == true)
        {
            RestoreTurnDir(0.5f);
        }
    }

    protected override void StartAerialActions(bool firstTime) { }

    private System.Collections.IEnumerator RoutineFire(EliteGuardActionType previousAction)
    {
        // Each turret fires one shot. shotCount indexes both this array and ChargeUpArray, so
        // ChargeUpArray needs at least two entries.
        Transform[] turretArray = new Transform[] { Turret, Turret2 };
        float timer = 0f;
        int state = 0;
        // The wait is halved when she is alone and cut to a fifth after a teleport. For example, 2
        // s becomes 1 s when alone, or 0.2 s when alone right after teleporting.
        float waitDuration = Random.Range(AerialFireIntervalMin, AerialFireIntervalMax);
        if (EliteGuardManager.IsAlone == true)
        {
            waitDuration *= 0.5f;
        }
        if (previousAction == EliteGuardActionType.Teleport)
        {
            waitDuration *= 0.2f;
        }

        System.Collections.Generic.List<LaserBeam> laserSightList = new System.Collections.Generic.List<LaserBeam>();
        float fireInterval = 0.45f;
        int shotCount = 0;

        float chargeUpDuration = 0f;
        switch (DifficultyLevel)
        {
            case DifficultyType.Easy:
                chargeUpDuration = 1.2f;
                break;
            case DifficultyType.Normal:
                chargeUpDuration = 0.95f;
                break;
            case DifficultyType.Hard:
                chargeUpDuration = 0.85f;
                break;
        }

        // Steps: 0 waits and aims, 1 charges, 2 fires two shots 0.45 s apart, 3 pauses 0.3 s and
        // then chooses the next action.
        while (ActionStatus == EliteGuardActionType.RangedAttack && state < 4)
        {
            if (Stage.CanUpdate == true)
            {
                timer += Time.deltaTime;
                switch (state)
                {
                    case 0: // waiting and turn
                        bool end1 = UpdateRotAngleToTarget();
                        // Firing starts only once the wait has elapsed and UpdateRotAngleToTarget
                        // reports that aiming has finished.
                        if (timer >= waitDuration && end1 == true)
                        {
                            AttackStatus = VGuardAttackStatus.Attacking;
                            int soundSlot = VSLOT_AIM_1;
                            if (Random.value > 0.5f)
                            {
                                soundSlot = VSLOT_AIM_2;
                            }
                            SoundPlayer.PlaySound(VocalArray[soundSlot], CentralPoint);
                            foreach (ChargeUpFX charge in ChargeUpArray)
                            {
                                charge.Play();
                            }
                            foreach (Transform turret in turretArray)
                            {
                                // A laser sight is kept only if the pool returned one, so the list
                                // can hold fewer than two sights.
                                LaserBeam laser = RunnerStage.FirePooledLaserBeam(PooledProjectileType.LaserSight, turret, 1f, true, true, 0f, null);
                                if (laser != null)
                                {
                                    laserSightList.Add(laser);
                                }
                            }
                            // Slows flight to 25% speed while charging and firing.
                            FFM.ChangeSpeedMultiplier(0.25f, 0.35f);
                            state++;
                            timer = 0f;
                        }
                        break;
                    case 1: // charging
                        if (timer >= chargeUpDuration)
                        {
                            state++;
                            // A timer of 10 makes the first shot fire on the first frame of the
                            // firing step. The second shot follows 0.45 s later.
                            timer = 10f;
                            ChargeUpArray[0].Stop();
                        }
                        break;
                    case 2: // firing
                        if (timer >= fireInterval)
                        {
                            RunnerStage.FirePooledLaserBeam(PooledProjectileType.TankRailCannon, turretArray[shotCount], 1f, true, true, 0f, null);
                            // Each shot stops the oldest remaining sight. When both sights exist,
                            // the first shot therefore removes the first turret's sight.
                            if (laserSightList.Count > 0)
                            {
                                laserSightList[0].Stop();
                                laserSightList.RemoveAt(0);
                            }
                            ChargeUpArray[shotCount].Stop();
                            timer = 0f;
                            shotCount++;
                            if (shotCount == 2)
                            {
                                state++;
                            }
                        }
                        break;
                    case 3: // a little wait before calling set action
                        if (timer >= 0.3f && ActionStatus == EliteGuardActionType.RangedAttack)
                        {
                            timer = 0f;
                            state++;
                            // Setting Idle first lets SetAction accept RangedAttack again.
                            // Otherwise it would reject the request as a repeat.
                            ActionStatus = EliteGuardActionType.Idle;
                            RunNextAction();
                        }
                        break;
                }
            }
            yield return null;
        }

        // Stops any sights left over when the routine ends early because the action changed.
        while (laserSightList.Count > 0)
        {
            laserSightList[0].Stop();
            laserSightList.RemoveAt(0);
        }
    }

    private void RunTeleport()
    {
        SetMovementModeBasedOnLoneliness();
        AttackStatus = VGuardAttackStatus.Attacking;
        // The speed multiplier of 0 halts free flight for the whole teleport.
        FFM.ChangeSpeedMultiplier(0f, 0.3f);
        SoundPlayer.PlaySound(VocalArray[VSLOT_PAIN], CentralPoint);
        StartCoroutine(RoutineTeleport());
    }
    private System.Collections.IEnumerator RoutineTeleport()
    {
        float timer = 0f;
        // Steps: 0 waits for animation event 0 to hide her, 1 relocates her and shows her after
        // 0.25 s, 2 waits for event 0 again, 3 pauses 0.3 s and then calls RunNextAction.
        TeleportState = 0;
        TeleportPTFX.Go(RunnerStage, true);
        PlayAnimForced(Constants.AnimationStates.Enemy.Teleport, 0.1f);
        BackThruster.Stop(0.2f);
        // Keeps HP at 1 or above until she reappears in step 1.
        IsTeleporting = true;
        while (IsAlive == true && TeleportState < 4 && ActionStatus == EliteGuardActionType.Teleport)
        {
            if (Stage.CanUpdate == true)
            {
                switch (TeleportState)
                {
                    case 0:
                        // Steps 0 and 2 only wait, since AE_AnimEvent advances them. Each pass
                        // through the loop yields twice here.
                        yield return null;
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        if (timer >= 0.25f)
                        {
                            // Interpolation is switched off around the position jump and restored
                            // afterwards, so the rigidbody is not smoothed between the old and new
                            // positions.
                            RB.interpolation = RigidbodyInterpolation.None;
                            // Restarts the teleport animation at 45%, the reappearing half.
                            Animator.Play(Constants.AnimationStates.Enemy.Teleport, -1, 0.45f);
                            Teleport();
                            BackThruster.Go(RunnerStage, true);
                            MeshFX.IsVisible = true;
                            EnableAllColliders(true);
                            FFM.EnableTerrainCollider(true);
                            IsTeleporting = false;
                            RB.interpolation = RigidbodyInterpolation.Interpolate;
                            timer = 0f;
                            TeleportState++;
                        }
                        break;
                    case 2:
                        yield return null;
                        break;
                    case 3:
                        timer += Time.deltaTime;
                        if (timer >= 0.3f)
                        {
                            RunNextAction();
                            timer = 0f;
                            TeleportState++;
                        }
                        break;
                }
            }
            yield return null;
        }

        TeleportPTFX.Stop(0.2f);
    }

    public override void AE_AnimEvent(int i)
    {
        base.AE_AnimEvent(i);
        switch (i)
        {
            case 0:
                // The teleport animation raises event 0 twice. In step 0 it cools any burn, hides
                // the mesh and disables colliders. In step 2 it only advances to the final pause.
                // Other steps ignore it.
                switch (TeleportState)
                {
                    case 0:
                        if (BurnHandler)
                        {
                            BurnHandler.CoolOff();
                        }
                        MeshFX.IsVisible = false;
                        EnableAllColliders(false);
                        FFM.EnableTerrainCollider(false);
                        TeleportState++;
                        break;
                    case 2:
                        TeleportState++;
                        break;
                }
                break;
            case 1:
                // Event 1 switches back to the fly animation, except during step 1 while she is
                // hidden.
                if (TeleportState != 1)
                {
                    PlayAnim(Constants.AnimationStates.Fly, 0.15f);
                }
                break;
        }
    }

    private void Teleport()
    {
        SoundPlayer.PlaySound(TeleportSound);
        // Candidate positions are copied from the token's drone area, so Teleport needs an
        // EnemyToken.
        System.Collections.Generic.List<Vector3> tempList = new System.Collections.Generic.List<Vector3>(EnemyToken.DroneArea.NodeList);
        Vector3 availablePos = transform.position;
        float bestPosAvailableDistance = 7f;
        float minDistance = Mathf.Infinity;
        Vector3 currentPos = transform.position;
        int teleportBoundDir = 1;
        // If the player's x is above 0, only nodes left of RoutePosition.x qualify. Otherwise only
        // nodes at or right of it qualify.
        if (RunnerStage.Player.Position.x > 0f)
        {
            teleportBoundDir = -1;
        }
        foreach (Vector3 pos in tempList)
        {
            bool validPosition = false;
            if (teleportBoundDir == -1 && pos.x < RunnerStage.RoutePosition.x)
            {
                validPosition = true;
            }
            else if (teleportBoundDir == 1 && pos.x >= RunnerStage.RoutePosition.x)
            {
                validPosition = true;
            }
            if (validPosition)
            {
                // The score is how far a node's distance from her is from 7, so nodes at 5 and 10
                // units score 2 and 3, and the 5-unit node wins. A node must also be over 4.5
                // units from her and over 3 from the player.
                float distance = Mathf.Abs(Vector3.Distance(transform.position, pos) - bestPosAvailableDistance);
                if (distance < minDistance && Vector3.Distance(pos, currentPos) > 4.5f && Vector3.Distance(pos, RunnerStage.Player.Position3D) > 3f)
                {
                    minDistance = distance;
                    availablePos = pos;
                }
            }
        }

        // After the move she turns to face the target if the new position lies past it on the side
        // she is facing.
        if (FacingDir == 1 && availablePos.x > EnemyControl.TargetPosition3D.x) 
        {
            TurnModule.ForceTurn(-1);
        }
        else if (FacingDir == -1 && availablePos.x < EnemyControl.TargetPosition3D.x)
        {
            TurnModule.ForceTurn(1);
        }

        // With no valid node, availablePos stays at the current position and it stays put.
        transform.position = availablePos;
    }

    public override void ReceiveShield()
    {
        ShieldPTFX.Go(RunnerStage, true);
        // While shielded, the first hit collider gets powerful defence, a quarter of the damage
        // and a plasma body. She also takes reduced knockback for the 8 shield hits.
        HitColliders[0].DefenceLevel = (int)ImpactLevelType.Powerful;
        HitColliders[0].DamageMultiplier = 0.25f;
        HitColliders[0].BodyType = BodyType.Plasma;
        ShieldRemainingHP = 8;
        KnockbackForceMultiplier = 0.35f;
    }

    protected override void SetPhase(int phase)
    {
        base.SetPhase(phase);
        if (phase == 1)
        {
            EliteGuardManager.ValkyrieBossReachedLowHP();
        }
    }

    public override void KalmahExploded()
    {
        // A Kalmah explosion shatters any shield she still has.
        if (ShieldRemainingHP > 0)
        {
            ShieldShatter();
        }
    }

    private void ShieldShatter()
    {
        ShieldRemainingHP = 0;
        ShieldShatterPTFX.Go(RunnerStage, true);
        ShieldPTFX.Stop(0.2f);
        KnockbackForceMultiplier = 1f;
        HitColliders[0].DefenceLevel = 0;
        HitColliders[0].DamageMultiplier = 1f;
        HitColliders[0].BodyType = BodyType.BioMech;
    }

    public override void PartnerWasDamaged(EliteGuardDuo damagedKalmah)
    {
        DamagedPartner = damagedKalmah;
        // If she is in a ranged attack but has not committed to firing, she switches to a heal at
        // once. Otherwise, unless she is already healing, a 3.5 s window makes the next
        // RunNextAction pick a heal.
        if (ActionStatus == EliteGuardActionType.RangedAttack && AttackStatus == VGuardAttackStatus.NotAttacking)
        {
            SetAction(EliteGuardActionType.Heal);
        }
        else if (ActionStatus != EliteGuardActionType.Heal)
        {
            DamageTimer = 3.5f;
        }
    }

    protected override void NonLethalDamageTaken(DamageData damageData)
    {
        // Damage counts toward a teleport only while she has no shield.
        if (ShieldRemainingHP == 0)
        {
            if (IsBoss == true)
            {
                TeleportDamage += damageData.FinalDamage;
                TeleportDamageCountdown = 3f;
                // She teleports only when not committed to an attack. Setting Idle first makes any
                // running fire or heal coroutine leave its loop.
                if (AttackStatus == VGuardAttackStatus.NotAttacking && TeleportDamage >= TeleportDamageLimit)
                {
                    TeleportDamage = 0;
                    TeleportDamageCountdown = 0f;
                    ActionStatus = EliteGuardActionType.Idle;
                    SetAction(EliteGuardActionType.Teleport);
                }
            }
        }
        else
        {
            ShieldRemainingHP--;
            if (damageData.ImpactLevel == ImpactLevelType.SuperPowerful)
            {
                // A SuperPowerful hit costs two shield points, so a full shield of 8 breaks after
                // four such hits.
                ShieldRemainingHP--;
            }
            if (ShieldRemainingHP <= 0)
            {
                ShieldShatter();
            }
        }

        base.NonLethalDamageTaken(damageData);

        // Damage taken while Idle is not counted toward the partner alert or toward interrupts.
        if (ActionStatus != EliteGuardActionType.Idle)
        {
            DamageCounter += damageData.FinalDamage;
            if (DamageCounter >= DamageValueToTriggerPartnerAction)
            {
                EliteGuardManager.ValkyrieDamaged(this);
                // The counter resets to 0, not to the excess. With a threshold of 150, one
                // 300-damage hit triggers a single alert.
                DamageCounter = 0;
            }
            // Shielded, Direct or weak hits cannot break a heal cast.
            if (IsInterruptible == true && damageData.ImpactLevel > ImpactLevelType.Weak && damageData.AttackType != AttackType.Direct && ShieldRemainingHP == 0)
            {
                Interrupt();
                RunNextAction();
            }
        }
    }

    protected override void RunDeathAction(DamageData damageData)
    {
        SoundPlayer.PlaySound(VocalArray[VSLOT_DEATH], CentralPoint);
        PlayAnim(Constants.AnimationStates.Death, 0.1f);
        // Dying while shielded still plays the shatter and restores the normal collider settings.
        if (ShieldRemainingHP > 0)
        {
            ShieldRemainingHP = 0;
            ShieldShatter();
        }
        ReleasePTFX(BackThruster, 0.2f);
        base.RunDeathAction(damageData);
        RotAngleTarget = 0f;
    }
}
