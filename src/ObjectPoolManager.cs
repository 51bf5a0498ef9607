/*
 * Builds and owns the pooled objects a stage needs: projectile pool prefabs, particle effect
 * pools, item pickups, enemies, surface fires and a health bar pool, all taken from Inspector
 * fields. Initiate must run first; it only fills enum-keyed dictionaries that point at those
 * fields and instantiates nothing. InitiateStage then stores the RunnerStage, makes a fresh holder
 * object and calls SetupObjectsForStage. That method resets the long-lived pools, builds the item
 * pools, starts the normal surface fire pool, and adds a shared set of effect and projectile pools
 * plus a set chosen by StageType. The Add and Remove methods let other code change that set later,
 * and the Spawning region does the instantiating, either in one frame or spread over frames by
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A Unity component whose public fields are the only source of prefabs and pool settings; every
/// dictionary below is built from these fields, so a field left unassigned in the Inspector reaches
/// the dictionaries as an empty entry.
/// </summary>
public class ObjectPoolManager : MonoBehaviour {
    // ALL POOLS ARE PLACED HERE ////
    // Projectiles
    public GameObject MiniHealthBarObj;

    /// <summary>
    /// Projectile pool prefabs. SetupProjectiles maps each one to a PooledProjectileType, and
    /// AddProjectilePool instantiates it and reads a ProjectilePool component from the copy, so
    /// each prefab needs that component for the following Initiate call to work.
    /// </summary>
    public GameObject Hellwraith1PoolObj;
    public GameObject Hellwraith2PoolObj;
    public GameObject Hellwraith3PoolObj;
    public GameObject HellwraithSideShotPoolObj;
    /// <summary>
    /// Stored under the key HellwraithWeak, not under a key matching the field name, so stage code
    /// must ask for HellwraithWeak to get this prefab.
    /// </summary>
    public GameObject HellwraithMiniPoolObj;
    public GameObject HomingSword1PoolObj;
    public GameObject HomingSword2PoolObj;
    public GameObject HomingSword3PoolObj;
    public GameObject HomingSword4PoolObj;
    public GameObject BunkerBusterPoolObj;
    public GameObject BunkerBusterZeroGPoolObj;
    public GameObject BansheeGhostPoolObj;
    public GameObject ManowarMeteor1PoolObj;
    public GameObject ManowarMeteor2PoolObj;
    public GameObject ManowarMeteorWeakPoolObj;
    public GameObject SoulEaterVisceraPoolObj;

    public GameObject HolyBeamPoolObj;
    public GameObject HolyBeamSmallPoolObj;
    public GameObject GuardShotPoolObj;
    public GameObject PurplePlasmaPoolObj;
    public GameObject PlasmaOrbPoolObj;
    public GameObject BloodSpitPoolObj;
    public GameObject JellySpitPoolObj;
    public GameObject HawkLaserPoolObj;
    public GameObject BarracksMissilePoolObj;
    public GameObject LaserSightPoolObj;
    public GameObject TankRailCannonPoolObj;
    public GameObject TetraDroneRailBeamPoolObj;
    public GameObject SkysplitterBeamPoolObj;
    public GameObject SkysplitterBeamWeakPoolObj;
    public GameObject SkysplitterMegaBeamPoolObj;
    public GameObject GatlingTurretShotPoolObj;
    public GameObject GreenPlasmaShotPoolObj;
    public GameObject AnvinHomingMissilePoolObj;
    public GameObject HomingSwarmerPoolObj;
    public GameObject MinerBeamPoolObj;
    public GameObject VGuardPlasmaBoltPoolObj;
    public GameObject VGuardMissileClusterPoolObj;
    public GameObject HiveBarbPoolObj;
    public GameObject FallingAcidPoolObj;
    public GameObject SwarmBallPoolObj;
    public GameObject PlainsDroneShotPoolObj;
    public GameObject PincerLightningStrikePoolObj;
    public GameObject PurpleHomingPlasmaPoolObj;
    public GameObject BigPurpleHomingPlasmaPoolObj;
    public GameObject GreenHomingPlasmaPoolObj;
    public GameObject YellowHomingPlasmaPoolObj;
    public GameObject StoneGolemShotPoolObj;
    public GameObject VGuardChampionShotPoolObj;
    public GameObject StoneCannonballPoolObj;
    public GameObject TycridMeteorPoolObj;
    public GameObject ShotgunPellet1PoolObj;
    public GameObject ShotgunPellet2PoolObj;
    public GameObject ShotgunPellet3PoolObj;
    public GameObject ShotgunPellet4PoolObj;
    public GameObject DroneCarrierShotPoolObj;
    public GameObject WalkerFlakMissilePoolObj;
    public GameObject GarrexSpineMissilePoolObj;
    public GameObject AATurretShotPoolObj;
    public GameObject KalmahMissilePoolObj;
    public GameObject HaloDroneLightningPoolObj;
    public GameObject HolyBallLightningPoolObj;
    public GameObject HarvesterSicklePoolObj;
    public GameObject StriderBeamPoolObj;
    public GameObject HellwraithTherionShotPoolObj;
    public GameObject BloodFleaVisceraDropPoolObj;
    public GameObject TrooperShotPoolObj;
    public GameObject TherionsFistLightningPoolObj;
    public GameObject TiamatDropDownMissilePoolObj;
    public GameObject XylaShotPoolObj;
    public GameObject AirstrikeMissilePoolObj;
    public GameObject RisingSoulFlamePoolObj;
    public GameObject ShotgunPelletWeakPoolObj;
    public GameObject WrathWormPoolObj;
    public GameObject MegashipRailShotPoolObj;
    public GameObject TitusSpirallingSwordPoolObj;
    public GameObject SpirallingGreenFlamePoolObj;
    public GameObject KykrisSpitPoolObj;
    public GameObject SkullSoulShotPoolObj;
    public GameObject SpiderBladePoolObj;
    public GameObject TempleCannonballPoolObj;
    public GameObject WalkerChampionShotPoolObj;
    public GameObject JetBikeMissilePoolObj;
    public GameObject ElectricOrbPoolObj;
    public GameObject GorgorothMissilePoolObj;
    public GameObject ResistanceFighterLaserPoolObj;

    // PTFX
    [Header("PTFX")][Space(10)][Header("PTFX: Generic")]
    public PTFXPool FallingSmoke;
    /// <summary>
    /// These effect pools, like all the PTFXPool fields below, are reached through
    /// PTFXPoolDictionary; AddPTFXPool indexes that dictionary directly, so a type has to be mapped
    /// in SetupPTFX before any stage asks for it, or the lookup throws KeyNotFoundException.
    /// </summary>
    public PTFXPool FallingBlood;
    public PTFXPool JellyEmergeSplash;
    public PTFXPool SmokePuff;

    /// <summary>
    /// The four generic explosion sizes are added by SetupObjectsForStage at every stage start,
    /// whatever the stage type.
    /// </summary>
    public PTFXPool ExplosionSmall;
    public PTFXPool ExplosionMedium;
    public PTFXPool ExplosionLarge;
    public PTFXPool ExplosionHuge;
    

    public PTFXPool JellyExplosionSmall;
    public PTFXPool JellyExplosionMedium;
    public PTFXPool JellyExplosionLarge;
    public PTFXPool DebrisExplosion;
    public PTFXPool AsteroidExplosionSmall;
    public PTFXPool AsteroidExplosionMedium;
    public PTFXPool AsteroidExplosionLarge;

    public PTFXPool GreenExplosionMedium;
    public PTFXPool GreenExplosionLarge;

    public PTFXPool WalkerChampionShotExplosion;

    public PTFXPool FlamethrowerImpactSmall;
    public PTFXPool FlamethrowerImpactMedium;
    public PTFXPool FlamethrowerImpactLarge;
    public PTFXPool EnemyFlamethrowerImpact;
    public PTFXPool AcidExplosionMedium;

    public PTFXPool MissileImpact;
    public PTFXPool PurplePlasmaImpact;
    public PTFXPool GreenPlasmaImpact;
    public PTFXPool YellowPlasmaImpact;
    public PTFXPool PurplePlasmaExplosion;
    public PTFXPool BigPurplePlasmaExplosion;
    public PTFXPool StoneExplosionTiny;
    public PTFXPool WalkerFlakMissileExplosion;
    public PTFXPool StriderBeamSurfaceExplosion;
    public PTFXPool CloseUpExplosionSmall;
    public PTFXPool CloseUpExplosionMedium;

    public PTFXPool GhostImpactSmall;
    public PTFXPool MechanicalImpact;

    public PTFXPool BigSkullBurst;
    public PTFXPool SkysplitterBeamImpact;
    public PTFXPool SkysplitterBeamImpactWeak;
    public PTFXPool SkysplitterBeamImpactMega;
    public PTFXPool ShotgunImpactMedium;
    public PTFXPool ShotgunImpactSmall;
    public PTFXPool ShotgunImpactLarge;
    public PTFXPool GoreExplosionSmall;
    public PTFXPool GoreExplosionMedium;
    public PTFXPool GoreExplosionLarge;
    public PTFXPool GoreExplosionHuge;
    public PTFXPool MeteorExplosion1;
    public PTFXPool MeteorExplosion2;
    public PTFXPool MeteorExplosionWeak;
    public PTFXPool SoulEaterCentralImpact;
    public PTFXPool AngelMissileImpact;
    public PTFXPool HolyBeamImpact;
    public PTFXPool HolyBeamSmallImpact;
    public PTFXPool BioMechExplosionSmall;
    public PTFXPool BioMechExplosionMedium;
    public PTFXPool BioMechExplosionLarge;
    public PTFXPool FrostExplosionMedium;
    public PTFXPool OrbiterImpact;


    // Splashes
    [Space(10)][Header("PTFX: Splashes")]
    public PTFXPool SlashHit;
    /// <summary>
    /// The slash and hit pools in this group are mapped in SetupPTFX alongside the other effects;
    /// only CriticalSlashHit, SwordClash and PlasmaSlashHit from it are added for every stage.
    /// </summary>
    public PTFXPool FlameSlashHit;
    public PTFXPool IceSlashHit;
    public PTFXPool PlasmaSlashHit;
    public PTFXPool XylaRageHit;
    public PTFXPool CriticalSlashHit;
    /// <summary>
    /// The four red splash pools double as the values of SplashDictionary for the stage types that
    /// SetupSplashes lists.
    /// </summary>
    public PTFXPool SplashRedSmall;
    public PTFXPool SplashRedMedium;
    public PTFXPool SplashRedLarge;
    public PTFXPool SplashRedHuge;

    public PTFXPool SplashBlueMedium;
    public PTFXPool SplashBlueLarge;
    public PTFXPool SplashBlueHuge;

    public PTFXPool SwordClash;
    public PTFXPool BurnFlames;

    public PTFXPool Frost;
    public PTFXPool Holy;





    // Items
    [Space(10)][Header("Items")]
    public ItemPool EnergyOrb;
    /// <summary>
    /// Item pools. SetupItems maps all of these, and every mapped item pool is rebuilt through
    /// InitiateItemPool at each stage start, regardless of stage type.
    /// </summary>
    public ItemPool FuelOrb;
    public ItemPool PowerUp;
    public ItemPool Heart;
    public ItemPool BlueHeart;
    public ItemPool Orbiter;
    public ItemPool VigorOrb;
    public ItemPool BloodOfValfaris;
    public ItemPool Berserk;
    public ItemPool SoulEaterPiece;

    // Enemies
    [Space(10)][Header("Enemies")]
    public EnemyPool Jelly;
    /// <summary>
    /// Stored under DroneMiner; BasicDrone below is stored under DroneBasic, and stage setup uses
    /// those key names rather than the field names.
    /// </summary>
    public EnemyPool MiningDrone;
    public EnemyPool BasicDrone;
    public EnemyPool Biter;
    public EnemyPool PlainsGrunt;
    public EnemyPool PlainsSwarm;
    public EnemyPool VGuard;
    public EnemyPool VGuardJellied;
    public EnemyPool StoneGolem;
    public EnemyPool Harvester;
    public EnemyPool PincerTurret;
    public EnemyPool MaggotTurret;
    public EnemyPool ClawFighter;
    public EnemyPool HawkFighter;
    public EnemyPool JetBike;
    public EnemyPool StormJelly;
    public EnemyPool CarriedDrone;
    public EnemyPool CityTunnelDrone;
    public EnemyPool DemonSpirit;
    public EnemyPool DragonFlame;
    public EnemyPool Acolyte;
    public EnemyPool MechPriest;
    public EnemyPool HaloDrone;
    public EnemyPool PriestBot;
    public EnemyPool Spider;
    public EnemyPool Swarmer;
    public EnemyPool JellyWarrior;
    public EnemyPool VGuardJelliedElite;
    public EnemyPool Bat;
    public EnemyPool MountedBioTurret;
    public EnemyPool ResistanceFighter;
    public EnemyPool BlackGuard;



    // SurfaceFires
    public SurfaceFirePool SurfaceFireNormal;

    // CORE: DO NOT TOUCH BELOW /////

    //Projectile object pools
    public Dictionary<PooledProjectileType, GameObject> ProjectilePoolObjDictionary { get; set; }
    /// <summary>
    /// Unlike ProjectilePoolObjDictionary above, which holds prefabs and is filled once by
    /// SetupProjectiles, this holds the live pools of the current stage. SetupObjectsForStage
    /// replaces it with an empty dictionary at each stage start; RemoveProjectilePool leaves a key
    /// with a null value, which AddProjectilePool treats like a missing key.
    /// </summary>
    public Dictionary<PooledProjectileType, ProjectilePool> ProjectilePoolDictionary { get; set; }
    /// <summary>
    /// Built once by SetupPTFX and not replaced by stage setup; the same pool objects get
    /// ResetForStartOfStage at each stage start, and their IsActive flag decides whether
    /// AddPTFXPool builds them again.
    /// </summary>
    public Dictionary<PooledPTFXType, PTFXPool> PTFXPoolDictionary { get; set; }
    /// <summary>
    /// Built once by SetupEnemies; like the effect pools, entries are reset per stage and rebuilt
    /// by AddEnemyPool only when they report not active.
    /// </summary>
    public Dictionary<PooledEnemyType, EnemyPool> EnemyPoolDictionary { get; set; }
    /// <summary>
    /// Every value here is passed to InitiateItemPool at each stage start and to ClearAllItems by
    /// ClearOutAllItems.
    /// </summary>
    public Dictionary<PooledItemType, ItemPool> ItemDictionary { get; set; }
    /// <summary>
    /// Splash pool per SplashSize for the current stage, rebuilt by SetupSplashes; it is empty for
    /// stage types that method does not list, so an indexer lookup there throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<SplashSize, PTFXPool> SplashDictionary { get; set; }
    /// <summary>
    /// Holds only the Normal key, set by SetupSurfaceFires, which SetupObjectsForStage indexes
    /// directly.
    /// </summary>
    public Dictionary<SurfaceFireType, SurfaceFirePool> SurfaceFireDictionary { get; set; }
    /// <summary>
    /// Replaced with a new HealthBarPool on every InitiateStage call.
    /// </summary>
    public HealthBarPool HealthBarPool { get; set; }

    /// <summary>
    /// The stage stored by InitiateStage; SetupObjectsForStage and the Add methods pass it on to
    /// every pool they build, so those need InitiateStage to have run.
    /// </summary>
    RunnerStage RunnerStage { get; set; }
    /// <summary>
    /// Parent for instantiated projectile pool objects; InitiateStage makes a new one named POOL
    /// HOLDER each time, and AddProjectilePool parents new pools to whichever one is current.
    /// </summary>
    GameObject PoolHolder { get; set; }

    // For the title
    public void Initiate() {
        SetupProjectiles();
        SetupEnemies();
        SetupPTFX();
        SetupItems();
        // None of these five calls reads another's dictionary, so their order among themselves
        // does not matter.
        SetupSurfaceFires();
    }

    /// <summary>
    /// Per-stage entry point. RunnerStage and PoolHolder are assigned before SetupObjectsForStage
    /// because InitiateItemPool, AddProjectilePool and the other Add methods called from it read
    /// both.
    /// </summary>
    public void InitiateStage(RunnerStage runnerStage) {
        RunnerStage = runnerStage;
        // A new holder object is made on each call, and projectile pools created for this stage
        // are parented to it.
        PoolHolder = new GameObject("POOL HOLDER");
        // The health bar pool is rebuilt for each stage from MiniHealthBarObj and the stage just
        // passed in.
        HealthBarPool = new HealthBarPool(runnerStage, MiniHealthBarObj);
        // The stage type comes from the RunnerStage just stored, so the pools built match the
        // stage being run.
        SetupObjectsForStage(runnerStage.StageType);
    }

    //Surface Fire
    public void SetupSurfaceFires() {
        // Starts from a new dictionary, so calling this again drops anything added to the old one.
        SurfaceFireDictionary = new Dictionary<SurfaceFireType, SurfaceFirePool>();
        // SetupObjectsForStage indexes this key without checking, so it must exist before any
        // stage starts.
        SurfaceFireDictionary[SurfaceFireType.Normal] = SurfaceFireNormal;
    }

    //Items
    void SetupItems() {
        // This dictionary decides which item pools exist in every stage, because
        // SetupObjectsForStage initiates each value in it.
        ItemDictionary = new Dictionary<PooledItemType, ItemPool>();
        ItemDictionary[PooledItemType.Energy] = EnergyOrb;
        ItemDictionary[PooledItemType.Fuel] = FuelOrb; 
        ItemDictionary[PooledItemType.PowerUp] = PowerUp; 
        ItemDictionary[PooledItemType.Heart] = Heart; 
        ItemDictionary[PooledItemType.BlueHeart] = BlueHeart; 
        ItemDictionary[PooledItemType.Orbiter] = Orbiter;
        ItemDictionary[PooledItemType.VigorOrb] = VigorOrb;
        ItemDictionary[PooledItemType.BloodOfValfaris] = BloodOfValfaris;
        ItemDictionary[PooledItemType.Beserk] = Berserk;
        ItemDictionary[PooledItemType.SoulEaterPiece] = SoulEaterPiece;
    }

    /// <summary>
    /// Rebuilds the pooled content for one stage and relies on Initiate having filled the
    /// dictionaries and InitiateStage having set RunnerStage and PoolHolder. Projectile pools are
    /// dropped rather than reset: the dictionary is replaced with an empty one, so every
    /// AddProjectilePool call below instantiates a fresh pool. Steps run in a fixed order: reset
    /// long-lived pools, build items and the normal surface fire, add the shared pools, add the
    /// pools for stageType, and last rebuild SplashDictionary.
    /// </summary>
    public void SetupObjectsForStage(StageType stageType) {
        //reset
        ProjectilePoolDictionary = new Dictionary<PooledProjectileType, ProjectilePool>();

        //PTFX
        foreach (PTFXPool ptfxPool in PTFXPoolDictionary.Values) {
            // The resets run before any Add call below; AddPTFXPool and AddEnemyPool skip a pool
            // that still reports IsActive, so this order decides which pools get rebuilt for the
            // new stage. Every mapped effect pool is reset, even ones the coming stage never adds.
            ptfxPool.ResetForStartOfStage();
        }

        //Enemies
        foreach (EnemyPool enemyPool in EnemyPoolDictionary.Values) {
            // Same reset for every mapped enemy pool, including types that no case below adds for
            // this stage.
            enemyPool.ResetForStartOfStage();
        }

        //items
        foreach (ItemPool itemPool in ItemDictionary.Values) {
            // Items get no IsActive check: every item pool is initiated and filled with ItemTotal
            // new pickups at every stage start, under the new stage's EnergyOrbHolder.
            InitiateItemPool(itemPool, RunnerStage);
        }

        foreach (SurfaceFirePool surfaceFirePool in SurfaceFireDictionary.Values) {
            // Surface fire pools are reset before the normal one is started on the next line.
            surfaceFirePool.ResetForStartOfStage();
        }
        // Only the Normal entry is started; its pool receives this manager, which provides
        // InitiateSurfaceFirePool and ReplenishSurfaceFire for building fires.
        SurfaceFireDictionary[SurfaceFireType.Normal].Initiate(this);

        //The following are always added + instantly spawned in 
        AddPTFXPool(PooledPTFXType.FallingSmoke);
        // Every AddPTFXPool call in this method leaves instant at its default of true, so each of
        // these pools creates all PTFXTotal copies before this method returns instead of going
        // through RoutineSpawnPTFXPool.
        AddPTFXPool(PooledPTFXType.FallingBlood);
        AddPTFXPool(PooledPTFXType.SmokePuff);

        // Shared impact and explosion effects added for every stage type; repeating one of them in
        // a stage case below does nothing because the pool then already reports IsActive.
        AddPTFXPool(PooledPTFXType.MechanicalImpact);
        AddPTFXPool(PooledPTFXType.ExplosionSmall);
        AddPTFXPool(PooledPTFXType.ExplosionMedium);
        AddPTFXPool(PooledPTFXType.ExplosionLarge);
        AddPTFXPool(PooledPTFXType.ExplosionHuge);

        AddPTFXPool(PooledPTFXType.GoreExplosionSmall);
        AddPTFXPool(PooledPTFXType.GoreExplosionMedium);
        AddPTFXPool(PooledPTFXType.GoreExplosionLarge);
        AddPTFXPool(PooledPTFXType.GoreExplosionHuge);

        AddPTFXPool(PooledPTFXType.BioMechExplosionSmall);
        AddPTFXPool(PooledPTFXType.BioMechExplosionMedium);
        AddPTFXPool(PooledPTFXType.BioMechExplosionLarge);

        AddPTFXPool(PooledPTFXType.OrbiterImpact);

        // Slash and sword effects are shared by every stage; the other slash types mapped in
        // SetupPTFX are not added here.
        AddPTFXPool(PooledPTFXType.CriticalSlashHit);
        AddPTFXPool(PooledPTFXType.SwordClash);

        AddPTFXPool(PooledPTFXType.PlasmaSlashHit);
        AddPTFXPool(PooledPTFXType.EnemyFlamethrowerImpact);

        AddPTFXPool(PooledPTFXType.MissileImpact);
        AddPTFXPool(PooledPTFXType.PurplePlasmaImpact);
        AddPTFXPool(PooledPTFXType.YellowPlasmaImpact);
        AddPTFXPool(PooledPTFXType.GreenPlasmaImpact);
        AddPTFXPool(PooledPTFXType.PurplePlasmaExplosion);
        AddPTFXPool(PooledPTFXType.BigPurplePlasmaExplosion);
        AddPTFXPool(PooledPTFXType.BurnFlames);

        // Standard pools
        AddProjectilePool(PooledProjectileType.GreenPlasmaShot);
        // Shared projectile pools, one instantiated prefab each under PoolHolder. A type added
        // again later, such as VGuardPlasmaBolt in the BattleRoom case, finds its key already set
        // and is skipped.
        AddProjectilePool(PooledProjectileType.BloodSpitShot);
        AddProjectilePool(PooledProjectileType.PlasmaOrb);
        AddProjectilePool(PooledProjectileType.GuardShot);
        AddProjectilePool(PooledProjectileType.LaserSight);
        AddProjectilePool(PooledProjectileType.VGuardPlasmaBolt);
        AddProjectilePool(PooledProjectileType.VGuardMissileCluster);
        AddProjectilePool(PooledProjectileType.VGuardChampionShot);

        // Stage-specific pools. A StageType with no case here gets only the shared pools above.
        // Every AddEnemyPool call passes true or keeps the default true, so all enemies are
        // spawned in this frame rather than by RoutineSpawnEnemies.
        switch (stageType) {
            case StageType.Tutorial:
            // Tutorial adds just two enemy types and one jelly explosion on top of the shared set.
            AddEnemyPool(PooledEnemyType.ClawFighter, true);

            // Ps
            AddPTFXPool(PooledPTFXType.JellyExplosionLarge);
            AddEnemyPool(PooledEnemyType.DroneBasic, true);
                break;
            case StageType.Space:
                // Jelly and DroneMiner are added only in this case; MinerBeam also appears in
                // BattleRoom.
                AddEnemyPool(PooledEnemyType.Jelly);
                AddEnemyPool(PooledEnemyType.DroneMiner, true);
                AddEnemyPool(PooledEnemyType.VGuardJellied);

                // projectiles
                AddProjectilePool(PooledProjectileType.MinerBeam);
                AddProjectilePool(PooledProjectileType.JellySpitShot);

                // Ps
                AddPTFXPool(PooledPTFXType.JellyExplosionSmall);
                AddPTFXPool(PooledPTFXType.JellyExplosionMedium);
                AddPTFXPool(PooledPTFXType.JellyExplosionLarge);
                AddPTFXPool(PooledPTFXType.DebrisExplosion);
                AddPTFXPool(PooledPTFXType.AsteroidExplosionSmall);
                AddPTFXPool(PooledPTFXType.AsteroidExplosionMedium);
                AddPTFXPool(PooledPTFXType.AsteroidExplosionLarge);
                break;
            case StageType.Ruins:
                // Ruins adds six enemy types; DroneBasic and ClawFighter pass true, which matches
                // the default.
                AddEnemyPool(PooledEnemyType.Biter);
                AddEnemyPool(PooledEnemyType.DroneBasic, true);
                AddEnemyPool(PooledEnemyType.MountedBioTurret);
                AddEnemyPool(PooledEnemyType.ClawFighter, true);
                AddEnemyPool(PooledEnemyType.HawkFighter);
                AddEnemyPool(PooledEnemyType.Swarmer);

                // projectiles
                AddProjectilePool(PooledProjectileType.BarracksMissile);
                AddProjectilePool(PooledProjectileType.HawkLaser);
                AddProjectilePool(PooledProjectileType.TankRailCannon);

                // PS
                AddPTFXPool(PooledPTFXType.SplashRedSmall);
                // Only the small and medium red splash effect pools are activated in this case.
                AddPTFXPool(PooledPTFXType.SplashRedMedium);
                break;
            case StageType.Plains:
                // All four Plains enemy types are added only in this case.
                AddEnemyPool(PooledEnemyType.PlainsGrunt, true);
                AddEnemyPool(PooledEnemyType.PlainsSwarm);
                AddEnemyPool(PooledEnemyType.PincerTurret);
                AddEnemyPool(PooledEnemyType.MaggotTurret);

                // HiveBarb, FallingAcidBall, SwarmBall, PlainsDroneShot, PincerLightningStrike and
                // YellowHomingPlasma are added only in this case.
                AddProjectilePool(PooledProjectileType.HiveBarb);
                AddProjectilePool(PooledProjectileType.FallingAcidBall);
                AddProjectilePool(PooledProjectileType.SwarmBall);
                AddProjectilePool(PooledProjectileType.PlainsDroneShot);
                AddProjectilePool(PooledProjectileType.PincerLightningStrike);
                AddProjectilePool(PooledProjectileType.YellowHomingPlasma);

                AddPTFXPool(PooledPTFXType.AcidExplosionMedium);
                AddPTFXPool(PooledPTFXType.AsteroidExplosionSmall);
            break;
            case StageType.Ocean:
                AddEnemyPool(PooledEnemyType.ClawFighter, true);
                AddEnemyPool(PooledEnemyType.JetBike);
                AddEnemyPool(PooledEnemyType.StormJelly);
                AddEnemyPool(PooledEnemyType.VGuard);
                AddEnemyPool(PooledEnemyType.MountedBioTurret);

                // projectiles
                AddProjectilePool(PooledProjectileType.HawkLaser);
                // Because ProjectilePoolDictionary starts empty for every stage, projectiles also
                // used by other stages, such as HawkLaser and TankRailCannon, are instantiated
                // anew for this one.
                AddProjectilePool(PooledProjectileType.PurpleHomingPlasma);
                AddProjectilePool(PooledProjectileType.TankRailCannon);
                AddProjectilePool(PooledProjectileType.MegashipRailShot);
                AddProjectilePool(PooledProjectileType.JetBikeMissile);
                AddProjectilePool(PooledProjectileType.ElectricOrb);
                AddProjectilePool(PooledProjectileType.JellySpitShot);

                // PS
                AddPTFXPool(PooledPTFXType.SplashRedSmall);
                // Ocean activates all four red splash sizes plus the three jelly explosion sizes.
                AddPTFXPool(PooledPTFXType.SplashRedMedium);
                AddPTFXPool(PooledPTFXType.SplashRedLarge);
                AddPTFXPool(PooledPTFXType.SplashRedHuge);

                AddPTFXPool(PooledPTFXType.JellyExplosionSmall);
                AddPTFXPool(PooledPTFXType.JellyExplosionMedium);
                AddPTFXPool(PooledPTFXType.JellyExplosionLarge);
            break;
            case StageType.OuterCity:
                // OuterCity and Wall share most of their enemy and projectile lists.
                AddEnemyPool(PooledEnemyType.ClawFighter);
                AddEnemyPool(PooledEnemyType.CarriedDrone);
                AddEnemyPool(PooledEnemyType.CityTunnelDrone);
                AddEnemyPool(PooledEnemyType.Harvester);
                AddEnemyPool(PooledEnemyType.MountedBioTurret);

                // projectiles
                AddProjectilePool(PooledProjectileType.PurpleHomingPlasma);
                // StriderBeam and TetraDroneRailBeam are added only in this case, together with
                // StriderBeamSurfaceExplosion below.
                AddProjectilePool(PooledProjectileType.DroneCarrierShot);
                AddProjectilePool(PooledProjectileType.WalkerFlakMissile);
                AddProjectilePool(PooledProjectileType.HarvesterSickle);
                AddProjectilePool(PooledProjectileType.StriderBeam);
                AddProjectilePool(PooledProjectileType.TetraDroneRailBeam);
                AddProjectilePool(PooledProjectileType.WalkerChampionShot);

                // PS
                AddPTFXPool(PooledPTFXType.GreenExplosionMedium);
                AddPTFXPool(PooledPTFXType.WalkerFlakMissileExplosion);
                AddPTFXPool(PooledPTFXType.StriderBeamSurfaceExplosion);
                AddPTFXPool(PooledPTFXType.WalkerChampionShotExplosion);
            break;
            case StageType.Wall:
                // Wall is the one city stage that also adds DroneBasic.
                AddEnemyPool(PooledEnemyType.ClawFighter);
                AddEnemyPool(PooledEnemyType.CarriedDrone);
                AddEnemyPool(PooledEnemyType.JetBike);
                AddEnemyPool(PooledEnemyType.CityTunnelDrone);
                AddEnemyPool(PooledEnemyType.DroneBasic);
                AddEnemyPool(PooledEnemyType.Harvester);
                AddEnemyPool(PooledEnemyType.MountedBioTurret);

                // projectiles
                AddProjectilePool(PooledProjectileType.WalkerFlakMissile);
                AddProjectilePool(PooledProjectileType.PurpleHomingPlasma);
                AddProjectilePool(PooledProjectileType.DroneCarrierShot);
                AddProjectilePool(PooledProjectileType.HarvesterSickle);
                AddProjectilePool(PooledProjectileType.JetBikeMissile);
                // XylaShot is added only in this case.
                AddProjectilePool(PooledProjectileType.XylaShot);
                AddProjectilePool(PooledProjectileType.WalkerChampionShot);

                // PS
                AddPTFXPool(PooledPTFXType.GreenExplosionMedium);
                AddPTFXPool(PooledPTFXType.WalkerFlakMissileExplosion);
                AddPTFXPool(PooledPTFXType.WalkerChampionShotExplosion);
            break;
            case StageType.Fortress:
                // ResistanceFighter is added only here; BlackGuard is shared with Cathedral.
                AddEnemyPool(PooledEnemyType.ClawFighter);
                AddEnemyPool(PooledEnemyType.CityTunnelDrone);
                AddEnemyPool(PooledEnemyType.JetBike);
                AddEnemyPool(PooledEnemyType.BlackGuard);
                AddEnemyPool(PooledEnemyType.MountedBioTurret);
                AddEnemyPool(PooledEnemyType.ResistanceFighter);

                // projectiles
                AddProjectilePool(PooledProjectileType.TankRailCannon);
                // AATurretShot is added only in this case.
                AddProjectilePool(PooledProjectileType.AATurretShot);
                AddProjectilePool(PooledProjectileType.JetBikeMissile);

                // PS
                AddPTFXPool(PooledPTFXType.GreenExplosionMedium);
                AddPTFXPool(PooledPTFXType.WalkerFlakMissileExplosion);
                break;
            case StageType.Cathedral:
                // Cathedral adds the largest enemy list of any case, eight types, each spawned in
                // this frame.
                AddEnemyPool(PooledEnemyType.ClawFighter);
                AddEnemyPool(PooledEnemyType.Acolyte);
                AddEnemyPool(PooledEnemyType.MechPriest);
                AddEnemyPool(PooledEnemyType.HaloDrone);
                AddEnemyPool(PooledEnemyType.BlackGuard);
                AddEnemyPool(PooledEnemyType.PriestBot);
                AddEnemyPool(PooledEnemyType.Swarmer);
                AddEnemyPool(PooledEnemyType.VGuardJelliedElite);

                // projectiles
                AddProjectilePool(PooledProjectileType.TankRailCannon);
                AddProjectilePool(PooledProjectileType.KalmahMissile);
                AddProjectilePool(PooledProjectileType.HaloDroneLightning);
                AddProjectilePool(PooledProjectileType.HolyBallLightning);
                AddProjectilePool(PooledProjectileType.TempleCannonball);

                // PS
                AddPTFXPool(PooledPTFXType.GreenExplosionMedium);
                AddPTFXPool(PooledPTFXType.SplashRedSmall);
                AddPTFXPool(PooledPTFXType.SplashRedMedium);
                AddPTFXPool(PooledPTFXType.SplashRedLarge);
                AddPTFXPool(PooledPTFXType.AsteroidExplosionSmall);
                break;
            case StageType.ThroneRoom:
                // ThroneRoom adds no enemy or effect pools of its own, only these two projectile
                // pools on top of the shared set.
                AddProjectilePool(PooledProjectileType.ElectricOrb);
                AddProjectilePool(PooledProjectileType.GreenHomingPlasma);
                break;
            case StageType.BossRush:
                // PS
                AddPTFXPool(PooledPTFXType.SplashRedSmall);
                // BossRush adds no enemy or projectile pools of its own, only three red splash
                // sizes on top of the shared set.
                AddPTFXPool(PooledPTFXType.SplashRedMedium);
                AddPTFXPool(PooledPTFXType.SplashRedLarge);
                break;
            case StageType.BattleRoom:
                // BattleRoom reuses pools from several other stages; VGuardPlasmaBolt is already
                // in the shared set, so its call here changes nothing.
                AddPTFXPool(PooledPTFXType.WalkerFlakMissileExplosion);

                AddProjectilePool(PooledProjectileType.MinerBeam);
                AddProjectilePool(PooledProjectileType.VGuardPlasmaBolt);
                AddProjectilePool(PooledProjectileType.BarracksMissile);
                AddProjectilePool(PooledProjectileType.HawkLaser);
                AddProjectilePool(PooledProjectileType.TankRailCannon);
                AddProjectilePool(PooledProjectileType.DroneCarrierShot);
                AddProjectilePool(PooledProjectileType.WalkerFlakMissile);
                AddProjectilePool(PooledProjectileType.HarvesterSickle);
                AddProjectilePool(PooledProjectileType.JetBikeMissile);

                AddEnemyPool(PooledEnemyType.CarriedDrone);
                AddEnemyPool(PooledEnemyType.JetBike);
                AddEnemyPool(PooledEnemyType.PlainsGrunt);
                break;

        }

        // Runs last so SplashDictionary matches stageType; it only maps existing pool fields and
        // does not call AddPTFXPool for them.
        SetupSplashes(stageType);
    }

    /// <summary>
    /// Maps each projectile type to its pool prefab. Each assignment adds or overwrites one key, so
    /// only types listed here can be passed to AddProjectilePool, and any other type makes that
    /// method's lookup throw KeyNotFoundException.
    /// </summary>
    void SetupProjectiles() {
        // Projectiles
        ProjectilePoolObjDictionary = new Dictionary<PooledProjectileType, GameObject>();
        ProjectilePoolObjDictionary[PooledProjectileType.Hellwraith1] = Hellwraith1PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.Hellwraith2] = Hellwraith2PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.Hellwraith3] = Hellwraith3PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HellwraithSideShot] = HellwraithSideShotPoolObj;
        // HellwraithWeak maps to the HellwraithMini field.
        ProjectilePoolObjDictionary[PooledProjectileType.HellwraithWeak] = HellwraithMiniPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HomingSword1] = HomingSword1PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HomingSword2] = HomingSword2PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HomingSword3] = HomingSword3PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HomingSword4] = HomingSword4PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BunkerBuster] = BunkerBusterPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BunkerBusterZeroG] = BunkerBusterZeroGPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterBeam] = SkysplitterBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterBeamWeak] = SkysplitterBeamWeakPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterMegaBeam] = SkysplitterMegaBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BansheeGhost] = BansheeGhostPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ManowarMeteor1] = ManowarMeteor1PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ManowarMeteor2] = ManowarMeteor2PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ManowarMeteorWeak] = ManowarMeteorWeakPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SoulEaterViscera] = SoulEaterVisceraPoolObj;

        ProjectilePoolObjDictionary[PooledProjectileType.HolyBeam] = HolyBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HolyBeamSmall] = HolyBeamSmallPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.PurplePlasmaShot] = PurplePlasmaPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.PlasmaOrb] = PlasmaOrbPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BloodSpitShot] = BloodSpitPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.JellySpitShot] = JellySpitPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.GuardShot] = GuardShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HawkLaser] = HawkLaserPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BarracksMissile] = BarracksMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TankRailCannon] = TankRailCannonPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TetraDroneRailBeam] = TetraDroneRailBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.LaserSight] = LaserSightPoolObj; 
        ProjectilePoolObjDictionary[PooledProjectileType.GatlingTurretShot] = GatlingTurretShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.GreenPlasmaShot] = GreenPlasmaShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.AnvinHomingMissile] = AnvinHomingMissilePoolObj; 
        ProjectilePoolObjDictionary[PooledProjectileType.HomingSwarmer] = HomingSwarmerPoolObj; 
        ProjectilePoolObjDictionary[PooledProjectileType.MinerBeam] = MinerBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.VGuardPlasmaBolt] = VGuardPlasmaBoltPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.VGuardMissileCluster] = VGuardMissileClusterPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HiveBarb] = HiveBarbPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.FallingAcidBall] = FallingAcidPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SwarmBall] = SwarmBallPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.PlainsDroneShot] = PlainsDroneShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.PincerLightningStrike] = PincerLightningStrikePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.PurpleHomingPlasma] = PurpleHomingPlasmaPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.YellowHomingPlasma] = YellowHomingPlasmaPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.GreenHomingPlasma] = GreenHomingPlasmaPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BigPurpleHomingPlasma] = BigPurpleHomingPlasmaPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.StoneGolemShot] = StoneGolemShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.VGuardChampionShot] = VGuardChampionShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.StoneCannonball] = StoneCannonballPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TycridMeteor] = TycridMeteorPoolObj; 
        ProjectilePoolObjDictionary[PooledProjectileType.ShotgunPellet1] = ShotgunPellet1PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ShotgunPellet2] = ShotgunPellet2PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ShotgunPellet3] = ShotgunPellet3PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ShotgunPellet4] = ShotgunPellet4PoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ShotgunPelletWeak] = ShotgunPelletWeakPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.WrathWorm] = WrathWormPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.MegashipRailShot] = MegashipRailShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TitusSpirallingSword] = TitusSpirallingSwordPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SpirallingGreenFlame] = SpirallingGreenFlamePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.JetBikeMissile] = JetBikeMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ElectricOrb] = ElectricOrbPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.DroneCarrierShot] = DroneCarrierShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.WalkerFlakMissile] = WalkerFlakMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.GarrexSpineMissile] = GarrexSpineMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.AATurretShot] = AATurretShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.KalmahMissile] = KalmahMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HaloDroneLightning] = HaloDroneLightningPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HolyBallLightning] = HolyBallLightningPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.KykrisSpit] = KykrisSpitPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SkullSoulShot] = SkullSoulShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.SpiderBlade] = SpiderBladePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TempleCannonball] = TempleCannonballPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.WalkerChampionShot] = WalkerChampionShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HarvesterSickle] = HarvesterSicklePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.StriderBeam] = StriderBeamPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.GorgorothMissile] = GorgorothMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.ResistanceFighterLaser] = ResistanceFighterLaserPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.HellwraithTherionShot] = HellwraithTherionShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.BloodFleaVisceraDrop] = BloodFleaVisceraDropPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TrooperShot] = TrooperShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TherionsFistLightning] = TherionsFistLightningPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.TiamatDropDownMissile] = TiamatDropDownMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.XylaShot] = XylaShotPoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.AirstrikeMissile] = AirstrikeMissilePoolObj;
        ProjectilePoolObjDictionary[PooledProjectileType.RisingSoulFlame] = RisingSoulFlamePoolObj;
    }

    #region AddingRemoving
    /// <summary>
    /// Creates the pool for one projectile type unless a live one is already stored. A missing key
    /// and a stored null both count as absent, which lets a type removed by RemoveProjectilePool be
    /// added again. The new pool is parented to PoolHolder, initiated with the stored RunnerStage
    /// and instant, and registered under its type.
    /// </summary>
    public void AddProjectilePool(PooledProjectileType projectileType, bool instant = true) {
        if (!ProjectilePoolDictionary.ContainsKey(projectileType) || ProjectilePoolDictionary[projectileType] == null) {
            // Copies the prefab from ProjectilePoolObjDictionary; a type missing from
            // SetupProjectiles throws KeyNotFoundException here before anything is created.
            GameObject projectileHolderObj = Instantiate(ProjectilePoolObjDictionary[projectileType], PoolHolder.transform);
            ProjectilePool projectilePool = projectileHolderObj.GetComponent<ProjectilePool>();
            projectilePool.Initiate(RunnerStage, instant);
            // Registered only after Initiate returns, so an exception inside Initiate leaves the
            // key absent and a later call tries again.
            ProjectilePoolDictionary[projectileType] = projectilePool;
        }
    }
    /// <summary>
    /// Destroys the pool's GameObject and keeps the key with a null value. Unity's Destroy takes
    /// effect after the current frame's update, but the entry is cleared at once, so an
    /// AddProjectilePool call in the same frame builds a new pool.
    /// </summary>
    public void RemoveProjectilePool(PooledProjectileType projectileType) {
        if (ProjectilePoolDictionary.ContainsKey(projectileType) && ProjectilePoolDictionary[projectileType] != null) {
            Destroy(ProjectilePoolDictionary[projectileType].gameObject);
            ProjectilePoolDictionary[projectileType] = null;
        }
    }

    /// <summary>
    /// Does nothing when the pool already reports IsActive; otherwise builds it for the stored
    /// RunnerStage. InitiatePTFXPool repeats the same check, so a direct call to it is guarded too.
    /// </summary>
    public void AddPTFXPool(PooledPTFXType ptfxType, bool instant = true) {
        if (!PTFXPoolDictionary[ptfxType].IsActive) {
            InitiatePTFXPool(PTFXPoolDictionary[ptfxType], RunnerStage, instant);
        }
    }
    /// <summary>
    /// Unlike RemoveEnemyPool there is no IsActive check; the call goes straight to
    /// PTFXPool.Remove, and a type not mapped in SetupPTFX throws KeyNotFoundException.
    /// </summary>
    public void RemovePTFXPool(PooledPTFXType ptfxType) {
        PTFXPoolDictionary[ptfxType].Remove();
    }

    /// <summary>
    /// This IsActive check is the only guard against building an enemy pool twice, because
    /// InitiateEnemyPool has none of its own.
    /// </summary>
    public void AddEnemyPool(PooledEnemyType enemyType, bool instantly = true) {
        if (!EnemyPoolDictionary[enemyType].IsActive) {
            InitiateEnemyPool(EnemyPoolDictionary[enemyType], RunnerStage, instantly);
        }
    }
    /// <summary>
    /// Remove is called only for a pool that reports IsActive, so removing an inactive type does
    /// nothing.
    /// </summary>
    public void RemoveEnemyPool(PooledEnemyType enemyType) {
        if (EnemyPoolDictionary[enemyType].IsActive) {
            EnemyPoolDictionary[enemyType].Remove();
        }
    }
    #endregion


    /// <summary>
    /// Maps each enemy type to its Inspector pool. The GENERIC and SCENARIO SPECIFIC labels make no
    /// difference in how pools are treated; stage setup resets and adds both groups the same way.
    /// </summary>
    void SetupEnemies() {
        EnemyPoolDictionary = new Dictionary<PooledEnemyType, EnemyPool>();
        // GENERIC
        EnemyPoolDictionary[PooledEnemyType.Jelly] = Jelly;
        EnemyPoolDictionary[PooledEnemyType.DroneMiner] = MiningDrone;
        EnemyPoolDictionary[PooledEnemyType.DroneBasic] = BasicDrone;
        EnemyPoolDictionary[PooledEnemyType.Biter] = Biter;
        EnemyPoolDictionary[PooledEnemyType.PlainsGrunt] = PlainsGrunt;
        EnemyPoolDictionary[PooledEnemyType.PlainsSwarm] = PlainsSwarm;
        EnemyPoolDictionary[PooledEnemyType.VGuard] = VGuard;

        // SCENARIO SPECIFIC
        EnemyPoolDictionary[PooledEnemyType.PincerTurret] = PincerTurret;
        EnemyPoolDictionary[PooledEnemyType.MaggotTurret] = MaggotTurret;
        EnemyPoolDictionary[PooledEnemyType.ClawFighter] = ClawFighter;
        EnemyPoolDictionary[PooledEnemyType.HawkFighter] = HawkFighter;
        EnemyPoolDictionary[PooledEnemyType.JetBike] = JetBike;
        EnemyPoolDictionary[PooledEnemyType.StormJelly] = StormJelly;
        EnemyPoolDictionary[PooledEnemyType.CarriedDrone] = CarriedDrone;
        EnemyPoolDictionary[PooledEnemyType.CityTunnelDrone] = CityTunnelDrone;
        EnemyPoolDictionary[PooledEnemyType.DemonSpirit] = DemonSpirit;
        EnemyPoolDictionary[PooledEnemyType.DragonFlame] = DragonFlame;
        EnemyPoolDictionary[PooledEnemyType.VGuardJellied] = VGuardJellied;
        EnemyPoolDictionary[PooledEnemyType.VGuardJelliedElite] = VGuardJelliedElite;
        EnemyPoolDictionary[PooledEnemyType.StoneGolem] = StoneGolem;
        EnemyPoolDictionary[PooledEnemyType.Harvester] = Harvester;
        EnemyPoolDictionary[PooledEnemyType.Acolyte] = Acolyte;
        EnemyPoolDictionary[PooledEnemyType.MechPriest] = MechPriest;
        EnemyPoolDictionary[PooledEnemyType.HaloDrone] = HaloDrone;
        EnemyPoolDictionary[PooledEnemyType.PriestBot] = PriestBot;
        EnemyPoolDictionary[PooledEnemyType.Spider] = Spider;
        EnemyPoolDictionary[PooledEnemyType.Swarmer] = Swarmer;
        EnemyPoolDictionary[PooledEnemyType.JellyWarrior] = JellyWarrior;
        EnemyPoolDictionary[PooledEnemyType.Bat] = Bat;
        EnemyPoolDictionary[PooledEnemyType.MountedBioTurret] = MountedBioTurret;
        EnemyPoolDictionary[PooledEnemyType.ResistanceFighter] = ResistanceFighter;
        EnemyPoolDictionary[PooledEnemyType.BlackGuard] = BlackGuard;
    }

    /// <summary>
    /// Maps effect types to their Inspector pools. Every type passed to AddPTFXPool or
    /// RemovePTFXPool needs an entry here, and every value gets ResetForStartOfStage in
    /// SetupObjectsForStage, whether or not a stage adds it.
    /// </summary>
    void SetupPTFX() {
        PTFXPoolDictionary = new Dictionary<PooledPTFXType, PTFXPool>();

        PTFXPoolDictionary[PooledPTFXType.FallingSmoke] = FallingSmoke;
        PTFXPoolDictionary[PooledPTFXType.FallingBlood] = FallingBlood;
        PTFXPoolDictionary[PooledPTFXType.SmokePuff] = SmokePuff;

        // Explosions
        PTFXPoolDictionary[PooledPTFXType.ExplosionSmall] = ExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.ExplosionMedium] = ExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.ExplosionLarge] = ExplosionLarge;
        PTFXPoolDictionary[PooledPTFXType.ExplosionHuge] = ExplosionHuge;
        PTFXPoolDictionary[PooledPTFXType.GreenExplosionMedium] = GreenExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.GreenExplosionLarge] = GreenExplosionLarge;

        //Shotgun Impact
        PTFXPoolDictionary[PooledPTFXType.ShotgunImpactMedium] = ShotgunImpactMedium;
        PTFXPoolDictionary[PooledPTFXType.ShotgunImpactSmall] = ShotgunImpactSmall;
        PTFXPoolDictionary[PooledPTFXType.ShotgunImpactLarge] = ShotgunImpactLarge;

        // SoulEater
        PTFXPoolDictionary[PooledPTFXType.MeteorExplosion1] = MeteorExplosion1;
        PTFXPoolDictionary[PooledPTFXType.MeteorExplosion2] = MeteorExplosion2;
        PTFXPoolDictionary[PooledPTFXType.MeteorExplosionWeak] = MeteorExplosionWeak;
        PTFXPoolDictionary[PooledPTFXType.SoulEaterCentralImpact] = SoulEaterCentralImpact;
        PTFXPoolDictionary[PooledPTFXType.AngelMissileImpact] = AngelMissileImpact;
        PTFXPoolDictionary[PooledPTFXType.HolyBeamImpact] = HolyBeamImpact;
        PTFXPoolDictionary[PooledPTFXType.HolyBeamSmallImpact] = HolyBeamSmallImpact;

        // Gore

        PTFXPoolDictionary[PooledPTFXType.GoreExplosionSmall] = GoreExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.GoreExplosionMedium] = GoreExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.GoreExplosionLarge] = GoreExplosionLarge;
        PTFXPoolDictionary[PooledPTFXType.GoreExplosionHuge] = GoreExplosionHuge;

        // Bio Mech
        PTFXPoolDictionary[PooledPTFXType.BioMechExplosionSmall] = BioMechExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.BioMechExplosionMedium] = BioMechExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.BioMechExplosionLarge] = BioMechExplosionLarge;

        // Frost
        PTFXPoolDictionary[PooledPTFXType.FrostExplosionMedium] = FrostExplosionMedium; 

        // Close-up explosions (Partials, mostly.  So the missile doesn't disappear)
        PTFXPoolDictionary[PooledPTFXType.CloseUpExplosionSmall] = CloseUpExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.CloseUpExplosionMedium] = CloseUpExplosionMedium;

        PTFXPoolDictionary[PooledPTFXType.OrbiterImpact] = OrbiterImpact;

        // Splashes
        PTFXPoolDictionary[PooledPTFXType.SlashHit] = SlashHit;
        PTFXPoolDictionary[PooledPTFXType.FlameSlashHit] = FlameSlashHit;
        PTFXPoolDictionary[PooledPTFXType.IceSlashHit] = IceSlashHit;
        PTFXPoolDictionary[PooledPTFXType.PlasmaSlashHit] = PlasmaSlashHit;
        PTFXPoolDictionary[PooledPTFXType.CriticalSlashHit] = CriticalSlashHit;
        PTFXPoolDictionary[PooledPTFXType.SwordClash] = SwordClash;
        PTFXPoolDictionary[PooledPTFXType.XylaRageHit] = XylaRageHit;

        //Jelly
        PTFXPoolDictionary[PooledPTFXType.JellyExplosionSmall] = JellyExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.JellyExplosionMedium] = JellyExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.JellyExplosionLarge] = JellyExplosionLarge;

        // Other Explosion
        PTFXPoolDictionary[PooledPTFXType.StoneExplosionTiny] = StoneExplosionTiny;
        PTFXPoolDictionary[PooledPTFXType.AcidExplosionMedium] = AcidExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.DebrisExplosion] = DebrisExplosion;
        PTFXPoolDictionary[PooledPTFXType.AsteroidExplosionSmall] = AsteroidExplosionSmall;
        PTFXPoolDictionary[PooledPTFXType.AsteroidExplosionMedium] = AsteroidExplosionMedium;
        PTFXPoolDictionary[PooledPTFXType.AsteroidExplosionLarge] = AsteroidExplosionLarge;

        // Splash
        PTFXPoolDictionary[PooledPTFXType.SplashRedSmall] = SplashRedSmall;
        PTFXPoolDictionary[PooledPTFXType.SplashRedMedium] = SplashRedMedium;
        PTFXPoolDictionary[PooledPTFXType.SplashRedLarge] = SplashRedLarge;
        PTFXPoolDictionary[PooledPTFXType.SplashRedHuge] = SplashRedHuge;

        PTFXPoolDictionary[PooledPTFXType.SplashBlueMedium] = SplashBlueMedium;
        PTFXPoolDictionary[PooledPTFXType.SplashBlueLarge] = SplashBlueLarge;
        PTFXPoolDictionary[PooledPTFXType.SplashBlueHuge] = SplashBlueHuge;
        PTFXPoolDictionary[PooledPTFXType.JellyEmergeSplash] = JellyEmergeSplash;

        // Impact
        PTFXPoolDictionary[PooledPTFXType.FlamethrowerImpactSmall] = FlamethrowerImpactSmall;
        PTFXPoolDictionary[PooledPTFXType.FlamethrowerImpactMedium] = FlamethrowerImpactMedium;
        PTFXPoolDictionary[PooledPTFXType.EnemyFlamethrowerImpact] = EnemyFlamethrowerImpact;

        PTFXPoolDictionary[PooledPTFXType.MissileImpact] = MissileImpact;
        PTFXPoolDictionary[PooledPTFXType.PurplePlasmaImpact] = PurplePlasmaImpact;
        PTFXPoolDictionary[PooledPTFXType.GreenPlasmaImpact] = GreenPlasmaImpact;
        PTFXPoolDictionary[PooledPTFXType.YellowPlasmaImpact] = YellowPlasmaImpact;

        PTFXPoolDictionary[PooledPTFXType.BigPurplePlasmaExplosion] = BigPurplePlasmaExplosion;
        PTFXPoolDictionary[PooledPTFXType.PurplePlasmaExplosion] = PurplePlasmaExplosion;
        PTFXPoolDictionary[PooledPTFXType.WalkerFlakMissileExplosion] = WalkerFlakMissileExplosion;
        PTFXPoolDictionary[PooledPTFXType.WalkerChampionShotExplosion] = WalkerChampionShotExplosion;

        PTFXPoolDictionary[PooledPTFXType.GhostImpactSmall] = GhostImpactSmall;
        PTFXPoolDictionary[PooledPTFXType.MechanicalImpact] = MechanicalImpact;

        //Big skulls
        PTFXPoolDictionary[PooledPTFXType.BigSkullBurst] = BigSkullBurst;

        //Megaship
        PTFXPoolDictionary[PooledPTFXType.SkysplitterBeamImpact] = SkysplitterBeamImpact;
        PTFXPoolDictionary[PooledPTFXType.SkysplitterBeamImpactWeak] = SkysplitterBeamImpactWeak;
        PTFXPoolDictionary[PooledPTFXType.SkysplitterBeamImpactMega] = SkysplitterBeamImpactMega;

        // Strider
        PTFXPoolDictionary[PooledPTFXType.StriderBeamSurfaceExplosion] = StriderBeamSurfaceExplosion;

        // Others
        PTFXPoolDictionary[PooledPTFXType.BurnFlames] = BurnFlames;
        PTFXPoolDictionary[PooledPTFXType.Frost] = Frost;
        PTFXPoolDictionary[PooledPTFXType.Holy] = Holy;
    }
    /// <summary>
    /// Builds a new map on each call, so a stage without splashes ends with an empty map rather
    /// than the previous stage's entries; for example, Ruins followed by Space leaves Space with no
    /// splash entries.
    /// </summary>
    void SetupSplashes(StageType stageType) {
        SplashDictionary = new Dictionary<SplashSize, PTFXPool>();
        switch (stageType) {
            case StageType.Ruins:
            case StageType.Ocean:
            case StageType.Cathedral:
            case StageType.BossRush:
                // Four stage types share the red splash set through case fall-through; the values
                // are the Inspector fields themselves, whether or not AddPTFXPool activated them.
                SplashDictionary[SplashSize.Small] = SplashRedSmall;
                SplashDictionary[SplashSize.Medium] = SplashRedMedium;
                SplashDictionary[SplashSize.Large] = SplashRedLarge;
                SplashDictionary[SplashSize.Huge] = SplashRedHuge;
                break;
            default:
                break;
        }
    }

    #region Spawning
    /// <summary>
    /// Makes fireTotal fires under a new holder named after the prefab plus s, parents that holder
    /// to the stage's SurfaceFireHolder, and stores it in surfaceFirePool.Holder. The fires go back
    /// to the caller as an array; nothing here puts them on a list or deactivates them.
    /// </summary>
    public SurfaceFire[] InitiateSurfaceFirePool(SurfaceFirePool surfaceFirePool, int fireTotal) {
        GameObject surfaceFireHolder = new GameObject(surfaceFirePool.SurfaceFireObj.name + "s");
        surfaceFireHolder.transform.SetParent(RunnerStage.SurfaceFireHolder.transform);
        // ReplenishSurfaceFire reads this Holder, so it needs this method to have run first for
        // the same pool.
        surfaceFirePool.Holder = surfaceFireHolder;

        // A fireTotal of zero gives an empty array and an empty holder; a negative one makes the
        // array allocation throw OverflowException after the holder already exists.
        SurfaceFire[] initialFires = new SurfaceFire[fireTotal];
        for (int i = 0; i < fireTotal; i++) {
            SurfaceFire surfaceFire = Instantiate(surfaceFirePool.SurfaceFireObj, surfaceFireHolder.transform).GetComponent<SurfaceFire>();
            // Names are the prefab name, a space and the index: for a prefab named X and fireTotal
            // 5 they run from X 0 to X 4.
            surfaceFire.name = surfaceFirePool.SurfaceFireObj.name + " " + i;
            initialFires[i] = surfaceFire;
        }

        return initialFires;
    }
    /// <summary>
    /// Adds a single fire under the holder saved by InitiateSurfaceFirePool and returns it; unlike
    /// the initial fires it keeps Unity's default clone name, the prefab name followed by (Clone),
    /// with no index.
    /// </summary>
    public SurfaceFire ReplenishSurfaceFire(SurfaceFirePool surfaceFirePool) {
        SurfaceFire surfaceFire = Instantiate(surfaceFirePool.SurfaceFireObj, surfaceFirePool.Holder.transform).GetComponent<SurfaceFire>();
        return surfaceFire;
    }

    // New Stage-specific functions
    public void InitiatePTFXPool(PTFXPool ptfxPool, RunnerStage runnerStage, bool instant = true) {
        // Builds one effect pool under the stage's PTFXHolder unless it already reports IsActive:
        // a holder named after the prefab plus s, then PTFXTotal instances, each initiated with
        // the pool and stage and put on AvailableList. With instant false the instances come from
        // RoutineSpawnPTFXPool instead, so AvailableList starts empty and grows over the following
        // frames.
        if (!ptfxPool.IsActive) {
            GameObject initialPTFXs = new GameObject(ptfxPool.PTFXObj.name + "s");
            initialPTFXs.transform.SetParent(runnerStage.PTFXHolder.transform);
            // ptfxPool.Initiate receives the holder before any instance is made, in both the
            // instant and the coroutine branch.
            ptfxPool.Initiate(initialPTFXs);
            if (instant) {
                for (int i = 0; i < ptfxPool.PTFXTotal; i++) {
                    PooledPTFX pooledPTFX = Instantiate(ptfxPool.PTFXObj, initialPTFXs.transform).GetComponent<PooledPTFX>();
                    // Each instance is named with the prefab name, a space and its index, e.g. X
                    // 0, X 1 and so on up to PTFXTotal minus one.
                    pooledPTFX.name = ptfxPool.PTFXObj.name + " " + i;
                    pooledPTFX.Initiate(ptfxPool, runnerStage);
                    ptfxPool.AvailableList.Add(pooledPTFX);
                }
            } else {
                // The coroutine runs on this manager, not on the pool, so the pool is filled only
                // while this component keeps running.
                StartCoroutine(RoutineSpawnPTFXPool(ptfxPool, initialPTFXs.transform, runnerStage));
            }
        }
    }
    /// <summary>
    /// Spawns at most one effect per frame, spaced by at least timerInterval seconds of unscaled
    /// time, so spawning goes on while Time.timeScale is zero. The counter starts at the interval,
    /// so the first instance appears on the first frame. With PTFXTotal 10 the tenth appears no
    /// sooner than 9 × 0.15 = 1.35 seconds after the first.
    /// </summary>
    IEnumerator RoutineSpawnPTFXPool(PTFXPool ptfxPool, Transform holder, RunnerStage runnerStage) {
        float timerInterval = 0.15f;
        float counter = timerInterval;
        int i = 0;
        // The loop also ends if runnerStage compares equal to null. Being a coroutine on this
        // component, it halts if this GameObject is deactivated or destroyed, leaving the pool
        // with fewer than PTFXTotal entries.
        while (i < ptfxPool.PTFXTotal && runnerStage != null) {
            counter += Time.unscaledDeltaTime;
            if (counter >= timerInterval) {
                PooledPTFX pooledPTFX = Instantiate(ptfxPool.PTFXObj, holder).GetComponent<PooledPTFX>();
                pooledPTFX.name = ptfxPool.PTFXObj.name + " " + i;
                pooledPTFX.Initiate(ptfxPool, runnerStage);
                ptfxPool.AvailableList.Add(pooledPTFX);
                i++; //pseudo-for loop
                // Resetting to zero instead of subtracting the interval drops any time past the
                // interval, so gaps never shrink below timerInterval and a slow frame never yields
                // two spawns at once.
                counter = 0f;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fills a projectile shell pool in one frame with ProjectileShellTotal shells parented under
    /// the stage's PTFXHolder. There is no IsActive check here, so each call makes another holder
    /// and another full set of shells for the same pool.
    /// </summary>
    public void InitiateShellPool(ProjectileShellPool shellPool, RunnerStage runnerStage) {
        shellPool.Initiate();
        
        GameObject projectileShellsHolder = new GameObject(shellPool.ProjectileShellObj.name + "s");
        projectileShellsHolder.transform.SetParent(runnerStage.PTFXHolder.transform);
        for (int k = 0; k < shellPool.ProjectileShellTotal; k++) {
            ProjectileShell spawnedProjectileShell = Instantiate(shellPool.ProjectileShellObj, projectileShellsHolder.transform).GetComponent<ProjectileShell>();
            // Same naming as the effects: prefab name, a space and the index k.
            spawnedProjectileShell.name = shellPool.ProjectileShellObj.name + " " + k;
            spawnedProjectileShell.Initiate(shellPool);
            shellPool.AvailableList.Add(spawnedProjectileShell);
        }
    }

    // Items
    public void ClearOutAllItems() {
        // Calls ClearAllItems on every item pool mapped in SetupItems; how each pool clears its
        // pickups is up to ItemPool.
        foreach (ItemPool itemPool in ItemDictionary.Values) {
            itemPool.ClearAllItems();
        }
    }
    /// <summary>
    /// Called for every item pool at every stage start. All item types share the stage's
    /// EnergyOrbHolder as parent, each under its own holder named after the prefab plus s.
    /// </summary>
    void InitiateItemPool(ItemPool itemPool, RunnerStage runnerStage) {
        itemPool.Initiate();
        GameObject spawnedItems = new GameObject(itemPool.ItemObj.name + "s");
        spawnedItems.transform.SetParent(runnerStage.EnergyOrbHolder.transform);
        // All ItemTotal pickups are created in this frame; there is no deferred path for items as
        // there is for effects and enemies.
        for (int k = 0; k < itemPool.ItemTotal; k++) {
            ItemPickup itemPickup = Instantiate(itemPool.ItemObj, spawnedItems.transform).GetComponent<ItemPickup>();
            itemPickup.name = itemPool.ItemObj.name + " " + k;
            itemPickup.Initiate(itemPool, runnerStage);
            itemPool.AvailableList.Add(itemPickup);
        }
    }

    // Enemies
    public void InitiateEnemyPool(EnemyPool enemyPool, RunnerStage runnerStage, bool instantly) {
        // The holder goes under the stage's EnemyHolder and is handed to enemyPool.Initiate before
        // any enemy is spawned, in both branches.
        GameObject enemiesHolder = new GameObject(enemyPool.EnemyObj.name + "s");
        enemiesHolder.transform.SetParent(runnerStage.EnemyHolder.transform);
        enemyPool.Initiate(enemiesHolder);
        // With instantly true all EnemyTotal enemies are made in this frame; otherwise
        // RoutineSpawnEnemies adds them one at a time.
        if (instantly) {
            for (int i = 0; i < enemyPool.EnemyTotal; i++) {
                SpawnEnemy(enemyPool, enemiesHolder, runnerStage, i);
            }
        } else {
            StartCoroutine(RoutineSpawnEnemies(enemyPool, runnerStage, enemiesHolder));
        }
    }
    /// <summary>
    /// Same pacing as RoutineSpawnPTFXPool but with a 0.25 second interval of unscaled time: the
    /// first enemy comes on the first frame, then at most one per frame. For EnemyTotal 8 the
    /// eighth arrives no sooner than 7 × 0.25 = 1.75 seconds after the first. It stops early when
    /// runnerStage compares equal to null.
    /// </summary>
    IEnumerator RoutineSpawnEnemies(EnemyPool enemyPool, RunnerStage runnerStage, GameObject holder) {
        float timerInterval = 0.25f;
        float counter = timerInterval;
        int i = 0;
        while (i < enemyPool.EnemyTotal && runnerStage != null) {
            counter += Time.unscaledDeltaTime;
            if (counter >= timerInterval) {
                // The loop index is passed on so SpawnEnemy can number the enemy's name.
                SpawnEnemy(enemyPool, holder, runnerStage, i);
                i++;
                counter = 0;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Creates one pooled enemy: instantiate under the holder, InitiatePooled with the stage and
    /// pool, number the name, add it to AvailableList, then deactivate it so it sits inactive while
    /// on the list.
    /// </summary>
    void SpawnEnemy(EnemyPool enemyPool, GameObject holder, RunnerStage runnerStage, int i) {
        // EnemyControl is read from the new copy, so the prefab needs that component for
        // InitiatePooled to be reached.
        EnemyControl enemyControl = Instantiate(enemyPool.EnemyObj, holder.transform).GetComponent<EnemyControl>();
        enemyControl.InitiatePooled(runnerStage, enemyPool);
        // Appends to Unity's clone name without a space, so a prefab named X with i of 3 becomes
        // X(Clone)3, unlike the space-separated names of effects and items.
        enemyControl.name += i;
        enemyPool.AvailableList.Add(enemyControl);
        enemyControl.gameObject.SetActive(false); //Has to be AFTER the enemyPool is added to the list
    }
    #endregion
}
