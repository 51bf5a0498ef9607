/*
 * Builds a player ready to run on the fixture's stage. SpawnPlayer sets the stage's static flags
 * and camera and runs AwakeStage. It then gives the main route traveller a route and camera data,
 * and fills the stage's ReferenceHolder, game data and object pool with prefabs built by the
 * helpers below. Only after that does it instantiate the HUD and player from those prefabs and
 * initiate them, the player's start of level and the camera in turn. PlayerPrefab links the
 * player's components to each other in both directions before the object is copied, so the copy
 * arrives already wired.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player on the stage, as RunnerStage.Awake spawns it from ReferenceHolder.PlayerObj: the
/// game's Player with its control, weapon, module and buff managers, effects and orbiters, the
/// HUD and the stage camera that follow it, and the stage pieces that they read. The player runs
/// with the frames (its PlayerControl updates); the stage object stays inactive.
/// </summary>
public sealed partial class StageFixture {
    /// <summary>
    /// The player spawned at the start of the level, as SpawnPlayer leaves it, with the options'
    /// manual turning on or off.
    /// </summary>
    public Player SpawnPlayer(bool manualTurnOn = false) {
        // Set first, before AwakeStage and the player's Initiate calls below, so anything in them
        // that reads it sees the chosen mode.
        Stage.ManualTurnOn = manualTurnOn;
        // What the scene holds (its camera) and Stage.Awake sets.
        CamStage camStage = CameraObject();
        // One CamStage fills both camera slots. It follows nothing until its Initiate call at the
        // end of SpawnPlayer hands it the player.
        RunnerStage.CamBase = camStage;
        RunnerStage.CamStage = camStage;
        Stage.IsPaused = false;
        // The yield instruction that waits for the next physics step, stored on the stage.
        RunnerStage.YieldFixedUpdate = new WaitForFixedUpdate();
        RunnerStage.PTFXHolder = new GameObject("PTFX");
        // Runs only after the camera, pause flag, yield instruction and particle holder above are
        // on the stage.
        AwakeStage();
        // As the running stage's Update leaves it.
        Stage.CanUpdate = true;

        // The area's first route, which the traveller is on, and its camera data, with room for
        // the screen to follow the player ahead and behind.
        RunnerStage.MainRouteTraveller.RouteCurrent = new GameObject("Route").AddComponent<RouteSpline>();
        RunnerStage.MainRouteTraveller.CamRouteData = new CamRouteData(Vector3.zero, Vector2.zero, 2f, Quaternion.identity, Quaternion.identity,
            10f, 40f, 2f, 2f, 4f, 4f, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f);

        // Must come before the two Instantiate calls below, which copy PlayerHUDObj and PlayerObj
        // from the holder this fills.
        ReferenceHolder referenceHolder = SetupStagePrefabs();

        // What RunnerStage.SpawnPlayer and Awake do.
        RunnerStage.PlayerHUD = Object.Instantiate(referenceHolder.PlayerHUDObj).GetComponent<PlayerHUD>();
        // The HUD is created and initiated before the player exists, so it is already on the stage
        // when PlayerControl.Initiate and SetupPlayerForStartOfLevel run.
        RunnerStage.PlayerHUD.Initiate(RunnerStage);
        RunnerStage.PlayerControl = Object.Instantiate(referenceHolder.PlayerObj, Vector3.zero, Quaternion.identity).GetComponent<PlayerControl>();
        // Unity's Instantiate remaps references between components of the copied object. The
        // control's Player is therefore the clone's Player, which PlayerPrefab linked on the same
        // object, not the prefab's.
        RunnerStage.Player = RunnerStage.PlayerControl.Player;
        RunnerStage.PlayerControl.Initiate(RunnerStage);
        // Needs both RunnerStage.Player and RunnerStage.PlayerControl set, so it comes after the
        // two lines above.
        RunnerStage.SetupPlayerForStartOfLevel(false);
        RunnerStage.CamStage.Initiate(RunnerStage.Player);
        // The same object RunnerStage.Player holds, so tests and the stage see one player.
        return RunnerStage.Player;
    }

    /// <summary>
    /// The Reference Holder's stage prefabs that the player reads: the player, its HUD and sound
    /// looper, the world canvas and target marker, the module find that SpawnModuleItem makes, the
    /// landing pad menu's rank icons and upgrade sequence, and the weapons.
    /// </summary>
    private ReferenceHolder SetupStagePrefabs() {
        // The stage's own holder, not a copy. Every field written below is what the stage reads,
        // and the same holder is returned so SpawnPlayer instantiates from it.
        ReferenceHolder referenceHolder = RunnerStage.ReferenceHolder;
        referenceHolder.SoundLooperObj = SoundLooperPrefab();
        referenceHolder.PlayerHUDObj = PlayerHUDPrefab();
        referenceHolder.PlayerObj = PlayerPrefab();
        referenceHolder.WorldCanvasObj = StandInEngine.NewAsset("World Canvas");
        referenceHolder.WorldCanvasObj.AddComponent<WorldCanvas>();
        referenceHolder.TargetMarkerObj = Program.NewElement<TargetMarker>("Target Marker", null).gameObject;
        referenceHolder.ItemModuleObj = ItemPrefab<ItemModule>("Item Module").gameObject;
        referenceHolder.RankIconObj = Program.NewElement<RankIcon>("Rank Icon", null).gameObject;
        referenceHolder.UpgradeSequenceObj = StandInEngine.NewAsset("Upgrade Sequence");
        referenceHolder.UpgradeSequenceObj.AddComponent<UpgradeSequence>();
        // The clasher's Collider is a capsule on its own object, set before the object is stored
        // as the holder's prefab.
        SwordClasher clasher = StandInEngine.NewAsset("Sword Clash Collider").AddComponent<SwordClasher>();
        Set(clasher, "Collider", clasher.gameObject.AddComponent<CapsuleCollider>());
        referenceHolder.SwordClashColliderObj = clasher.gameObject;
        // Called here so the weapon data and projectile pools are in place before SpawnPlayer
        // instantiates the player.
        SetupWeapons();
        return referenceHolder;
    }

    /// <summary>
    /// The new game's weapons (Hellwraith, Bathoryn, homing swords) as the Reference Holder's
    /// weapon data hold them, and the projectile pools that the Object Pool prefab holds for them.
    /// </summary>
    private void SetupWeapons() {
        // The helper puts a fresh base data asset on the game data's Hellwraith entry, so every
        // field set below lands on what that entry hands out.
        WeaponBaseData hellwraith = WeaponBaseData(RunnerStage.CurrentGameData.DestroyerWeapons[DestroyerType.Hellwraith]);
        DestroyerWeapon destroyer = Program.Display<DestroyerWeapon>("Hellwraith");
        destroyer.HoldPoint = Child(destroyer.gameObject, "Hold Point").transform;
        destroyer.CentralPointTrans = destroyer.transform;
        destroyer.TurretTrans = Child(destroyer.gameObject, "Turret").transform;
        // Puts the turret 1.5 units forward on the weapon's local z axis, apart from the hold
        // point and centre, which both sit on the weapon's own object.
        destroyer.TurretTrans.localPosition = new Vector3(0f, 0f, 1.5f);
        destroyer.MissileHangTrans = Child(destroyer.gameObject, "Missile Hang").transform;
        destroyer.RotatingPartTrans = Child(destroyer.gameObject, "Barrel").transform;
        hellwraith.WeaponObj = destroyer.gameObject;
        GameObject shieldObj = StandInEngine.NewAsset("Boost Shield");
        // The shield's damage collider deals 40 as a thrust attack. A Bat at 100 HP is left at 60
        // after one touch.
        Set(shieldObj.AddComponent<BoostShield>(), "DamageCollider", CustomDamage(shieldObj, 40, AttackType.Thrust));
        hellwraith.BoostShieldObj = shieldObj;
        BoostStream stream = StandInEngine.NewAsset("Boost Stream").AddComponent<BoostStream>();
        Set(stream, "PTFX", stream.gameObject.AddComponent<ParticleSystem>());
        FlickeringLight streamLight = stream.gameObject.AddComponent<FlickeringLight>();
        // The FlickeringLight's own Light is set before the wrapper goes into the stream's Light
        // field, so the stream never holds a wrapper without a light.
        streamLight.Light = stream.gameObject.AddComponent<Light>();
        Set(stream, "Light", streamLight);
        hellwraith.BoostStreamObj = stream.gameObject;

        WeaponBaseData bathoryn = WeaponBaseData(RunnerStage.CurrentGameData.MeleeWeapons[MeleeType.Bathoryn]);
        MeleeWeapon sword = Program.Display<MeleeWeapon>("Bathoryn");
        sword.HoldPoint = Child(sword.gameObject, "Hold Point").transform;
        sword.CentralPointTrans = sword.transform;
        Set(sword, "DamageCollider", sword.gameObject.AddComponent<DamageCollider>());
        sword.Trail = sword.gameObject.AddComponent<Ara.AraTrail>();
        sword.HitSound = Program.Sound("Sword Hit", sword.transform);
        // Four entries, all the one sword object, so whichever index the weapon reads gives the
        // same sword.
        bathoryn.ObjArray = new GameObject[] { sword.gameObject, sword.gameObject, sword.gameObject, sword.gameObject };
        PooledPTFX impact = StandInEngine.NewAsset("Slash Impact").AddComponent<PooledPTFX>();
        // Four separate PTFXPool objects, each pointing at the one shared impact prefab.
        bathoryn.PTFXPoolArray = new PTFXPool[4];
        for (int i = 0; i < 4; i++) {
            bathoryn.PTFXPoolArray[i] = new PTFXPool { PTFXObj = impact.gameObject };
        }

        WeaponBaseData homingSwords = WeaponBaseData(RunnerStage.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.HomingSwords]);
        // The homing swords get only a display object here. None of the WeaponObj, boost or pool
        // fields set for the other two weapons are filled.
        homingSwords.DisplayObj = Program.Display<WeaponDisplay>("Homing Swords").gameObject;
        // The effects that the landing pad lists for each upgrade: none here.
        homingSwords.UpgradeEffectArray1 = homingSwords.UpgradeEffectArray2 = homingSwords.UpgradeEffectArray3 = new string[0];

        ObjectPoolManager pool = RunnerStage.ObjectPool;
        // Fresh dictionaries, so only the pools added below exist. Any projectile type left out
        // has no prefab to build a pool from.
        pool.ProjectilePoolDictionary = new Dictionary<PooledProjectileType, ProjectilePool>();
        pool.ProjectilePoolObjDictionary = new Dictionary<PooledProjectileType, GameObject>();
        // As InitiateStage leaves them.
        SetProperty(pool, "RunnerStage", RunnerStage);
        SetProperty(pool, "PoolHolder", new GameObject("POOL HOLDER"));
        // Hellwraith1 is the only pool given shots, two of them. Pulling twice from it therefore
        // returns both pooled shots.
        pool.ProjectilePoolObjDictionary[PooledProjectileType.Hellwraith1] = ProjectilePoolPrefab("Hellwraith 1", 2);
        foreach (PooledProjectileType type in new[] { PooledProjectileType.GuardShot, PooledProjectileType.HellwraithWeak, PooledProjectileType.HomingSword1, PooledProjectileType.HomingSword2, PooledProjectileType.HomingSword4 }) {
            // Each of these pools is named after its enum value by ToString and holds no shots.
            pool.ProjectilePoolObjDictionary[type] = ProjectilePoolPrefab(type.ToString(), 0);
        }
        // The energy orbs that hits spawn: none left in the pool.
        ItemPool energyOrbs = new ItemPool();
        // Initiated with nothing added, so the energy pool starts empty.
        energyOrbs.Initiate();
        pool.ItemDictionary = new Dictionary<PooledItemType, ItemPool> { { PooledItemType.Energy, energyOrbs } };
    }

    /// <summary>
    /// A pickup as the item prefabs hold one: the collider that the player touches, and its
    /// collect sound.
    /// </summary>
    public static T ItemPrefab<T>(string name) where T : ItemPickup {
        // The collider and collect sound both go on the same new asset as the pickup itself.
        GameObject obj = StandInEngine.NewAsset(name);
        T item = obj.AddComponent<T>();
        item.CollectCollider = obj.AddComponent<SphereCollider>();
        item.CollectSound = Program.Sound("Collect", obj.transform);
        return item;
    }

    private static void SetProperty(object target, string name, object value) {
        // Looks up a non-public instance property of the target's runtime type by name and sets
        // it. A public property or a wrong name makes GetProperty return null, and the SetValue
        // call then throws.
        target.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>The weapon's data asset, which the Reference Holder hands to the game data.</summary>
    private static WeaponBaseData WeaponBaseData(WeaponData weaponData) {
        // Each call makes a new asset and replaces the entry's BaseData, so earlier settings on
        // the old asset are no longer reachable through the entry.
        weaponData.BaseData = StandInEngine.NewAsset("Weapon Data").AddComponent<WeaponBaseData>();
        return weaponData.BaseData;
    }

    /// <summary>A pool of straight shots that hit enemies for 10 HP.</summary>
    public static GameObject ProjectilePoolPrefab(string name, int total) {
        GameObject shotObj = StandInEngine.NewAsset(name);
        // The shot and its pool sit on two separate assets. The pool only keeps a reference to the
        // shot object and the count of copies to hold.
        ProjectileRaycast shot = shotObj.AddComponent<ProjectileRaycast>();
        shot.RB = shotObj.AddComponent<Rigidbody>();
        shot.HitViewSize = new Vector2(1f, 1f);
        shot.HitColliders = new List<HitCollider>();
        // Not held to the camera's view, so a shot can travel past the screen edge.
        Set(shot, "IsConstrainedToCamera", false);
        Set(shot, "RayHitOriginTrans", shotObj.transform);
        // 10 damage per hit as a projectile attack. One hit takes a Bat from 100 HP to 90.
        shot.DamageCollider = CustomDamage(shotObj, 10, AttackType.Projectile);
        ProjectilePool projectilePool = StandInEngine.NewAsset(name + " Pool").AddComponent<ProjectilePool>();
        projectilePool.ProjectileObj = shotObj;
        projectilePool.ProjectileTotal = total;
        return projectilePool.gameObject;
    }

    private static GameObject SoundLooperPrefab() {
        GameObject obj = StandInEngine.NewAsset("Sound Looper");
        SoundLooper looper = obj.AddComponent<SoundLooper>();
        // The looper's audio source is added to the looper's own object.
        Set(looper, "SoundAudioSource", obj.AddComponent<SoundAudioSource>());
        return obj;
    }

    /// <summary>
    /// The HUD prefab with the bars that it makes (health and energy, blood metal, the energy bar
    /// over the player).
    /// </summary>
    private static GameObject PlayerHUDPrefab() {
        GameObject obj = StandInEngine.NewAsset("Player HUD");
        PlayerHUD hud = obj.AddComponent<PlayerHUD>();
        Set(hud, "HeartbeatSound", Program.Loop("Heartbeat", obj.transform));
        UIHealthEnergyContainer container = Program.NewElement<UIHealthEnergyContainer>("Health Energy Container", null);
        Set(container, "ContainerSpriteRect", (RectTransform)Program.NewUI("Container", container.transform).transform);
        Set(container, "PowerUpGlowImage", Program.NewImage(Program.NewUI("Power Up Glow", container.transform)));
        // Five health blips and five backgrounds, made in pairs so the two arrays line up index by
        // index.
        Image[] blips = new Image[5], blipBackgrounds = new Image[5];
        for (int i = 0; i < blips.Length; i++) {
            blips[i] = Program.NewImage(Program.NewUI("Health Blip", container.transform));
            blipBackgrounds[i] = Program.NewImage(Program.NewUI("Health Blip Background", container.transform));
        }
        Set(container, "HealthBlipArray", blips);
        Set(container, "HealthBlipBackgroundArray", blipBackgrounds);
        container.EnergyBar = Program.Bar(Program.NewElement<ProgressBar>("Energy Bar", container.transform));
        Set(hud, "HealthEnergyContainerObj", container.gameObject);
        BloodMetalBar bloodMetalBar = Program.Bar(Program.NewElement<BloodMetalBar>("Blood Metal Bar", null));
        Set(bloodMetalBar, "BloodMetalText", Program.NewElement<UIText>("Blood Metal Text", bloodMetalBar.transform));
        // Five colours, one for each entry the bar reads; the order is kept as given.
        Set(bloodMetalBar, "ColorArray", new Color[] { Color.white, Color.yellow, Color.yellow, Color.red, Color.red });
        Set(hud, "BloodMetalBarObj", bloodMetalBar.gameObject);
        PersonalEnergyBar personalEnergyBar = Program.Bar(Program.NewElement<PersonalEnergyBar>("Personal Energy Bar", null));
        Set(personalEnergyBar, "ZeroEnergyCross", Program.NewElement<UIImage>("Zero Energy Cross", personalEnergyBar.transform));
        // The zero energy sound is parented to the HUD object, not to the bar it belongs to.
        Set(personalEnergyBar, "ZeroEnergySound", Program.Sound("Zero Energy", obj.transform));
        Set(hud, "PersonalEnergyBarObj", personalEnergyBar.gameObject);
        return obj;
    }

    private static Lightning Lightning(GameObject parent, string name) {
        // Each lightning effect gets its own child object under the parent, carrying a
        // DigitalRuby.ThunderAndLightning bolt script as its mesh.
        GameObject obj = Child(parent, name);
        Lightning lightning = obj.AddComponent<Lightning>();
        Set(lightning, "LightningMesh", obj.AddComponent<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>());
        return lightning;
    }

    private static CamStage CameraObject() {
        GameObject obj = new GameObject("Main Camera");
        // Unity's Camera.main returns the first enabled camera tagged MainCamera, so this tag is
        // what makes the object the scene's main camera.
        obj.tag = "MainCamera";
        CamStage cam = obj.AddComponent<CamStage>();
        cam.RB = obj.AddComponent<Rigidbody>();
        cam.Cam = obj.AddComponent<Camera>();
        cam.Shaker = obj.AddComponent<Shaker>();
        // The child object has its own Rigidbody and Camera, apart from the parent's, and is
        // linked back to the stage camera through CamDistance.
        GameObject distanceObj = Child(obj, "Cam Distance");
        CamDistance camDistance = distanceObj.AddComponent<CamDistance>();
        Set(camDistance, "RB", distanceObj.AddComponent<Rigidbody>());
        camDistance.Cam = distanceObj.AddComponent<Camera>();
        Set(cam, "CamDistance", camDistance);
        return cam;
    }

    private static GameObject PlayerPrefab() {
        GameObject obj = StandInEngine.NewAsset("Player");
        PlayerControl control = obj.AddComponent<PlayerControl>();
        Player player = obj.AddComponent<Player>();
        // Control and player point at each other, and the components below get Player or
        // PlayerControl set the same way. This happens before the object is copied, so Instantiate
        // remaps all of these links to the clone.
        control.Player = player;
        player.PlayerControl = control;
        control.PlayerDeath = obj.AddComponent<PlayerDeath>();
        Set(control.PlayerDeath, "Player", player);
        PlayerWeaponManager weaponManager = obj.AddComponent<PlayerWeaponManager>();
        Set(control, "WeaponManager", weaponManager);
        player.WeaponManager = weaponManager;
        Set(weaponManager, "Player", player);
        weaponManager.DestroyerHandTransform = Child(obj, "Destroyer Hand").transform;
        // The destroyer hand sits 0.6 units to the side and 1 unit up from the player's origin.
        weaponManager.DestroyerHandTransform.localPosition = new Vector3(0.6f, 1f, 0f);
        Set(weaponManager, "SwordHandTransform", Child(obj, "Sword Hand").transform);
        Set(weaponManager, "DestroyerArmBoneArray", new[] { Child(obj, "Upper Arm").transform, Child(obj, "Forearm").transform });
        weaponManager.BoostAction = obj.AddComponent<WA_Boost>();
        Set(weaponManager.BoostAction, "EngineCentreTrans", Child(obj, "Engine Centre").transform);
        weaponManager.BoostAction.BoostSound = Program.Sound("Boost", obj.transform);
        Set(weaponManager.BoostAction, "FuelExhaustedSound", Program.Sound("Fuel Exhausted", obj.transform));
        Set(weaponManager.BoostAction, "FuelExhaustedPTFX", Child(obj, "Fuel Exhausted PTFX").AddComponent<ParticleSystem>());
        player.ModuleManager = obj.AddComponent<PlayerModuleManager>();
        control.ModuleManager = player.ModuleManager;
        Set(player.ModuleManager, "Player", player);
        // Empty pools with no effect object, so these modules have nothing to spawn.
        Set(player.ModuleManager, "RevengeBurstPool", new PTFXPool());
        player.ModuleManager.CrashWavePool = new PTFXPool();
        player.ModuleManager.TitanSlashPool = new PTFXPool();
        Set(player.ModuleManager, "HeartOfXylaPTFX", Child(obj, "Heart Of Xyla PTFX").AddComponent<PooledPTFX>());
        player.BuffManager = obj.AddComponent<PlayerBuffManager>();
        Set(player.BuffManager, "Player", player);
        player.PlayerFX = obj.AddComponent<PlayerFX>();
        Set(player.PlayerFX, "Player", player);
        Set(player.PlayerFX, "PlayerControl", control);
        LightControl mainLight = obj.AddComponent<LightControl>();
        mainLight.Light = obj.AddComponent<Light>();
        Set(player.PlayerFX, "MainLight", mainLight);
        Set(player.PlayerFX, "EngineNormalPTFX", obj.AddComponent<ParticleSystem>());
        Set(player.PlayerFX, "EngineHighSpeedOnPTFX", obj.AddComponent<ParticleSystem>());
        // Empty arrays, so the foot jet effects have no particle systems to play.
        Set(player.PlayerFX, "FootJetsPTFX", new ParticleSystem[0]);
        Set(player.PlayerFX, "FootJetsTakeOffPTFX", new ParticleSystem[0]);
        Set(player.PlayerFX, "TakeOffSound", Program.Sound("Take Off", obj.transform));
        Set(player.PlayerFX, "EngineBoostLoopSound", Program.Loop("Engine Boost Loop", obj.transform));
        player.PlayerFX.AfterBoostLightning = Lightning(obj, "After Boost Lightning");
        player.PlayerFX.DamageLightning = Lightning(obj, "Damage Lightning");
        player.PlayerFX.DamagePTFX = Child(obj, "Damage PTFX").AddComponent<PooledPTFX>();
        player.PlayerFX.FirstWallCollisionPTFX = Child(obj, "First Wall Collision PTFX").AddComponent<PooledPTFX>();
        Set(player.PlayerFX, "BoostReadyPTFX", Child(obj, "Boost Ready PTFX").AddComponent<PooledPTFX>());
        Set(player.PlayerFX, "BoostReadySound", Program.Sound("Boost Ready", obj.transform));
        control.PlayerAutoMovement = obj.AddComponent<PlayerAutoMovement>();
        Set(control.PlayerAutoMovement, "Player", player);
        Set(control.PlayerAutoMovement, "PlayerControl", control);
        Set(control.PlayerAutoMovement, "LandedPTFX", Child(obj, "Landed PTFX").AddComponent<PooledPTFX>());
        player.OrbiterController = obj.AddComponent<PlayerOrbiterController>();
        Set(player.OrbiterController, "Player", player);
        player.RB = obj.AddComponent<Rigidbody>();
        player.Animator = obj.AddComponent<Animator>();
        AddMeshFX(player);
        AddTurnModule(player);
        CapsuleCollider capsule = obj.AddComponent<CapsuleCollider>();
        // Radius 0.5 and height 2 make a capsule 1 unit wide and 2 units tall.
        capsule.radius = 0.5f;
        capsule.height = 2f;
        Set(player, "CapsuleCollider", capsule);
        Set(player, "TestOrb", Child(obj, "Test Orb"));
        // On a layer that enemies' attacks hit (ReferenceHolder.PlayerHitLayers).
        player.HitColliders = StoneBody<CapsuleCollider>(obj, Constants.Layers.PlayerHit);
        // Tests that need full energy set Energy to this same maximum of 1000.
        player.EnergyMax = 1000;
        player.FuelMax = 1000;
        player.HitViewSize = new Vector2(2f, 2f);
        player.CentralPointTrans = Child(obj, "Central Point").transform;
        // The central point sits 1 unit above the origin, the same height as the destroyer hand.
        player.CentralPointTrans.localPosition = new Vector3(0f, 1f, 0f);
        player.PersonalEnergyBarPointTrans = Child(obj, "Personal Energy Bar Point").transform;
        return obj;
    }
}
