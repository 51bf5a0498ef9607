/*
 * Runs the player's boost-and-ram weapon action. A fire press spends fuel and cancels other
 * actions. If an enemy collider marked for critical slash lies just ahead, a slash starts at once;
 * otherwise a boost coroutine runs. Each updating frame of the boost splits movement between ship
 * and camera, eases ram speed toward its base, advances a small ram state machine, drains fuel and
 * scans again for slash targets. Coroutines poll BoostState and IsActive to stop themselves.
 * Cancelling resets the player, sets the state to Off and starts a fuel recharge that runs only
 * while the action is inactive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WA_Boost : WeaponAction
{
	// Privates
    private BoostStateType _BoostState;

	// Serialised: Variables
    [SerializeField] public SoundData BoostSound;
    [SerializeField] private SoundData EnemyImpactSound;

	// Serialised: Presets
	[SerializeField] private Transform EngineCentreTrans;
    [SerializeField] private GameObject RamImpactObj;
    [SerializeField] private SoundData FuelExhaustedSound;
    [SerializeField] private ParticleSystem FuelExhaustedPTFX;
    [SerializeField] private PooledPTFX CrashedIntoWallPTFX;

	// Shared Variables
    private const string ROUTINE_RAM = "RoutineRam";
    /// <summary>
    /// Used as the defence level of the player's first hit collider while the state is On or
    /// Slashing.
    /// </summary>
    private const int SlashEnemyHPMin = 100;
    private const float RamSpeedBase = 10f;
    /// <summary>
    /// Set on every wall impact; RoutineBoost then eases it back to 10 at 25 per second, so -11
    /// returns to 10 in 21 / 25 = 0.84 s.
    /// </summary>
    private const float RamSpeedReflected = -11f;
    /// <summary>
    /// Seconds spent in ram state 1 before the action becomes interruptible, fuel starts draining
    /// and the boost is allowed to end.
    /// </summary>
    private const float MinimumBoostTime = 0.75f;
    private const float SlashHitRadius = 0.5f;
    /// <summary>
    /// Distance kept behind the slash target's hit point along the facing direction when
    /// RoutineSlash sets PlayerSlashTargetX.
    /// </summary>
    private const float SlashIdealHitDistance = 1.4f;
    private const float ShipVelDecimalBase = 0.5f;
    private const int CrashBurstBansheeReleaseTotal = 6;
    /// <summary>
    /// Also used as the boost stream's local Y rotation in SetupDestroyerWeapon.
    /// </summary>
    private const float CrashBurstBansheeArc = 180f;
    /// <summary>
    /// Fuel removed per 0.05 s tick once the minimum boost time has passed: 19 / 0.05 = 380 fuel
    /// per second.
    /// </summary>
    private const int BoostFuelTick = 19;
    /// <summary>
    /// This 0.05 is reused as the boost fuel-tick period, the recharge interval, PlayAnim's second
    /// argument and the spacing between crash-burst ghosts.
    /// </summary>
    private const float CrashBurstBansheeReleaseInterval = 0.05f;

    public override bool CanBeBuffered { get { return true; } }
    protected override WeaponActionBufferMode BufferMode { get { return WeaponActionBufferMode.NeverAllowOtherActionsToBuffer; } }          // This should never allow buffering, because the button state matters for if the action finishes itself
    protected override WeaponActionCooldownMode CooldownMode { get { return WeaponActionCooldownMode.None; } }

    private YieldInstruction YieldRestoreCollider { get; set; }
    public float RamSpeed { get; set; }
    private float ShipVelDecimalMultiplier { get; set; }
    /// <summary>
    /// Rewritten every updating boost frame, both clamped to 0..1; StartSlashCheck forces them to 1
    /// and 0 on an immediate slash.
    /// </summary>
    public float ShipVelDecimal { get; set; }
    public float CamVelDecimal { get; set; }
    private bool ButtonIsHeld { get; set; }
    /// <summary>
    /// Read in AE_AttackFinished to decide whether a finished slash chains into another.
    /// </summary>
    public bool ButtonIsHeldForFollowUpSlash { get; set; }
    private MeleeWeapon MeleeWeapon { get { return WeaponManager.MeleeWeapon; } }
    /// <summary>
    /// The setter applies the state's side effects before storing the value, so every assignment,
    /// even of the current state, replays them.
    /// </summary>
    public BoostStateType BoostState
    {
        get { return _BoostState; }
        set
        {
            SetBoostState(value);
            _BoostState = value;
        }
    }
    private HitCollider SlashTargetHitCollider { get; set; }
    /// <summary>
    /// Starts at the player's X when a slash begins and is refined each fixed step in RoutineSlash.
    /// </summary>
    public float PlayerSlashTargetX { get; set; }
    protected override bool CanInterruptSelf { get { return true; } }
    /// <summary>
    /// Chooses which of the two critical slash animations plays; chained slashes alternate 0 and 1.
    /// </summary>
    private int CriticalSlashCurrent { get; set; }
    private BoostShield BoostShield { get; set; }
    private BoostStream BoostStream { get; set; }
    /// <summary>
    /// Built once, on the first CrashBurst wall impact, and copied by each burst.
    /// </summary>
    private List<float> CrashBurstBansheeAngleList { get; set; }
    private bool HasSetupCrashBurst { get; set; }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        ShipVelDecimalMultiplier = 20f;
            
        YieldRestoreCollider = new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Builds the shield and stream for the given destroyer type, destroying or removing any
    /// existing ones first so repeated calls do not stack them. It must run before any BoostState
    /// assignment, because SetBoostState calls BoostShield.Activate in every case.
    /// </summary>
    public void SetupDestroyerWeapon(DestroyerType destroyerType)
    {
        if (BoostShield != null)
        {
            Destroy(BoostShield.gameObject);
        }
        if(BoostStream != null)
        {
            BoostStream.Remove();
        }

        WeaponBaseData dwd = CurrentGameData.DestroyerWeapons[destroyerType].BaseData;

        BoostShield = Instantiate(dwd.BoostShieldObj, Player.transform).GetComponent<BoostShield>();
        BoostShield.Initiate(Player, this);
        BoostStream = Instantiate(dwd.BoostStreamObj, EngineCentreTrans.transform).GetComponent<BoostStream>();
        BoostStream.transform.localPosition = Vector3.zero;
        BoostStream.transform.localEulerAngles = new Vector3(0f, CrashBurstBansheeArc, 0f);
        BoostStream.Initiate(Player);
    }

    /// <summary>
    /// A press is treated as the start of a hold; it always reports as handled.
    /// </summary>
    public override bool FirePressed()
    {
        FireHeld(true);

        return true;
    }

    /// <summary>
    /// Records the button state on every call, but a boost starts only when the button is down, the
    /// state is Off and CanBoost holds. The fuel cost is paid first, so both the slash path and the
    /// boost path are charged.
    /// </summary>
    public override void FireHeld(bool com)
    {
        ButtonIsHeld = com;

        if (com && BoostState == BoostStateType.Off && CanBoost)
        {
            // Pay fuel cost
            Player.Fuel -= ModuleManager.BoostFuelCost;

            WeaponManager.BoostCancelAllOtherActions(this);
            ActionState = WeaponActionState.InProgress;

            // The immediate check reaches 4 units. On a hit it has already set Slashing and
            // started the slash, so no boost coroutine starts.
            if(!StartSlashCheck(true))
            {
				// Begin boost
				RamSpeed = RamSpeedBase;

                BoostState = BoostStateType.On;
                Player.PlayAnim(Constants.AnimationStates.Mech.Dash, CrashBurstBansheeReleaseInterval);
                // The shield's entity list is cleared at each boost start, and again in
                // RoutineBoost after a rebound ends.
                BoostShield.ClearEntityList();

                StartCoroutine(RoutineBoost());

                // Ghost release runs only with the SoulOfTheBanshee module equipped, alongside
                // RoutineBoost.
                if (CurrentGameData.ModuleIsEquipped(ModuleType.SoulOfTheBanshee))
                {
                    StartCoroutine(RoutineReleaseBansheeGhosts());
                }
            }
		}
    }

    /// <summary>
    /// Fuel must cover the full cost: with a cost of 100, fuel 99 gives false. Boosting is also
    /// blocked while the melee weapon is boomeranging.
    /// </summary>
    private bool CanBoost { get { return (Player.Fuel >= ModuleManager.BoostFuelCost && !Player.WeaponManager.MeleeAction.WeaponIsBoomeranging); } }

    /// <summary>
    /// The shield is active only for On; Off and Slashing both deactivate it.
    /// </summary>
    private void SetBoostState(BoostStateType boostState)
    {
        bool boostIsOn = false;

        switch (boostState)
        {
            case BoostStateType.Off:
                // For a dead player, Off skips the engine and defence reset, but the shield is
                // still deactivated below.
                if (Player.IsAlive)
                {
                    if (Player.PlayerFX.EngineMode != EngineMode.NormalSpeed)
                    {
                        Player.PlayerFX.ReturnToNormalEngine();
                    }
                    Player.HitColliders[0].DefenceLevel = 0;
                }
                break;
            case BoostStateType.On:
                boostIsOn = true;
                Player.PlayerFX.SetEngineMode(EngineMode.Boost);
                SoundPlayer.PlaySound(BoostSound);
                Player.HitColliders[0].DefenceLevel = SlashEnemyHPMin;                // Protects the player from counter kills during boost
                break;
            case BoostStateType.Slashing:
                Player.HitColliders[0].DefenceLevel = SlashEnemyHPMin;                // Protects the player from counter kills during boost
                Player.PlayerFX.SetEngineMode(EngineMode.NormalSpeed);
                break;
        }

        BoostShield.Activate(boostIsOn);
    }

    public void ActivateBoostStream(bool com)
    {
        BoostStream.Activate(com);
    }

    /// <summary>
    /// The loop exits when ramState reaches 2, the state becomes Slashing, or the action goes
    /// inactive; only the first and last exits reach the fuel-exhausted handling.
    /// </summary>
    IEnumerator RoutineBoost()
    {  
        int ramState = 0;
        float intoRamStateAcc = 7f;
        float ramSpeedAcc = 25f;
        float timer = 0f;
        float fuelTickDuration = CrashBurstBansheeReleaseInterval;
        float fuelTick = 0f;
        bool hasRebounded = false;

        while (ramState < 2 && BoostState != BoostStateType.Slashing && IsActive)
        {
            // While the stage cannot update, the routine still yields each frame, but the timers,
            // fuel and ram speed stay frozen.
            if (Stage.CanUpdate)
            {
                float shipVelDecimal = 1f;          // This determines how much the Ship or Cam head moves

                // Offset shipVelDecimalToUse based on current cam speed and player facing direction (are we faster than normal or slower, and are we heading forward or backwards)
                float shipVelDecimalToUse = shipVelDecimal;

                float camSpeed = RunnerStage.CamSpeed;
                float dotCamSpeedOffset = 1f - RunnerStage.MainRouteData.MovementDOT;

                if (camSpeed < 2f)
                {
                    // For example, camSpeed 1 with MovementDOT 1 gives an offset of 0 and a value
                    // of 1 - 0.25 = 0.75. Both branches give 0.5 at camSpeed 2, so the value is
                    // lowest there.
                    shipVelDecimalToUse = 1f - (RunnerStage.CamSpeed / 4f) + dotCamSpeedOffset;
                }
                else
                {
                    // For example, camSpeed 3 with MovementDOT 1 gives 0.75.
                    shipVelDecimalToUse = (RunnerStage.CamSpeed / 4f) + dotCamSpeedOffset;
                }

                // Offset shipVelDecimalToUse based on RC Weight (lerp to base)
                if (RunnerStage.MainRouteTraveller.RemoteControlRouteDistanceWeight > 0f)
                {
                    // Mathf.Lerp clamps its weight, so a weight of 1 or more fully restores the
                    // base of 1.
                    shipVelDecimalToUse = Mathf.Lerp(shipVelDecimalToUse, shipVelDecimal, RunnerStage.MainRouteTraveller.RemoteControlRouteDistanceWeight);
                }

                // Get player facing dir
                int playerFacingDir = 1;
                // The sign of the camera axis X is taken as the route's facing direction.
                if(RunnerStage.CameraAxisDir.x < 0f)
                {
                    playerFacingDir = -1;
                }

                // If player is facing opposite direction to NS route, force to base
                if (Player.FacingDir != playerFacingDir)
                {
                    shipVelDecimalToUse = shipVelDecimal;
                }

                // Clamp values
                ShipVelDecimal = Mathf.Clamp(shipVelDecimalToUse, 0f, 1f);
                // CamVelDecimal uses the unclamped value: raw 0.75 gives ship 0.75 and cam 0.25;
                // raw 1.3 gives ship 1 and cam 0; raw -0.2 gives ship 0 and cam 0.8.
                CamVelDecimal = Mathf.Clamp(1f - Mathf.Abs(shipVelDecimalToUse), 0f, 1f);

                // Negative RamSpeed, set by RamWallImpact, marks a rebound. Once the speed climbs
                // back to zero or above, the shield's entity list is cleared.
                if (!hasRebounded)
                {
                    if (RamSpeed < 0f)
                    {
                        hasRebounded = true;
                    }
                }
                else
                {
                    if (RamSpeed >= 0f)
                    {
                        BoostShield.ClearEntityList();
                        hasRebounded = false;
                    }
                }

                // Moves at 25 per second toward 10, so after HardStop a speed of 0 returns to base
                // in 0.4 s.
                RamSpeed = Mathf.MoveTowards(RamSpeed, RamSpeedBase, Time.deltaTime * ramSpeedAcc);

                switch (ramState)
                {
                    case 0:
                        // State 0 ramps the control weight to 1 at 7 per second, about 0.14 s from
                        // 0. MoveTowards lands exactly on 1, so the Approximately check fires.
                        Player.RamControlWeight = Mathf.MoveTowards(Player.RamControlWeight, 1f, Time.deltaTime * intoRamStateAcc);
                        if (Mathf.Approximately(Player.RamControlWeight, 1f))
                        {
                            ramState++;
                        }
                        break;
                    case 1:
                        timer += Time.deltaTime;
                        // On the first frame past 0.75 s the action only becomes interruptible;
                        // from the next frame on, release or empty fuel can end the boost.
                        if (timer >= MinimumBoostTime)
                        {
                            if (ActionState == WeaponActionState.InProgress)
                            {
                                ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
                            }
                            else
                            {
                                // A release is ignored while RamSpeed is negative, so a rebound
                                // always plays out before the boost ends.
                                if ((!ButtonIsHeld && RamSpeed >= 0f) 
                                    || Player.Fuel == 0)
                                {
                                    ramState++;
                                }
                            }

                            fuelTick += Time.deltaTime;
                            // The loop catches up on long frames: deltaTime 0.12 gives two ticks,
                            // 38 fuel, and carries 0.02 s over.
                            while(fuelTick > fuelTickDuration)
                            {
                                fuelTick -= fuelTickDuration;

                                Player.Fuel -= BoostFuelTick;
                            }
                        }
                        break;
                }

                // The per-frame scan reaches 3.5 units. A hit sets Slashing, which ends this loop
                // on its next check.
                StartSlashCheck(false);
            }

            yield return null;
        }

        // Handle out of fuel state   
        if (IsActive && BoostState != BoostStateType.Slashing)
        {
            if (Player.Fuel == 0)
            {
                RunnerStage.SoundPlayer.PlaySound(FuelExhaustedSound);
                FuelExhaustedPTFX.Play();
            }

            CancelAction();
        }
    }

    /// <summary>
    /// Fires one homing ghost every 0.11 s while the action is active and not slashing. Damage is
    /// fixed when the routine starts: weapon level 3 gives 20 + 15 = 35.
    /// </summary>
    IEnumerator RoutineReleaseBansheeGhosts()
    {
        float bansheeCounter = 0f;
        float bansheeInterval = 0.11f;
        float bansheeSpawnAngle = Random.Range(0f, 360f);
        float angle360 = 360f;
        float angleOffsetBase = -75f;
        int ghostDamage = 20 + WeaponManager.OverallWeaponLevel * 5;

        while (IsActive && BoostState != BoostStateType.Slashing)
        {
            if (Stage.CanUpdate)
            {
                bansheeCounter += Time.deltaTime;

                if (bansheeCounter >= bansheeInterval)
                {
                    // Resetting to zero, rather than subtracting, drops leftover time, so at most
                    // one ghost fires per frame.
                    bansheeCounter = 0f;

                    // Each step advances the spawn angle by 90 to 150 degrees, wrapped back into
                    // 0..360.
                    bansheeSpawnAngle += Random.Range(90f, 150f);

                    if (bansheeSpawnAngle >= angle360)
                    {
                        bansheeSpawnAngle -= angle360;
                    }

                    // The up vector is tilted by -75 degrees times FacingDir around the route
                    // forward, then spun by the spawn angle around the facing axis.
                    Vector3 dir = (Quaternion.AngleAxis(bansheeSpawnAngle, Player.FacingDirV3) * Quaternion.AngleAxis(angleOffsetBase * Player.FacingDir, Player.MainRouteForward)) * Vector3.up;

                    Projectile ghost = RunnerStage.FirePooledProjectile(PooledProjectileType.BansheeGhost, Player.CentralPoint, dir, Player.PersonalForward, Player.CentralPointTrans, AttackerType.Player, 0f, true, 1f);
                    if (ghost != null)
                    {
                        ghost.InitiatePlayerHoming(null);

                        ghost.DamageCollider.Damage = ghostDamage;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// A sphere of radius 0.5 is cast from half a unit behind the player along the facing
    /// direction. Only the first hit is examined, and it must be a CauseCriticalSlash collider.
    /// Returns true once the state is Slashing and the slash has started.
    /// </summary>
    private bool StartSlashCheck(bool isImmediateCheck, bool addToSlashCounter = false)
    {
        float raycastDistance = 3.5f;

        Vector3 centralOrigin = Player.Position3D - (Player.FacingDirV3 * 0.5f);
        if (isImmediateCheck)
        {
            raycastDistance = 4f;
        }

        RaycastHit raycastHit;
        if (Physics.SphereCast(centralOrigin, SlashHitRadius, Player.FacingDirV3, out raycastHit, raycastDistance, RunnerStage.ReferenceHolder.LayerMaskEnemyHit, QueryTriggerInteraction.Collide))
        {
            HitCollider hitCollider = raycastHit.collider.GetComponent<HitCollider>();
            if (hitCollider && hitCollider.HardnessType == ColliderHardnessType.CauseCriticalSlash)
            {
                SlashTargetHitCollider = hitCollider;

                // Enter the boost state so we can halt boost routine
                BoostState = BoostStateType.Slashing;

                // Chained slashes alternate: a counter of 1 becomes 2 and wraps to 0. Any slash
                // that is not chained resets the counter to 0.
                if (addToSlashCounter)
                {
                    CriticalSlashCurrent++;

                    if (CriticalSlashCurrent == 2)
                    {
                        CriticalSlashCurrent = 0;
                    }
                }
                else
                {
                    CriticalSlashCurrent = 0;
                }

                // An immediate slash gives the ship the full movement share and the camera none.
                if (isImmediateCheck)
                {
                    CamVelDecimal = 0f;
                    ShipVelDecimal = 1f;
                }

                StartCriticalSlash(CriticalSlashCurrent);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Loops only while the action is inactive and the player alive. The rate ramps from 0 to 4
    /// over 4 s and is floored each 0.05 s tick: nothing is added before 1 s, 1 per tick (20 per
    /// second) from 1 s, and 4 per tick (80 per second) from 4 s. Each restart begins again at rate
    /// 0.
    /// </summary>
    IEnumerator RoutineRechargeFuel()
    {
        float intervalCounter = 0f;
        float rechargeInterval = CrashBurstBansheeReleaseInterval;
        float rechargeAccCounter = 0f;
        float rechargeAccDuration = 4f;
        float rechargeRateMin = 0f;
        float rechargeRateMax = 4f;

        while (!IsActive && Player.IsAlive)
        {
            if (Stage.CanUpdate)
            {
                rechargeAccCounter = Mathf.MoveTowards(rechargeAccCounter, 1f, Time.deltaTime / rechargeAccDuration);
                float rechargeRate = Mathf.Lerp(rechargeRateMin, rechargeRateMax, rechargeAccCounter);

                intervalCounter += Time.deltaTime;

                while (intervalCounter >= rechargeInterval)
                {
                    intervalCounter -= rechargeInterval;

                    Player.Fuel += Mathf.FloorToInt(rechargeRate);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Passes the hit to the boost damage collider. On success the camera shakes and one energy orb
    /// spawns; a smash-through parent is killed if still alive and yields six orbs instead.
    /// </summary>
    public HitResultType Collision(HitCollider hitCollider, DamageCollider boostDamageCollider)
    {
        HitResultType result = boostDamageCollider.Collision(hitCollider, hitCollider.Parent.GorePoint, Player.MainRouteRight);
        if (result != HitResultType.Fail)
        {
            int energyOrbCount = 1;

            if (hitCollider.Parent.HitColliders[0].CanSmashThrough)
            {
                if (hitCollider.Parent.IsAlive)
                {
                    hitCollider.Parent.Kill(new DamageData(hitCollider.Parent, hitCollider, Player.FacingDirV3));
                }

                energyOrbCount = 6;
            }

            RunnerStage.ShakeCamera(0.1f, 0.115f);
            RunnerStage.SpawnEnergyOrbsInCone(energyOrbCount, MeleeWeapon.EnergyYield);
        }

        return result;
    }

    /// <summary>
    /// Both branches reflect RamSpeed to -11, which RoutineBoost then treats as a rebound. Without
    /// CrashBurst only the wall effect plays. With it, a crash wave plays if the pool provides one,
    /// and a ghost burst starts.
    /// </summary>
    public void RamWallImpact()
    {
        if (!ModuleManager.ModuleEquippedDictionary[ModuleType.CrashBurst])
        {
            RamSpeed = RamSpeedReflected;

            CrashedIntoWallPTFX.Go(RunnerStage, true);
        }
        else
        {
            RamSpeed = RamSpeedReflected;

            PooledPTFX crashWave = ModuleManager.CrashWavePool.PullPTFX();
            if(crashWave != null)
            {
                crashWave.Go(RunnerStage, CrashedIntoWallPTFX.transform.position, RunnerStage.MainRouteData.RotationRight);
            }

            if (!HasSetupCrashBurst)
            {
                float halfCone = 30f;

                // Six angles from GetSpacedPosition with a half cone of 30 degrees are computed on
                // the first impact and reused by later ones.
                CrashBurstBansheeAngleList = new List<float>();
                for (int i = 0; i < CrashBurstBansheeReleaseTotal; i++)
                {
                    CrashBurstBansheeAngleList.Add(Calculations.GetSpacedPosition(i, CrashBurstBansheeReleaseTotal, halfCone));
                }

                HasSetupCrashBurst = true;
            }

            StartCoroutine(RoutineUnleashCrashBurstGhosts(CrashedIntoWallPTFX.transform.position));
        }
    }

    /// <summary>
    /// Works on a copy of the angle list, so overlapping bursts each release all six ghosts. The
    /// timer starts at 10 so the first ghost fires on the first updating frame; the rest follow
    /// every 0.05 s in random order. Only the player's death stops the burst early.
    /// </summary>
    IEnumerator RoutineUnleashCrashBurstGhosts(Vector3 spawnPos)
    {
        int ghostDamage = 20 + WeaponManager.OverallWeaponLevel * 5;
        float ghostSpawnOffset = 0.5f;
        float timer = 10f;

        List<float> crashBurstBansheeAngleListCopy = new List<float>(CrashBurstBansheeAngleList);

        while (Player.IsAlive && crashBurstBansheeAngleListCopy.Count > 0)
        {
            if (Stage.CanUpdate)
            {
                timer += Time.deltaTime;
                if (timer >= CrashBurstBansheeReleaseInterval)
                {
                    int index = Random.Range(0, crashBurstBansheeAngleListCopy.Count);

                    // Each ghost points backwards from the facing direction, rotated around the
                    // route forward by its angle.
                    Vector3 dir = (Quaternion.AngleAxis(crashBurstBansheeAngleListCopy[index], RunnerStage.MainRouteForward)) * -Player.FacingDirV3;

                    Projectile ghost = RunnerStage.FirePooledProjectile(PooledProjectileType.BansheeGhost, spawnPos + (dir * ghostSpawnOffset), dir, Player.PersonalForward, Player.CentralPointTrans, AttackerType.Player, 0f, true, 1f);
                    if(ghost != null)
                    {
                        ghost.InitiatePlayerHoming(null);

                        ghost.DamageCollider.Damage = ghostDamage;
                    }

                    crashBurstBansheeAngleListCopy.RemoveAt(index);

                    timer = 0f;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Expects BoostState to already be Slashing, since RoutineSlash loops only in that state.
    /// Indexes other than 0 or 1 play no animation, but the slow speed, zero velocity and slash
    /// routine still apply.
    /// </summary>
    public void StartCriticalSlash(int slashCurrent)
    {
        ActionState = WeaponActionState.InProgress;
        Player.SetMovementSpeed(PlayerMovementSpeedType.Slow);

        switch (slashCurrent)
        {
            case 0:
                Player.PlayAnimForced(Constants.AnimationStates.Mech.CriticalSlash1);
                break;
            case 1:
                Player.PlayAnimForced(Constants.AnimationStates.Mech.CriticalSlash2);
                break;
        }

        PlayerSlashTargetX = Player.Position.x;

        Player.Velocity = Vector3.zero;

        StartCoroutine(RoutineSlash());
    }

    /// <summary>
    /// Runs on fixed-update yields until the state leaves Slashing; CancelAction ends it by setting
    /// Off. RamSpeed decays to 0 at 25 per second.
    /// </summary>
    IEnumerator RoutineSlash()
    {
        float dec = 25f;
        float intoRamStateAcc = 10f;
        while (BoostState == BoostStateType.Slashing)
        {
            yield return RunnerStage.YieldFixedUpdate;

            if (Stage.CanUpdate)
            {
                Player.RamControlWeight = Mathf.MoveTowards(Player.RamControlWeight, 1f, Time.deltaTime * intoRamStateAcc);
                RamSpeed = Mathf.MoveTowards(RamSpeed, 0f, Time.deltaTime * dec);

                if (SlashTargetHitCollider != null)
                {
                    RaycastHit[] hits = Physics.SphereCastAll(Player.Position3D, SlashHitRadius, Player.transform.forward, 4f, RunnerStage.ReferenceHolder.LayerMaskEnemyHit, QueryTriggerInteraction.Collide);
                    foreach (RaycastHit hit in hits)
                    {
                        // A zero distance marks a collider already overlapping the cast start,
                        // which gives no usable hit point. Facing 1 with a hit at X 10 gives a
                        // target X of 8.6.
                        if (hit.distance > 0f && hit.collider.GetComponent<HitCollider>() == SlashTargetHitCollider)
                        {
                            Vector3 camConnectedHitpoint = RunnerStage.GetCamConnectedPosition(hit.point);
                            PlayerSlashTargetX = camConnectedHitpoint.x - (SlashIdealHitDistance * Player.FacingDir);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs when an attack animation finishes. A chained slash needs CanBoost, the follow-up hold
    /// and a target within 4 units; its fuel is paid after it starts. Every other case cancels the
    /// action.
    /// </summary>
    public override void AE_AttackFinished(int i)
    {
        if (IsActive)
        {
            bool cancelAction = true;
            
            if (CanBoost)
            {
                if (ButtonIsHeldForFollowUpSlash)
                {
                    if(StartSlashCheck(true, true))
                    {
                        Player.Fuel -= ModuleManager.BoostFuelCost;

                        cancelAction = false;
                    }
                }
            }

            if (cancelAction)
            {
                CancelAction();
            }
        }
    }

    public override void AE_SlashStart(int i)
    {
        if (IsActive)
        {
            // Critical damage is the base critical multiplier times the HeartOfXyla module
            // multiplier.
            MeleeWeapon.Slash(MeleeAttackType.Critical, Constants.Player.CriticalHitDamageMultiplier * ModuleManager.HeartOfXylaCriticalDamageMultiplier, 2f, true);
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsActive)
        {
            MeleeWeapon.StopSlash();
        }
    }

    public void OverallWeaponLevelUpdated(int weaponLevel)
    {
        
    }

    /// <summary>
    /// RoutineRechargeFuel loops only while IsActive is false, and it is started after
    /// base.CancelAction. Setting Off last turns off the shield, engine boost and extra defence,
    /// and ends RoutineSlash.
    /// </summary>
    public override void CancelAction()
    {
        if (IsActive)
        {
            Player.RestoreAnimationState();
            MeleeWeapon.StopSlash();
            Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
            Player.PitchAxisTarget = 0f;

            base.CancelAction();

            StopCoroutine(ROUTINE_RAM);

            StartCoroutine(RoutineRechargeFuel());

            BoostState = BoostStateType.Off;

            if (Player.IsAlive)
            {
                Player.PlayerFX.AfterBoostLightning.Go();
                // Only a living player gets the post-boost lightning and invulnerability.
                Player.StartInvulnerability(Constants.Player.InvulnerabilityDurationAfterBoost);
            }
        }
    }

    /// <summary>
    /// Zeroes the camera's and the player's ram speed without changing BoostState. A running
    /// RoutineBoost eases RamSpeed back toward 10 afterwards.
    /// </summary>
    public void HardStop()
    {
        RunnerStage.CamRamSpeed = 0f;
        RamSpeed = 0f;
    }
}
