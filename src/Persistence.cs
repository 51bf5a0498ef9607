/*
 * Sets up the long-lived game services and per-release feature flags, and holds the route-driven
 * objects of a runner stage. Persistence's Awake builds ReleaseModeData from the static
 * ReleaseMode. It then creates the input, reference, pool, sound and gore objects as its children
 * and loads settings, controls and progress through GameSaver in a fixed order. ReferenceHolder
 * supplies prefabs, weapon and module data, champion lookups and physics layer masks chosen by
 * attacker side. RouteDependant listens to RunnerStage route changes, and RouteChangeTrigger turns
 * the runner's distance along the route into a 0 to 1 weight that subclasses use to blend moods,
 * particle emission, terrain alpha or a route split. StartOfLevelEquipmentScreen opens the landing
 * pad menu before a level; once the menu closes it fades to black, sets the player up and destroys
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System.Xml.Serialization;
using System.IO;


/// <summary>
/// Feature flags chosen per release build. The constructor also writes static state (Stage.IsDebug,
/// Stage.FindAllRoutesOnStartUp, Persistence.ConsoleType), so building one has effects beyond the
/// returned value.
/// </summary>
public struct ReleaseModeData
{ 
	public bool IsConsole;
	public bool CanChangeResolution;
	public bool CanChangeFullScreen;
	public bool CanChangeFrameRate;
	public bool CanChangeGraphicsQuality;

	public bool StartWithAllWeapons;
	public bool StartWithAllModules;

	public LimitedStageType LimitedStageMode;
	public int StageLimitMin;
	public int StageLimitMax;

	public bool IsUsingDebug;
	public bool UsesDemoSaveFolder;

	public bool IsDemo;
	/// <summary>
	/// Derived rather than stored: true only when IsDemo is set and GameFormat is Steam, which in
	/// the constructor happens only for ReleaseModeType.SteamDemo.
	/// </summary>
	public bool IsSteamDemo { get { return IsDemo && GameFormat == GameFormatType.Steam; } }
	public bool HasWishlistLinks;

	public GameFormatType GameFormat;

	public bool CanUnlockAchievements;
	public bool CanChangeLanguage;

	/// <summary>
	/// Every field is assigned first because a struct constructor must set all fields before
	/// returning. The switch then overrides only what differs, so a release type without a case
	/// keeps the DRMFree, non-demo, non-debug defaults.
	/// </summary>
	public ReleaseModeData(ReleaseModeType releaseModeType)
	{
		IsConsole = false;

		IsDemo = false;
		StageLimitMin = 0;
		StageLimitMax = 0;

		CanChangeResolution = true;
		CanChangeFullScreen = true;
		CanChangeFrameRate = true;
		StartWithAllWeapons = false;
		StartWithAllModules = false;
		UsesDemoSaveFolder = false;

		CanChangeLanguage = true;
		CanChangeGraphicsQuality = true;
		LimitedStageMode = LimitedStageType.Off;
		HasWishlistLinks = false;
		GameFormat = GameFormatType.DRMFree;
		CanUnlockAchievements = false;

		// Reset here and reassigned from IsUsingDebug at the end, so the static flag matches the
		// last ReleaseModeData built.
		Stage.IsDebug = false;
		IsUsingDebug = false;

		switch (releaseModeType)
		{
			case ReleaseModeType.Debug:
				{
					IsUsingDebug = true;
					break;
				}
			case ReleaseModeType.Beta:
				{
					// Only this case and SteamDemo touch FindAllRoutesOnStartUp, and only to turn
					// it off; other release types leave whatever value Stage already holds.
					Stage.FindAllRoutesOnStartUp = false;
					break;
				}
			case ReleaseModeType.Switch:
				{
					IsConsole = true;
					// The only case that marks a console, which lets the check after the switch
					// lock the graphics and display options.
					Persistence.ConsoleType = ConsoleType.Switch;
					break;
				}
			case ReleaseModeType.DemoQuaroRix:
				{
					IsUsingDebug = true;

					IsDemo = true;

					StageLimitMax = 5;
					break;
				}
			case ReleaseModeType.IndieLand:
				{
					IsDemo = true;
					LimitedStageMode = LimitedStageType.CanChooseFromLimitedSelection;
					StageLimitMax = 3;
					break;
				}
			case ReleaseModeType.DevGAMM:
				{
					IsDemo = true;
					LimitedStageMode = LimitedStageType.CanChooseFromLimitedSelection;
					// Together with the limited selection mode this gives a stage range of 1 to 2,
					// whereas IndieLand keeps the minimum at 0 with a maximum of 3.
					StageLimitMin = 1;
					StageLimitMax = 2;
					UsesDemoSaveFolder = true;
					break;
				}
			case ReleaseModeType.GOG:
			// Both GOG types share one body, and the inner check adds debug only for GOGDebug. The
			// Steam pair below follows the same pattern.
			case ReleaseModeType.GOGDebug:
				{
					GameFormat = GameFormatType.GOG;

					CanUnlockAchievements = true;

					if (releaseModeType == ReleaseModeType.GOGDebug)
					{
						IsUsingDebug = true;
					}
					break;
				}
			case ReleaseModeType.Steam:
			case ReleaseModeType.SteamDebug:
				{
					GameFormat = GameFormatType.Steam;

					CanUnlockAchievements = true;

					if (releaseModeType == ReleaseModeType.SteamDebug)
					{
						IsUsingDebug = true;
					}
					break;
				}
			// A Steam demo cannot unlock achievements: CanUnlockAchievements stays false here, and
			// only the full GOG and Steam types set it.
			case ReleaseModeType.SteamDemo:
				{
					IsDemo = true;

					HasWishlistLinks = true;
					GameFormat = GameFormatType.Steam;

					LimitedStageMode = LimitedStageType.Stage2Only;

					UsesDemoSaveFolder = true;

					Stage.FindAllRoutesOnStartUp = false;
					StageLimitMax = 2;

					break;
				}
		}

		// Runs after the switch so that no case can undo the console lock; only
		// ReleaseModeType.Switch reaches the body.
		if (IsConsole)
		{
			CanChangeGraphicsQuality = false;
			CanChangeResolution = false;
			CanChangeFullScreen = false;
			CanChangeFrameRate = false;
		}

		Stage.IsDebug = IsUsingDebug;
	}

	  
}


/// <summary>
/// Root service object kept across scene loads. Awake dereferences the serialized CurrentGameData,
/// RenderTextureManager, GameSaver, AchievementManager and XMLReader references, so they must be
/// set on the object before it wakes.
/// </summary>
public class Persistence : MonoBehaviour
{
	public CurrentGameData CurrentGameData;
	public RenderTextureManager RenderTextureManager;
	public GameSaver GameSaver;
	public AchievementManager AchievementManager;
	public XMLReader XMLReader;

	public static ConsoleType ConsoleType = ConsoleType.PC;

	/// <summary>
	/// Read in Awake to build ReleaseModeData; changing it afterwards does not rebuild the flags.
	/// </summary>
	public static ReleaseModeType ReleaseMode = ReleaseModeType.Steam;

	public ReleaseModeData ReleaseModeData { get; set; }
	public ReferenceHolder ReferenceHolder { get; set; }

	public PlayerInputManager InputManager { get; set; }
	public GoreManager GoreManager { get; set; }
	public SoundPlayer SoundPlayer { get; set; }
	public ObjectPoolManager ObjectPool { get; set; }

	public AxisDictionary AxisDictionary { get; set; }




	public void Initiate()
	{
		
	}

	void Awake()
	{
		name = "Persistence";

		// Children of this root survive scene loads along with it, which is why each service
		// created below is parented to this transform.
		DontDestroyOnLoad(gameObject);

		RenderTextureManager.Initiate();

		InputManager = GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Input Manager")).GetComponent<PlayerInputManager>();
		InputManager.transform.SetParent(transform);

		InputManager.Initiate(this);

		GameSaver.Initiate(this);
		// Built after GameSaver.Initiate and before any load, so the flags and the static debug
		// state are in place when settings, controls and progress are read.
		ReleaseModeData = new ReleaseModeData(Persistence.ReleaseMode);

		AchievementManager.Initiate();

		XMLReader.Initiate(this);

		// Settings load first, so the two StaticGameData calls below run after the saved settings
		// are in place.
		GameSaver.LoadGame(SaveType.Settings);

		StaticGameData.ApplyVSync();
		StaticGameData.UpdateFrameRate();

		GameSaver.LoadGame(SaveType.Controls);

		// AxisDictionary is taken from the input manager's own object, so it needs the
		// InputManager created above and the controls loaded just before.
		AxisDictionary = InputManager.GetComponent<AxisDictionary>();
		AxisDictionary.Initiate();

		ReferenceHolder = GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Reference Holder")).GetComponent<ReferenceHolder>();
		ReferenceHolder.transform.SetParent(transform);

		ReferenceHolder.Initiate();

		// The pool prefab comes from ReferenceHolder.PoolObj, so this must follow the holder's
		// creation and Initiate. It is instantiated directly rather than through
		// GameObjectFactory.
		ObjectPool = GameObject.Instantiate(ReferenceHolder.PoolObj).GetComponent<ObjectPoolManager>();
		ObjectPool.transform.SetParent(transform);
		ObjectPool.Initiate();

		// Game data is initiated with the reference holder before overall progress loads, and
		// unlock progress is recomputed only after that load.
		CurrentGameData.Initiate(ReferenceHolder, this);
		GameSaver.LoadGame(SaveType.OverallProgress);
		CurrentGameData.UpdateUnlockProgress();

		SoundPlayer = GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Sound Player")).GetComponent<SoundPlayer>();
		SoundPlayer.transform.SetParent(transform);

		SoundPlayer.Initiate();

		GoreManager = GameObjectFactory.CreatePrefab(ResourcePath.ForUIPrefab("Gore Manager")).GetComponent<GoreManager>();
		GoreManager.transform.SetParent(transform);
		GoreManager.Initiate(this);

		UpdateMousePointerVisibility();
    }

	/// <summary>
	/// Restarts the check by name, so repeated calls leave a single pending RoutinePointerCheck;
	/// the string in ROUTINE_POINTER_CHECK must match the method name for Stop and Start to find
	/// it.
	/// </summary>
	public void UpdateMousePointerVisibility()
    {
		StopCoroutine(ROUTINE_POINTER_CHECK);
		StartCoroutine(ROUTINE_POINTER_CHECK);
	}

	private const string ROUTINE_POINTER_CHECK = "RoutinePointerCheck";

	/// <summary>
	/// Waits eight frames before reading Screen.fullScreenMode, then hides the cursor in either
	/// full-screen mode and shows it in windowed modes. Example: a call made right after switching
	/// to FullScreenMode.Windowed shows the cursor on the eighth frame after.
	/// </summary>
	private IEnumerator RoutinePointerCheck()
    {
		int frameCounter = 0;

		while (frameCounter < 8)
        {
			frameCounter++;
			yield return null;
        }

		if (Screen.fullScreenMode == FullScreenMode.FullScreenWindow
			|| Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
        {
			Cursor.visible = false;
		}
        else
        {
			Cursor.visible = true;
		}
	}
}

public class PolyFixer : MonoBehaviour
{
	public string StringContained;

	public bool Locked = true;
}

/// <summary>
/// Inspector-assigned prefabs and data plus derived lookups. Initiate must run before the layer
/// masks, hit lists, DamageTypes or ChampionObjDictionary are read, because these are filled only
/// there.
/// </summary>
public class ReferenceHolder : MonoBehaviour
{
	public GameObject UISystemObj;

	public GameObject StageCanvasObj;
	public GameObject WorldCanvasObj;
	public GameObject SoundLooperObj;
	public GameObject UpgradeSequenceObj;
	public GameObject BloodShatterSequenceObj;
	public GameObject PoolObj;
	public GameObject SwordClashColliderObj;
	public GameObject PlayerObj;
	public GameObject TestOrbObj;
	public GameObject RankIconObj;
	public GameObject PlayerHUDObj;
	public GameObject PlayerHUDTherionObj;
	

	public GameObject BlockPTFXObj;
	public GameObject ParryPTFXObj;
	public GameObject CriticalHitPTFXObj;

	public GameObject SwordLockManagerObj;
	public GameObject StartOfLevelEquipmentScreenObj;
	public GameObject CameraPlaneObj;
	public GameObject FoundNewWeaponSequenceObj;
	
	public GameObject WaterWadeBlueObj;
	public GameObject WaterWadeRedObj;
	public GameObject WaterWadeHighSpeedObj;
	public GameObject HellwraithWhiffObj;
	public GameObject TargetMarkerObj;
	public GameObject PreExplosionObj;

	public GameObject ChampionBarricadeObj;
	public GameObject VGuardChampionObj;
	public GameObject VBlackGuardChampionObj;
	public GameObject JellyChampionObj;
	public GameObject DroneChampionObj;
	public GameObject MountedTurretChampionObj;
	public GameObject PincerTurretChampionObj;
	public GameObject ClawFighterChampionObj;
	public GameObject WalkerChampionObj;
	public GameObject SpiderChampionObj;
	public GameObject JellyWarriorChampionObj;
	public GameObject BloodFleaChampionObj;

	public GameObject ItemWeaponObj;
	public GameObject ItemModuleObj;

	public EventTrigger AllSoulsPiecesFoundEventTrigger;

	public GameObject BoostNormalObj;
	public GameObject BoostFireObj;
	public GameObject BoostIceObj;

	public WeaponBaseData HellwraithWD;
	public WeaponBaseData BringerOfMayhemWD;
	public WeaponBaseData HellhammerWD;
	public WeaponBaseData ManowarWD;
	public WeaponBaseData BringerOfLightWD;
	public WeaponBaseData SoulEaterWD;
	public WeaponBaseData BathorynWD;
	public WeaponBaseData HammerWD;
	public WeaponBaseData PlasmaSwordWD;
	public WeaponBaseData DraconisWD;
	public WeaponBaseData SwordOfCarnageWD;
	public WeaponBaseData IceAxeWD;
	public WeaponBaseData HomingMissileWD;
	public WeaponBaseData ElectroburstWD;
	public WeaponBaseData BunkerBusterWD;
	public WeaponBaseData LockOnMissileWD;

	public ModuleBaseData ItemMagnetMD;
	public ModuleBaseData ReaperMD;
	public ModuleBaseData RevengeBurstMD;
	public ModuleBaseData EnergyConverterMD;
	public ModuleBaseData CrashBurstMD;
	public ModuleBaseData HeartOfXylaMD;
	public ModuleBaseData RallyMD;
	public ModuleBaseData EnergyRefineryMD;
	public ModuleBaseData SoulOfTheTitanMD;
	public ModuleBaseData SoulOfTheBansheeMD;
	public ModuleBaseData ReflectorMD;
	public ModuleBaseData LocatorMD;

	/// <summary>
	/// Filled in Initiate with eleven champion types. A type not added there has no entry, so
	/// indexing it directly throws KeyNotFoundException.
	/// </summary>
	public Dictionary<ChampionType, GameObject> ChampionObjDictionary;

	public int LayerMaskBasicTerrain { get; set; }

	public int LayerMaskTerrain { get; set; }
	public int LayerMaskTerrainPlayer { get; set; }
	public int LayerMaskTerrainEnemy { get; set; }
	public int LayerMaskFlyingEnemy { get; set; }
	public int LayerMaskTerrainPlayerAndEnemy { get; set; }

	public int LayerMaskEnemyHit { get; set; }
	public int LayerMaskPlayerHit { get; set; }
	public int LayerMaskAllHit { get; set; }
	public int LayerMaskEnemyAndPlayerHit { get; set; }
	public int LayerMaskEnemyAndTerrainHit { get; set; }
	public int LayerMaskPlayerAndTerrainHit { get; set; }
	public int LayerMaskEnemyLineOfSight { get; set; }
	public int LayerMaskEnemyAndPlayerAndTerrainHit { get; set; }
	public int LayerMaskWater { get; set; }

	public List<int> EnemyHitLayers { get; set; }
	public List<int> PlayerHitLayers { get; set; }
	public List<int> AllHitLayers { get; set; }

	public DamageType[] DamageTypes { get; set; }

	public Dictionary<DestroyerType, WeaponBaseData> DestroyerWeaponDictionary { get; set; }
	public Dictionary<MeleeType, WeaponBaseData> MeleeWeaponDictionary { get; set; }
	public Dictionary<AuxiliaryType, WeaponBaseData> BombWeaponDictionary { get; set; }





	public void Initiate()
	{
		SetupLayerMasks();

		// Enum.GetValues returns an array typed as the enum, so the cast yields a DamageType[]
		// holding every DamageType value.
		DamageTypes = System.Enum.GetValues(typeof(DamageType)) as DamageType[];

		// A fresh dictionary is made on each call, so calling Initiate again rebuilds the lookup
		// from the current serialized fields.
		ChampionObjDictionary = new Dictionary<ChampionType, GameObject>();

		ChampionObjDictionary[ChampionType.VGuard] = VGuardChampionObj;
		ChampionObjDictionary[ChampionType.MotherJelly] = JellyChampionObj;
		ChampionObjDictionary[ChampionType.Drone] = DroneChampionObj;
		ChampionObjDictionary[ChampionType.MountedTurret] = MountedTurretChampionObj;
		ChampionObjDictionary[ChampionType.PincerTurret] = PincerTurretChampionObj;
		ChampionObjDictionary[ChampionType.Spider] = SpiderChampionObj;
		ChampionObjDictionary[ChampionType.ClawFighter] = ClawFighterChampionObj;
		ChampionObjDictionary[ChampionType.Walker] = WalkerChampionObj;
		ChampionObjDictionary[ChampionType.VBlackGuard] = VBlackGuardChampionObj;
		ChampionObjDictionary[ChampionType.JellyWarrior] = JellyWarriorChampionObj;
		ChampionObjDictionary[ChampionType.BloodFlea] = BloodFleaChampionObj;
	}

	/// <summary>
	/// Builds int bitmasks in which bit n selects Unity layer n. Shift binds tighter than |, so 1
	/// &lt;&lt; 17 | 1 &lt;&lt; 18 means (1 &lt;&lt; 17) | (1 &lt;&lt; 18). Example:
	/// LayerMaskBasicTerrain is 256, and LayerMaskTerrain adds 131072 and 262144 for a total of
	/// 393472.
	/// </summary>
	void SetupLayerMasks()
	{
		LayerMaskBasicTerrain = 1 << 8;
		LayerMaskTerrain = this.LayerMaskBasicTerrain | 1 << 17 | 1 << 18;
		// Each derived mask builds on the ones above, so this order must be kept: TerrainPlayer
		// adds bit 20 and TerrainEnemy adds bit 21 to the terrain bits 8, 17 and 18.
		LayerMaskTerrainPlayer = this.LayerMaskTerrain | 1 << 20;
		LayerMaskTerrainEnemy = this.LayerMaskTerrain | 1 << 21;
		LayerMaskTerrainPlayerAndEnemy = this.LayerMaskTerrain | 1 << 20 | 1 << 21;

		// Bits 16 and 18 are shared by every hit mask below; bit 18 is also part of
		// LayerMaskTerrain.
		int LayerMaskExtras = (1 << 18 | 1 << 16);

		this.LayerMaskEnemyHit = (1 << 26 | 1 << 17 | 1 << 14 | 1 << 13) | LayerMaskExtras;
		this.LayerMaskPlayerHit = (1 << 27 | 1 << 11 | 1 << 10) | LayerMaskExtras;
		this.LayerMaskAllHit = (1 << 27 | 1 << 26 | 1 << 17 | 1 << 14 | 1 << 13 | 1 << 11 | 1 << 10) | LayerMaskExtras;

		this.LayerMaskEnemyAndPlayerHit = (1 << 17 | 1 << 13 | 1 << 10) | LayerMaskExtras;

		// These OR basic terrain bit 8 into the hit masks, so they depend on the three hit masks
		// already being set.
		this.LayerMaskEnemyAndTerrainHit = (this.LayerMaskEnemyHit | this.LayerMaskBasicTerrain);
		this.LayerMaskPlayerAndTerrainHit = (this.LayerMaskPlayerHit | this.LayerMaskBasicTerrain);
		this.LayerMaskEnemyAndPlayerAndTerrainHit = (this.LayerMaskAllHit | this.LayerMaskBasicTerrain);

		// Combines bits 27 and 11 with LayerMaskTerrainEnemy, which already holds bits 8, 17, 18
		// and 21.
		this.LayerMaskEnemyLineOfSight = (1 << 27 | 1 << 11) | LayerMaskTerrainEnemy;

		LayerMaskFlyingEnemy = 1 << 30;

		this.LayerMaskWater = 1 << 4;

		// These index lists hold the same layers as LayerMaskEnemyHit, LayerMaskPlayerHit and
		// LayerMaskAllHit; for example, 13, 14, 26, 16, 17 and 18 match the enemy-hit bits. A
		// change to a mask needs the same change to its list.
		this.EnemyHitLayers = new List<int>();
		this.EnemyHitLayers.AddMultiple(13, 14, 26, 16, 17, 18);

		this.PlayerHitLayers = new List<int>();
		this.PlayerHitLayers.AddMultiple(10, 11, 27, 16, 18);

		this.AllHitLayers = new List<int>();
		this.AllHitLayers.AddMultiple(10, 11, 27, 13, 14, 26, 16, 17, 18);
	}

	/// <summary>
	/// Picks the targets for an attacker's side. A Player attack returns the enemy-hit list, an
	/// Enemy attack the player-hit list and Neutral the combined list. Any other value yields null,
	/// which callers must handle.
	/// </summary>
	public List<int> GetHitLayers(AttackerType attackerType)
	{
		switch (attackerType)
		{
			case AttackerType.Player:
				return EnemyHitLayers;
			case AttackerType.Enemy:
				return PlayerHitLayers;
			case AttackerType.Neutral:
				return AllHitLayers;
			default:
				return null;
		}
	}

	/// <summary>
	/// Mask counterpart of GetHitLayers with the same side mapping. An unmatched value returns 0, a
	/// mask that selects no layer in Unity physics queries.
	/// </summary>
	public int GetAttackLayerMask(AttackerType attackerType)
	{
		switch (attackerType)
		{
			case AttackerType.Player:
				return LayerMaskEnemyHit;
			case AttackerType.Enemy:
				return LayerMaskPlayerHit;
			case AttackerType.Neutral:
				return LayerMaskAllHit;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Same mapping as GetAttackLayerMask but with basic terrain bit 8 included; for example,
	/// Player gives LayerMaskEnemyAndTerrainHit.
	/// </summary>
	public int GetAttackAndTerrainLayerMask(AttackerType attackerType)
	{
		switch (attackerType)
		{
			case AttackerType.Player:
				return LayerMaskEnemyAndTerrainHit;
			case AttackerType.Enemy:
				return LayerMaskPlayerAndTerrainHit;
			case AttackerType.Neutral:
				return LayerMaskEnemyAndPlayerAndTerrainHit;
			default:
				return 0;
		}
	}
}

public class ResourcePath
{
	/// <summary>
	/// Plain concatenation around Path.AltDirectorySeparatorChar, which is '/' on the common
	/// platforms. Separators are not trimmed, so a path2 starting with '/' doubles it, and a null
	/// part becomes empty.
	/// </summary>
	public static string Combine(string path1, string path2)
    {
		return path1 + Path.AltDirectorySeparatorChar + path2;
    }

	public static string ForPlayerPrefab(string thePath)
    {
		return Combine(@"Prefabs/Player", thePath);
	}

	public static string ForEnemyPrefab(string thePath)
	{
		return Combine(@"Prefabs/Enemy", thePath);
	}

	/// <summary>
	/// Example: ForUIPrefab("Sound Player") gives "Prefabs/UI/Sound Player", the path Awake passes
	/// to GameObjectFactory.CreatePrefab.
	/// </summary>
	public static string ForUIPrefab(string thePath)
    {
		return Combine(@"Prefabs/UI", thePath);
	}

	public static string ForMaterial(string thePath)
	{
		return Combine(@"Materials", thePath);
	}
}


/// <summary>
/// Drives a mood blend from MoodFrom to MoodTo with the route weight. RoutineUpdate calls Started
/// once before the first UpdateWeight, so the transition is entered before any weight is set.
/// </summary>
public class MoodChangeTrigger : RouteChangeTrigger
{
    //VARIABLES
    public Mood MoodFrom;
    public Mood MoodTo;

    //REFERENCES
    private MoodManager MoodManager { get { return RunnerStage.MoodManager; } }

    protected override void UpdateWeight(float weight)
    {
        base.UpdateWeight(weight);
        MoodManager.SetMoodWeight(MoodFrom, MoodTo, weight);
    }

    protected override void Started()
    {
        MoodManager.EnteredMoodTransition(MoodFrom, MoodTo);
    }
}

/// <summary>
/// Per-system emission range. EmissionModule is overwritten in Initiate from PTFX, so any inspector
/// value is replaced.
/// </summary>
[System.Serializable]
public class ParticleEmissionChangeData
{
    //VARIABLES
    public ParticleSystem PTFX;
    public float EmissionStart;
    public float EmissionEnd = 100;
    public ParticleSystem.EmissionModule EmissionModule;
}

public class ParticleEmissionChangeTrigger : RouteChangeTrigger
{
    //VARIABLES
    [SerializeField] private List<ParticleEmissionChangeData> PTFXList;

    //INITIATION
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        foreach (ParticleEmissionChangeData p in PTFXList)
        {
            // The emission module is a struct, but Unity's modules write through to their particle
            // system, so setting rateOverTime on the stored copy changes the live system. Emission
            // stays at 0 until the first weight update.
            p.EmissionModule = p.PTFX.emission;
            p.EmissionModule.rateOverTime = 0;
        }
    }

    protected override void UpdateWeight(float weight)
    {
        foreach (ParticleEmissionChangeData p in PTFXList)
        {
            // Example: EmissionStart 0, EmissionEnd 100 and weight 0.4 give a rate of 40 per
            // second.
            p.EmissionModule.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(p.EmissionStart, p.EmissionEnd, weight));
        }
    }
}

/// <summary>
/// Base for triggers that map the runner's distance along the route to a weight from 0 at
/// ChangeStart to 1 at ChangeEnd. Subclasses hook in through Started, UpdateWeight and ReachedEnd.
/// </summary>
[ExecuteInEditMode]
public class RouteChangeTrigger : RouteDependant
{
    //VARIABLES
    public Area ConnectedArea;
    public RouteTraveller RouteTraveller;
    public List<RouteSpline> ExtraRoutes;
    public float ChangeStart;
    public float ChangeEnd = 10;

    public float ChangeStartRecorded;
    public float ChangeEndRecorded;

    private float MoodChangeDistance { get; set; }
    private float DistanceMultiplier { get; set; }
    private float MinimumChangeDistance { get; set; }
    private float MaximumChangeDistance { get; set; }

    public Vector3 StartRecorded;
    public Vector3 EndRecorded;

    private bool HasReachedEnd { get; set; }
    private bool HasStarted { get; set; }

    //INITIATION
    public override void Initiate(RunnerStage runnerStage)
    {
        base.Initiate(runnerStage);

        // Example with the defaults ChangeStart 0 and ChangeEnd 10: MoodChangeDistance is 10,
        // DistanceMultiplier is 0.1, and updates run while the distance lies between -1.3 and
        // 11.3. The 1.3 margin lets the clamp deliver exact 0 and 1 just outside the range.
        this.MoodChangeDistance = this.ChangeEnd - this.ChangeStart;
        this.DistanceMultiplier = 1 / MoodChangeDistance;
        this.MinimumChangeDistance = this.ChangeStart - 1.3f;
        this.MaximumChangeDistance = this.ChangeEnd + 1.3f;
    }

    /// <summary>
    /// Replaces the base behaviour, so no active-view detection runs for these triggers. When this
    /// is called on leaving, IsInActiveRoute is already false and the new coroutine ends on its
    /// first check.
    /// </summary>
    protected override void BecameInActiveRoute(bool inView, bool isInstant)
    {
        StartCoroutine(this.RoutineUpdate());
    }

    private IEnumerator RoutineUpdate()
    {
        while (this.IsInActiveRoute)
        {
            if (Stage.CanUpdate)
            {
                if (this.RunnerStage.DistanceAlongRoute >= this.MinimumChangeDistance &&
                    this.RunnerStage.DistanceAlongRoute <= this.MaximumChangeDistance)
                {
                    // Example: at distance 4 with the defaults, the weight is (4 - 0) * 0.1 = 0.4;
                    // at 11 it would be 1.1 and clamps to 1.
                    float weight = Mathf.Clamp((this.RunnerStage.DistanceAlongRoute - this.ChangeStart) * DistanceMultiplier, 0, 1);

                    // HasStarted and HasReachedEnd are never reset, so Started and ReachedEnd fire
                    // at most once for the life of the trigger.
                    if (!HasStarted)
                    {
                        Started();
                        HasStarted = true;
                    }

                    UpdateWeight(weight);

                    // ReachedEnd follows the same frame's UpdateWeight, so subclasses have already
                    // seen the final weight when it runs.
                    if (!HasReachedEnd && this.RunnerStage.DistanceAlongRoute >= ChangeEnd)
                    {
                        HasReachedEnd = true;
                        ReachedEnd();
                    }
                }
            }

            yield return null;
        }
    }

    protected virtual void Started()
    { }

    protected virtual void ReachedEnd()
    { }

    protected virtual void UpdateWeight(float weight)
    { }


}

/// <summary>
/// Shows a route splitter UI while the runner crosses the change range, then at the end activates
/// the chosen branch and links it after BaseRoute.
/// </summary>
public class RouteSplitTrigger : RouteChangeTrigger
{
    public RouteSpline BaseRoute;
    public RouteSpline UpperRoute;
    public RouteSpline LowerRoute;

    private bool HasAppeared { get; set; }
    private RouteSplitter RouteSplitter { get; set; }

    protected override void UpdateWeight(float weight)
    {
        if (!HasAppeared)
        {
            // The UI element is created on the first weight update, on the stage canvas at the
            // centre anchor, and only once because of HasAppeared.
            RouteSplitter = this.RunnerStage.UISystem.CreateUIElement(RunnerStage.UISystem.RouteSplitterObj, RunnerStage.StageCanvas.transform, Vector2.zero, new Vector2(0.5f, 0.5f)).GetComponent<RouteSplitter>();
            HasAppeared = true;
        }

        if (RouteSplitter != null)
        {
            RouteSplitter.UpdatePosition(weight, this.RunnerStage.RoutePosition, this.RunnerStage.AxisPosition, this.RunnerStage.Player.AxisPosition);
        }
    }

    /// <summary>
    /// ChosenDir equal to 1 is the upper route, anything else the lower route
    /// </summary>
    protected override void ReachedEnd()
    {
        // RouteSplitter.ReachedEnd runs before ChosenDir is read. Each branch flips the pair of
        // IsActive flags and points BaseRoute.NextRoute at the chosen route before ConnectedArea
        // refreshes its event nodes.
        RouteSplitter.ReachedEnd();

        if (RouteSplitter.ChosenDir == 1)
        {
            LowerRoute.IsActive = false;
            UpperRoute.IsActive = true;

            BaseRoute.NextRoute = UpperRoute;
            ConnectedArea.UpdateEventNodes();
        }
        else
        {
            LowerRoute.IsActive = true;
            UpperRoute.IsActive = false;

            BaseRoute.NextRoute = LowerRoute;
            ConnectedArea.UpdateEventNodes();
        }
    }
}

/// <summary>
/// Sets the alpha of each listed renderer's _Color to the weight, or to 1 - weight when
/// ForwardFadesOut is set. Example: with ForwardFadesOut and weight 0.25, alpha is 0.75.
/// </summary>
public class TerrainFadeOutTrigger : RouteChangeTrigger
{
    //VARIABLES
    public bool ForwardFadesOut = true;
    public List<MeshRenderer> MeshRendererList;

    //PROPERTIES
    private bool IsFading { get; set; }

    protected override void UpdateWeight(float weight)
    {
        base.UpdateWeight(weight);

        if (this.ForwardFadesOut)
        {
            weight = 1 - weight;
        }

        if (weight < 1 && !IsFading)
        {
            IsFading = true;
        }

        Color color = new Color(1, 1, 1, weight);

        foreach (MeshRenderer mr in MeshRendererList)
        {
            // Reading .material gives each renderer its own material instance, so a shared
            // material asset is not changed.
            mr.material.SetColor("_Color", color);
        }
    }
}

/// <summary>
/// Base for stage objects that react when the runner's current route is one of ConnectedRoutes,
/// then track whether the runner is near enough to count as in view. Initiate must run first to
/// subscribe ChangeRoute to RunnerStage.ChangeRouteEvent.
/// </summary>
public class RouteDependant : MonoBehaviour
{
    //VARIABLES
    public RouteConnected RouteConnected;
    public List<RouteSpline> ConnectedRoutes;

    public bool MeasureUsingDistanceAlongPath;
    public bool IsOnYAxis;

    private bool _IsInActiveView;

    //PROPERTIES
    protected RunnerStage RunnerStage { get; set; }
    protected SoundPlayer SoundPlayer { get { return RunnerStage.SoundPlayer; } }
    protected ReferenceHolder ReferenceHolder { get { return RunnerStage.ReferenceHolder; } }
    protected virtual bool CanComeIntoViewOnlyOnce { get { return true; } }

    private bool HasAlreadyComeIntoView { get; set; }
    protected bool IsInActiveRoute { get; set; }

    /// <summary>
    /// The setter forwards only real changes, so SetInActiveView runs once per transition rather
    /// than on every assignment.
    /// </summary>
    protected bool IsInActiveView
    {
        get
        {
            return _IsInActiveView;
        }
        set
        {
            if (value != _IsInActiveView)
            {
                _IsInActiveView = value;
                SetInActiveView(value);
            }
        }
    }



    /// <summary>
    /// Subclasses widen the view range through this value; the base adds 0 to the 9.5 threshold.
    /// </summary>
    protected virtual float ViewRadius { get { return 0; } set { } }

    //INITIATION
    public virtual void Initiate(RunnerStage runnerStage)
    {
        this.RunnerStage = runnerStage;
        this.RunnerStage.ChangeRouteEvent += ChangeRoute;
    }

    /// <summary>
    /// Entry requires the new route to be in ConnectedRoutes, the object to be inactive and not
    /// already used. With CanComeIntoViewOnlyOnce true, as in the base, a second entry onto a
    /// connected route is ignored. A change to any other route deactivates the object if it was
    /// active.
    /// </summary>
    private void ChangeRoute(RouteSpline previousRoute, RouteSpline newRoute, bool isInstant)
    {
        if (ConnectedRoutes.Contains(newRoute))
        {
            if (!IsInActiveRoute && !HasAlreadyComeIntoView)
            {
                if (CanComeIntoViewOnlyOnce)
                {
                    HasAlreadyComeIntoView = true;
                }

                IsInActiveRoute = true;
                BecameInActiveRoute(true, isInstant);
            }
        }
        else
        {
            if (IsInActiveRoute)
            {
                IsInActiveRoute = false;
                BecameInActiveRoute(false, isInstant);
            }
        }
    }

    protected virtual void BecameInActiveRoute(bool inActiveRoute, bool isInstant)
    {
        if (inActiveRoute)
        {
            StartCoroutine(RoutineActiveViewDetection());
        }
    }

    private IEnumerator RoutineActiveViewDetection()
    {
        bool hasComeIntoActiveView = false;
        // Example: with ViewRadius 0, the object comes into view once the runner is within 9.5
        // units.
        float activeDistance = 9.5f + ViewRadius;

        while (IsInActiveRoute)
        {
            if (Stage.CanUpdate)
            {
                float distance = 0;

                // By default the distance is the absolute projection of the runner-to-object
                // offset onto the main route's right direction, or onto its up direction when
                // IsOnYAxis is set. With MeasureUsingDistanceAlongPath it is the gap between the
                // two DistanceAlongRoute values.
                if (!MeasureUsingDistanceAlongPath)
                {
                    Vector3 distVec = this.RunnerStage.RoutePosition - transform.position;

                    if (!IsOnYAxis)
                    {
                        distance = Mathf.Abs(-Vector3.Dot(this.RunnerStage.MainRouteData.RightDir, distVec));
                    }
                    else
                    {
                        distance = Mathf.Abs(-Vector3.Dot(this.RunnerStage.MainRouteData.UpDir, distVec));
                    }
                }
                else
                {
                    distance = Mathf.Abs(this.RouteConnected.DistanceAlongRoute - this.RunnerStage.DistanceAlongRoute);
                }

                if (!IsInActiveView)
                {
                    if (distance <= activeDistance)
                    {
                        // hasComeIntoActiveView is local to this run, so the object enters view at
                        // most once per stay on the route.
                        if (!hasComeIntoActiveView)
                        {
                            IsInActiveView = true;
                            hasComeIntoActiveView = true;
                        }
                    }
                }
                else
                {
                    if (distance < -activeDistance)
                    {
                        IsInActiveView = false;
                    }
                }
            }

            yield return null;
        }

        // Leaving the route ends the loop and forces the view off, which calls
        // SetInActiveView(false) only if the view was on.
        IsInActiveView = false;
    }

    protected virtual void SetInActiveView(bool inActiveView)
    { }
}

public class StartOfLevelEquipmentScreen : MonoBehaviour
{
    //VARIABLES
    [SerializeField] Mood Mood;

    public const float PositionY = 10000;

    //PROPERTIES
    private RunnerStage RunnerStage { get; set; }
    private CamStage CamStage { get { return RunnerStage.CamStage; } }
    private PlayerControl PlayerControl { get { return RunnerStage.Player.PlayerControl; } }
    private UISystem UISystem { get { return RunnerStage.UISystem; } }

    private MenuLandingPad MenuLandingPad { get; set; }

    //INITIATION
    public void Go(RunnerStage runnerStage)
    {
        // RunnerStage is set first because the CamStage, PlayerControl and UISystem properties all
        // read through it.
        RunnerStage = runnerStage;

        UISystem.MenuBusy = true;

        Vector3 pos = new Vector3(0, PositionY, 0);
        transform.position = pos;

        this.Mood.Initiate(this.RunnerStage.MoodManager, this.RunnerStage);
        this.RunnerStage.MoodManager.SetInitialMood(this.Mood);

        // Gives the landing pad menu a reference to this screen before the menu is opened.
        MenuLandingPad = UISystem.MenuDictionary[MenuType.LandingPad].GetComponent<MenuLandingPad>();
        MenuLandingPad.StartOfLevelEquipmentScreen = this;

        this.PlayerControl.SetupForStartOfLevelEquipmentScreen(pos);

        this.CamStage.FixateOnLandingPad(null, true);

        StartCoroutine(RoutineGo());
    }

    private IEnumerator RoutineGo()
    {
        // Opens the menu 0.45 seconds after the camera fixates, and clears IsAtCheckpoint only
        // after OpenMenu has run.
        yield return new WaitForSeconds(0.45f);
        UISystem.OpenMenu(MenuType.LandingPad, false);
        MenuLandingPad.IsAtCheckpoint = false;
    }

    public void MenuClosed()
    {
        // Fades to black with FadeFinished as the callback and triggers the landing-pad exit save
        // at once, without waiting for the fade.
        UISystem.CreateFader(new FaderData(FaderColour.Black, 0, 1, 0.5f, true, FadeFinished));
        RunnerStage.TriggerLandingPadExitSave();
    }

    private void FadeFinished(Fader fader)
    {
        StartCoroutine(RoutineEnd(fader));
    }

    /// <summary>
    /// Runs behind the black fader. It restores the camera, sets the player up for the level and
    /// switches to the current area's mood. After 0.1 seconds it reuses the same fader to fade back
    /// and destroys this screen object last.
    /// </summary>
    IEnumerator RoutineEnd(Fader fader)
    {
        CamStage.ReturnFromLandingPad(0f, false);
        CamStage.ResetCameraOffsets();

        RunnerStage.SetupPlayerForStartOfLevel(true);
        RunnerStage.MoodManager.SetInitialMood(RunnerStage.AreaCurrent.Mood);

        yield return new WaitForSeconds(0.1f);

        fader.Fade(new FaderData(FaderColour.Black, 1, 0, 0.6f, true));

        Destroy(gameObject);
    }
}
