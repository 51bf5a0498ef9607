/*
 * Routes per-frame input from a PlayerInputManager to the entity being controlled, either the mech
 * Player or a spawned Therion, and picks the mech's fixed-step routine from an auto-movement mode.
 * SetPlayerType rebuilds the table of attack buttons and chooses the movement gate and the
 * directional receiver for the current entity. Update polls stick and buttons, and FixedUpdate
 * runs whichever routine AutoMovementMode chose. Held attacks sit in a list ordered by most recent
 * press, and only the front entry is told it is held. Initiate must run before any update, because
 * these paths use the RunnerStage, InputManager and list it sets. Scripted sequences such as
 * landing, take-off and Therion spawn or beam-up set the mode, then hand off to
 * PlayerAutoMovement, coroutines or effect objects.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds one attack slot to an input action id and to the callbacks run on press and while held.
/// Button state is read live from InputManager.RewiredPlayer on every query, so nothing is cached
/// between frames.
/// </summary>
public class AttackInputData
{
    public PlayerAttackType AttackType
    {
        get;
        set;
    }
    public Function PressedFunction
    {
        get;
        set;
    }
    /// <summary>
    /// UpdateButtonInput calls this with true only for the most recently pressed attack still held,
    /// and with false for every other held attack and for released ones.
    /// </summary>
    public FunctionBool HeldFunction
    {
        get;
        set;
    }
    private int ActionId
    {
        get;
        set;
    }
    private PlayerInputManager InputManager
    {
        get;
        set;
    }
    public AttackInputData(PlayerAttackType attackType, PlayerInputManager inputManager, int actionId, Function pressedFunction, FunctionBool heldFunction)
    {
        InputManager = inputManager;
        AttackType = attackType;
        ActionId = actionId;
        PressedFunction = pressedFunction;
        HeldFunction = heldFunction;
    }
    /// <summary>
    /// Uses GetButtonDown, which reports the frame of the press, while IsHeld uses GetButton, which
    /// stays true as long as the button is down.
    /// </summary>
    public bool WasPressed
    {
        get
        {
            return InputManager.RewiredPlayer.GetButtonDown(ActionId);
        }
    }
    public bool IsHeld
    {
        get
        {
            return InputManager.RewiredPlayer.GetButton(ActionId);
        }
    }
}

public class PlayerControl : MonoBehaviour
{
    #region VARIABLES
    private bool _InputOn;
    private RunnerStage RunnerStage
    {
        get;
        set;
    }
    private PlayerInputManager InputManager
    {
        get;
        set;
    }
    [SerializeField]
    public Player Player;
    public PlayerDeath PlayerDeath;
    [SerializeField]
    private PlayerWeaponManager WeaponManager;
    [SerializeField]
    private GameObject TherionObj;
    #region Properties
    /// <summary>
    /// The setter acts only on a real change. Turning input back on rebuilds AttackTypeList from
    /// the buttons held at that moment, so an attack held through the off period carries on without
    /// a fresh press. Its order then follows dictionary enumeration, not press order. Only
    /// SetPlayerControl, StageEntry and Initiate change it.
    /// </summary>
    public bool InputOn
    {
        get
        {
            return _InputOn;
        }
        private set
        {
            if (_InputOn != value)
            {
                _InputOn = value;
                if (value)
                {
                    AttackTypeList.Clear();
                    foreach (AttackInputData attackInputData in AttackInputDictionary.Values)
                    {
                        if (attackInputData.IsHeld)
                        {
                            AttackTypeList.Add(attackInputData.AttackType);
                        }
                    }
                }
            }
        }
    }
    public PlayerModuleManager ModuleManager;
    [SerializeField]
    public PlayerAutoMovement PlayerAutoMovement;
    private AutoMovmentMode _AutoMovmentMode;
    public Therion Therion
    {
        get;
        set;
    }
    private Rigidbody RB
    {
        get
        {
            return Player.RB;
        }
    }
    public PlayerType PlayerType
    {
        get;
        set;
    }
    private AxisData AxisData
    {
        get;
        set;
    }
    #endregion
    #endregion
    #region EVENTS
    public event Function PressedInsertEvent;
    #endregion
    /// <summary>
    /// Assigning always runs both switches, even when the value is unchanged, so setting the same
    /// mode again calls AutoMovementStarted again. Example: TherionBattle matches no case in the
    /// first switch, which leaves FixedUpdateFunction null and VelocityExtra untouched, and it
    /// falls to the default of the second switch, so AutoMovementStarted is called.
    /// </summary>
    public AutoMovmentMode AutoMovementMode
    {
        get
        {
            return _AutoMovmentMode;
        }
        set
        {
            // Cleared first, so NoRigidbody and any mode without a case end with no fixed routine,
            // and FixedUpdate then skips the mech's physics step.
            FixedUpdateFunction = null;
            switch (value)
            {
                case AutoMovmentMode.Off:
                    FixedUpdateFunction = Player.UpdateFixed;
                    break;
                case AutoMovmentMode.NoRigidbody:
                    Player.VelocityExtra = Vector3.zero;
                    break;
                case AutoMovmentMode.UsingPlayerMovement:
                    FixedUpdateFunction = Player.UpdateFixedAuto;
                    Player.VelocityExtra = Vector3.zero;
                    break;
                case AutoMovmentMode.FreeMovement:
                case AutoMovmentMode.FreeMovementNoAutoTurn:
                    FixedUpdateFunction = Player.UpdateFixedFreeMovement;
                    Player.VelocityExtra = Vector3.zero;
                    break;
                case AutoMovmentMode.FreeMovementWithCollision:
                    FixedUpdateFunction = Player.UpdateFixedFreeMovementWithCollision;
                    Player.VelocityExtra = Vector3.zero;
                    break;
                default:
                    break;
            }
            // AutoMovementStarted is called for UsingPlayerMovement, FreeMovement and any mode not
            // listed here, TherionBattle included.
            switch (value)
            {
                case AutoMovmentMode.Off:
                case AutoMovmentMode.FreeMovementWithCollision:
                case AutoMovmentMode.FreeMovementNoAutoTurn:
                case AutoMovmentMode.NoRigidbody:
                    break;
                default:
                    Player.AutoMovementStarted();
                    break;
            }
            _AutoMovmentMode = value;
        }
    }
    private FlightMode _FlightMode;
    public FlightMode FlightMode
    {
        get
        {
            return _FlightMode;
        }
        // Runs only on a change, and calls FlightModeChanged on the Player before SetFlightMode
        // gets the new value.
        set
        {
            if (_FlightMode != value)
            {
                _FlightMode = value;
                Player.FlightModeChanged();
                Player.SetFlightMode(value);
            }
        }
    }
    /// <summary>
    /// SetPlayerType replaces this whole table. The mech registers Destroyer, Melee, Auxiliary and
    /// Ram, and the Therion registers only Destroyer and Melee.
    /// </summary>
    public Dictionary<PlayerAttackType, AttackInputData> AttackInputDictionary
    {
        get;
        set;
    }
    /// <summary>
    /// Attack types whose buttons are held, most recent press first. Index 0 is the only one that
    /// gets HeldFunction(true).
    /// </summary>
    private List<PlayerAttackType> AttackTypeList
    {
        get;
        set;
    }
    private FunctionVector2 ReceiveDirectionalInputFunction
    {
        get;
        set;
    }
    private FunctionReturnBool CanReceiveMovementInputFunction
    {
        get;
        set;
    }
    /// <summary>
    /// Set on any frame when button input is blocked, so that the next permitted frame rebuilds
    /// AttackTypeList from the live button state.
    /// </summary>
    private bool MovementHasBeenDisabled
    {
        get;
        set;
    }
    private Entity PlayerEntity
    {
        get;
        set;
    }
    private Function FixedUpdateFunction
    {
        get;
        set;
    }
    public bool TurnLocked
    {
        get;
        set;
    }
    /// <summary>
    /// The order matters. InputManager must be set before SetPlayerType, because every
    /// AttackInputData captures it. AttackTypeList and the attack table must exist before InputOn
    /// becomes true, since that setter fills the list from the table. Setting the mode to Off
    /// installs Player.UpdateFixed as the fixed routine.
    /// </summary>
    public void Initiate(RunnerStage runnerStage)
    {
        RunnerStage = runnerStage;
        InputManager = RunnerStage.InputManager;
        AttackTypeList = new List<PlayerAttackType>();
        AutoMovementMode = AutoMovmentMode.Off;
        SetPlayerType(PlayerType.Mech);
        AxisData = RunnerStage.AxisDictionary.AxisDataDictionary[AxisConstraintType.Eight_Directions];
        InputOn = true;
        PlayerDeath.Initiate();
        Player.Initiate(RunnerStage);
    }
    /// <summary>
    /// Player.UpdateNonFixed runs even after death, while input and the orbiter update only while
    /// the mech is alive.
    /// </summary>
    private void Update()
    {
        if (!Stage.IsPaused)
        {
            Player.UpdateNonFixed();
            if (Player.IsAlive)
            {
                UpdateInputs();
                Player.OrbiterController.UpdateNonFixed();
            }
        }
    }
    /// <summary>
    /// Public and checks the pause flag again, so it can be called from outside Update. The camera
    /// updates before movement and button input are read.
    /// </summary>
    public void UpdateInputs()
    {
        if (!Stage.IsPaused)
        {
            RunnerStage.CamStage.UpdateCamNonFixed();
            UpdateMovementInput();
            AttemptToUpdateButtonInput();
        }
    }
    private void FixedUpdate()
    {
        if (!Stage.IsPaused)
        {
            RunnerStage.CamStage.UpdateCamFixed();
            // Null whenever the mode gave no fixed routine, for example NoRigidbody or
            // TherionBattle.
            if (FixedUpdateFunction != null)
            {
                FixedUpdateFunction();
            }
            if (Player.IsAlive)
            {
                Player.OrbiterController.UpdateFixed();
            }
        }
    }
    /// <summary>
    /// Destroyer and Melee use action ids 2 and 3 for both entities, so the same buttons drive
    /// whichever entity is active. The Therion case needs Therion assigned already, as SpawnTherion
    /// does. It also sets TherionBattle mode, which takes away the mech's fixed routine. Switching
    /// back to Mech leaves AutoMovementMode as it is.
    /// </summary>
    public void SetPlayerType(PlayerType playerType)
    {
        PlayerType = playerType;
        AttackInputDictionary = new Dictionary<PlayerAttackType, AttackInputData>();
        switch (playerType)
        {
            case PlayerType.Mech:
                PlayerEntity = Player;
                AttackInputDictionary[PlayerAttackType.Destroyer] = new AttackInputData(PlayerAttackType.Destroyer, InputManager, 2, WeaponManager.DestroyerPressed, WeaponManager.DestroyerHeld);
                AttackInputDictionary[PlayerAttackType.Melee] = new AttackInputData(PlayerAttackType.Melee, InputManager, 3, WeaponManager.MeleePressed, WeaponManager.MeleeHeld);
                AttackInputDictionary[PlayerAttackType.Auxiliary] = new AttackInputData(PlayerAttackType.Auxiliary, InputManager, 4, WeaponManager.AuxiliaryPressed, WeaponManager.AuxiliaryHeld);
                AttackInputDictionary[PlayerAttackType.Ram] = new AttackInputData(PlayerAttackType.Ram, InputManager, 5, WeaponManager.BoostPressed, WeaponManager.BoostHeld);
                CanReceiveMovementInputFunction = CanReceiveMovementInputMech;
                ReceiveDirectionalInputFunction = Player.ReceiveDirectionalInput;
                break;
            case PlayerType.Therion:
                PlayerEntity = Therion;
                AutoMovementMode = AutoMovmentMode.TherionBattle;
                AttackInputDictionary[PlayerAttackType.Destroyer] = new AttackInputData(PlayerAttackType.Destroyer, InputManager, 2, Therion.DestroyerPressed, Therion.DestroyerHeld);
                AttackInputDictionary[PlayerAttackType.Melee] = new AttackInputData(PlayerAttackType.Melee, InputManager, 3, Therion.MeleePressed, Therion.MeleeHeld);
                CanReceiveMovementInputFunction = CanReceiveMovementInputTherion;
                ReceiveDirectionalInputFunction = Therion.ReceiveDirectionalInput;
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Aims at PlayerEntity, so while the Therion is controlled the direction points to the
    /// Therion. If that entity is dead it returns false and leaves projectileDir zero.
    /// </summary>
    public bool GetProjectileHomingDirToMech(Vector3 projectileHomingPos, out Vector3 projectileDir)
    {
        projectileDir = Vector3.zero;
        if (PlayerEntity.IsAlive)
        {
            projectileDir = Calculations.GetDirBetween2Vectors(projectileHomingPos, PlayerEntity.CentralPoint);
            return true;
        }
        return false;
    }
    /// <summary>
    /// When input is off or gated, a zero vector is still sent every frame so the receiver stops.
    /// Example: axes (0.1, 0.2) become (0, 0.2) in GetInput. The length 0.2 is under 0.25, so zero
    /// is sent.
    /// </summary>
    private void UpdateMovementInput()
    {
        Vector2 newInput = Vector2.zero;
        if (InputOn && CanReceiveMovementInputFunction())
        {
            newInput = GetInput(new Vector2(InputManager.GetAxisX(), InputManager.GetAxisY()));
        }
        if (newInput.magnitude > 0.25f)
        {
            ReceiveDirectionalInputFunction(newInput);
        }
        else
        {
            ReceiveDirectionalInputFunction(Vector2.zero);
        }
    }
    /// <summary>
    /// Any auto-movement mode other than Off blocks the mech's stick and its attack buttons.
    /// </summary>
    private bool CanReceiveMovementInputMech()
    {
        return Player.IsAlive && AutoMovementMode == AutoMovmentMode.Off;
    }
    /// <summary>
    /// Checks Therion for null because this gate can be asked before a Therion exists, and it opens
    /// only in TherionBattle mode.
    /// </summary>
    private bool CanReceiveMovementInputTherion()
    {
        return Therion != null && Therion.IsAlive && AutoMovementMode == AutoMovmentMode.TherionBattle;
    }
    /// <summary>
    /// Each axis below 0.15 in size is zeroed on its own, then vectors longer than 1 are scaled
    /// back to length 1. Example: (0.9, 0.9) has length about 1.27 and becomes about (0.707,
    /// 0.707).
    /// </summary>
    private Vector2 GetInput(Vector2 axis)
    {
        if (Mathf.Abs(axis.x) < 0.15f)
        {
            axis.x = 0;
        }
        if (Mathf.Abs(axis.y) < 0.15f)
        {
            axis.y = 0;
        }
        if (axis.magnitude > 1f)
        {
            axis.Normalize();
        }
        return axis;
    }
    public void AttemptToUpdateButtonInput()
    {
        // Checks the mech Player's life even when the Therion is the entity being controlled.
        if (!Stage.IsPaused && Player.IsAlive)
        {
            UpdateButtonInput();
        }
    }
    /// <summary>
    /// While the gate is open, presses move an attack to the front of AttackTypeList and releases
    /// remove it. When the gate is closed, every registered attack gets HeldFunction(false), the
    /// list is emptied and a rebuild is flagged for reopening.
    /// </summary>
    private void UpdateButtonInput()
    {
        if (InputOn && CanReceiveMovementInputFunction())
        {
            if (MovementHasBeenDisabled)
            {
                MovementHasBeenDisabled = false;
                AttackTypeList.Clear();
                foreach (AttackInputData attackInputData in AttackInputDictionary.Values)
                {
                    if (attackInputData.IsHeld)
                    {
                        AttackTypeList.Add(attackInputData.AttackType);
                    }
                }
            }
            if (Stage.ManualTurnOn && InputManager.TurnWasPressed && !TurnLocked)
            {
                Player.ManualTurnPressed();
            }
            // Example: Melee is held and Destroyer is pressed, which gives the list [Destroyer,
            // Melee]. Destroyer then gets true and Melee gets false. When Destroyer is released
            // the list becomes [Melee], and Melee gets true again with no new press.
            foreach (AttackInputData attackInputData in AttackInputDictionary.Values)
            {
                if (attackInputData.WasPressed)
                {
                    if (AttackTypeList.Contains(attackInputData.AttackType))
                    {
                        AttackTypeList.Remove(attackInputData.AttackType);
                    }
                    AttackTypeList.Insert(0, attackInputData.AttackType);
                    attackInputData.PressedFunction();
                }
                if (!attackInputData.IsHeld)
                {
                    if (AttackTypeList.Contains(attackInputData.AttackType))
                    {
                        AttackTypeList.Remove(attackInputData.AttackType);
                    }
                    attackInputData.HeldFunction(false);
                }
            }
            // Each frame every held attack gets a call, true for the front entry and false for the
            // rest, so only one attack at a time runs its held behaviour.
            if (AttackTypeList.Count > 0)
            {
                int num = 0;
                foreach (PlayerAttackType playerAttackType in AttackTypeList)
                {
                    if (num == 0)
                    {
                        AttackInputDictionary[playerAttackType].HeldFunction(true);
                    }
                    else
                    {
                        AttackInputDictionary[playerAttackType].HeldFunction(false);
                    }
                    num++;
                }
            }
        }
        else
        {
            // Destroyer and Melee are indexed directly since both entity types register them.
            // Auxiliary and Ram exist only for the mech, so they are checked first.
            AttackInputDictionary[PlayerAttackType.Destroyer].HeldFunction(false);
            AttackInputDictionary[PlayerAttackType.Melee].HeldFunction(false);
            if (AttackInputDictionary.ContainsKey(PlayerAttackType.Auxiliary))
            {
                AttackInputDictionary[PlayerAttackType.Auxiliary].HeldFunction(false);
            }
            if (AttackInputDictionary.ContainsKey(PlayerAttackType.Ram))
            {
                AttackInputDictionary[PlayerAttackType.Ram].HeldFunction(false);
            }
            if (AttackTypeList.Count > 0)
            {
                AttackTypeList.Clear();
            }
            MovementHasBeenDisabled = true;
        }
        // The checkpoint button fires PressedInsertEvent under the same gate as movement, and does
        // nothing if no handler is attached.
        if (InputOn && CanReceiveMovementInputFunction() && InputManager.CheckpointWasPressed)
        {
            if (PressedInsertEvent != null)
            {
                PressedInsertEvent();
            }
        }
    }
    //=================================================================================================================
    public void RestoreControlAfterSwordLock()
    {
        // Off restores Player.UpdateFixed and reopens mech input, then the animation state is
        // restored with 0.2f passed in.
        AutoMovementMode = AutoMovmentMode.Off;
        Player.RestoreAnimationState(0.2f);
    }
    public void LandOnLandingPad(LandingPad landingPad)
    {
        // FreeMovement hands the fixed step to Player.UpdateFixedFreeMovement and closes the mech
        // input gate while PlayerAutoMovement drives the landing.
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        Player.StartLanding();
        PlayerAutoMovement.StartLanding(landingPad);
    }
    public void LandOnRepairBay(Vector3 landingPoint)
    {
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        Player.StartLanding();
        PlayerAutoMovement.StartLandingAtRepairBay(landingPoint);
    }
    public void SetTherionToRepairBay(Vector3 landingPoint)
    {
        Therion.ResetBackToBelowMech(GetTherionSpawnPoint);
    }
    public void StartOnLandingPad(LandingPad landingPad)
    {
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        PlayerAutoMovement.ConnectToLandingPad(landingPad);
        Player.PlayerFX.SetEngineMode(EngineMode.Off);
        Player.PlayAnim(Constants.AnimationStates.Mech.LandLoop, 0f);
    }
    public void TakeOffFromLandingPad()
    {
        // Same as calling the bool overload with true.
        TakeOffFromLandingPad(true);
    }
    public void TakeOffFromLandingPad(bool useLandingPad = true)
    {
        // Passes 2f to PlayerAutoMovement.TakeOff, and the flag also reaches
        // RunnerStage.TakeOffFromLandingPad.
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        Player.TakeOff();
        PlayerAutoMovement.TakeOff(2f, useLandingPad);
        RunnerStage.TakeOffFromLandingPad(useLandingPad);
    }
    public void TakeOffFromElevator()
    {
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        Player.TakeOff();
        // Passes 4f to PlayerAutoMovement.TakeOff with the landing pad flag off, and does not
        // notify RunnerStage.
        PlayerAutoMovement.TakeOff(4f, false);
    }
    public void TakeOffFinished()
    {
        // Movement is restored before the mode returns to Off, which installs Player.UpdateFixed
        // and reopens stick and attack input.
        Player.RestoreMovementAfterTakingOff();
        AutoMovementMode = AutoMovmentMode.Off;
    }
    public void FlyStraightUp(float flightHeightLimit)
    {
        AutoMovementMode = AutoMovmentMode.UsingPlayerMovement;
        PlayerAutoMovement.FlyStraightUpAuto(flightHeightLimit);
    }
    public void MoveToDestination(PlayerMoveToDestinationData moveToDestinationData, bool usesCollision)
    {
        // FreeMovementWithCollision runs UpdateFixedFreeMovementWithCollision and does not call
        // AutoMovementStarted. Plain FreeMovement calls it.
        if (usesCollision)
        {
            AutoMovementMode = AutoMovmentMode.FreeMovementWithCollision;
        }
        else
        {
            AutoMovementMode = AutoMovmentMode.FreeMovement;
        }
        PlayerAutoMovement.MoveToDestination(moveToDestinationData);
    }
    public void MoveToAxisDestination(PlayerMoveToDestinationData moveToDestinationData)
    {
        // UsingPlayerMovement keeps the mech on UpdateFixedAuto, so it moves along the axis
        // through its normal movement code.
        AutoMovementMode = AutoMovmentMode.UsingPlayerMovement;
        PlayerAutoMovement.MoveToAxisDestination(moveToDestinationData);
    }
    public void SetToAxisDestination(Vector2 axisPoint)
    {
        Player.Position = axisPoint;
    }
    public void MoveInStraightLine(PlayerMoveInStraightLineData moveInStraightLineData)
    {
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        PlayerAutoMovement.MoveInStraightLine(moveInStraightLineData);
    }
    public void SetupForStartOfLevelEquipmentScreen(Vector3 pos)
    {
        FlightMode = FlightMode.Standard;
        AutoMovementMode = AutoMovmentMode.FreeMovement;

        // Interpolation is turned off before the jump, so the body is not drawn blending from its
        // old position. Both the transform and the Player position are set.
        RB.interpolation = RigidbodyInterpolation.None;
        Player.PlayAnim(Constants.AnimationStates.Mech.EquipmentHover, 0f);
        transform.position = pos;
        Player.SetPosition3D(pos);
    }
    public void SpawnTherionForBattleInstantly(Vector3 landPoint, Vector3 therionSpawnPoint)
    {
        // Colliders go off, the mech is parked, and the Therion appears with no dissolve.
        // SpawnTherion then hands control to the Therion.
        Player.EnableAllColliders(false);
        SetMechToLandingPoint(landPoint);
        SpawnTherion(therionSpawnPoint, false);
    }
    public void SetMechToLandingPoint(Vector3 landPoint)
    {
        // Parks the mech 1 unit above landPoint with input off, the melee weapon's moving parts
        // stopped, idle animation speed 0, engine off and the light off.
        AutoMovementMode = AutoMovmentMode.FreeMovement;
        SetPlayerControl(false);
        Player.SetPosition3D(landPoint + Vector3.up * 1f);
        Player.EnableAssistants(false);
        WeaponManager.MeleeWeapon.ChangeMovingPartSpeed(0f, 0f);
        Player.PlayAnim(Constants.AnimationStates.Mech.LandLoop, 0f);
        Player.Animator.SetFloat("IdleSpeed", 0f);
        Player.PlayerFX.SetEngineMode(EngineMode.Off);
        Player.PlayerFX.EnableLight(false, 0f);
    }
    public void StartTherionSpawn(Function finishFunction)
    {
        StartCoroutine(RoutineSpawnTherion(finishFunction));
    }
    /// <summary>
    /// A two-state timer. In state 0, IdleSpeed falls from 1 to 0 over 1.4 s, since the timer gains
    /// deltaTime/1.4 each frame. In state 1, it waits 0.2 s, then spawns the beam effect and starts
    /// BeamDown toward the spawn point with finishFunction. The loop ends when state reaches 2.
    /// Frames where Stage.CanUpdate is false advance nothing, so pauses stretch the sequence.
    /// </summary>
    private System.Collections.IEnumerator RoutineSpawnTherion(Function finishFunction)
    {
        float timer = 0;
        int state = 0;
        float slowDownAnimationDuration = 1.4f;
        float delayBeforeBeaming = 0.2f;
        WeaponManager.MeleeWeapon.ChangeMovingPartSpeed(0f, slowDownAnimationDuration);
        Player.PlayerFX.EnableLight(false, 0.6f);
        while (state < 2)
        {
            if (Stage.CanUpdate)
            {
                float speed;

                switch (state)
                {
                    case 0:
                        timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / slowDownAnimationDuration);
                        speed = 1 - timer;
                        Player.Animator.SetFloat("IdleSpeed", speed);

                        // MoveTowards stops exactly at its target, so this check becomes true on
                        // the frame the ramp completes.
                        if (Mathf.Approximately(timer, 1f))
                        {
                            timer = 0;
                            state++;
                        }

                        break;
                    case 1:
                        timer += Time.deltaTime;

                        if (timer >= delayBeforeBeaming)
                        {
                            timer = 0;
                            state++;

                            MechBeamUp mechBeamUp = Instantiate(Player.PlayerFX.TherionBeamUpObj, Player.PlayerFX.BeamUpPointTrans.position, Quaternion.identity).GetComponent<MechBeamUp>();

                            Vector3 fallPoint = GetTherionSpawnPoint;

                            mechBeamUp.Initiate(RunnerStage);
                            mechBeamUp.BeamDown(fallPoint, finishFunction);
                        }

                        break;
                    default:
                        break;
                }
            }
            yield return null;
        }
    }
    /// <summary>
    /// The chain runs BeamUp, then BeamUpDissolveTherion, then the dissolve ends in
    /// TherionDissolveFinished. That removes the Therion and switches control back to the mech.
    /// finishedFunction is passed to BeamUp as well.
    /// </summary>
    public void BeamUpTherion(Function finishedFunction)
    {
        MechBeamUp mechBeamUp = Instantiate(Player.PlayerFX.TherionBeamUpObj, Player.PlayerFX.BeamUpPointTrans.position, Quaternion.identity).GetComponent<MechBeamUp>();

        Vector3 fallPoint = GetTherionSpawnPoint;

        mechBeamUp.Initiate(RunnerStage);
        mechBeamUp.BeamUp(fallPoint, BeamUpDissolveTherion, finishedFunction);
    }
    /// <summary>
    /// Flattens the mech's position along the route's forward direction, then casts 10 units down
    /// against basic terrain. Example: 4 units above ground gives the ground hit point. 12 units
    /// above gives no hit, so the flattened mech position is returned.
    /// </summary>
    private Vector3 GetTherionSpawnPoint
    {
        get
        {
            Vector3 zFlattenedPos = RunnerStage.GetFlattenedZPosition(transform.position, RunnerStage.MainRouteData.ForwardDir);
            Vector3 outcome = zFlattenedPos;
            if (Physics.Raycast(zFlattenedPos, Vector3.down, out RaycastHit hit, 10f, RunnerStage.ReferenceHolder.LayerMaskBasicTerrain))
            {
                outcome = hit.point;
            }

            return outcome;
        }
    }
    public void SpawnTherion(Vector3 spawnPoint, bool dissolveIn = false)
    {
        // Turned 180 degrees about world up from the route's rotation.
        Quaternion spawnRotation = Quaternion.AngleAxis(180f, Vector3.up) * RunnerStage.MainRouteData.Rotation;
        Therion = Instantiate(TherionObj, spawnPoint, spawnRotation).GetComponent<Therion>();
        // PlayerControl is set before Therion.Initiate. SetPlayerType runs only after Therion is
        // assigned, because its Therion case reads Therion's callbacks.
        Therion.PlayerControl = this;
        Therion.Initiate(RunnerStage);

        SetPlayerType(PlayerType.Therion);

        if (dissolveIn)
        {
            Therion.MeshFX.Dissolver.Dissolve(false, 1f);
        }
    }
    public void BeamUpDissolveTherion()
    {
        // Dissolve over 2f. When it finishes, TherionDissolveFinished removes the Therion and
        // rebuilds the mech's input table.
        Therion.MeshFX.Dissolver.Dissolve(true, 2f, TherionDissolveFinished);
    }
    private void TherionDissolveFinished()
    {
        Therion.RemoveInstantly();
        SetPlayerType(PlayerType.Mech);
    }
    public void TakeOffAfterTherionBeamedUp()
    {
        StartCoroutine(RoutineTakeOffAfterBeamUp());
    }
    /// <summary>
    /// IdleSpeed rises from 0 to 1 over 0.3 s, with the melee parts and light ramping alongside.
    /// Then input is enabled, and take-off runs without the landing pad. The mode is still
    /// FreeMovement at that point, so SetPlayerControl(true) stops PlayerAutoMovement's move before
    /// TakeOff starts its own.
    /// </summary>
    private System.Collections.IEnumerator RoutineTakeOffAfterBeamUp()
    {
        float timer = 0;
        float speedUpAnimationDuration = 0.3f;
        WeaponManager.MeleeWeapon.ChangeMovingPartSpeed(1f, speedUpAnimationDuration);
        Player.PlayerFX.EnableLight(true, speedUpAnimationDuration);
        while (timer < 1f)
        {
            if (Stage.CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / speedUpAnimationDuration);
                float speed = timer;
                Player.Animator.SetFloat("IdleSpeed", speed);
            }
            yield return null;
        }
        SetPlayerControl(true);
        TakeOffFromLandingPad(false);
    }
    //=================================================================================================================
    public void SetPlayerControl(bool com)
    {
        // Enabling mech control during any auto mode cancels PlayerAutoMovement's move, but leaves
        // the mode unchanged. Input stays gated until something sets Off.
        if (PlayerType == PlayerType.Mech && com && AutoMovementMode != AutoMovmentMode.Off)
        {
            PlayerAutoMovement.StopMoveTo();
        }
        InputOn = com;
    }
    public void StageEntry(bool com)
    {
        // com true means the entry sequence is running: input off, cutscene flight mode,
        // assistants off. False reverses all three and shows the HUD.
        InputOn = !com;
        if (com)
        {
            FlightMode = FlightMode.Cutscene;
            Player.EnableAssistants(false);
        }
        else
        {
            FlightMode = FlightMode.Standard;
            Player.EnableAssistants(true);
            RunnerStage.PlayerHUD.ShowHUD();
        }
    }
}
