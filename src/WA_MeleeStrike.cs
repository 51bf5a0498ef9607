/*
 * Runs a melee weapon's slash combo from fire presses and animation events, and when the Reaper
 * module is equipped it turns a full charge into a thrown boomerang. FirePressed picks a forward
 * or backward slash, plays its animation and sets AttackInProgress. The AE_ handlers act only on
 * events whose index matches SlashComboCurrent: they start and stop the slash hitbox, reopen the
 * action for the next press, and end the combo. SetRank rebuilds the weapon and its impact pool
 * and then calls ModulesUpdated, which applies the module-linked options. While
 * WeaponIsBoomeranging is set, slash events and presses are ignored until CaughtBoomerang clears
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WA_MeleeStrike : WA_ChargeUp
{
    /// <summary>
    /// Read through the weapon manager on every access rather than cached, so it follows whatever
    /// SetupMeleeWeapon leaves in place.
    /// </summary>
    private MeleeWeapon MeleeWeapon
    {
        get
        {
            return WeaponManager.MeleeWeapon;
        }
    }

    /// <summary>
    /// The cooldown, interrupt and buffer modes are all AnimationTrigger; the AE_ handlers below
    /// set ActionState, which is how this action opens for chaining.
    /// </summary>
    protected override WeaponActionCooldownMode CooldownMode
    {
        get
        {
            return WeaponActionCooldownMode.AnimationTrigger;
        }
    }

    protected override WeaponActionInterruptMode InterruptMode
    {
        get
        {
            return WeaponActionInterruptMode.AnimationTrigger;
        }
    }

    protected override WeaponActionBufferMode BufferMode
    {
        get
        {
            return WeaponActionBufferMode.AnimationTrigger;
        }
    }

    protected override bool UsesSingleShots
    {
        get
        {
            return true;
        }
    }

    public override bool CanBeBuffered
    {
        get
        {
            return true;
        }
    }

    protected override bool CanInterruptSelf
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Index into SlashComboIdArray and LightWhirSounds: 0 and 1 are forward slashes, 2 and 3 are
    /// backslashes, and -1 means no combo is running.
    /// </summary>
    private int SlashComboCurrent
    {
        get;
        set;
    }

    private int[] SlashComboIdArray
    {
        get;
        set;
    }

    protected override bool HasTimedReturnToNormal
    {
        get
        {
            return false;
        }
    }

    private bool BoomerangEquipped
    {
        get;
        set;
    }

    private BoomerangWeapon Boomerang
    {
        get;
        set;
    }

    private int BoomerangWeaponSlot
    {
        get;
        set;
    }

    /// <summary>
    /// Zero, so the energy deduction in UnleashedChargedAttack subtracts nothing.
    /// </summary>
    protected override int ChargeUpEnergyRequired
    {
        get
        {
            return 0;
        }
    }

    protected override float ChargeDuration
    {
        get
        {
            return 0.7f;
        }
    }

    protected override float AfterUnleashTime
    {
        get
        {
            return 100;
        }
    }

    private PTFXPool ImpactPool
    {
        get;
        set;
    }

    private bool AttackInProgress
    {
        get;
        set;
    }

    /// <summary>
    /// Read on each access, so a module change takes effect on the next slash or throw.
    /// </summary>
    private float DamageMultiplier
    {
        get
        {
            return Player.ModuleManager.HeartOfXylaDamageMultiplier;
        }
    }

    public override void Initiate(RunnerStage runnerStage, Player player, PlayerWeaponManager weaponManager, WeaponData weaponData)
    {
        base.Initiate(runnerStage, player, weaponManager, weaponData);

        SlashComboCurrent = -1;
        // The order matters: indices below 2 are treated as forward slashes in AE_SlashStart and
        // FirePressed, and 2 and 3 as backslashes.
        SlashComboIdArray = new int[]
        {
            Constants.AnimationStates.Mech.SwordCombo1,
            Constants.AnimationStates.Mech.SwordCombo2,
            Constants.AnimationStates.Mech.BackSlash1,
            Constants.AnimationStates.Mech.BackSlash2,
        };

        SetRank(weaponData.Rank);
    }

    /// <summary>
    /// Removes the pool of the previous rank; SetRank then takes a fresh one from PTFXPoolArray.
    /// </summary>
    protected override void UndoPreviousRank(int rankPrevious)
    {
        ImpactPool.Remove();
    }

    public override void SetRank(int rank)
    {
        base.SetRank(rank);

        WeaponManager.SetupMeleeWeapon(WeaponData.MeleeType);

        // Only Sword of Carnage at rank 3 uses entry 1 of the Reaper module's ObjArray for its
        // boomerang; every other case uses entry 0.
        if ((WeaponData.MeleeType == MeleeType.SwordOfCarnage) && (rank == 3))
        {
            BoomerangWeaponSlot = 1;
        }
        else
        {
            BoomerangWeaponSlot = 0;
        }

        // PTFXPoolArray is indexed by rank, so rank must lie within its length.
        ImpactPool = WeaponData.BaseData.PTFXPoolArray[rank];
        ImpactPool.ResetForStartOfStage();
        ObjectPool.InitiatePTFXPool(ImpactPool, RunnerStage, true);

        MeleeWeapon.PTFXPool = ImpactPool;

        // Cleared so that ModulesUpdated sees a change whenever Reaper is equipped and creates the
        // charge-up visuals at the new weapon's ChargeUpPointTrans.
        BoomerangEquipped = false;

        ModulesUpdated();
    }


    public override bool FirePressed()
    {


        // No new swing while a boomerang is out; base.FirePressed decides whether the press starts
        // an attack.
        if (WeaponIsBoomeranging == false)
        {
            if (base.FirePressed())
            {
                // The slash becomes a backslash only when SlashAreaCheck(false) passes and
                // SlashAreaCheck(true) fails; every other result keeps the forward combo.
                var fromRight = true;

                if (WeaponManager.SlashAreaCheck(false))
                {

                    if (WeaponManager.SlashAreaCheck(true) == false)
                    {
                        fromRight = false;
                    }
                }

                if (Random.value > 0.5f)
                {
                    SoundPlayer.PlaySound(SoundPlayer.CommonSounds.GetPlayerMechAttackSound);
                }

                Player.SetMovementSpeed(PlayerMovementSpeedType.Slow);
                // Swing playback speed is the weapon's base speed times the manager multiplier,
                // for example 1.2 × 1.5 = 1.8.
                Player.Animator.SetFloat("AttackSpeed", MeleeWeapon.BaseAttackSpeed * WeaponManager.MeleeSwingSpeedMultiplier);

                // Forward trace: -1→0, 0→1, 1→2→0, so the swings alternate 0, 1. After a
                // backslash, 3 resets to -1 and then 0, and 2 goes to 3 and then 0, so forward
                // always restarts at 0.
                if (fromRight)
                {
                    if (SlashComboCurrent > 2)
                    {
                        SlashComboCurrent = -1;
                    }

                    SlashComboCurrent++;

                    if (SlashComboCurrent >= 2)
                    {
                        SlashComboCurrent = 0;
                    }
                }
                else
                {
                    // Backward trace: -1, 0 or 1 become 1 and then 2, 2→3, and 3→4→2, so
                    // backslashes alternate 2, 3.
                    if (SlashComboCurrent < 2)
                    {
                        SlashComboCurrent = 1;
                    }

                    SlashComboCurrent++;

                    if (SlashComboCurrent >= 4)
                    {
                        SlashComboCurrent = 2;
                    }
                }

                Player.PlayAnimForced(SlashComboIdArray[SlashComboCurrent]);

                // LightWhirSounds needs at least four entries, one per combo index.
                SoundPlayer.PlaySound(SoundPlayer.CommonSounds.LightWhirSounds[SlashComboCurrent], Player.CentralPoint);

                // Stays true until the matching ReadyForNextAttack event. Because of this, a
                // finish event from a swing that a new press already superseded does not end the
                // new attack.
                AttackInProgress = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Ends the combo only when no new swing has started since the last ready event. It resets the
    /// index to -1 so the next press starts from the beginning.
    /// </summary>
    public override void AE_AttackFinished(int i)
    {
        if (IsActive && (AttackInProgress == false))
        {

            SlashComboCurrent = -1;

            Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
            ActionState = WeaponActionState.Off;
            Player.RestoreAnimationState(0.2f);

        }
    }

    /// <summary>
    /// This variant and the Slow and Fast ones differ only in which SlashSpeed they answer to.
    /// Events for the other speeds are ignored, as are events whose index belongs to an earlier
    /// swing.
    /// </summary>
    public override void AE_ReadyForNextAttack(int i)
    {

        if (IsActive)
        {
            if (MeleeWeapon.SlashSpeed == MeleeWeaponSlashSpeedType.Normal)
            {
                if (WeaponIsBoomeranging == false)
                {

                    if (i == SlashComboCurrent)
                    {
                        AttackInProgress = false;
                        // Lets any action, including another press, interrupt, so the combo can
                        // advance to its next step.
                        ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
                    }
                }

            }
        }


    }

    /// <summary>
    /// Same as AE_ReadyForNextAttack, but it answers only for Slow weapons.
    /// </summary>
    public override void AE_ReadyForNextAttackSlow(int i)
    {
        if (IsActive)
        {
            if (MeleeWeapon.SlashSpeed == MeleeWeaponSlashSpeedType.Slow)
            {
                if (WeaponIsBoomeranging == false)
                {

                    if (i == SlashComboCurrent)
                    {
                        AttackInProgress = false;
                        ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
                    }
                }

            }
        }

    }

    /// <summary>
    /// Same as AE_ReadyForNextAttack, but it answers only for Fast weapons.
    /// </summary>
    public override void AE_ReadyForNextAttackFast(int i)
    {

        if (IsActive)
        {
            if (MeleeWeapon.SlashSpeed == MeleeWeaponSlashSpeedType.Fast)
            {

                if (WeaponIsBoomeranging == false)
                {

                    if (i == SlashComboCurrent)
                    {
                        AttackInProgress = false;
                        ActionState = WeaponActionState.InProgressCanBeInterrupted_AnyAction;
                    }
                }

            }
        }

    }

    public override void AE_SlashStart(int i)
    {
        if (IsActive)
        {
            if (i == SlashComboCurrent)
            {
                if (WeaponIsBoomeranging == false)
                {
                    // Index 0 or 1 slashes normally. Index 2 or 3 slashes backward with the extra
                    // back-slash factor, for example DamageMultiplier × BackSlashDamageMultiplier
                    // at index 3.
                    if (i < 2)
                    {
                        MeleeWeapon.Slash(MeleeAttackType.Normal, DamageMultiplier, 1.0f, true);

                    }
                    else
                    {
                        MeleeWeapon.Slash(MeleeAttackType.Backward, DamageMultiplier * Constants.Player.BackSlashDamageMultiplier, 1.0f, true);
                    }

                }
            }
        }
    }

    public override void AE_SlashFinish(int i)
    {
        if (IsActive)
        {
            if (WeaponIsBoomeranging == false)
            {
                if (i == SlashComboCurrent)
                {
                    // Stops the hitbox only for the current swing, so a late event from a previous
                    // swing cannot cut a new one short.
                    MeleeWeapon.StopSlash();
                }
            }
        }
    }

    public override void AE_AttackHit(int i)
    {
        if (IsActive)
        {
            // In normal mode this event only opens buffering for the current swing. In boomerang
            // mode the animation played by UnleashedChargedAttack reaches this branch, which
            // throws the boomerang whatever i is.
            if (WeaponIsBoomeranging == false)
            {
                if (i == SlashComboCurrent)
                {
                    ActionState = WeaponActionState.InProgressAnyActionCanBeBuffered;
                }
            }
            else
            {
                MeleeWeapon.SetAsInvisibleForBoomerang();

                // A new boomerang object is instantiated for each throw, using the slot chosen in
                // SetRank.
                Boomerang = Instantiate(CurrentGameData.Modules[ModuleType.Reaper].BaseData.ObjArray[BoomerangWeaponSlot])
                    .GetComponent<BoomerangWeapon>();

                // The aim is the facing direction with a quarter of the vertical input added:
                // facing (1,0) with input y = 1 gives (1, 0.25), normalized to about (0.97, 0.24).
                Vector3 shootDirection = (Player.FacingDirFixedCamera + (Vector2.up * Player.InputDir.y * 0.25f)).normalized;

                // The throw carries the equipped melee weapon's object for this rank, the impact
                // pool, 80% of DamageMultiplier, and CaughtBoomerang as its callback.
                Boomerang.BoomerangGo(RunnerStage, CurrentGameData.MeleeWeapons[CurrentGameData.EquippedMelee].BaseData.ObjArray[RankCurrent],
                    Player, ImpactPool, DestroyerWeapon.CentralPointTrans.transform.position, DamageMultiplier * 0.8f,
                    Player.FacingDir, shootDirection, new Vector2(0.5f, 0.35f), 0.25f, CaughtBoomerang);
            }
        }
    }

    /// <summary>
    /// If the player is alive, it restores the sword and clears the charge, action and boomerang
    /// states so presses work again. If the player is dead, it returns false and changes nothing.
    /// </summary>
    private bool CaughtBoomerang()
    {
        if (Player.IsAlive)
        {
            MeleeWeapon.IsVisible = true;
            ChargeUpState = ChargeUpStateType.NotCharging;
            ActionState = WeaponActionState.Off;
            WeaponIsBoomeranging = false;
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void ModulesUpdated()
    {
        var boomerangState = ModuleManager.ModuleEquippedDictionary[ModuleType.Reaper];

        // Charge-up visuals are created or destroyed only when the Reaper state changes, so
        // repeated calls never duplicate them.
        if (boomerangState != BoomerangEquipped)
        {
            BoomerangEquipped = boomerangState;

            if (boomerangState)
            {
                // Entries 2 and 3 of the Reaper ObjArray supply the charging and fully charged
                // visuals, both attached at the weapon's charge point.
                ChargeUp = RunnerStage.CreateChargeUp(CurrentGameData.Modules[ModuleType.Reaper].BaseData.ObjArray[2], MeleeWeapon.ChargeUpPointTrans, Vector3.zero);
                FullyCharged = RunnerStage.CreateChargeUp(CurrentGameData.Modules[ModuleType.Reaper].BaseData.ObjArray[3], MeleeWeapon.ChargeUpPointTrans, Vector3.zero);
            }
            else
            {
                RemoveBoomerangParts();
            }
        }

        // Charging is possible only while Reaper is equipped.
        ChargingIsAllowed = boomerangState;

        // Only Bathoryn and Therion's Fist have module-linked damage; for other melee types
        // WeaponDamageMultiplier is left as it is.
        if (WeaponBaseData.MeleeType == MeleeType.Bathoryn)
        {
            if (ModuleManager.ModuleEquippedDictionary[ModuleType.SoulOfTheBanshee])
            {
                MeleeWeapon.WeaponDamageMultiplier = Constants.Player.BathorynModuleDamageIncreaseMultiplier;
            }
            else
            {
                MeleeWeapon.WeaponDamageMultiplier = 1f;
            }
        }
        else if (WeaponBaseData.MeleeType == MeleeType.TherionsFist)
        {
            if (ModuleManager.ModuleEquippedDictionary[ModuleType.SoulOfTheTitan])
            {
                MeleeWeapon.WeaponDamageMultiplier = Constants.Player.TherionsFistModuleDamageIncreaseMultiplier;
            }
            else
            {
                MeleeWeapon.WeaponDamageMultiplier = 1f;
            }
        }

        if (ModuleManager.ModuleEquippedDictionary[ModuleType.Reflector])
        {
            MeleeWeapon.SetAsProjectileReflector(true);
        }
        else
        {
            MeleeWeapon.SetAsProjectileReflector(false);
        }
    }


    /// <summary>
    /// Enters boomerang mode: it plays the first combo animation at speed 1 so that its
    /// AE_AttackHit event throws. Energy is unchanged because ChargeUpEnergyRequired is 0.
    /// </summary>
    protected override void UnleashedChargedAttack()
    {
        base.UnleashedChargedAttack();

        WeaponIsBoomeranging = true;

        Player.Energy -= ChargeUpEnergyRequired;

        Player.Animator.SetFloat("AttackSpeed", 1);

        Player.PlayAnimForced(SlashComboIdArray[0]);

        // Stays InProgress until CaughtBoomerang sets the state to Off.
        ActionState = WeaponActionState.InProgress;
        Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
    }

    /// <summary>
    /// Destroys the two charge-up objects that ModulesUpdated created.
    /// </summary>
    private void RemoveBoomerangParts()
    {
        Destroy(ChargeUp.gameObject);
        Destroy(FullyCharged.gameObject);
    }

    public override void CancelAction()
    {
        // The animation, speed and hitbox are reset only while active, but the charge state is
        // cleared in every case.
        if (IsActive)
        {
            base.CancelAction();

            Player.SetMovementSpeed(PlayerMovementSpeedType.Normal);
            Player.RestoreAnimationState(0.2f);
            AttackInProgress = false;
            MeleeWeapon.StopSlash();
        }

        ChargeUpState = ChargeUpStateType.NotCharging;
    }

    public override void Remove()
    {
        base.Remove();

        // The rank's impact pool is removed after the base teardown.
        ImpactPool.Remove();
    }
}
