/*
 * Runs a stage that scrolls along spline routes. Awake restores or saves game data according to
 * CurrentGameData.StageStartType, builds holders, pools and the player, then picks a start state
 * from the saved checkpoint. FixedUpdate adds CamSpeedFinal to DistanceAlongRoute and hands the
 * result to MainRouteTraveller. When the traveller changes route it calls NewRoute, which spawns
 * or removes the tokens tied to that route, while ChangeArea swaps object pools and enabled
 * objects between areas. Coroutines blend route speed, override weight and remote-control weight
 * over time, and death, restart and checkpoint flows set StageStartType and CheckpointCurrent
 * before reloading the active scene for the next Awake to read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Subclasses can override IsBossRush, SetToArea and RunStartOfStageStartTypeAction to change how
/// the stage starts and which areas are active.
/// </summary>
public class RunnerStage : Stage
{
    /// <summary>
    /// Backing field for AreaCurrent, which SpawnPlayer, SetToArea, NewRoute and ChangeArea each
    /// overwrite as the run moves between areas.
    /// </summary>
    private Area _AreaCurrent;
    /// <summary>
    /// Chosen by SpawnPlayer and read by Awake: StageIntro and Normal get the start-of-level
    /// placement, Checkpoint lands the player on a pad, and EquipmentScreenInVoid opens the
    /// start-of-level equipment screen at RestartDistance.
    /// </summary>
    private enum PlayerStartStateType { StageIntro, Checkpoint, EquipmentScreenInVoid, Normal }

    [HideInInspector]
    public AreaManager AreaManager;
    [HideInInspector]
    public ScreenController ScreenController;

    [HideInInspector] public int DebugCheckpoint;
    [HideInInspector] public bool InvincibilityOn;
    [HideInInspector] public bool InfiniteEnergyOn;
    [HideInInspector] public bool InfiniteBoostOn;
    [HideInInspector] public ThreatLevelTestType TestThreatLevel;
    [HideInInspector] public bool StartPoweredUp;
    [HideInInspector] public bool EnemiesEnabled = true;
    [HideInInspector] public int DebugNewGameCurrent;
    [HideInInspector] public bool UseTestDifficulty;
    [HideInInspector] public bool TestOneHitMode;
    /// <summary>
    /// SpawnPlayer points this at the first area and its initial route on a first-time start.
    /// </summary>
    [HideInInspector] public PlayerToken PlayerStart;
    [HideInInspector] public bool AutoSetWeaponRanks = true;
    [HideInInspector] public DifficultyType TestDifficultyLevel = DifficultyType.Normal;
    [HideInInspector] public DestroyerType DestroyerType = global::DestroyerType.Hellwraith;
    [HideInInspector] public MeleeType MeleeType = global::MeleeType.Bathoryn;
    [HideInInspector] public AuxiliaryType AuxiliaryType = global::AuxiliaryType.HomingSwords;
    /// <summary>
    /// Distance along the route that counts as checkpoint 0. RoutineWaitForFirstCheckpoint waits
    /// for it, and checkpoint-0 restarts jump straight to it.
    /// </summary>
    [HideInInspector] public float RestartDistance = 10f;
    /// <summary>
    /// Passed to PickedUpBerserk when the start-of-stage unlimited energy is granted.
    /// </summary>
    [HideInInspector] public int UnlimitedEnergyTime = 30;
    [HideInInspector] public ModuleType Module1;
    [HideInInspector] public ModuleType Module2;
    [HideInInspector] public ModuleType Module3;
    /// <summary>
    /// Created empty in Awake so other code can add to it without a null check.
    /// </summary>
    [HideInInspector] public List<HitCollider> HitCollidersInView;
    [HideInInspector] public List<GroundedEnemy> GroundedEnemiesInView;
    /// <summary>
    /// Replaces the first area's mood only on a first-time start from the first area's initial
    /// route.
    /// </summary>
    [HideInInspector] public Mood IntroMood;
    /// <summary>
    /// When set, SetupPlayerForStartOfLevel puts the player in fast flight and suppresses the
    /// high-speed effect.
    /// </summary>
    [HideInInspector] public bool HighSpeedStart;
    /// <summary>
    /// Gate for ActivateStartOfStageUnlimitedEnergy; when false, reaching checkpoint 0 grants
    /// nothing.
    /// </summary>
    [HideInInspector] public bool UnlimitedEnergyStart;
    /// <summary>
    /// Optional; Awake initiates it only when it is assigned.
    /// </summary>
    [HideInInspector] public EliteGuardManager EliteGuardManager;
    /// <summary>
    /// Optional; Awake initiates it as its very last step, after the player, areas and routes
    /// exist.
    /// </summary>
    [HideInInspector] public ResistanceManagerFortress ResistanceManagerFortress;

    public Area AreaCurrent
    {
        get { return _AreaCurrent; }
        set
        {
            _AreaCurrent = value;
        }
    }
    /// <summary>
    /// Raised at the end of ChangeArea with the new area and false, and only when the area actually
    /// changed.
    /// </summary>
    [HideInInspector]
    public event AreaFunction ChangeAreaEvent;
    /// <summary>
    /// Raised at the end of NewRoute, and only the first time a route is explored, with the old
    /// route, the new route and the instant flag.
    /// </summary>
    [HideInInspector]
    public event RoutePreviousAndNewFunction ChangeRouteEvent;

    public CamRouteTraveller MainRouteTraveller;

    /// <summary>
    /// Assigned from Persistence.ObjectPool in Awake. The three dictionary properties below read
    /// through it, so they throw NullReferenceException if used before that.
    /// </summary>
    public ObjectPoolManager ObjectPool { get; set; }

    /// <summary>
    /// Keys come from the current area's pool lists, added by SetToArea and ChangeArea.
    /// </summary>
    public Dictionary<PooledProjectileType, ProjectilePool> ProjectilePoolDictionary
    {
        get { return ObjectPool.ProjectilePoolDictionary; }
    }
    public Dictionary<PooledEnemyType, EnemyPool> EnemyPoolDictionary
    {
        get { return ObjectPool.EnemyPoolDictionary; }
    }
    public Dictionary<PooledPTFXType, PTFXPool> PTFXPoolDictionary
    {
        get { return ObjectPool.PTFXPoolDictionary; }
    }


    /// <summary>
    /// Live position and axes of the main traveller. Most of the projection helpers further down
    /// are built on it.
    /// </summary>
    public RouteData MainRouteData
    {
        get { return MainRouteTraveller.RouteData; }
    }
    public override Vector3 MainRouteForward
    {
        get { return MainRouteData.ForwardDir; }
    }
    public CamRouteData CamRouteData
    {
        get { return MainRouteTraveller.CamRouteData; }
    }

    public AreaTriggerBase[] SecretAreaArray; // Assign this manually and how you want

    /// <summary>
    /// Created in SpawnPlayer. FixedUpdate reads it, so it must exist before CanUpdate lets the
    /// fixed loop run.
    /// </summary>
    public Player Player { get; set; }
    public PlayerControl PlayerControl { get; set; }

    /// <summary>
    /// The holder objects below are empty scene roots created in Awake and used as parents for
    /// spawned enemies, projectiles, destructibles, landing pads and switches.
    /// </summary>
    public GameObject EnemyHolder { get; set; }
    GameObject DestructibleHolder { get; set; }
    private GameObject ItemHolder { get; set; }
    public GameObject ProjectileHolder { get; set; }
    GameObject LandingPadHolder { get; set; }
    /// <summary>
    /// Each token's Id is matched against CurrentGameData.CheckpointCurrent to find the restart
    /// pad.
    /// </summary>
    public LandingPadToken[] LandingPadTokenArray;
    public GameObject SurfaceFireHolder { get; set; }
    public GameObject EnergyOrbHolder { get; set; }
    GameObject SwitchHolder { get; set; }
    GameObject CheckpointHolder { get; set; }

    public SwordLockManager SwordLockManager { get; set; }

    /// <summary>
    /// Counts stage-specific destructions for AddToAchievementCounter; it starts at 0 on every
    /// scene load.
    /// </summary>
    int AchievementCounter { get; set; }

    public List<ItemPickup> ItemList { get; set; }

    // This is the position at time 0 (no after bubble warpage). This is useful for:
    // 0) calculations in camera space
    // 1) triggering curves
    // 2) event nodes
    public Vector3 RoutePosition
    {
        get { return MainRouteTraveller.RouteData.Position; }
    }
    /// <summary>
    /// Target speed that CamRouteSpeed blends toward by RemoteControlRouteDistanceWeight.
    /// </summary>
    public float RemoteControlCamRouteSpeed
    {
        get { return MainRouteTraveller.RemoteControlCamRouteSpeed; }
        set { MainRouteTraveller.RemoteControlCamRouteSpeed = value; }
    }

    /// <summary>
    /// Checkpoint value meaning the stage has not passed its first checkpoint; SpawnPlayer treats
    /// it as a stage intro and RestartStageGo writes it back.
    /// </summary>
    public const int CHECKPOINT_FIRST_TIME_IN_LEVEL = -1;
    /// <summary>
    /// Checkpoint value meaning the player has passed RestartDistance but reached no landing pad.
    /// </summary>
    const int CHECKPOINT_JUST_AFTER_START = 0;
    /// <summary>
    /// Number of destroyed waves between orbiter drops in EnemyWaveDestroyed.
    /// </summary>
    const int OrbitalDropWaveDestructionTotal = 3;
    /// <summary>
    /// Minimum spacing between active surface fires; SurfaceFireCheck rejects a new fire closer
    /// than this.
    /// </summary>
    const float NewSurfaceFireDistanceMin = 0.65f;

    const float ReverseSlowDownDistanceBegin = 7.5f;
    const float ReverseHaltLimit = 4f;
    /// <summary>
    /// Negative, so CamSpeed runs backwards as CamForwardWeight falls toward 0.
    /// </summary>
    const float CamReverseSpeedBase = -1.85f;

    /// <summary>
    /// The main progress value. FixedUpdate, the auto-move coroutines, landing pads and restarts
    /// write it, and MainRouteTraveller turns it into a route position.
    /// </summary>
    private float _DistanceAlongRoute;
    public float DistanceAlongRoute
    {
        get { return _DistanceAlongRoute; }
        set { _DistanceAlongRoute = value; }
    }

    /// <summary>
    /// Coroutines started by name can be stopped by the same name, and each takes a single object
    /// argument, hence the float arrays passed to them.
    /// </summary>
    const string ROUTINE_AUTOMOVE_TO_DISTANCE = "RoutineAutoMoveToDistance";
    const string ROUTINE_SPEED_OVERRIDE = "RoutineSpeedOverride";

    public CamStage CamStage { get; set; }

    public Rigidbody CameraPlaneRB { get; set; }

    // This transform automatically traces the position and rotation of the current route, so is ill suited for
    // destructibles as it will be deactivated for a long time when we move away from its route.
    public Transform CameraPlaneBasicTrans { get; set; }

    /// <summary>
    /// FixedUpdate advances the route only while this is true; landing pads and StartOnLandingPad
    /// clear it.
    /// </summary>
    bool _IsRunning;
    public bool IsRunning
    {
        get { return _IsRunning; }
        set { _IsRunning = value; }
    }
    /// <summary>
    /// Boss-rush subclasses return true, and SpawnPlayer then opens the equipment screen instead of
    /// an intro or a checkpoint-0 start.
    /// </summary>
    public virtual bool IsBossRush
    {
        get { return false; }
    }

    /// <summary>
    /// Added only in CamSpeedFinal, so it moves DistanceAlongRoute but is left out of
    /// CameraVelocity and the projectile lead helpers.
    /// </summary>
    public float CamRamSpeed { get; set; }

    /// <summary>
    /// Worked example: route speed 2, ReturnToActionCamSpeed 3.5, weight 0.5 and multiplier 1 give
    /// 2.75; with a remote weight of 0.25 toward remote speed 1 the result is 2.3125.
    /// </summary>
    public float CamRouteSpeed
    {
        get
        {
            float frontSpeed = Mathf.Lerp(MainRouteTraveller.CamRouteData.Speed, ReturnToActionCamSpeed,
                MainRouteTraveller.ReturnToActionWeight) * MainRouteTraveller.SpeedMultiplier;

            // A zero weight would make the second blend return frontSpeed anyway, so this returns
            // early.
            if (Mathf.Approximately(MainRouteTraveller.RemoteControlRouteDistanceWeight, 0))
            {
                return frontSpeed;
            }

            // RemoteControl main route interference going on
            return Mathf.Lerp(frontSpeed, MainRouteTraveller.RemoteControlCamRouteSpeed, MainRouteTraveller.RemoteControlRouteDistanceWeight);
        }
    }
    /// <summary>
    /// 1 means full route speed and 0 means full reverse speed; FixedUpdate pulls it back toward 1
    /// whenever the player is not reverse thrusting.
    /// </summary>
    public float CamForwardWeight { get; set; }
    public float CamSpeed {
        // Example: weight 0.5, CamRouteSpeed 3 and reverse speed -1.85 give 0.575.
        get { return Mathf.Lerp(CamReverseSpeed, CamRouteSpeed, CamForwardWeight); }
    }
    /// <summary>
    /// Set by StartSpeedOverride and by TakeOffFromLandingPad (3.5 or 4.25), and weighted in by
    /// MainRouteTraveller.ReturnToActionWeight.
    /// </summary>
    public float ReturnToActionCamSpeed { get; set; }
    float RecordedDistanceBeforeReverse { get; set; }
    float CamReverseSpeed {
        get
        {
            // Awake sets the multiplier to 1, so the reverse speed starts at -1.85.
            return CamReverseSpeedBase * CamReverseMultiplier;
        }
    }
    float CamReverseMultiplier { get; set; }
    public float CamSpeedFinal {
        // The speed actually integrated into DistanceAlongRoute each fixed step.
        get { return CamSpeed + CamRamSpeed; }
    }

    /// <summary>
    /// The route position expressed in the route's own right, up and forward axes; UpdateScreen
    /// refreshes it.
    /// </summary>
    public Vector3 AxisPosition { get; set; }
    /// <summary>
    /// Assigned from a Vector2 in FixedUpdate, so its z is always 0.
    /// </summary>
    public Vector3 CameraAxisDir { get; set; }
    public Vector3 CameraAxisVelocity { get; set; }

    /// <summary>
    /// Set by SpawnPlayer only on a checkpoint start, otherwise null, and later by
    /// FocusOnLandingPad.
    /// </summary>
    public LandingPadToken LandingPadCurrent { get; set; }

    /// <summary>
    /// Starts at 0 and is pre-incremented, so the first id handed out is 1.
    /// </summary>
    int EnemyId { get; set; }

    /// <summary>
    /// Cached instructions so coroutines can reuse one object instead of allocating a new wait each
    /// time.
    /// </summary>
    public YieldInstruction YieldReturnEnemyToPoolDelay { get; set; }
    public YieldInstruction YieldBurnTick { get; set; }

    /// <summary>
    /// Covers the whole scene, not one area; it is collected in Awake before the first NewRoute
    /// reads it.
    /// </summary>
    DestructibleToken[] DestructibleTokenArray { get; set; }

    private int EnemySideOffsetSlotCounter { get; set; }
    /// <summary>
    /// Ten fixed offsets cycled by GetEnemySideOffset.
    /// </summary>
    private float[] EnemySideOffsetArray { get; set; }

    /// <summary>
    /// Flipped on every read of GetEnemyCircularMotionDir.
    /// </summary>
    private int EnemyCircularMotionDir { get; set; }

    public Vector2 ExtraActiveViewSize { get; set; }

    /// <summary>
    /// Both entries stay zero vectors; indexed by GetStatusParticleScale with 0 or 1.
    /// </summary>
    Vector3[] BurnOrFreezeParticleAreaExtra { get; set; }
    Vector3[] HolyParticleAreaExtra { get; set; }

    /// <summary>
    /// Created lazily by GetHolyOriginTrans and reused round-robin.
    /// </summary>
    GameObject[] HolyBeamOriginObjArray { get; set; }
    int HolyBeamOriginCurrent { get; set; }

    public VGuardChampion VGuardChampion { get; set; }

    /// <summary>
    /// Example: threat level 5 or higher counts as max; 4 does not.
    /// </summary>
    bool ThreatLevelMax
    {
        get
        {
            return CurrentGameData.ThreatLevel >= 5;
        }
    }
    /// <summary>
    /// When true, RunChampionSpawnedEvents skips the threat reset.
    /// </summary>
    bool ThreatLevelAlwaysAtMax { get; set; }
    /// <summary>
    /// Set when a champion is spawned in reserve and cleared when it appears or is killed; while
    /// set, ChampionSpawnIsReady is false.
    /// </summary>
    public bool ChampionSpawnIsInReserve { get; set; }
    public bool ChampionSpawnIsReady {
        get { return ThreatLevelMax && !ChampionSpawnIsInReserve; }
    }

    // Stage Timers: Subclasses called every update while the stage is running
    List<StageTimer> StageTimerList { get; set; }
    public Vector3 ProjectileScaleNormal { get; set; }
    public Vector3 ProjectileScaleYInverted { get; set; }

    public bool OrbitalDropReady { get; set; }
    public int OrbitalDropWaveDestructionCount { get; set; }

    /// <summary>
    /// Captured when the pause menu opens and written back only if the current menu accepts the
    /// unpause.
    /// </summary>
    Vector3 SavedCamPosition { get; set; }
    Quaternion SavedCamRotation { get; set; }

    /// <summary>
    /// TriggerLandingPadExitSave saves once and then clears this, so each tag produces at most one
    /// save.
    /// </summary>
    public bool LandingPadExitTaggedForSaving { get; set; }

    public bool RestartAtLastCheckpointBlocked { get; set; }

    /// <summary>
    /// Awake sets it to true; PausePressed refuses to open the pause menu while it is false.
    /// </summary>
    public bool PausingIsAllowed { get; set; }

    /// <summary>
    /// Three empty slots created in Awake.
    /// </summary>
    public BossModule[] BossModuleArray { get; set; }

    protected override void Awake()
    {
        // The base Stage setup runs first; everything below uses inherited members such as
        // CurrentGameData, ReferenceHolder and UISystem.
        base.Awake();
        CanSpawnEnemies = true;
        PausingIsAllowed = true;
        StageTimerList = new List<StageTimer>();
        ProjectileScaleNormal = new Vector3(1f, 1f, 1f);
        ProjectileScaleYInverted = new Vector3(1f, -1f, 1f);
        ExtraActiveViewSize = new Vector2(1.5f, 1.5f);
        // The tutorial runs these too: NewStage has its own Tutorial branch, and TutorialStage
        // overrides the start-type action.
        this.CurrentGameData.NewStage(this);
        // Must run before SpawnPlayer because it restores or snapshots the game data and can
        // change CheckpointCurrent, which SpawnPlayer reads.
        RunStartOfStageStartTypeAction();

        if (this.StageType == StageType.Space)
        {
            IsZeroGravityStage = true;
        }
        if (this.EliteGuardManager != null)
        {
            this.EliteGuardManager.Initiate();
        }
        IsCountingTime = true;
        // The burn tick and enemy return delays use scaled seconds: 0.2 s and 0.25 s.
        YieldReturnEnemyToPoolDelay = new WaitForSeconds(0.2f);
        YieldBurnTick = new WaitForSeconds(0.25f);
        BurnOrFreezeParticleAreaExtra = new Vector3[2];
        // Holy status particles get enlarged areas, while burn and freeze use the zero vectors
        // above.
        HolyParticleAreaExtra = new Vector3[] { new Vector3(1f, 1f, 1f), new Vector3(2f, 2f, 2f) };

        HitCollidersInView = new List<HitCollider>();

        BossModuleArray = new BossModule[3];

        PlayerStartStateType playerStartState;

        // Prepare to roll the dice
        Random.InitState(System.DateTime.Now.Millisecond + System.DateTime.Now.Second + System.DateTime.Now.Minute);

        // With both values at 1, CamSpeed starts at full route speed and CamReverseSpeed at -1.85.
        CamReverseMultiplier = 1f;
        CamForwardWeight = 1f;
        // A Rigidbody plane moved by MovePosition in UpdateScreen, while the basic transform below
        // is set directly each frame in Update.
        CameraPlaneRB = Instantiate(ReferenceHolder.CameraPlaneObj).GetComponent<Rigidbody>();
        CameraPlaneBasicTrans = new GameObject("camera plane basic").transform;
        ItemList = new List<ItemPickup>();
        GroundedEnemiesInView = new List<GroundedEnemy>();

        // Each holder is a plain root object named so spawned objects are grouped in the
        // hierarchy.
        ItemHolder = new GameObject("ITEMS");
        ProjectileHolder = new GameObject("PROJECTILES");
        EnemyHolder = new GameObject("ENEMIES");
        DestructibleHolder = new GameObject("DESTRUCTIBLES");
        SwitchHolder = new GameObject("SWITCHES");
        CheckpointHolder = new GameObject("CHECKPOINTS");
        EnergyOrbHolder = new GameObject("ENERGY ORBS");
        LandingPadHolder = new GameObject("LANDING PADS");
        SurfaceFireHolder = new GameObject("SURFACE FIRE");

        SwordLockManager = Instantiate(ReferenceHolder.SwordLockManagerObj).GetComponent<SwordLockManager>();
        SwordLockManager.Initiate(this);
        CamStage = this.CamBase.GetComponent<CamStage>();
        // Enemies already placed in the scene are initiated here; those with IsLooseEnemy false
        // are left to their owners.
        foreach (EnemyControl enemyControl in FindObjectsOfType<EnemyControl>())
        {
            if (enemyControl.IsLooseEnemy) // Exclude BARGE TURRETS
            {
                enemyControl.InitiateEnemyControl(this);
            }
        }

        // GetEnemySideOffset pre-increments its counter, so the first offset returned is -0.5 and
        // 0.1 is reached only after wrapping.
        EnemySideOffsetArray = new float[]{
		0.1f, -0.5f, 0.7f, -0.2f, 1f, -0.3f, 0.5f, -1f, 0.3f, -0.8f
	};
        EnemyCircularMotionDir = 1;

        // Must be set before SetToArea and ChangeArea add pools, and before any pooled spawn.
        ObjectPool = Persistence.ObjectPool;
        ObjectPool.InitiateStage(this);

        SetupStageSpecific();


        foreach (AreaDependant areaDependant in FindObjectsOfType<AreaDependant>())
        {
            areaDependant.Initiate(this);
        }

        this.GoreManager.NewStage(this);

        // SpawnPlayer overwrites this through its out parameter. It also creates the player and
        // returns the landing pad token, which is non-null only for checkpoint starts.
        playerStartState = PlayerStartStateType.Normal;
        LandingPadCurrent = SpawnPlayer(out playerStartState);
        // The camera and screen are initiated only now because they need the Player created by
        // SpawnPlayer.
        CamStage.Initiate(Player);
        this.ScreenController.Initiate(CamStage);

        // Places the camera plane at the route position that SpawnPlayer already set through
        // UpdateRoutePosition.
        UpdateScreen();

        if (FindAllRoutesOnStartUp)
        {
            AreaManager.FindEverything();
        }
        else
        {
            AreaManager.CalculateAllEnemySplinePaths();
        }
        AreaManager.Initiate(this);

        // Gathered after AreaManager has initiated and before NewRoute spawns destructibles from
        // it.
        DestructibleTokenArray = FindObjectsOfType<DestructibleToken>();

        foreach (RouteDependant routeDependant in FindObjectsOfType<RouteDependant>())
        {
            routeDependant.Initiate(this);
        }

        // A black fader at stage start, the reverse of the 0-to-1 black fades used before scene
        // reloads.
        UISystem.CreateFader(new FaderData(FaderColour.Black, 1f, 0f, 0.6f, true, null, null, 0, 0.1f));
        // AreaCurrent was chosen in SpawnPlayer (the first area or the restart pad's area); this
        // loads its pools and enables only the matching area objects.
        SetToArea(AreaCurrent);
        // A null previous route skips the area-change removals, so this only spawns what the
        // starting route connects to.
        NewRoute(null, MainRouteTraveller.RouteCurrent, true);
        // Fires any event node already within the trigger window of the start distance.
        UpdateRouteTriggerCollision();

        // StageIntro and Normal need nothing more here. Checkpoint relies on LandingPadCurrent,
        // which SpawnPlayer sets in that same branch.
        switch (playerStartState)
        {
            case PlayerStartStateType.Checkpoint:
                StartOnLandingPad(LandingPadCurrent.LandingPad);
                break;

            case PlayerStartStateType.EquipmentScreenInVoid:
                // Jumps the traveller to RestartDistance and stores whatever distance it returns
                // before the equipment screen opens.
                DistanceAlongRoute = MainRouteTraveller.UpdateRoutePosition(RestartDistance);
                Instantiate(ReferenceHolder.StartOfLevelEquipmentScreenObj).GetComponent<StartOfLevelEquipmentScreen>().Go(this);
                break;
        }
        // From now on a plain scene reload counts as a checkpoint restart; JumpToStagePressed,
        // JumpToCheckpointPressed and RestartStageGo overwrite this before their reloads.
        CurrentGameData.StageStartType = StageStartType.RestartFromCheckpoint;

        // This has to come last
        if (ResistanceManagerFortress != null)
        {
            ResistanceManagerFortress.Initiate();
        }
    }
    /// <summary>
    /// Called when checkpoint 0 is first reached and when the player returns to the after-start
    /// point.
    /// </summary>
    void ActivateStartOfStageUnlimitedEnergy()
    {
        if (UnlimitedEnergyStart)
        {
            StartCoroutine(RoutineActivateStartOfStageUnlimitedEnergy());
        }
    }
    /// <summary>
    /// Waits 0.4 scaled seconds and then until a Player exists before granting the berserk pickup
    /// for UnlimitedEnergyTime.
    /// </summary>
    IEnumerator RoutineActivateStartOfStageUnlimitedEnergy()
    {
        yield return new WaitForSeconds(0.4f);
        while (Player == null)
        {
            yield return null;
        }
        Player.BuffManager.PickedUpBerserk(UnlimitedEnergyTime);
    }
    /// <summary>
    /// Chooses the save and restore work for this load from StageStartType; types not listed do
    /// nothing.
    /// </summary>
    protected virtual void RunStartOfStageStartTypeAction()
    {
        switch (CurrentGameData.StageStartType)
        {
            case StageStartType.FirstTimeFromEditor:
            case StageStartType.EnteringNewStage:
                // A fresh entry resets per-stage values, then takes one snapshot for both the
                // running game data and the start-of-stage copy that RestartStage returns to
                // later.
                CurrentGameData.ResetValuesForNewStage();
                CurrentGameData.GameData = GameSaver.GetGameDataSnapshot(false);
                CurrentGameData.StartOfStageData.Copy(CurrentGameData.GameData);
                GameSaver.SaveGame(SaveType.GameAndStartOfLevel);
                break;

            case StageStartType.RestartFromCheckpoint:
                // Reloads the running game data. A checkpoint of -1 is promoted to 0 only if the
                // distance is already at or past RestartDistance.
                GameSaver.PullFromGameData(CurrentGameData.GameData, false);
                if (DistanceAlongRoute >= RestartDistance && CurrentGameData.CheckpointCurrent < 0)
                {
                    CurrentGameData.CheckpointCurrent = 0;
                }
                break;

            case StageStartType.RestartStage:
                // Rewinds to the start-of-stage snapshot but carries the current death count over,
                // so deaths survive a stage restart.
                CurrentGameData.ResetValuesForNewStage();
                CurrentGameData.GameData.Copy(CurrentGameData.StartOfStageData);
                CurrentGameData.GameData.DeathCount = CurrentGameData.DeathCount;
                GameSaver.PullFromGameData(CurrentGameData.StartOfStageData, true);
                GameSaver.SaveGame(SaveType.Game);
                break;

            case StageStartType.JumpToCheckpoint:
                // CheckpointCurrent was set by JumpToCheckpointPressed before the reload; this
                // snapshots and saves that prepared state.
                CurrentGameData.GameData = GameSaver.GetGameDataSnapshot(false);
                GameSaver.SavePreparedGameData(CurrentGameData.GameData);
                break;

            default: // Nothing
                break;
        }
    }
    /// <summary>
    /// Only space stages change anything here.
    /// </summary>
    void SetupStageSpecific()
    {
        if (this.StageType == StageType.Space)
        {
            // Physics.gravity is a global Unity setting, so this zero value stays in force until
            // other code changes it.
            Physics.gravity = new Vector3(0, 0, 0);
            // When NewGameCurrent is 0, pads with Id 0, 1 and 2 refuse landings.
            if (CurrentGameData.NewGameCurrent == 0)
            {
                foreach (LandingPadToken landingPadToken in LandingPadTokenArray)
                {
                    if (landingPadToken.Id < 3)
                    {
                        landingPadToken.LandingBlocked = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Halts route travel at once and hands both player and camera to the pad; IsRunning stays
    /// false until a takeoff restores it.
    /// </summary>
    void StartOnLandingPad(LandingPad landingPad)
    {
        IsRunning = false;
        this.MainRouteTraveller.StopInstantly();
        Player.PlayerControl.StartOnLandingPad(landingPad);
        CamStage.FixateOnLandingPad(landingPad, true);
        landingPad.LandingPadStart();
    }

    /// <summary>
    /// Polls every frame until the distance reaches RestartDistance (10 by default), then records
    /// checkpoint 0, may grant unlimited energy and saves. SpawnPlayer starts it only on
    /// non-tutorial first-time starts.
    /// </summary>
    IEnumerator RoutineWaitForFirstCheckpoint()
    {
        while (DistanceAlongRoute < RestartDistance)
        {
            yield return null;
        }
        CurrentGameData.CheckpointCurrent = 0;
        ActivateStartOfStageUnlimitedEnergy();
        GameSaver.SaveGame(SaveType.Game);
    }

    // Update is called once per frame
    protected override void Update()
    {
        // Pause input is read outside the CanUpdate check below, so it is handled whether or not
        // the stage is updating.
        base.Update();

        if (CanUpdate)
        {
            // The basic transform copies the route pose every frame, so it is only where the route
            // currently is.
            CameraPlaneBasicTrans.position = MainRouteData.Position;
            CameraPlaneBasicTrans.rotation = MainRouteData.Rotation;

            if (IsCountingTime)
            {
                // Uses unscaled time, so stage time keeps real pace during slowdowns.
                CurrentGameData.TimeSeconds += Time.unscaledDeltaTime;
            }
            // StageTimerList is enumerated here, so adding a timer from inside a StageTimer.Update
            // would throw InvalidOperationException.
            foreach (StageTimer stageTimer in StageTimerList)
            {
                stageTimer.Update();
            }

            this.MoodManager.UpdateNonFixed();
        }

        if (InputManager.PauseWasPressed)
        {
            PausePressed();
        }
    }
    /// <summary>
    /// Reads Player whenever CanUpdate is true, so the player must exist before updates are
    /// allowed.
    /// </summary>
    void FixedUpdate()
    {
        if (CanUpdate)
        {
            // CamForwardWeight lags behind IsReverseThrusting a bit
            if (!Player.IsReverseThrusting)
            {
                // In FixedUpdate, Time.deltaTime is the fixed step. At 3 per second, the weight
                // recovers from 0 to 1 in about a third of a second.
                CamForwardWeight = Mathf.MoveTowards(CamForwardWeight, 1, Time.deltaTime * 3f);
            }

            if (IsRunning)
            {
                // Example: CamSpeedFinal 3 with a 0.02 s step adds 0.06 to the distance.
                DistanceAlongRoute += CamSpeedFinal * Time.deltaTime;
                RouteSpline routeBeforeUpdate;
                if (MainRouteTraveller.IsStopping)
                {
                    // While the traveller is stopping, the distance is held between 0 and its
                    // DistanceLimit.
                    DistanceAlongRoute = Mathf.Clamp(DistanceAlongRoute, 0f, MainRouteTraveller.DistanceLimit);
                }
                // The route is recorded before the update so the change callback receives both the
                // old and the new route.
                routeBeforeUpdate = MainRouteTraveller.RouteCurrent;
                // The traveller returns the distance to keep, which replaces the integrated value.
                DistanceAlongRoute = MainRouteTraveller.UpdateRoutePosition(DistanceAlongRoute);

                if (MainRouteTraveller.RouteChangeTriggered)
                {
                    // The flag is cleared before the callback (NewRoute, hooked in SpawnPlayer) so
                    // the change is handled once; isInstant is false for ordinary travel.
                    MainRouteTraveller.RouteChangeTriggered = false;
                    MainRouteTraveller.NewRouteFunction(routeBeforeUpdate, MainRouteTraveller.RouteCurrent, false);
                }

                UpdateScreen();

                // CamSpeed, not CamSpeedFinal, so ram speed is left out of the reported velocity.
                CameraVelocity = MainRouteData.MovementDir * CamSpeed;

                // Used for velocity only. Doesn't take into account any snapback of the player from, say,
                // warping the route (changing its direction suddenly)
                float rightDotMovementDir = Vector3.Dot(MainRouteData.RightDir, MainRouteData.MovementDir);
                // Together with the right-axis dot above, this gives the movement direction in
                // screen-axis terms.
                float upDotMovementDir = Vector3.Dot(MainRouteData.UpDir, MainRouteData.MovementDir);
                CameraAxisDir = new Vector2(rightDotMovementDir, upDotMovementDir);
                CameraAxisVelocity = CameraAxisDir * CamSpeed;

                // Event nodes are checked only while route speed is positive; a halted route fires
                // none from here.
                if (CamRouteSpeed > 0)
                {
                    UpdateRouteTriggerCollision();
                }
            }
            else
            {
                // Not running means a stationary camera for anything reading CameraVelocity.
                CameraVelocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Projects the world route position onto the route axes, moves the kinematic camera plane,
    /// then updates the screen controller. Awake calls it once and FixedUpdate calls it on every
    /// running step.
    /// </summary>
    public void UpdateScreen()
    {
        float xAxisPos = Vector3.Dot(MainRouteData.RightDir, RoutePosition);
        float yAxisPos = Vector3.Dot(MainRouteData.UpDir, RoutePosition);
        float zAxisPos = Vector3.Dot(MainRouteData.ForwardDir, RoutePosition);
        AxisPosition = new Vector3(xAxisPos, yAxisPos, zAxisPos);

        CameraPlaneRB.MovePosition(RoutePosition);
        CameraPlaneRB.MoveRotation(MainRouteData.Rotation);

        this.ScreenController.UpdateFixed();
    }

    /// <summary>
    /// A positive duration eases over time in a coroutine. Zero or less stops the traveller and
    /// jumps straight to one unit past the next node, for example 41 when the next node is at 40.
    /// </summary>
    public void AutoMoveToNextNode(float duration, Function reachedNextNodeFunction = null)
    {
        if (duration > 0)
        {
            StartCoroutine(RoutineAutoMoveToNode(duration, true, reachedNextNodeFunction));
        }
        else
        {
            this.MainRouteTraveller.StopInstantly();
            // The node is looked up 0.2 behind the current distance.
            RouteSplineNode currentNode = this.MainRouteTraveller.GetCurrentNode(DistanceAlongRoute - 0.2f);
            DistanceAlongRoute = this.MainRouteTraveller.GetNextNode(currentNode.Id).CumulativeDistance + 1f; // Slight nudge
        }
    }
    /// <summary>
    /// Unlike the next-node variant, a zero duration is not special-cased here; it gives an
    /// infinite step, so the coroutine finishes on its first update.
    /// </summary>
    public void AutoMoveToPreviousNode(float duration, Function reachedPreviousNodeFunction = null)
    {
        StartCoroutine(RoutineAutoMoveToNode(duration, false, reachedPreviousNodeFunction));
    }
    /// <summary>
    /// Both directions start from the next node's cumulative distance and travel one eased unit:
    /// with the node at 40, forward ends at 41 and backward at 39.
    /// </summary>
    IEnumerator RoutineAutoMoveToNode(float duration, bool toNextNode, Function reachedNextNodeFunction)
    {
        this.MainRouteTraveller.StopInstantly();

        RouteSplineNode currentNode = this.MainRouteTraveller.GetCurrentNode(DistanceAlongRoute - 0.2f);
        float startDistance = this.MainRouteTraveller.GetNextNode(currentNode.Id).CumulativeDistance;

        float timer = 0f;
        while (timer < 1f)
        {
            if (CanUpdate)
            {
                // Each update advances the timer by deltaTime divided by duration, so a duration
                // of 2 takes about 2 seconds.
                timer = Mathf.MoveTowards(timer, 1f, Time.deltaTime / duration);
                float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                if (toNextNode)
                {
                    DistanceAlongRoute = startDistance + easeValue;
                }
                else
                {
                    DistanceAlongRoute = startDistance - easeValue;
                }
            }
            yield return YieldFixedUpdate;
        }

        // The callback runs once, after the timer reaches 1.
        if (reachedNextNodeFunction != null)
        {
            reachedNextNodeFunction();
        }
    }

    /// <summary>
    /// Stops any earlier run by name first, so only the latest target is pursued.
    /// </summary>
    public void AutoMoveToDistance(float targetDistance, float duration)
    {
        StopCoroutine(ROUTINE_AUTOMOVE_TO_DISTANCE);
        float[] floatArray = new float[] { targetDistance, duration };
        StartCoroutine(ROUTINE_AUTOMOVE_TO_DISTANCE, floatArray);
    }

    public void ForceStopAutoMoveToDistance()
    {
        StopCoroutine(ROUTINE_AUTOMOVE_TO_DISTANCE);
    }

    /// <summary>
    /// Sets the override speed immediately, then blends ReturnToActionWeight from 0 up to 1. A
    /// restart drops the weight to 0 first, even if it was partway up.
    /// </summary>
    public void StartSpeedOverride(float newSpeed, float speedUpDuration)
    {
        StopCoroutine(ROUTINE_SPEED_OVERRIDE);
        float[] floatArray = new float[] { 1f, speedUpDuration };
        ReturnToActionCamSpeed = newSpeed;
        StartCoroutine(ROUTINE_SPEED_OVERRIDE, floatArray);
    }
    /// <summary>
    /// Does nothing when the weight is already 0. Otherwise it blends from 1 down to 0, whatever
    /// the current weight is.
    /// </summary>
    public void StopSpeedOverride(float unWeightDuration)
    {
        if (MainRouteTraveller.ReturnToActionWeight > 0)
        {
            // Current speed override is still partially in effect about to be stopped by this
            StopCoroutine(ROUTINE_SPEED_OVERRIDE);
            float[] floatArray = new float[] { 0f, unWeightDuration };
            StartCoroutine(ROUTINE_SPEED_OVERRIDE, floatArray);
        }
    }
    /// <summary>
    /// com[0] below 0.5 means fade out and anything else fade in; com[1] is the duration in
    /// seconds. This one steps once per frame, not per fixed update.
    /// </summary>
    IEnumerator RoutineSpeedOverride(float[] com)
    {
        float timer = 0;
        bool weightIncreasing = true;
        if (com[0] < 0.5f)
        {
            weightIncreasing = false;
        }
        while (timer < 1)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / com[1]);
                if (weightIncreasing)
                {
                    MainRouteTraveller.ReturnToActionWeight = Mathf.Lerp(0, 1, timer);
                }
                else
                {
                    MainRouteTraveller.ReturnToActionWeight = Mathf.Lerp(1, 0, timer);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// floatArray holds the target and the duration. Example: start 20, target 30, ease 0.5 at
    /// mid-run gives 25.
    /// </summary>
    IEnumerator RoutineAutoMoveToDistance(float[] floatArray)
    {
        this.MainRouteTraveller.StopInstantly();
        float startDistance = DistanceAlongRoute;
        float timer = 0;
        while (timer < 1)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / floatArray[1]);
                float easeValue = Calculations.GetEaseValue(timer, EaseType.EaseInOutSine);
                DistanceAlongRoute = Mathf.Lerp(startDistance, floatArray[0], easeValue);
            }
            yield return YieldFixedUpdate;
        }
    }

    /// <summary>
    /// Resumes route advancement and lets the traveller accelerate back over the given duration.
    /// </summary>
    public void RestoreRouteMovement(float duration)
    {
        IsRunning = true;
        this.MainRouteTraveller.SpeedUp(duration);
    }
    public void RestoreIsRunningWithoutMovement()
    {
        IsRunning = true;
    }
    /// <summary>
    /// Started without a name, so overlapping calls are not cancelled and each writes
    /// SpeedMultiplier every frame until it finishes.
    /// </summary>
    public void ChangeRouteMovementSpeed(float targetRouteSpeed, float duration)
    {
        StartCoroutine(RoutineChangeRouteMovementSpeed(targetRouteSpeed, duration));
    }

    IEnumerator RoutineChangeRouteMovementSpeed(float targetRouteSpeed, float duration)
    {
        float timer = 0;
        float startRouteSpeedMultiplier = this.MainRouteTraveller.SpeedMultiplier;
        while (timer < 1)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / duration);
                // Example: multiplier 1 toward 2, halfway through the timer, gives 1.5.
                this.MainRouteTraveller.SpeedMultiplier = Mathf.Lerp(startRouteSpeedMultiplier, targetRouteSpeed, timer);
            }

            yield return null;
        }
    }

    public void SlowDown(float slowDownStartDistance, float slowDownDistance)
    {
        this.MainRouteTraveller.SlowDown(slowDownStartDistance, slowDownDistance);
    }

    public void ChangeCameraOffset(int node, Vector2 offset)
    {
        this.MainRouteTraveller.ChangeOffset(node, offset);
    }

    /// <summary>
    /// true blends the remote-control weight toward 1 and false toward 0, starting from the current
    /// weight.
    /// </summary>
    public void ChangeToRemoteControl(bool com, float changeDuration)
    {
        StartCoroutine(RoutineChangeToRemoteControl(com, changeDuration));
    }
    IEnumerator RoutineChangeToRemoteControl(bool com, float changeDuration)
    {
        float timer = 0;
        float startWeight = MainRouteTraveller.RemoteControlRouteDistanceWeight;
        float targetWeight = 1f;
        if (!com)
        {
            targetWeight = 0f;
        }
        while (timer < 1)
        {
            if (CanUpdate)
            {
                timer = Mathf.MoveTowards(timer, 1, Time.deltaTime / changeDuration);
                MainRouteTraveller.RemoteControlRouteDistanceWeight = Mathf.Lerp(startWeight, targetWeight, timer);
            }
            yield return null;
        }
    }

    public void ContinueRouteMovement(float speedUpDuration)
    {
        this.MainRouteTraveller.SpeedUp(speedUpDuration);
    }

    /// <summary>
    /// Iterates over a copy because fired nodes are removed from the live list. A node at 50 fires
    /// for distances from 50 up to, but not including, 51.5.
    /// </summary>
    void UpdateRouteTriggerCollision()
    {
        foreach (RouteSplineEventBase nodeEvent in new List<RouteSplineEventBase>(AreaCurrent.EventNodeList))
        {
            if (DistanceAlongRoute >= nodeEvent.Distance && DistanceAlongRoute < nodeEvent.Distance + 1.5f)
            {
                // Removed before Trigger runs, so a trigger that calls back here cannot fire the
                // same node twice; a node passed while the player is dead is removed without
                // firing.
                AreaCurrent.EventNodeList.Remove(nodeEvent);
                if (Player.IsAlive)
                {
                    nodeEvent.Trigger(this);
                }
            }
        }
    }

    /// <summary>
    /// Does its work only the first time a route is explored;
    /// SetRouteToDistanceFromLandingPadOrNewWeapon clears that flag to force a rerun.
    /// </summary>
    public void NewRoute(RouteSpline previousRoute, RouteSpline newRoute, bool isInstant)
    {
        if (!newRoute.HasAlreadyBeenExplored)
        {
            newRoute.HasAlreadyBeenExplored = true;

            // Area Change
            if (previousRoute != null && newRoute.Area != previousRoute.Area)
            {
                // Outside of enemy active distance expanded
                if (AreaCurrent.EnemyList != null)
                {
                    foreach (EnemyToken enemyToken in AreaCurrent.EnemyList)
                    {
                        if (!enemyToken.ConnectedRouteList.Contains(newRoute))
                        {
                            // Old-area enemies and items not linked to the new route are removed
                            // before the pools are swapped by ChangeArea.
                            enemyToken.ChangedRouteRemoval();
                        }
                    }
                }

                if (AreaCurrent.ItemList != null)
                {
                    foreach (ItemToken itemToken in AreaCurrent.ItemList)
                    {
                        if (!itemToken.ConnectedRouteList.Contains(newRoute))
                        {
                            itemToken.ChangedRouteRemoval();
                        }
                    }
                }


                ChangeArea(newRoute.Area);
            }
            // Also covers the first call, where a null previous route skips ChangeArea.
            AreaCurrent = newRoute.Area;

            // Linked enemies that have neither spawned nor are active start per their creation
            // method; unlinked ones are removed.
            if (CanSpawnEnemies)
            {
                foreach (EnemyToken enemyToken in AreaCurrent.EnemyList)
                {
                    if (enemyToken.ConnectedRouteList.Contains(newRoute))
                    {
                        if (!enemyToken.HasAlreadySpawned && !enemyToken.IsActive)
                        {
                            switch (enemyToken.CreationMethod)
                            {
                                case CreationMethodType.WhenInView:
                                    enemyToken.StartViewDetection(this);
                                    break;
                                case CreationMethodType.OnRouteEntry:
                                    // Route-entry spawns pass false for canBeChampion, so they
                                    // never become champions.
                                    SpawnEnemy(enemyToken.SpawnObj, enemyToken, false);
                                    break;
                                default: // OnEventTrigger
                                    break;
                            }
                        }
                    }
                    else
                    {
                        enemyToken.ChangedRouteRemoval();
                    }
                }
            }

            // Items follow the same link rule as enemies but with no CanSpawnEnemies gate.
            foreach (ItemToken itemToken in AreaCurrent.ItemList)
            {
                if (itemToken.ConnectedRouteList.Contains(newRoute))
                {
                    if (!itemToken.IsActive)
                    {
                        bool isRecordable = false;
                        bool isRecordableTakeableNow = true;

                        // An item counts as recorded only with RecordItem set and a non-null Id;
                        // one already in CollectedItemList is not spawned again.
                        if (itemToken.RecordItem && itemToken.Id != null)
                        {
                            isRecordable = true;
                            if (CurrentGameData.CollectedItemList.Contains(itemToken.Id))
                            {
                                isRecordableTakeableNow = false;
                            }
                        }
                        // A weapon item the player already owns is also skipped.
                        if (itemToken.WeaponBaseData != null)
                        {
                            if (this.CurrentGameData.CheckIfPlayerOwnsWeapon(itemToken.WeaponBaseData))
                            {
                                isRecordableTakeableNow = false;
                            }
                        }
                        if (isRecordableTakeableNow)
                        {
                            PooledItemReference pooledItemReference = itemToken.SpawnObj.GetComponent<PooledItemReference>();
                            ItemPickup itemPickup = null;
                            // Prefabs with a PooledItemReference come from the item pool; any
                            // other prefab is instantiated and set up directly.
                            if (pooledItemReference)
                            {
                                itemPickup = SpawnPooledItem(itemToken.SpawnObj.GetComponent<PooledItemReference>().ItemType, itemToken, itemToken.transform.position, itemToken.transform.rotation, Vector2.zero, FindScreenType.Off);
                            }
                            else
                            {
                                itemPickup = Instantiate(itemToken.SpawnObj, itemToken.transform.position, Quaternion.identity).GetComponent<ItemPickup>();
                                itemPickup.Initiate(null, this);
                                itemPickup.Go(itemToken.transform.position, itemToken.transform.rotation, Vector3.zero, itemToken, false, FindScreenType.Off);
                            }

                            if (itemPickup != null)
                            {
                                if (isRecordable)
                                {
                                    itemPickup.SetAsRecordableItem(itemToken.Id);
                                }
                                if (itemToken.WeaponBaseData != null)
                                {
                                    itemPickup.SetWeaponData(itemToken.WeaponBaseData, WeaponDropMovementMode.Static, Vector3.zero, 0, null);
                                }
                                if (itemToken.ModuleBaseData != null)
                                {
                                    itemPickup.SetModuleData(itemToken.ModuleBaseData, WeaponDropMovementMode.Static, Vector3.zero, 0, null);
                                }
                            }
                        }
                    }
                }
                else
                {
                    itemToken.ChangedRouteRemoval();
                }
            }

            // Destructibles come from the scene-wide array rather than the current area's list.
            foreach (DestructibleToken destructibleToken in DestructibleTokenArray)
            {
                if (destructibleToken.ConnectedRouteList.Contains(newRoute))
                {
                    if (!destructibleToken.IsActive)
                    {
                        SpawnDestructible(destructibleToken.SpawnObj, destructibleToken);
                    }
                }
                else
                {
                    destructibleToken.ChangedRouteRemoval();
                }
            }

            // New pads are parented under DestructibleHolder, and the pad whose Id equals
            // CheckpointCurrent is marked as the current checkpoint before it is initiated.
            foreach (LandingPadToken landingPadToken in LandingPadTokenArray)
            {
                if (landingPadToken.ConnectedRouteList.Contains(newRoute))
                {
                    if (!landingPadToken.IsActive)
                    {
                        LandingPad newLandingPad = Instantiate(landingPadToken.SpawnObj, DestructibleHolder.transform).GetComponent<LandingPad>();
                        newLandingPad.transform.position = landingPadToken.transform.position;
                        landingPadToken.LandingPad = newLandingPad;
                        if (CurrentGameData.CheckpointCurrent == landingPadToken.Id)
                        {
                            landingPadToken.IsCurrentCheckpoint = true;
                        }
                        newLandingPad.Initiate(this, landingPadToken);
                    }
                }
                else
                {
                    if (landingPadToken.IsActive)
                    {
                        landingPadToken.ChangedRouteRemoval();
                    }
                }
            }

            // A switch is instantiated for each linked token whenever this runs; removal applies
            // only to active switches.
            foreach (SwitchToken switchToken in AreaCurrent.SwitchList)
            {
                if (switchToken.ConnectedRouteList.Contains(newRoute))
                {
                    Switch switchBlockToMove = Instantiate(switchToken.SpawnObj, SwitchHolder.transform).GetComponent<Switch>();
                    switchBlockToMove.transform.position = switchToken.transform.position;
                    switchBlockToMove.transform.rotation = switchToken.transform.rotation;
                    switchBlockToMove.InitiateSwitch(this, switchToken);
                }
                else
                {
                    if (switchToken.IsActive)
                    {
                        switchToken.ChangedRouteRemoval();
                    }
                }
            }

            if (ChangeRouteEvent != null)
            {
                ChangeRouteEvent(previousRoute, newRoute, isInstant);
            }
        }
    }

    // Use this if you set starting position on a different stage area via inspector
    public virtual void SetToArea(Area newArea)
    {
        // Every pool listed by the area is added with instant spawning.
        AreaCurrent = newArea;
        if (AreaCurrent.PooledEnemyList != null)
        {
            foreach (AreaPooledEnemyData newPooledEnemyData in AreaCurrent.PooledEnemyList)
            {
                ObjectPool.AddEnemyPool(newPooledEnemyData.PooledEnemyType, true);
            }
        }
        if (AreaCurrent.PooledProjectileList != null)
        {
            foreach (PooledProjectileType newPooledProjectileType in AreaCurrent.PooledProjectileList)
            {
                ObjectPool.AddProjectilePool(newPooledProjectileType, true);
            }
        }
        if (AreaCurrent.PooledPTFXList != null)
        {
            foreach (PooledPTFXType newPooledPTFXType in AreaCurrent.PooledPTFXList)
            {
                ObjectPool.AddPTFXPool(newPooledPTFXType, true);
            }
        }

        // A normal area leaves only itself enabled. A transition area keeps its previous and next
        // areas enabled too, and it disables before enabling so shared areas end up on.
        if (!newArea.IsTransitionArea)
        {
            foreach (Area area in AreaManager.AreaList)
            {
                if (area != newArea)
                {
                    area.EnableObjects(false);
                }
            }
            newArea.EnableObjects(true);
        }
        else
        {
            foreach (Area area in AreaManager.AreaList)
            {
                if (area != newArea && area != newArea.PreviousArea && area != newArea.NextArea)
                {
                    area.EnableObjects(false);
                }
            }
            foreach (Area area in AreaManager.AreaList)
            {
                if (area == newArea || area == newArea.PreviousArea || area == newArea.NextArea)
                {
                    area.EnableObjects(true);
                }
            }
        }
    }
    // Use this for automatic container stage progression
    public void ChangeArea(Area newArea)
    {
        // Leaving a transition takes priority over entering one; otherwise the change is Standard.
        ChangeAreaType changeAreaType = ChangeAreaType.Standard;
        if (AreaCurrent != newArea)
        {
            if (AreaCurrent != null)
            {
                if ((AreaCurrent.IsTransitionArea))
                {
                    changeAreaType = ChangeAreaType.ExitedTransition;
                }
                else if ((newArea.IsTransitionArea))
                {
                    changeAreaType = ChangeAreaType.EnteredTransition;
                }

                // Add what is new
                if (newArea.PooledEnemyList != null)
                {
                    // Pools are diffed against the current area: current {A,B} and new {B,C} adds
                    // C and removes A, leaving B alone. Additions happen before removals.
                    foreach (AreaPooledEnemyData newPooledEnemyData in newArea.PooledEnemyList)
                    {
                        // Enemy lists hold data objects, so membership is checked against the type
                        // list PooledEnemyListPrivate.
                        if (AreaCurrent.PooledEnemyList == null || !AreaCurrent.PooledEnemyListPrivate.Contains(newPooledEnemyData.PooledEnemyType))
                        {
                            ObjectPool.AddEnemyPool(newPooledEnemyData.PooledEnemyType, newPooledEnemyData.SpawnInstantly);
                        }
                    }
                }
                if (newArea.PooledProjectileList != null)
                {
                    foreach (PooledProjectileType newPooledProjectileType in newArea.PooledProjectileList)
                    {
                        if (AreaCurrent.PooledProjectileList == null || !AreaCurrent.PooledProjectileList.Contains(newPooledProjectileType))
                        {
                            ObjectPool.AddProjectilePool(newPooledProjectileType);
                        }
                    }
                }
                if (newArea.PooledPTFXList != null)
                {
                    foreach (PooledPTFXType newPooledPTFXType in newArea.PooledPTFXList)
                    {
                        if (AreaCurrent.PooledPTFXList == null || !AreaCurrent.PooledPTFXList.Contains(newPooledPTFXType))
                        {
                            ObjectPool.AddPTFXPool(newPooledPTFXType);
                        }
                    }
                }

                //  Remove what is the old
                if (AreaCurrent.PooledEnemyList != null)
                {
                    // Removal walks the type list, and a type still listed by the new area keeps
                    // its pool.
                    foreach (PooledEnemyType pooledEnemyType in AreaCurrent.PooledEnemyListPrivate)
                    {
                        if (newArea.PooledEnemyList == null || !newArea.PooledEnemyListPrivate.Contains(pooledEnemyType))
                        {
                            ObjectPool.RemoveEnemyPool(pooledEnemyType);
                        }
                    }
                }
                if (AreaCurrent.PooledProjectileList != null)
                {
                    foreach (PooledProjectileType pooledProjectileType in AreaCurrent.PooledProjectileList)
                    {
                        if (newArea.PooledProjectileList == null || !newArea.PooledProjectileList.Contains(pooledProjectileType))
                        {
                            ObjectPool.RemoveProjectilePool(pooledProjectileType);
                        }
                    }
                }
                if (AreaCurrent.PooledPTFXList != null)
                {
                    foreach (PooledPTFXType pooledPTFXType in AreaCurrent.PooledPTFXList)
                    {
                        if (newArea.PooledPTFXList == null || !newArea.PooledPTFXList.Contains(pooledPTFXType))
                        {
                            ObjectPool.RemovePTFXPool(pooledPTFXType);
                        }
                    }
                }
            }
            else
            {
                // With no current area, every pool of the new area is added with instant spawning.
                if (newArea.PooledEnemyList != null)
                {
                    foreach (AreaPooledEnemyData newPooledEnemyData in newArea.PooledEnemyList)
                    {
                        ObjectPool.AddEnemyPool(newPooledEnemyData.PooledEnemyType, true);
                    }
                }
                if (newArea.PooledProjectileList != null)
                {
                    foreach (PooledProjectileType newPooledProjectileType in newArea.PooledProjectileList)
                    {
                        ObjectPool.AddProjectilePool(newPooledProjectileType, true);
                    }
                }
                if (newArea.PooledPTFXList != null)
                {
                    foreach (PooledPTFXType newPooledPTFXType in newArea.PooledPTFXList)
                    {
                        ObjectPool.AddPTFXPool(newPooledPTFXType, true);
                    }
                }
            }

            switch (changeAreaType)
            {
                // Standard and exit both disable the old area, with a check against the new one,
                // before enabling the new area.
                case ChangeAreaType.Standard:
                    AreaCurrent.DisableObjectsWithNewAreaCheck(newArea);
                    newArea.EnableObjects(true);
                    break;
                // Entering a transition leaves the old area enabled and also enables the next
                // area, so NextArea must be set on transition areas.
                case ChangeAreaType.EnteredTransition:
                    newArea.EnableObjects(true);
                    newArea.NextArea.EnableObjects(true);
                    break;
                case ChangeAreaType.ExitedTransition:
                    AreaCurrent.DisableObjectsWithNewAreaCheck(newArea);
                    newArea.EnableObjects(true);
                    break;
            }
            AreaCurrent = newArea;
            if (ChangeAreaEvent != null)
            {
                ChangeAreaEvent(newArea, false);
            }
        }
    }

    /// <summary>
    /// Pre-increments, so the first id returned is 1.
    /// </summary>
    public int GetEnemyId()
    {
        EnemyId++;
        return EnemyId;
    }
    public string GetEnemyIdStr()
    {
        // Example: the third call returns " 3".
        return " " + GetEnemyId();
    }


    LandingPadToken SpawnPlayer(out PlayerStartStateType playerStartState)
    {
        // The mood manager is initiated before any mood is set further down.
        this.MoodManager.InitiateMoodManager(this);

        playerStartState = PlayerStartStateType.Normal;
        PlayerHUD = Instantiate(ReferenceHolder.PlayerHUDObj).GetComponent<PlayerHUD>();
        PlayerHUD.Initiate(this);
        // Defaults before any checkpoint is read: first area, distance 0, that area's mood and
        // initial route, and no landing pad.
        AreaCurrent = AreaManager.AreaList[0];
        DistanceAlongRoute = 0f;
        Mood startMood = AreaCurrent.Mood;
        RouteSpline startRoute = AreaCurrent.InitialRouteSpline;
        LandingPadToken playerStartLandingPad = null;
        bool enableAssistants = false;
        int checkpoint = CurrentGameData.CheckpointCurrent;


        if (!IsBossRush)
        {
            if (checkpoint == CHECKPOINT_FIRST_TIME_IN_LEVEL)
            {
                // A first-time start runs immediately from distance 0.
                IsRunning = true;
                playerStartState = PlayerStartStateType.StageIntro;
                PlayerStart.Area = AreaManager.AreaList[0];
                PlayerStart.RouteSpline = AreaManager.AreaList[0].InitialRouteSpline; // In AreaManager
                if (PlayerStart.RouteSpline.Area == AreaManager.AreaList[0] && this.StageType != StageType.Tutorial)
                {
                    // Tutorial stages and starts outside the first area do not wait for checkpoint
                    // 0.
                    StartCoroutine(RoutineWaitForFirstCheckpoint());
                }
                if (PlayerStart.RouteSpline == AreaManager.AreaList[0].InitialRouteSpline && IntroMood != null)
                {
                    startMood = IntroMood; //STAGE ONE START MOOD
                }
            }
            else if (checkpoint == CHECKPOINT_JUST_AFTER_START)
            {
                // Checkpoint 0 always restarts at RestartDistance. Space stages with
                // NewGameCurrent 0 run straight on, other checkpoint restarts open the equipment
                // screen, and other start types keep Normal without setting IsRunning here.
                if (CurrentGameData.StageStartType == StageStartType.RestartFromCheckpoint)
                {
                    if (this.StageType == StageType.Space && CurrentGameData.NewGameCurrent == 0)
                    {
                        playerStartState = PlayerStartStateType.Normal;
                        IsRunning = true;
                    }
                    else
                    {
                        playerStartState = PlayerStartStateType.EquipmentScreenInVoid;
                    }
                }
                DistanceAlongRoute = RestartDistance;
            }
            else
            {
                // A matching pad supplies distance, area, route, mood and music. If no pad
                // matches, the defaults above stay and the state remains Normal.
                foreach (LandingPadToken landingPad in LandingPadTokenArray)
                {
                    if (landingPad.Id == checkpoint)
                    {
                        playerStartState = PlayerStartStateType.Checkpoint;
                        DistanceAlongRoute = landingPad.GetDistanceAlongRoute;
                        AreaCurrent = landingPad.Area;
                        startRoute = landingPad.RouteSpline;
                        startMood = landingPad.Mood;
                        playerStartLandingPad = landingPad;
                        playerStartLandingPad.StartOnLandingPad();
                        switch (landingPad.MusicType)
                        {
                            case LandingPadToken.LandingPadMusicType.UseAreaMusic:
                                if (landingPad.Area.Music != null)
                                {
                                    SoundPlayer.MusicController.PlayMusic(landingPad.Area.Music);
                                }
                                else
                                {
                                    SoundPlayer.MusicController.FadeOutMusic(2.5f);
                                }
                                break;
                            case LandingPadToken.LandingPadMusicType.Custom:
                                SoundPlayer.MusicController.PlayMusic(landingPad.Music);
                                break;
                            case LandingPadToken.LandingPadMusicType.Off:
                                SoundPlayer.MusicController.FadeOutMusic(2.5f);
                                break;
                        }
                    }
                }
            }
        }
        else //IsBossRush
        {
            // In boss rush, checkpoint -1 or 0 opens the equipment screen; any other value keeps
            // Normal.
            if (checkpoint == CHECKPOINT_FIRST_TIME_IN_LEVEL || checkpoint == CHECKPOINT_JUST_AFTER_START)
            {
                playerStartState = PlayerStartStateType.EquipmentScreenInVoid;
            }
        }
        // The traveller is placed before the player exists. NewRouteFunction is hooked so later
        // route changes in FixedUpdate reach NewRoute.
        MainRouteTraveller.Initiate(startRoute);
        MainRouteTraveller.UpdateRoutePosition(DistanceAlongRoute);
        MainRouteTraveller.NewRouteFunction = NewRoute;
        PlayerControl = Instantiate(ReferenceHolder.PlayerObj, Vector3.zero, Quaternion.identity).GetComponent<PlayerControl>();
        Player = PlayerControl.Player;
        PlayerControl.Initiate(this);
        if (enableAssistants)
        {
            Player.EnableAssistants(true);
        }

        bool setupPlayerStart = true;

        // Intro starts play no area music here, and checkpoint starts use the pad's music choice
        // above.
        if (playerStartState == PlayerStartStateType.EquipmentScreenInVoid || playerStartState == PlayerStartStateType.Normal)
        {
            this.SoundPlayer.MusicController.PlayMusic(AreaCurrent.Music);
        }

        switch (playerStartState)
        {
            case PlayerStartStateType.StageIntro:
            case PlayerStartStateType.Normal:
                SetupPlayerForStartOfLevel(false);
                break;

            case PlayerStartStateType.EquipmentScreenInVoid:
                setupPlayerStart = false;
                break;

            default: //Checkpoint
                // Checkpoint starts put the player at the screen centre, (0, 0).
                Player.SetPosition2D(new Vector2(0f, 0f));
                break;
        }

        // The equipment-screen start skips the initial mood.
        if (setupPlayerStart == true)
        {
            MoodManager.SetInitialMood(startMood);
        }
        // Null unless a pad matched the checkpoint.
        return playerStartLandingPad;
    }

    /// <summary>
    /// Always places the player at (-3.5, 0) on screen. With true it also brings back the HUD,
    /// running, animation, interpolation, manual control, unlimited energy, assistants and the
    /// route's high-speed mode.
    /// </summary>
    public void SetupPlayerForStartOfLevel(bool returningToAfterStartPoint)
    {
        Player.SetPosition2D(new Vector2(-3.5f, 0f));
        if (HighSpeedStart)
        {
            Player.PlayerFX.SuppressHighSpeedOnFX = true;
            Player.PlayerControl.FlightMode = FlightMode.Fast;
        }
        if (returningToAfterStartPoint)
        {
            PlayerHUD.ShowHUD();
            IsRunning = true;
            Player.RestoreAnimationState(0f);
            Player.RB.interpolation = RigidbodyInterpolation.Interpolate;
            Player.PlayerControl.AutoMovementMode = AutoMovmentMode.Off;
            Player.DistanceFromScreenCentreY = 0f;
            ActivateStartOfStageUnlimitedEnergy();
            Player.EnableAssistants(true);
            if (MainRouteTraveller.RouteCurrent.HighSpeedModeOn)
            {
                Player.PlayerFX.SuppressHighSpeedOnFX = true;
                Player.PlayerControl.FlightMode = FlightMode.Fast; // This doesn't seem to trigger the effect for some reason, so I added the extra line above
            }
        }
    }

    public Destructible SpawnDestructible(GameObject destructibleObj, DestructibleToken destructibleToken)
    {
        // Spawned under DestructibleHolder and given the token so the destructible can report back
        // to it.
        Destructible newDestructible = Instantiate(destructibleObj, DestructibleHolder.transform).GetComponent<Destructible>();
        newDestructible.Initiate(this, destructibleToken);
        return newDestructible;

    }

    /// <summary>
    /// A champion replaces the spawn only when canBeChampion is set, threat is at max and the token
    /// has a ChampionReference. A null prefab returns null.
    /// </summary>
    public EnemyControl SpawnEnemy(GameObject enemyObj, EnemyToken enemyToken = null, bool canBeChampion = false)
    {
        if (canBeChampion && ThreatLevelMax && enemyToken != null && enemyToken.ChampionReference != null)
        {
            return SpawnChampion(enemyToken.ChampionReference.ChampionType, enemyToken, Vector3.zero, 0);
        }
        else
        {
            if (enemyObj != null)
            {
                EnemyControl enemyControl = Instantiate(enemyObj, EnemyHolder.transform).GetComponent<EnemyControl>();
                enemyControl.InitiateEnemyControl(this, enemyToken);
                if (enemyToken)
                {
                    // The token is marked active and linked to its enemy, so NewRoute will not
                    // spawn it again.
                    enemyToken.IsActive = true;
                    enemyToken.EnemyControl = enemyControl;
                }
                return enemyControl;
            }
        }
        return null;
    }
    public EnemyControl SpawnEnemy(PooledEnemyType pooledEnemyType, EnemyToken enemyToken = null, bool canBeChampion = false)
    {
        // Without a token there is no difficulty gate; with one, a difficulty below the token's
        // minimum returns null.
        if (enemyToken == null || CurrentGameData.DifficultyLevel >= enemyToken.MinimumDifficultyMode)
        {
            if (canBeChampion && ThreatLevelMax && enemyToken != null && enemyToken.ChampionReference != null)
            {
                return SpawnChampion(enemyToken.ChampionReference.ChampionType, enemyToken, Vector3.zero, 0);
            }
            else
            {
                // The pool may be empty, in which case null is returned without GoPooled.
                EnemyControl enemyControl = (EnemyPoolDictionary[pooledEnemyType]).PullEnemy(false, enemyToken);
                if (enemyControl != null)
                {
                    enemyControl.GoPooled(enemyToken);
                }
                return enemyControl;
            }
        }
        return null;
    }
    /// <summary>
    /// Each read advances the counter before indexing: the first read gives -0.5, the ninth gives
    /// -0.8, and the tenth wraps to 0.1.
    /// </summary>
    public float GetEnemySideOffset {
        get
        {
            EnemySideOffsetSlotCounter++;
            if (EnemySideOffsetSlotCounter == EnemySideOffsetArray.Length)
            {
                EnemySideOffsetSlotCounter = 0;
            }
            return EnemySideOffsetArray[EnemySideOffsetSlotCounter];
        }
    }

    public int GetEnemyCircularMotionDir
    {
        get
        {
            // Starts at 1, so reads alternate -1, 1, -1 and so on.
            EnemyCircularMotionDir = -EnemyCircularMotionDir;
            return EnemyCircularMotionDir;
        }
    }

    /// <summary>
    /// inReserveOnly defers the alarm and threat reset until ReservedChampionAppeared. VGuard types
    /// get a barricade at the route position, and VGuard becomes VBlackGuard on Fortress and
    /// Cathedral stages.
    /// </summary>
    public EnemyControl SpawnChampion(ChampionType championType, EnemyToken enemyToken, Vector3 pos, int facingDir, bool inReserveOnly = false)
    {
        MovementBarricade championBarricade = null;
        // 0 - Setup Events
        if (!inReserveOnly)
        {
            RunChampionSpawnedEvents();
        }
        else
        {
            ChampionSpawnIsInReserve = true;
        }

        // 1 - Spawn barricade
        if (championType == ChampionType.VGuard || championType == ChampionType.VBlackGuard)
        {
            Quaternion rotation = MainRouteData.Rotation;
            championBarricade = Instantiate(ReferenceHolder.ChampionBarricadeObj, RoutePosition, rotation).GetComponent<MovementBarricade>();
            championBarricade.UpdateValues(false);
            if (enemyToken != null)
            {
                enemyToken.Barricade = championBarricade;
            }
        }

        // 2 - Pick the champion type for the stage
        if (championType == ChampionType.VGuard)
        {
            if (this.StageType == StageType.Fortress || this.StageType == StageType.Cathedral)
            {
                championType = ChampionType.VBlackGuard;
            }
        }

        // canBeChampion is false here so the spawn cannot loop back into SpawnChampion; a champion
        // type missing from ChampionObjDictionary throws KeyNotFoundException.
        EnemyControl newEnemyControl = SpawnEnemy(ReferenceHolder.ChampionObjDictionary[championType], enemyToken, false).GetComponent<EnemyControl>();
        if (enemyToken == null)
        {
            if (championType == ChampionType.VGuard || championType == ChampionType.VBlackGuard)
            {
                // Without a token the VGuard is set up here with the given position, facing and
                // barricade; with a token only the champion flag is set.
                VGuardChampion vGuardChampion = newEnemyControl.GetComponent<VGuardChampion>();
                vGuardChampion.WasSpawnedAsChampion = true;
                vGuardChampion.VGuardSetup(pos, MainRouteData.RotationRight, false, championBarricade, facingDir, false);
            }
        }
        else
        {
            if (championType == ChampionType.VGuard || championType == ChampionType.VBlackGuard)
            {
                VGuardChampion vGuardChampion = newEnemyControl.GetComponent<VGuardChampion>();
                vGuardChampion.WasSpawnedAsChampion = true;
            }
        }
        return newEnemyControl;
    }
    public void RunChampionSpawnedEvents()
    {
        // A red fader whose callback, ChampionAlarmFadedIn, fades it back out, plus the alarm
        // sound.
        UISystem.CreateFader(new FaderData(FaderColour.Red, 0f, 0.25f, 0.2f, true, new FaderFunction(ChampionAlarmFadedIn)));
        SoundPlayer.PlayUISound(SoundPlayer.CommonSounds.ChampionAlarm);
        if (!ThreatLevelAlwaysAtMax)
        {
            CurrentGameData.ResetThreatLevel();
        }
    }
    /// <summary>
    /// Runs the alarm only if a reserved champion is pending, and clears the flag first so it
    /// cannot run twice.
    /// </summary>
    public void ReservedChampionAppeared()
    {
        if (ChampionSpawnIsInReserve)
        {
            ChampionSpawnIsInReserve = false;
            RunChampionSpawnedEvents();
        }
    }
    public void ReservedChampionKilled()
    {
        ChampionSpawnIsInReserve = false;
    }

    void ChampionAlarmFadedIn(Fader fader)
    {
        fader.Fade(new FaderData(FaderColour.Red, 0.25f, 0f, 0.3f, true));
    }


    /// <summary>
    /// Drops a power-up, grants blood metal without raising threat and counts the kill. The
    /// equality checks unlock each achievement once, at the first kill and at exactly
    /// ChampionsToKill.
    /// </summary>
    public void ChampionDefeated(Vector3 itemDropPoint)
    {
        SpawnPooledItem(PooledItemType.PowerUp, null, itemDropPoint, Quaternion.identity, Vector2.zero, FindScreenType.On);
        CurrentGameData.GainBloodMetalWithoutThreatIncrease(1);
        CurrentGameData.ChampionsSlain++;
        if (CurrentGameData.ChampionsSlain == 1)
        {
            AchievementManager.UnlockAchievement(AchievementType.KILL_CHAMPION);
        }
        else if (CurrentGameData.ChampionsSlain == Constants.Achievements.ChampionsToKill)
        {
            AchievementManager.UnlockAchievement(AchievementType.KILL_MANY_CHAMPIONS);
        }
    }

    public Projectile FireProjectile(GameObject projectileObj, Vector3 pos, Vector3 dir, Vector3 forwardDir, Transform muzzleFlareParent, AttackerType attackerType, float speed, bool playFireSound = true, float damageMultiplier = 1f)
    {
        // A fresh instance under ProjectileHolder, initiated and fired in one call.
        Projectile newProjectile = Instantiate(projectileObj, ProjectileHolder.transform).GetComponent<Projectile>();
        newProjectile.InitiateAndFire(this, pos, dir, forwardDir, muzzleFlareParent, attackerType, speed, playFireSound, damageMultiplier);
        return newProjectile;
    }

    public Projectile FirePooledProjectile(PooledProjectileType projectileType, Vector3 pos, Vector3 dir, Vector3 forwardDir, Transform muzzleFlareParent, AttackerType attackerType, float speed = 0f, bool playFireSound = true, float damageMultiplier = 1f)
    {
        // The type needs a pool in ProjectilePoolDictionary, or the indexer throws
        // KeyNotFoundException; an exhausted pool returns null and nothing fires.
        Projectile newProjectile = ProjectilePoolDictionary[projectileType].PullProjectile();
        if (newProjectile != null)
        {
            newProjectile.Fire(pos, dir, forwardDir, muzzleFlareParent, attackerType, speed, playFireSound, damageMultiplier);
        }
        return newProjectile;
    }
    public Projectile FirePooledProjectile(PooledProjectileType projectileType, Vector3 pos, Vector3 dir, Vector3 forwardDir, Transform muzzleFlareParent, AttackerType attackerType, float speed, bool playFireSound, Collider[] ignoreColliderArray, float damageMultiplier = 1f)
    {
        Projectile newProjectile = ProjectilePoolDictionary[projectileType].PullProjectile();
        if (newProjectile != null)
        {
            // Ignore colliders are set before Fire so the projectile skips them from its first
            // step.
            newProjectile.SetupIgnoreCollisions(ignoreColliderArray);
            newProjectile.Fire(pos, dir, forwardDir, muzzleFlareParent, attackerType, speed, playFireSound, damageMultiplier);
        }
        return newProjectile;
    }
    public LaserBeam FirePooledLaserBeam(PooledProjectileType laserBeamType, Transform connectedParent, float damageMultiplier = 1f, bool playSound = true, bool flattenPosAndDir = false, float angleOffset = 0f, List<Collider> ignoreColliderList = null)
    {
        // Laser beams share the projectile pools and come out through PullLaser.
        LaserBeam newLaserBeam = (ProjectilePoolDictionary[laserBeamType]).PullLaser();
        if (newLaserBeam != null)
        {
            newLaserBeam.Fire(connectedParent, damageMultiplier, playSound, flattenPosAndDir, angleOffset, ignoreColliderList);
        }
        return newLaserBeam;
    }
    public LaserBeam FireLaserBeam(GameObject laserBeamObj, Transform turret, AttackerType attackerType = AttackerType.Enemy, bool playSound = true)
    {
        // Created unparented and fired with no flattening, no angle offset and no ignore list.
        LaserBeam newLaserBeam = Instantiate(laserBeamObj).GetComponent<LaserBeam>();
        newLaserBeam.InitiateAndFire(this, turret, attackerType, playSound, false, 0f, null);
        return newLaserBeam;
    }

    // These are return the offset needed based on the target position *after* the shot hits it.
    // This is typically subtracted from the estimated barrel position, rather than added
    public Vector3 GetAxisOffsetBasedOnProjectileSpeed(float projectileSpeed, float distanceToTarget)
    {
        // Time of flight times camera speed. Example: CamSpeed 3, distance 6 and speed 12 give 0.5
        // s, so 1.5 times CameraAxisDir.
        return CameraAxisDir * (CamSpeed * distanceToTarget / projectileSpeed);
    }
    public Vector3 GetOffsetBasedOnProjectileSpeed(float projectileSpeed, float distanceToTarget, float additionalCameraSpeed = 0f)
    {
        // The same lead along the 3D movement direction, with extra camera speed added first.
        return MainRouteData.MovementDir * ((CamSpeed + additionalCameraSpeed) * distanceToTarget / projectileSpeed);
    }

    public ChargeUpFX CreateChargeUp(GameObject chargeUpObj, Transform parent, Vector3 localOffset)
    {
        // Parented, then given zero local rotation and the local offset before BaseInitiate.
        ChargeUpFX chargeUpFX = Instantiate(chargeUpObj, parent.transform).GetComponent<ChargeUpFX>();

        chargeUpFX.transform.localEulerAngles = Vector3.zero;
        chargeUpFX.transform.localPosition = localOffset;
        chargeUpFX.BaseInitiate(this);

        return chargeUpFX;
    }

    public PooledPTFX CreatePooledPTFX(PooledPTFXType ptfxType, Vector3 pos, Quaternion rot)
    {
        // None returns null without touching the pools; an empty pool also returns null.
        if (ptfxType != PooledPTFXType.None)
        {
            PooledPTFX newPTFX = (ObjectPool.PTFXPoolDictionary[ptfxType]).PullPTFX();
            if (newPTFX != null)
            {
                newPTFX.Go(pos, rot);
            }
            return newPTFX;
        }
        return null;
    }

    public PointOfInterest ShowPointOfInterest(Transform target, float duration)
    {
        // A null target returns null. Otherwise the element is created at (0, 9999) on the stage
        // canvas and then given its target and duration.
        if (target != null)
        {
            PointOfInterest pointOfInterest = this.UISystem.CreateUIElement(this.UISystem.PointOfInterestObj, StageCanvas.transform, new Vector2(0f, 9999f), new Vector2(0.5f, 0.5f)).GetComponent<PointOfInterest>();
            pointOfInterest.SetupPointOfInterest(target, duration);
            return pointOfInterest;
        }
        return null;
    }

    public Vector3 GetStatusParticleScale(BurnHandlerStatusType statusType, int i)
    {
        // i must be 0 or 1 because both arrays hold two entries.
        if (statusType == BurnHandlerStatusType.Holy)
        {
            return HolyParticleAreaExtra[i];
        }
        return BurnOrFreezeParticleAreaExtra[i];
    }

    public Transform GetHolyOriginTrans
    {
        get
        {
            // Three origin objects are created on first use and then handed out round-robin.
            if (HolyBeamOriginObjArray == null)
            {
                HolyBeamOriginObjArray = new GameObject[3];
                for (int i = 0; i < HolyBeamOriginObjArray.Length; i++)
                {
                    GameObject newGameObject = new GameObject("holy beam origin " + i);
                    HolyBeamOriginObjArray[i] = newGameObject;
                }
            }

            // Pre-increments, so reads return index 1, 2, 0, 1 and so on; every read advances.
            HolyBeamOriginCurrent++;
            if (HolyBeamOriginCurrent == HolyBeamOriginObjArray.Length)
            {
                HolyBeamOriginCurrent = 0;
            }

            return HolyBeamOriginObjArray[HolyBeamOriginCurrent].transform;
        }
    }

    public void CreateSurfaceFire(RaycastHit hit, SurfaceFirePool surfaceFirePool)
    {
        // Placed at the hit point facing along the surface normal, and parented to the hit
        // collider so it moves with that object.
        if (SurfaceFireCheck(hit, surfaceFirePool))
        {
            SurfaceFire surfaceFire = surfaceFirePool.PullFire();
            surfaceFire.transform.position = hit.point;
            surfaceFire.transform.rotation = Quaternion.LookRotation(hit.normal);
            surfaceFire.transform.SetParent(hit.collider.transform);
            surfaceFire.Go(this);
        }
    }
    private bool SurfaceFireCheck(RaycastHit hit, SurfaceFirePool surfaceFirePool)
    {
        // Example: an active fire 0.5 from the hit point blocks the new one, while 0.7 allows it.
        foreach (SurfaceFire surfaceFire in surfaceFirePool.SurfaceFireArray)
        {
            if (surfaceFire != null && surfaceFire.IsActive && Vector3.Distance(hit.point, surfaceFire.CentralPointTrans.transform.position) < NewSurfaceFireDistanceMin)
            {
                return false;
            }
        }
        return true;
    }

    public void SpawnWeaponItem(DestroyerType destroyerType, Vector3 pos, Vector3 dir, float force, WeaponDropMovementMode movementMode, FunctionBool collectFunction)
    {
        // The three overloads differ only in which weapon table supplies the base data.
        WeaponBaseData newWeaponBaseData = CurrentGameData.DestroyerWeapons[destroyerType].BaseData;
        SpawnWeaponItemPrivate(newWeaponBaseData, pos, dir, force, movementMode, collectFunction);
    }
    public void SpawnWeaponItem(MeleeType meleeType, Vector3 pos, Vector3 dir, float force, WeaponDropMovementMode movementMode, FunctionBool collectFunction)
    {
        WeaponBaseData newWeaponBaseData = CurrentGameData.MeleeWeapons[meleeType].BaseData;
        SpawnWeaponItemPrivate(newWeaponBaseData, pos, dir, force, movementMode, collectFunction);
    }
    public void SpawnWeaponItem(AuxiliaryType auxiliaryType, Vector3 pos, Vector3 dir, float force, WeaponDropMovementMode movementMode, FunctionBool collectFunction)
    {
        WeaponBaseData newWeaponBaseData = CurrentGameData.AuxiliaryWeapons[auxiliaryType].BaseData;
        SpawnWeaponItemPrivate(newWeaponBaseData, pos, dir, force, movementMode, collectFunction);
    }
    public void SpawnModuleItem(ModuleType moduleType, Vector3 pos, Vector3 dir, float force, WeaponDropMovementMode movementMode, FunctionBool collectFunction)
    {
        // Flattened onto the camera plane and faced along the route, like the weapon drops below.
        ModuleBaseData newModuleBaseData = CurrentGameData.Modules[moduleType].BaseData;

        pos = GetFlattenedZPosition(pos, MainRouteData.ForwardDir);
        Quaternion rotation = MainRouteData.Rotation;
        ItemPickup itemWeapon = Instantiate(ReferenceHolder.ItemModuleObj, pos, rotation).GetComponent<ItemPickup>();
        itemWeapon.Initiate(null, this);
        itemWeapon.Go(pos, rotation, Vector3.zero, null, true, FindScreenType.Off);
        itemWeapon.SetModuleData(newModuleBaseData, movementMode, dir, force, collectFunction);
    }
    private void SpawnWeaponItemPrivate(WeaponBaseData weaponBaseData, Vector3 pos, Vector3 dir, float force, WeaponDropMovementMode movementMode, FunctionBool collectFunction)
    {
        // Moves the drop onto the route's depth so it appears on the play plane.
        pos = GetFlattenedZPosition(pos, MainRouteData.ForwardDir);
        Quaternion rotation = MainRouteData.Rotation;
        ItemPickup itemWeapon = Instantiate(ReferenceHolder.ItemWeaponObj, pos, rotation).GetComponent<ItemPickup>();
        itemWeapon.Initiate(null, this);
        itemWeapon.Go(pos, rotation, Vector3.zero, null, true, FindScreenType.Off);
        itemWeapon.SetWeaponData(weaponBaseData, movementMode, dir, force, collectFunction);
    }

    public ItemPickup SpawnPooledItem(PooledItemType itemType, ItemToken itemToken, Vector3 pos, Quaternion rotation, Vector3 force, FindScreenType findScreenType, bool usesNewMovementType = false, ItemMovementType movementType = ItemMovementType.Static, int itemValue = 0)
    {
        // A vigor orb in one-hit mode returns null.
        if (itemType == PooledItemType.VigorOrb && CurrentGameData.IsOneHitMode)
        {
            return null;
        }
        // A second power-up becomes an orbiter for Hellwraith without max orbiters, stays a
        // power-up for Manowar when the shield can renew, and otherwise returns null.
        if (itemType == PooledItemType.PowerUp && CurrentGameData.IsPoweredUp)
        {
            if (CurrentGameData.EquippedDestroyer == DestroyerType.Hellwraith && !Player.OrbiterController.HasMaximumOrbiters)
            {
                itemType = PooledItemType.Orbiter;
            }
            else if (CurrentGameData.EquippedDestroyer == DestroyerType.Manowar && Player.FlameShieldCanBeRenewed)
            {
                // Manowar can keep getting flame shields, so the power up is spawned as normal
            }
            else
            {
                return null;
            }
        }
        // A soul eater piece already found at index itemValue becomes a heart. In one-hit mode
        // that heart then becomes a blue heart, so the order of these checks matters.
        if (itemType == PooledItemType.SoulEaterPiece && CurrentGameData.SoulEaterPiecesFoundArray[itemValue])
        {
            itemType = PooledItemType.Heart;
        }
        if (itemType == PooledItemType.Heart && CurrentGameData.IsOneHitMode)
        {
            itemType = PooledItemType.BlueHeart;
        }
        // An exhausted pool returns null.
        ItemPickup newItemPickup = (ObjectPool.ItemDictionary[itemType]).PullItem();
        if (newItemPickup != null)
        {
            newItemPickup.Go(pos, rotation, force, itemToken, false, findScreenType, usesNewMovementType, movementType, itemValue);
            return newItemPickup;
        }
        return null;
    }

    public void SpawnEnergyOrbsInCone(int energyOrbTotal, int energyValue)
    {
        // The orbs start 1.5 units ahead of the player along its facing.
        SpawnEnergyOrbsInCone(energyOrbTotal, energyValue, Player.Position3D + Player.FacingDirV3 * 1.5f);
    }
    public void SpawnEnergyOrbsInCone(int energyOrbTotal, int energyValue, Vector3 pos)
    {
        for (int i = 0; i < energyOrbTotal; i++)
        {
            // Each orb is rotated about the route forward axis by its spaced angle plus a random
            // -10 to 10 degrees, then pushed with a force between 2.55 and 3.45.
            Vector3 forceDir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i, energyOrbTotal, 50f) + Random.Range(-10f, 10f), Player.MainRouteForward) * Player.FacingDirV3;
            float forceStart = Random.Range(0.85f, 1.15f) * 3f;
            SpawnPooledItem(PooledItemType.Energy, null, pos, Quaternion.identity, forceDir * forceStart, FindScreenType.Off, false, ItemMovementType.Static, energyValue);
        }
    }
    public void SpawnEnergyOrbsInACircle(int energyOrbTotal, int energyValue, Vector3 pos)
    {
        // Example: 8 orbs give 45 degrees per slot; a total of 0 spawns nothing.
        float ySlotDir = 360f / energyOrbTotal;

        for (int i = 0; i < energyOrbTotal; i++)
        {
            Vector3 forceDir = Quaternion.AngleAxis(Calculations.GetSpacedPosition(i, energyOrbTotal, ySlotDir), Player.MainRouteForward) * Player.MainRouteUp;
            float forceStart = Random.Range(0.85f, 1.15f) * 3f;
            SpawnPooledItem(PooledItemType.Energy, null, pos, Quaternion.identity, forceDir * forceStart, FindScreenType.Off, false, ItemMovementType.Static, energyValue);
        }
    }
    public void GainModule(ModuleType moduleType, FunctionBool collectedFunction)
    {
        // Does nothing when the player is dead. The menu's data and callback are set before it
        // opens.
        if (Player.IsAlive)
        {
            MenuNewModule menuNewModule = this.UISystem.MenuDictionary[MenuType.NewModule].GetComponent<MenuNewModule>();
            menuNewModule.ModuleData = CurrentGameData.Modules[moduleType];
            menuNewModule.ItemCollectedFunction = collectedFunction;
            this.UISystem.OpenMenu(MenuType.NewModule, false);
        }
    }

    public void ActivateXylasRage(bool com)
    {
        this.Player.ModuleManager.ActivateXylasRageExternal(com);
    }

    public void PlayerDefeated(float fadeOutDelay, float fadeDuration = 0.6f, bool fadeOutUseScaledTime = true)
    {
        // The scene later reloads with the StageStartType set in Awake, so a death restarts from
        // the last checkpoint.
        this.UISystem.MenuBusy = true; // Prevents pausing. Will also prevent selecting rune upgrades
        StartCoroutine(RoutineAfterDeathWait(fadeOutDelay, fadeDuration, fadeOutUseScaledTime));
    }

    IEnumerator RoutineAfterDeathWait(float fadeOutDelay, float fadeDuration, bool fadeOutUseScaledTime)
    {
        // Real-time wait, so slowdowns and a zero time scale do not stretch the delay.
        yield return new WaitForSecondsRealtime(fadeOutDelay);
        this.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, fadeDuration, fadeOutUseScaledTime, new FaderFunction(FadedOut)));
    }

    void FadedOut(Fader fader)
    {
        LastCheckpointGo(null);
    }

    public Vector3 GetCamConnectedPosition(Vector3 pos)
    {
        // Example: a point 2 units right and 1 up from the route point gives (2, 1, 0).
        Vector3 offset = pos - RoutePosition;
        float xPos = Vector3.Dot(MainRouteData.RightDir, offset);
        float yPos = Vector3.Dot(MainRouteData.UpDir, offset);
        return new Vector3(xPos, yPos);
    }

    public Vector3 GetPosition3D(Vector3 pos2D)
    {
        // Inverse of GetCamConnectedPosition for a point on the camera plane.
        return MainRouteData.Position + (MainRouteData.RightDir * pos2D.x) + (MainRouteData.UpDir * pos2D.y);
    }
    public Vector3 GetPosition3DFromAxisPos(Vector3 axisPos)
    {
        // Depth comes from AxisPosition.z, so the rebuilt point lies at the camera plane's depth.
        return MainRouteData.RightDir * axisPos.x + MainRouteData.UpDir * axisPos.y + MainRouteData.ForwardDir * AxisPosition.z;
    }
    public Vector3 GetFlattenedZPosition(Vector3 pos, Vector3 forward)
    {
        // Example: forward (0,0,1), route z 10 and point z 7 give a distance of 3, so the point
        // moves to z 10.
        float distance = Vector3.Dot(forward, MainRouteData.Position - pos);
        return pos + forward * distance;
    }
    public Vector3 GetFlattenedZDir(Vector3 dir, Vector3 forward)
    {
        // Removes the forward component and normalizes; a direction parallel to forward comes out
        // as the zero vector.
        float dot = Vector3.Dot(forward, dir);
        return (dir - forward * dot).normalized;
    }

    public float GetZDotToPlane(Vector3 pos)
    {
        // Signed depth from the camera plane: positive ahead along the route forward, negative
        // behind.
        return Vector3.Dot(MainRouteData.ForwardDir, pos - RoutePosition);
    }

    public WorldCanvas CreateWorldCanvas(WorldCanvasConnectionType worldCanvasConnectionType)
    {
        WorldCanvas newWorldCanvas = Instantiate(ReferenceHolder.WorldCanvasObj).GetComponent<WorldCanvas>();
        newWorldCanvas.Initiate(this, worldCanvasConnectionType);

        return newWorldCanvas;
    }

    public Vector3 GetDotToPlayer(Vector3 origin, Vector3 rightDir, Vector3 upDir)
    {
        // Negated so the result points from origin toward the player: an origin 3 right of the
        // player gives (-3, 0, 0).
        Vector3 offset = origin - Player.Position3D;
        float right = Vector3.Dot(rightDir, offset);
        float up = Vector3.Dot(upDir, offset);
        return new Vector3(-right, -up);
    }
    public Vector3 GetDotToCamera(Vector3 origin)
    {
        // Same as GetDotToPlayer but measured against the camera focus point on the route axes.
        Vector3 offset = origin - CamStage.FocusPoint;
        float right = Vector3.Dot(MainRouteData.RightDir, offset);
        float up = Vector3.Dot(MainRouteData.UpDir, offset);
        return new Vector3(-right, -up);
    }

    public Vector3 GetAxisPos(Vector3 pos3D, Vector3 up, Vector3 right)
    {
        // Projects the raw position, not an offset from the route, onto the given axes.
        float xPos = Vector3.Dot(right, pos3D);
        float yPos = Vector3.Dot(up, pos3D);
        return new Vector3(xPos, yPos, 0f);
    }

    public float GetScreenPosY(float screenY)
    {
        CamExtensionData camExtensionData = CamRouteData.CamExtensionData;
        // Example: with centre, percent and radius all 0, a screenY of 1 gives 5.34375.
        return camExtensionData.ScreenYCentre + (camExtensionData.ScreenPercentYCentre) + screenY * (5.34375f + camExtensionData.ScreenYRadius);
    }
    public Vector2 GetScreenPos(Vector2 baseScreenPos)
    {
        // x is scaled by 9.5; y goes through GetScreenPosY.
        return new Vector2(baseScreenPos.x * 9.5f, GetScreenPosY(baseScreenPos.y));
    }

    public void PausePressed()
    {
        if (IsPaused)
        {
            // Unpausing needs a non-busy menu that accepts it, and the camera is restored only
            // when it does.
            if (this.UISystem.MenuBusy == false)
            {
                if (this.UISystem.MenuCurrent.UnpausePressed())
                {
                    CamBase.transform.position = SavedCamPosition;
                    CamBase.transform.rotation = SavedCamRotation;
                }
            }
        }
        else
        {
            // Pausing needs no open menu, PausingIsAllowed and a non-busy menu system. The time
            // scale goes to 0, audio pauses and the camera pose is saved.
            if (this.UISystem.MenuActive == false && PausingIsAllowed && !this.UISystem.MenuBusy)
            {
                IsPaused = true;
                TimeScale = 0;
                AudioListener.pause = true;
                this.UISystem.OpenMenu(MenuType.Pause, false);
                this.SoundPlayer.PlayUISound(this.SoundPlayer.CommonSounds.UIPauseSound);
                SavedCamPosition = CamBase.transform.position;
                SavedCamRotation = CamBase.transform.rotation;
            }
        }
    }
    /// <summary>
    /// Pauses time without the pause menu, audio pause or camera save.
    /// </summary>
    public void PausePressedOtherMenu()
    {
        IsPaused = true;
        TimeScale = 0;
    }

    public void ResumeGame()
    {
        this.UISystem.MenuCurrent = null;
        this.UISystem.MenuBusy = false;
        // Restores the time scale recorded before the pause instead of assuming 1.
        TimeScale = RecordedTimeScale;
        AudioListener.pause = false;
        IsPaused = false;
    }

    public void LastCheckpointPressed()
    {
        // The start type is set before the fade so the reload restarts from the checkpoint.
        CurrentGameData.StageStartType = StageStartType.RestartFromCheckpoint;
        this.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 0.6f, false, new FaderFunction(LastCheckpointGo)));
    }

    public void JumpToStagePressed(int i)
    {
        CurrentGameData.StageStartType = StageStartType.EnteringNewStage;
        // The scene index is offset by FirstStageOffset, and EnteringNewStage makes the next Awake
        // snapshot fresh game data.
        JumpToScene(Constants.Scenes.FirstStageOffset + i, FadeSpeedType.Normal);
    }

    // USED TO JUMP TO CHECKPOINT FROM LEVEL SELECT
    public void JumpToCheckpointPressed(int cp)
    {
        CurrentGameData.StageStartType = StageStartType.JumpToCheckpoint;
        this.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 0.6f, false, new FaderFunction(LastCheckpointGo)));
        // Set after the fader is created but before its callback reloads the scene, so the next
        // Awake sees the new checkpoint.
        CurrentGameData.CheckpointCurrent = cp;
    }

    void LastCheckpointGo(Fader fader)
    {
        // Reloads the current scene; the next Awake rebuilds everything from StageStartType and
        // CheckpointCurrent.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void RestartStagePressed()
    {
        this.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 0.6f, false, new FaderFunction(RestartStageGo)));
    }
    void RestartStageGo(Fader fader)
    {
        // Set when the fade finishes: the next Awake restores the start-of-stage snapshot, and
        // checkpoint -1 makes SpawnPlayer run the intro.
        CurrentGameData.StageStartType = StageStartType.RestartStage;
        CurrentGameData.CheckpointCurrent = -1;
        LastCheckpointGo(null);
    }

    public void BossExplode(Vector3 orbSpawnPoint)
    {
        // Scatters the boss's energy orbs in a circle, then plays bloom, a white flash and a
        // slowdown.
        SpawnEnergyOrbsInACircle(Constants.EnergyOrbTotalFromBoss, Constants.Player.EnergyPerOrbNormal, orbSpawnPoint);
        CreateStandardBloomExplosion();
        CreateFlashFade(FaderColour.White, 0.5f, 0.25f);
        DramaticSlowDown();
    }

    public void CreateStandardBloomExplosion()
    {
        CamStage.CamFX.BloomExplosion(new BloomExplosionData(12f, 6f, 0.2f, 0.5f, 1f, BloomColourType.White));
    }

    public void DramaticSlowDown(float holdTime = 0.85f)
    {
        StartCoroutine(RoutineDramaticSlowDown(holdTime));
    }
    IEnumerator RoutineDramaticSlowDown(float holdTime)
    {
        // Drops to 0.15 time scale, holds in real seconds so the hold is not stretched by the
        // slowdown, then returns to 1.
        SetTimeScale(0.15f, 0.3f);
        yield return new WaitForSecondsRealtime(holdTime);
        SetTimeScale(1f, 0.6f);
    }

    public void FocusOnLandingPad(LandingPadToken landingPad)
    {
        // Stops the route and hides the HUD; TakeOffFromLandingPad reverses this.
        LandingPadCurrent = landingPad;
        IsRunning = false;
        this.MainRouteTraveller.StopInstantly();
        PlayerHUD.HideHUD();
    }
    public void SetRouteToDistanceFromLandingPadOrNewWeapon(float distanceAlongRoute, RouteSpline newRoute)
    {
        // When the route changes, the old route's explored flag is cleared and NewRoute runs
        // instantly; the traveller is moved to the distance either way.
        DistanceAlongRoute = distanceAlongRoute;
        RouteSpline currentRoute = MainRouteTraveller.RouteCurrent;
        if (currentRoute != newRoute)
        {
            MainRouteTraveller.RouteCurrent = newRoute;
            currentRoute.HasAlreadyBeenExplored = false; // Treat as things are newly entering view to a new route
            NewRoute(currentRoute, newRoute, true);
        }
        MainRouteTraveller.UpdateRoutePosition(distanceAlongRoute);
    }
    public void TakeOffFromLandingPad(bool useLandingPad)
    {
        PlayerHUD.ShowHUD();
        // Uses the pad only when one is current and useLandingPad is true; otherwise it simply
        // restores movement over 1.5 s.
        if ((LandingPadCurrent != null) & useLandingPad)
        {
            if (!LandingPadCurrent.StopRouteMovement)
            {
                // Y-axis pads push the distance 2 units forward before movement resumes.
                if (LandingPadCurrent.IsOnYAxis)
                {
                    DistanceAlongRoute += 2f;
                    DistanceAlongRoute = MainRouteTraveller.UpdateRoutePosition(DistanceAlongRoute);
                }
                RestoreRouteMovement(1.5f);
            }
            else
            {
                RestoreIsRunningWithoutMovement();
            }
            LandingPadCurrent.LandingPad.TakeOffFromLandingPad();
            TriggerLandingPadExitSave();

            // Standard returns at speed 3.5 over 5 s and SlightlyFaster at 4.25 over 7 s, between
            // the pad's distance and that distance plus ReturnToActionDistance.
            if (LandingPadCurrent.ReturnToActionSpeed != LandingPadToken.ReturnToActionSpeedType.Off)
            {
                float returnToActionSeconds = 0;
                switch (LandingPadCurrent.ReturnToActionSpeed)
                {
                    case LandingPadToken.ReturnToActionSpeedType.Standard:
                        ReturnToActionCamSpeed = 3.5f;
                        returnToActionSeconds = 5f;
                        break;
                    case LandingPadToken.ReturnToActionSpeedType.SlightlyFaster:
                        ReturnToActionCamSpeed = 4.25f;
                        returnToActionSeconds = 7f;
                        break;
                }
                MainRouteTraveller.ReturnToAction(LandingPadCurrent.DistanceAlongRoute, LandingPadCurrent.DistanceAlongRoute + LandingPadCurrent.ReturnToActionDistance, returnToActionSeconds);
            }
        }
        else
        {
            RestoreRouteMovement(1.5f);
        }
    }
    public void TriggerLandingPadExitSave()
    {
        // Saves once per tag, then clears it.
        if (LandingPadExitTaggedForSaving)
        {
            GameSaver.SaveGame(SaveType.Game);
            LandingPadExitTaggedForSaving = false;
        }
    }

    public void CreateEquipmentMenuOnLandingPad()
    {
        bool openEquipmentMenu = true;
        bool showTutorial = true;

        // Tutorials show only when NewGameCurrent is 0 and replace the equipment menu that time;
        // the progress value is saved so each tutorial shows once.
        if (CurrentGameData.NewGameCurrent == 0 & showTutorial)
        {
            bool showingTutorial = false;
            if (CurrentGameData.TutorialProgress < 1)
            {
                // Blood metal: Space pads with Id 3 or more, or Ruins pads with Id 1 or more in
                // the listed limited-stage modes.
                if (this.StageType == StageType.Space && LandingPadCurrent.Id >= 3)
                {
                    showingTutorial = true;
                }
                else if (this.StageType == StageType.Ruins && LandingPadCurrent.Id >= 1)
                {
                    if (this.ReleaseModeData.LimitedStageMode == LimitedStageType.Stage2Only || this.ReleaseModeData.LimitedStageMode == LimitedStageType.CanChooseFromLimitedSelection)
                    {
                        showingTutorial = true;
                    }
                }
            }
            if (showingTutorial)
            {
                CurrentGameData.TutorialProgress = 1;
                this.UISystem.OpenMenu(MenuType.BloodMetalTutorial, false);
                openEquipmentMenu = false;
                GameSaver.SaveGame(SaveType.EquipmentOnly);
            }
            else if (this.StageType >= StageType.Ocean && CurrentGameData.TutorialProgress < 2)
            {
                CurrentGameData.TutorialProgress = 2;
                this.UISystem.OpenMenu(MenuType.BloodShatterTutorial, false);
                openEquipmentMenu = false;
                GameSaver.SaveGame(SaveType.EquipmentOnly);
            }
        }

        if (openEquipmentMenu)
        {
            this.UISystem.OpenMenu(MenuType.LandingPad, false);
        }
    }

    /// <summary>
    /// Timers are updated every frame in Update while the stage can update.
    /// </summary>
    public void AddStageTimer(StageTimer stageTimer)
    {
        StageTimerList.Add(stageTimer);
    }

    public void EnemyWaveDestroyed(Entity lastEntityInWave)
    {
        // Tutorial waves give nothing.
        if (this.StageType != StageType.Tutorial)
        {
            CurrentGameData.AddToBloodMetalValue(Constants.WaveDestructionBloodMetalBonus, true, true);
            CurrentGameData.WavesDestroyed++;
            PlayerHUD.SendBloodMetalMessage(BloodMetalMessageType.WaveDestroyed);

            OrbitalDropWaveDestructionCount++;
            // The counter keeps rising while Hellwraith is at max orbiters and resets only on a
            // drop, so a later wave can drop an orbiter at once.
            if (CurrentGameData.EquippedDestroyer == DestroyerType.Hellwraith && OrbitalDropWaveDestructionCount >= OrbitalDropWaveDestructionTotal && !Player.OrbiterController.HasMaximumOrbiters)
            {
                // The drop is flattened using the last entity's own forward rather than the
                // route's.
                Vector3 pos = GetFlattenedZPosition(lastEntityInWave.CentralPoint, lastEntityInWave.PersonalForward);
                SpawnPooledItem(PooledItemType.Orbiter, null, pos, Quaternion.identity, Vector2.zero, FindScreenType.On);
                OrbitalDropWaveDestructionCount = 0;
            }
        }
    }
    public void RemoveVGuardChampion()
    {
        if (VGuardChampion != null)
        {
            VGuardChampion.RemoveInstantly();
        }
    }
    public void AddToAchievementCounter()
    {
        // Equality checks unlock each achievement once, at the exact total; Ocean and Fortress
        // unlock the same achievement.
        AchievementCounter++;

        switch (this.StageType)
        {
            case StageType.Ruins:
                if (AchievementCounter == Constants.Achievements.WheelTotal)
                {
                    AchievementManager.UnlockAchievement(AchievementType.DESTROY_ALL_WHEELS);
                }
                break;

            case StageType.Ocean:
                if (AchievementCounter == Constants.Achievements.MegashipBlockTotal_Ocean)
                {
                    AchievementManager.UnlockAchievement(AchievementType.DESTROY_MEGASHIP_BLOCKS);
                }
                break;

            case StageType.Fortress:
                if (AchievementCounter == Constants.Achievements.MegashipBlockTotal_Fortress)
                {
                    AchievementManager.UnlockAchievement(AchievementType.DESTROY_MEGASHIP_BLOCKS);
                }
                break;
        }
    }
    public void FinishStage()
    {
        Player.EnableAssistants(false);

        // Tutorials skip the completion menu and go straight to the next scene with the menu
        // marked busy.
        if (this.StageType != StageType.Tutorial)
        {
            this.UISystem.OpenMenu(MenuType.StageComplete, false);
            // The no-damage achievement needs a difficulty other than Easy.
            if (this.CurrentGameData.DifficultyLevel != DifficultyType.Easy && !this.CurrentGameData.DamageTakenCurrentStage)
            {
                AchievementManager.UnlockAchievement(AchievementType.FINISH_STAGE_NO_DAMAGE);
            }
        }
        else
        {
            UISystem.MenuBusy = true;
            GoToNextScene();
        }
    }

    //EVENT TRIGGER
    public void ET_ShowStageName()
    {
        // Shows the name for the current StageType.
        this.UISystem.TextManager.ShowStageName(this.StageType);
    }

    public void EndStage()
    {
        // Removes control, then fades to RestartStageGo, which reloads this scene as a full stage
        // restart.
        this.Player.PlayerControl.SetPlayerControl(false);
        this.UISystem.CreateFader(new FaderData(FaderColour.Black, 0f, 1f, 1.1f, false, new FaderFunction(RestartStageGo)));
    }

    /// <summary>
    /// Chosen in ChangeArea to decide which areas are disabled and enabled.
    /// </summary>
    private enum ChangeAreaType { Standard, EnteredTransition, ExitedTransition }
}
