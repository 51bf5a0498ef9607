/*
 * Equips and drives the player's three swappable weapon actions (destroyer, melee and auxiliary)
 * plus a fixed boost action, all held in one dictionary keyed by weapon slot. Initiate must run
 * first: it builds that dictionary, fills empty equipment slots with defaults, equips each slot
 * and then computes the overall weapon level once. Input handlers ask CanInterrupt whether the
 * running action may be cut off; if it can, they fire the new action at once, and if not, they may
 * keep it as BufferedAction for TriggerBufferedAction to fire later. Per-frame methods tick every
 * action, consume queued shots in the fixed step and animate a two-phase arm recoil in the late
 * step.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerWeaponManager : MonoBehaviour
{
    /// <summary>
    /// Resolved through Player on every access, so Player must be assigned in the inspector before
    /// RunnerStage or CurrentGameData is read.
    /// </summary>
    private RunnerStage RunnerStage { get => Player.RunnerStage; }
    [SerializeField] private Player Player;
    private CurrentGameData CurrentGameData { get => RunnerStage.CurrentGameData; }

    #region Weapon Container References
    /// <summary>
    /// UpdateFireArmRotation rotates elements 0 and 1, so this array needs at least two bones.
    /// </summary>
    [SerializeField] private Transform[] DestroyerArmBoneArray;
    [SerializeField] private Transform SwordHandTransform;
    [SerializeField] private Transform BuzzsawParentTransform;
    [SerializeField] public Transform DestroyerHandTransform;
    #endregion

    #region Actual Weapons
    public DestroyerWeapon DestroyerWeapon { get; set; }
    public MeleeWeapon MeleeWeapon { get; set; }
    #endregion

    #region Action Object References

    /// <summary>
    /// The action waiting to fire once the running one allows it. CanInterrupt,
    /// BoostCancelAllOtherActions and CancelAllWeaponActions clear it, and TriggerBufferedAction
    /// consumes it.
    /// </summary>
    public WeaponAction BufferedAction { get; set; }

    /// <summary>
    /// Set in the inspector rather than created by a Set method. Initiate stores it under the Boost
    /// key, and no method here replaces or destroys it.
    /// </summary>
    public WA_Boost BoostAction;

    #endregion

    #region Component references
    /// <summary>
    /// The floored average of the three equipped ranks, worked out in UpdateOverallWeaponLevel.
    /// </summary>
    public int OverallWeaponLevel { get; set; }

    #endregion

    #region Fire Arm Recoil
    /// <summary>
    /// This is recoil progress from 0 to 1. FireArmAngleTarget is the peak angle in degrees, and
    /// their product is the rotation applied to the arm bones.
    /// </summary>
    private float FireArmAngle { get; set; }
    private float FireArmAngleTarget { get; set; }
    private enum FireArmRecoilStatusType
    {
        Idle, Recoiling, Returning
    }
    private FireArmRecoilStatusType FireArmRecoilStatus { get; set; }
    /// <summary>
    /// FireArmRecoilLarge and FireArmRecoilSmall set both durations together. UpdateLate divides
    /// deltaTime by them, so they are the seconds each phase takes.
    /// </summary>
    private float RecoilDuration { get; set; }
    private float RecoilRecoverDuration { get; set; }
    #endregion

    #region Melee Swing Speed

    public float MeleeSwingSpeedMultiplier { get; set; }

    /// <summary>
    /// UpdateNonFixed counts this down to zero and then restores swings to full speed.
    /// </summary>
    private float MeleeSwingTimer { get; set; }
    private bool _MeleeSwingsAtFullSpeed;
    /// <summary>
    /// The setter writes the multiplier only when the flag actually changes: true gives 1 and false
    /// gives 0.65, so swings run at 65% speed while slowed.
    /// </summary>
    private bool MeleeSwingsAtFullSpeed
    {
        get => _MeleeSwingsAtFullSpeed;
        set
        {
            if (_MeleeSwingsAtFullSpeed != value)
            {
                _MeleeSwingsAtFullSpeed = value;

                if (value)
                {
                    MeleeSwingSpeedMultiplier = 1;
                }
                else
                {
                    MeleeSwingSpeedMultiplier = 0.65f;
                }
            }
        }
    }

    #endregion

    #region Action Interrupt Controls

    private bool _CanFireWeapons;
    /// <summary>
    /// Master gate: every Pressed and Held handler checks it together with the flag for its own
    /// slot. Initiate sets all five flags to true.
    /// </summary>
    public bool CanFireWeapons
    {
        get => _CanFireWeapons; set
        {
            _CanFireWeapons = value;
        }
    }
    public bool CanFireDestroyer { get; set; }
    public bool CanSwingMeleeWeapon { get; set; }
    public bool CanFireAuxiliary { get; set; }


    public bool CanUseBoost { get; set; }


    #endregion

    #region Weapon Actions


    /// <summary>
    /// The three slot properties index this directly, so their getters throw KeyNotFoundException
    /// until Initiate has created the keys.
    /// </summary>
    private Dictionary<BaseWeaponType, WeaponAction> WADictionary { get; set; }
    /// <summary>
    /// Assigning null keeps the key in the dictionary with a null value, which is how the Set
    /// methods detect an empty slot.
    /// </summary>
    public WeaponAction DestroyerAction
    {
        get
        {
            return WADictionary[BaseWeaponType.Destroyer];
        }
        set
        {
            WADictionary[BaseWeaponType.Destroyer] = value;
        }
    }

    public WeaponAction MeleeAction
    {
        get
        {
            return WADictionary[BaseWeaponType.Melee];
        }
        set
        {
            WADictionary[BaseWeaponType.Melee] = value;
        }
    }

    public WeaponAction AuxiliaryAction
    {
        get
        {
            return WADictionary[BaseWeaponType.Auxiliary];
        }
        set
        {
            WADictionary[BaseWeaponType.Auxiliary] = value;
        }
    }



    #endregion

    #region Start And Initiation
    /// <summary>
    /// Order matters here. The boost action is registered and initiated before the Set calls
    /// because SetDestroyer calls BoostAction.SetupDestroyerWeapon. Each Set call passes false so
    /// the level is computed only once, after all three ranks can be read.
    /// </summary>
    public void Initiate()
    {
        CanFireWeapons = true;
        CanFireDestroyer = true;
        CanSwingMeleeWeapon = true;
        CanFireAuxiliary = true;
        CanUseBoost = true;
        WADictionary = new Dictionary<BaseWeaponType, WeaponAction>();
        // Creates the three keys so the slot getters work, and makes each Set call below skip its
        // removal branch.
        DestroyerAction = null;
        MeleeAction = null;
        AuxiliaryAction = null;


        MeleeSwingsAtFullSpeed = true;

        #region Check And Debug Weapons

        // An empty slot in the game data falls back to a default weapon, and the default is
        // written back into the game data.
        if (CurrentGameData.EquippedDestroyer == DestroyerType.None)
        {
            CurrentGameData.EquippedDestroyer = DestroyerType.Hellwraith;
        }

        if (CurrentGameData.EquippedMelee == MeleeType.None)
        {
            CurrentGameData.EquippedMelee = MeleeType.Bathoryn;
        }

        if (CurrentGameData.EquippedAuxiliary == AuxiliaryType.None)
        {
            CurrentGameData.EquippedAuxiliary = AuxiliaryType.HomingSwords;
        }

        #endregion

        WADictionary[BaseWeaponType.Boost] = BoostAction;
        BoostAction.Initiate(RunnerStage, Player, this, null);

        SetDestroyer(CurrentGameData.EquippedDestroyer, false);
        SetMelee(CurrentGameData.EquippedMelee, false);
        SetAuxiliary(CurrentGameData.EquippedAuxiliary, false);

        UpdateOverallWeaponLevel();

    }

    /// <summary>
    /// Removes the old weapon object and action only when an action already exists. It then adds
    /// the new action component by type, instantiates the weapon prefab at DestroyerHandTransform
    /// and initiates the action with that destroyer's data. Destroy on a component takes effect at
    /// the end of the frame.
    /// </summary>
    public void SetDestroyer(DestroyerType destroyerType, bool updateOverallWeaponLevel = true)
    {

        if (DestroyerAction != null)
        {
            DestroyerWeapon.Remove();
            DestroyerAction.Remove();
            Destroy(DestroyerAction);
        }

        switch (destroyerType)
        {
            case DestroyerType.Hellwraith: DestroyerAction = gameObject.AddComponent<WA_Hellwraith>(); break;
            case DestroyerType.BringerOfMayhem: DestroyerAction = gameObject.AddComponent<WA_BringerOfMayhem>(); break;
            case DestroyerType.Hellhammer: DestroyerAction = gameObject.AddComponent<WA_Hellhammer>(); break;
            case DestroyerType.Manowar: DestroyerAction = gameObject.AddComponent<WA_Manowar>(); break;
            case DestroyerType.BringerOfLight: DestroyerAction = gameObject.AddComponent<WA_BringerOfLight>(); break;
            case DestroyerType.SoulEater: DestroyerAction = gameObject.AddComponent<WA_SoulEater>(); break;
        }

        DestroyerWeapon = Instantiate(CurrentGameData.DestroyerWeapons[destroyerType].BaseData.WeaponObj).GetComponent<DestroyerWeapon>();
        DestroyerWeapon.Initiate(RunnerStage, Player, DestroyerHandTransform);

        DestroyerAction.Initiate(RunnerStage, Player, this, CurrentGameData.DestroyerWeapons[destroyerType]);

        CurrentGameData.EquippedDestroyer = destroyerType;

        // Tells the auxiliary action about the new destroyer. The auxiliary slot is still null
        // during Initiate, because it is equipped after the destroyer.
        if (AuxiliaryAction != null)
        {
            AuxiliaryAction.DestroyerWeaponChanged(destroyerType);
        }

        if (updateOverallWeaponLevel)
        {
            UpdateOverallWeaponLevel();
        }

        // The boost action is updated last, after any level recalculation.
        BoostAction.SetupDestroyerWeapon(destroyerType);
    }

    /// <summary>
    /// Unlike SetDestroyer, this builds no weapon object: it only removes the old MeleeWeapon, and
    /// SetupMeleeWeapon creates the new one. The equipped type is stored before Initiate runs on
    /// the new action.
    /// </summary>
    public void SetMelee(MeleeType meleeType, bool updateOverallWeaponLevel = true)
    {
        if (MeleeAction != null)
        {
            MeleeWeapon.Remove();
            MeleeAction.Remove();
            Destroy(MeleeAction);
        }

        switch (meleeType)
        {
            // Bathoryn and PlasmaSword share the same action component.
            case MeleeType.Bathoryn:
            case MeleeType.PlasmaSword: MeleeAction = gameObject.AddComponent<WA_MeleeStrike>(); break;
            case MeleeType.TherionsFist: MeleeAction = gameObject.AddComponent<WA_TherionsFist>(); break;
            case MeleeType.Draconis: MeleeAction = gameObject.AddComponent<WA_Draconis>(); break;
            case MeleeType.SwordOfCarnage: MeleeAction = gameObject.AddComponent<WA_SwordOfCarnage>(); break;
            case MeleeType.IceAxe: MeleeAction = gameObject.AddComponent<WA_IceAxe>(); break;
        }

        CurrentGameData.EquippedMelee = meleeType;

        MeleeAction.Initiate(RunnerStage, Player, this, CurrentGameData.MeleeWeapons[meleeType]);

        if (updateOverallWeaponLevel)
        {
            UpdateOverallWeaponLevel();
        }
    }

    /// <summary>
    /// Chooses the prefab by the weapon's current rank, so ObjArray needs an entry for each rank
    /// that can occur. SwordOfCarnage at rank 3 mounts on the buzzsaw parent instead of the sword
    /// hand.
    /// </summary>
    public void SetupMeleeWeapon(MeleeType meleeType)
    {
        if (MeleeWeapon != null)
        {
            MeleeWeapon.Remove();
        }


        int Rank = CurrentGameData.MeleeWeapons[meleeType].Rank;
        Transform HandTransform = SwordHandTransform;

        if (meleeType == MeleeType.SwordOfCarnage && Rank == 3)
        {
            HandTransform = BuzzsawParentTransform;
        }

        MeleeWeapon = Instantiate(CurrentGameData.MeleeWeapons[meleeType].BaseData.ObjArray[Rank]).GetComponent<MeleeWeapon>();

        MeleeWeapon.Initiate(RunnerStage, Player, HandTransform);

        MeleeWeapon.HitFunction = MeleeWeapon.PlayerHitFunction;

        // Matches the animator's attack speed to the new weapon's base speed.
        Player.Animator.SetFloat("AttackSpeed", MeleeWeapon.BaseAttackSpeed);
    }

    /// <summary>
    /// The auxiliary slot has no separate weapon object, so only the action component is removed
    /// and replaced.
    /// </summary>
    public void SetAuxiliary(AuxiliaryType auxiliaryType, bool updateOverallWeaponLevel = true)
    {
        if (AuxiliaryAction != null)
        {
            AuxiliaryAction.Remove();
            Destroy(AuxiliaryAction);
        }

        switch (auxiliaryType)
        {
            case AuxiliaryType.HomingSwords: AuxiliaryAction = gameObject.AddComponent<WA_HomingSwords>(); break;
            case AuxiliaryType.Electroburst: AuxiliaryAction = gameObject.AddComponent<WA_Electroburst>(); break;
            case AuxiliaryType.BunkerBuster: AuxiliaryAction = gameObject.AddComponent<WA_BunkerBuster>(); break;
            case AuxiliaryType.WrathOfKykris: AuxiliaryAction = gameObject.AddComponent<WA_WrathOfKykris>(); break;
        }

        AuxiliaryAction.Initiate(RunnerStage, Player, this, CurrentGameData.AuxiliaryWeapons[auxiliaryType]);

        CurrentGameData.EquippedAuxiliary = auxiliaryType;

        if (updateOverallWeaponLevel)
        {
            UpdateOverallWeaponLevel();
        }
    }

    /// <summary>
    /// SoulEater counts its rank plus 2. For example, SoulEater rank 2 counts 4, and with melee 3
    /// and auxiliary 1 the total is 8, and 8/3 = 2.67 floors to 2. A different destroyer at rank 2
    /// gives 6/3 = 2. The boost action and the orbiter controller are then notified.
    /// </summary>
    public void UpdateOverallWeaponLevel()
    {
        int TotalLevel = 0;


        if (CurrentGameData.EquippedDestroyer != DestroyerType.SoulEater)
        {
            TotalLevel += CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].Rank;
        }
        else
        {
            TotalLevel += CurrentGameData.DestroyerWeapons[CurrentGameData.EquippedDestroyer].Rank + 2;
        }


        TotalLevel += CurrentGameData.MeleeWeapons[CurrentGameData.EquippedMelee].Rank;

        TotalLevel += CurrentGameData.AuxiliaryWeapons[CurrentGameData.EquippedAuxiliary].Rank;

        TotalLevel = Mathf.FloorToInt(TotalLevel / 3.0f);

        OverallWeaponLevel = TotalLevel;

        BoostAction.OverallWeaponLevelUpdated(OverallWeaponLevel);
        Player.OrbiterController.OverallWeaponLevelOrModuleUpdated();
    }

    #endregion

    #region Update

    /// <summary>
    /// Every dictionary entry, boost included, receives the per-frame update.
    /// </summary>
    public void UpdateNonFixed()
    {

        foreach (WeaponAction WA in WADictionary.Values)
        {
            WA.UpdateNonFixed();
        }

        if (MeleeSwingTimer > 0.0f)
        {
            // MoveTowards stops at 0 and never goes negative, so Approximately catches the end of
            // the countdown and full speed is restored once.
            MeleeSwingTimer = Mathf.MoveTowards(MeleeSwingTimer, 0, Time.deltaTime);

            if (Mathf.Approximately(MeleeSwingTimer, 0))
            {
                MeleeSwingsAtFullSpeed = true;
            }
        }
    }

    /// <summary>
    /// Fire requests raised during the frame are consumed in the fixed step. Clearing each flag
    /// before FireShot fires one shot per raised flag.
    /// </summary>
    public void UpdatedFixed()
    {
        foreach (WeaponAction A in WADictionary.Values)
        {
            if (A.ShouldFire)
            {
                A.ShouldFire = false;
                A.FireShot();
            }
        }
    }

    /// <summary>
    /// The running action is captured before the buffered one fires, so the one cancelled
    /// afterwards is the action that was running beforehand, unless it is the buffered action
    /// itself. If FirePressed returns false, the buffer is kept for a later attempt. Returns true
    /// only when the buffered action fired.
    /// </summary>
    public bool TriggerBufferedAction()
    {
        WeaponAction ActiveAction = GetActiveAction;
        if (BufferedAction != null)
        {
            if (BufferedAction.FirePressed())
            {
                WeaponAction PreviousBuffer = BufferedAction;
                BufferedAction = null;
                if (ActiveAction != null)
                {
                    if (PreviousBuffer != ActiveAction)
                    {
                        ActiveAction.CancelAction();
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Animator.Update(0) re-evaluates the animated pose first, so each Rotate adds to that pose
    /// instead of piling up across frames. At a large recoil's peak, bone 0 turns -60° and bone 1
    /// turns +51° (60 × 0.85).
    /// </summary>
    private void UpdateFireArmRotation()
    {
        Player.Animator.Update(0);
        DestroyerArmBoneArray[0].transform.Rotate(Vector3.forward, -FireArmAngle * FireArmAngleTarget, Space.Self);
        DestroyerArmBoneArray[1].transform.Rotate(Vector3.forward, FireArmAngle * FireArmAngleTarget * 0.85f, Space.Self);
    }

    /// <summary>
    /// Recoiling drives progress to 1 over RecoilDuration, then Returning drives it back to 0 over
    /// RecoilRecoverDuration; Idle applies no rotation. For a large recoil that is 0.09 s up and
    /// 0.22 s back. Starting a new recoil mid-return climbs again from the current progress.
    /// </summary>
    public void UpdateLate()
    {
        switch (FireArmRecoilStatus)
        {
            case FireArmRecoilStatusType.Recoiling:
                FireArmAngle = Mathf.MoveTowards(FireArmAngle, 1, Time.deltaTime / RecoilDuration);

                if (Mathf.Approximately(FireArmAngle, 1))
                {
                    FireArmRecoilStatus = FireArmRecoilStatusType.Returning;
                }
                UpdateFireArmRotation();
                break;
            case FireArmRecoilStatusType.Returning:
                FireArmAngle = Mathf.MoveTowards(FireArmAngle, 0, Time.deltaTime / RecoilRecoverDuration);

                if (Mathf.Approximately(FireArmAngle, 0))
                {
                    FireArmRecoilStatus = FireArmRecoilStatusType.Idle;
                }
                UpdateFireArmRotation();
                break;
            default: break;
        }
    }

    #endregion

    #region Useful Functions


    /// <summary>
    /// This is not a pure check: on success it clears the buffer and cancels the running action,
    /// unless that action is the one interrupting. With isHeld true, an already active action that
    /// is the interrupting one passes straight through. With no running action it always returns
    /// true.
    /// </summary>
    private bool CanInterrupt(WeaponAction interruptingAction, bool isHeld = false)
    {
        WeaponAction ActiveAction = GetActiveAction;

        if (isHeld)
        {
            if (ActiveAction == interruptingAction && interruptingAction.IsActive)
            {
                return true;
            }
        }
        if (ActiveAction == null)
        {
            return true;
        }
        else if (ActiveAction.CanBeInterruptedByAction(interruptingAction))
        {
            BufferedAction = null;
            if (ActiveAction != interruptingAction)
            {
                ActiveAction.CancelAction();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first entry with a non-zero ActionState. If several are active, whichever the
    /// enumeration reaches first is returned.
    /// </summary>
    public WeaponAction GetActiveAction
    {
        get
        {
            foreach (WeaponAction WA in WADictionary.Values)
            {
                if (WA.ActionState != 0)
                {
                    return WA;
                }
            }
            return null;
        }
    }


    /// <summary>
    /// Clears the buffer and cancels all three slot actions whatever their state; the boost action
    /// itself is left running.
    /// </summary>
    public void BoostCancelAllOtherActions(WeaponAction currentAction)
    {
        BufferedAction = null;
        WADictionary[BaseWeaponType.Auxiliary].CancelAction();
        WADictionary[BaseWeaponType.Destroyer].CancelAction();
        WADictionary[BaseWeaponType.Melee].CancelAction();
    }

    /// <summary>
    /// Peak of 60°, 0.09 s out and 0.22 s back.
    /// </summary>
    public void FireArmRecoilLarge()
    {
        FireArmRecoilStatus = FireArmRecoilStatusType.Recoiling;
        FireArmAngleTarget = 60.0f;
        RecoilDuration = 0.09f;
        RecoilRecoverDuration = 0.22f;
    }

    /// <summary>
    /// Peak of 25°, 0.04 s out and 0.07 s back.
    /// </summary>
    public void FireArmRecoilSmall()
    {
        FireArmRecoilStatus = FireArmRecoilStatusType.Recoiling;
        FireArmAngleTarget = 25.0f;
        RecoilDuration = 0.04f;
        RecoilRecoverDuration = 0.07f;
    }
    #endregion

    #region Fire Event Calls
    /// <summary>
    /// If the gates allow and the running action can be interrupted, the destroyer fires now.
    /// Otherwise it is buffered only when it is bufferable and the running action accepts it; it
    /// replaces any earlier buffered action.
    /// </summary>
    public void DestroyerPressed()
    {
        if (CanFireWeapons && CanFireDestroyer)
        {
            if (CanInterrupt(DestroyerAction))
            {
                DestroyerAction.FirePressed();
            }
            else
            {
                if (DestroyerAction.CanBeBuffered)
                {
                    WeaponAction topAction = GetActiveAction;
                    if (topAction != null && topAction.CanBufferAction(DestroyerAction))
                    {
                        BufferedAction = DestroyerAction;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the hold is allowed it passes com through. In every other case FireHeld(false) is sent,
    /// so a blocked or released button always ends the hold.
    /// </summary>
    public void DestroyerHeld(bool com)
    {
        if (CanFireWeapons && CanFireDestroyer)
        {
            if (com && CanInterrupt(DestroyerAction, true))
            {
                DestroyerAction.FireHeld(com);
            }
            else
            {
                DestroyerAction.FireHeld(false);
            }
        }
        else
        {
            DestroyerAction.FireHeld(false);
        }
    }

    public void MeleePressed()
    {
        if (CanFireWeapons && CanSwingMeleeWeapon)
        {
            if (CanInterrupt(MeleeAction))
            {
                MeleeAction.FirePressed();
            }
            else
            {
                if (MeleeAction.CanBeBuffered)
                {
                    WeaponAction topAction = GetActiveAction;
                    if (topAction != null && topAction.CanBufferAction(MeleeAction))
                    {
                        BufferedAction = MeleeAction;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes isHeld as false, so an active melee action gets no held shortcut and must itself
    /// accept the interruption.
    /// </summary>
    public void MeleeHeld(bool com)
    {
        if (CanFireWeapons && CanSwingMeleeWeapon)
        {
            if (com && CanInterrupt(MeleeAction, false))
            {
                MeleeAction.FireHeld(com);
            }
            else
            {
                MeleeAction.FireHeld(false);
            }
        }
        else
        {
            MeleeAction.FireHeld(false);
        }
    }

    /// <summary>
    /// Offsets and half extents are in local units, and the x offset is mirrored by FacingDir in
    /// SlashAreaCheck.
    /// </summary>
    [SerializeField] private Vector2 BackSlashCheckOffset;
    [SerializeField] private Vector2 BackSlashCheckBoxSizeHalf;

    [SerializeField] private Vector2 ForwardSlashCheckOffset;
    [SerializeField] private Vector2 ForwardSlashCheckBoxSizeHalf;

    /// <summary>
    /// Returns true at the first enemy collider with DefenceLevel of 2 or less whose parent exists
    /// and is in hit view. The backward box grows with backward speed: facing 1 with velocity x of
    /// -5 gives a factor of 5, a range of 1 + 5 × 0.2 = 2, so the x offset and x half-size double.
    /// </summary>
    public bool SlashAreaCheck(bool forwardCheck)
    {
        Vector3 Offset = Vector3.zero;
        Vector3 BoxHalfSize = Vector3.zero;
        Collider[] Colliders;

        if (forwardCheck)
        {
            Offset = ForwardSlashCheckOffset;
            BoxHalfSize = ForwardSlashCheckBoxSizeHalf;
            //Forward
        }
        else
        {
            Offset = BackSlashCheckOffset;
            BoxHalfSize = BackSlashCheckBoxSizeHalf;
            float BackwardSpeedFactor = Player.FacingDir * -Player.Velocity.x;
            if (BackwardSpeedFactor > 0)
            {
                float AdditionalRange = 1 + BackwardSpeedFactor * 0.2f;
                Offset.x *= AdditionalRange;
                BoxHalfSize.x *= AdditionalRange;
            }
        }

        // The box's depth half-size reuses the x half-size. It is placed through the stage's 3D
        // position mapping, rotated to the route and limited to the enemy hit layer mask.
        Colliders = Physics.OverlapBox(RunnerStage.GetPosition3D(Player.Position + new Vector3(Offset.x * Player.FacingDir, Offset.y, 0))
            , new Vector3(BoxHalfSize.x, BoxHalfSize.y, BoxHalfSize.x), RunnerStage.MainRouteData.Rotation, RunnerStage.ReferenceHolder.LayerMaskEnemyHit);


        if (Colliders != null && Colliders.Length > 0)
        {
            foreach (Collider C in Colliders)
            {
                HitCollider HitCollider = C.GetComponent<HitCollider>();

                if (HitCollider)
                {
                    if (HitCollider.DefenceLevel <= 2 && HitCollider.Parent != null && HitCollider.Parent.InHitView)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Draws in the object's local space with the x offset along local forward. It shows only the
    /// base boxes, without the facing mirror or the backward-speed growth, and doubles the halves
    /// because DrawWireCube takes full sizes.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;

        Vector2[] Offsets = { ForwardSlashCheckOffset, BackSlashCheckOffset };
        Vector2[] Sizes = { ForwardSlashCheckBoxSizeHalf * 2, BackSlashCheckBoxSizeHalf * 2 };

        for (int i = 0; i < 2; i++)
        {
            Gizmos.DrawWireCube(Vector3.forward * Offsets[i].x + Vector3.up * Offsets[i].y
                , new Vector3(Sizes[i].x, Sizes[i].y, Sizes[i].x));
        }

    }

    public void AuxiliaryPressed()
    {
        if (CanFireWeapons && CanFireAuxiliary)
        {
            if (CanInterrupt(AuxiliaryAction))
            {
                AuxiliaryAction.FirePressed();
            }
            else
            {
                if (AuxiliaryAction.CanBeBuffered)
                {
                    WeaponAction topAction = GetActiveAction;
                    if (topAction != null && topAction.CanBufferAction(AuxiliaryAction))
                    {
                        BufferedAction = AuxiliaryAction;
                    }
                }
            }
        }
    }

    public void AuxiliaryHeld(bool com)
    {
        if (CanFireWeapons && CanFireAuxiliary)
        {
            if (com && CanInterrupt(AuxiliaryAction, true))
            {
                AuxiliaryAction.FireHeld(com);
            }
            else
            {
                AuxiliaryAction.FireHeld(false);
            }
        }
        else
        {
            AuxiliaryAction.FireHeld(false);
        }
    }

    public void BoostPressed()
    {
    }


    /// <summary>
    /// Boost is driven only by held input. ButtonIsHeldForFollowUpSlash mirrors the raw button
    /// while boost is allowed and is forced to false when it is not.
    /// </summary>
    public void BoostHeld(bool com)
    {
        if (CanFireWeapons && CanUseBoost)
        {
            if (com && CanInterrupt(BoostAction))
            {
                BoostAction.FireHeld(com);
            }
            else
            {
                BoostAction.FireHeld(false);
            }

            BoostAction.ButtonIsHeldForFollowUpSlash = com;
        }
        else
        {
            BoostAction.FireHeld(false);
            BoostAction.ButtonIsHeldForFollowUpSlash = false;
        }
    }
    #endregion

    #region Event Calls

    /// <summary>
    /// Cancels only the one action GetActiveAction returns, then hard-stops the boost separately.
    /// </summary>
    public void CancelAllWeaponActions()
    {
        BufferedAction = null;
        WeaponAction ActiveAction = GetActiveAction;
        if (ActiveAction != null)
        {
            ActiveAction.CancelAction();
        }

        BoostAction.HardStop();
    }

    /// <summary>
    /// All actions are cancelled before the destroyer action is told of the death.
    /// </summary>
    public void PlayerDied()
    {
        CancelAllWeaponActions();
        DestroyerAction.PlayerDied();
    }

    /// <summary>
    /// The melee and destroyer objects explode from the player's central point, while the auxiliary
    /// slot explodes through its action.
    /// </summary>
    public void PlayerExploded(DamageData damageData)
    {
        MeleeWeapon.Explode(RunnerStage, Player.CentralPoint, damageData);
        DestroyerWeapon.Explode(RunnerStage, Player.CentralPoint, damageData);
        AuxiliaryAction.Explode(damageData);
    }

    #endregion
}
