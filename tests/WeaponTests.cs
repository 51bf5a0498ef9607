using System;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's weapons on a stage: the destroyer's shot, the old Skysplitter's beams and muzzle
/// flash, the Hellhammer's angel's slash, the sword's combo, the boost shield and the Wrath of
/// Kykris's aim, with the hits that the engine's physics would report and the events
/// that the player's animations would send called as the engine calls them.
/// </summary>
[Collection("StandInEngine")]
public class WeaponTests : IDisposable {
    private readonly StageFixture S = new StageFixture();
    private readonly Rewired.Player Input = ReInput.players.GetPlayer(0);

    public void Dispose() {
        S.Dispose();
    }

    private void Press(int actionId) {
        Input.SetButton(actionId, true);
        StageFixture.RunFrames(1);
        Input.SetButton(actionId, false);
    }

    [Fact]
    public void TheDestroyerFiresFromItsTurretAndItsShotHurtsAnEnemyAndGoesBackToItsPool() {
        Player player = S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        ProjectilePool pool = S.RunnerStage.ProjectilePoolDictionary[PooledProjectileType.Hellwraith1];
        Vector3 turretPoint = player.WeaponManager.DestroyerWeapon.TurretPoint;

        // Pressed in one frame's update, fired in the next physics step.
        Press(Constants.Input.ActionId.Destroyer);
        StageFixture.RunFrames(1);

        Projectile shot = Assert.Single(pool.AllProjectileList, projectile => projectile.IsAlive);
        // Fired from the turret point, ahead of the player, and one physics step along its way.
        Vector3 offset = shot.transform.position - turretPoint;
        Assert.InRange(offset.x, 0.1f, 1f);
        Assert.InRange(Mathf.Abs(offset.y) + Mathf.Abs(offset.z), 0f, 0.05f);

        object hit = typeof(Projectile).GetMethod("HitTarget", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(shot, new object[] { bat.HitColliders[0], bat.CentralPoint, Vector3.right, Vector3.zero });
        Assert.Equal(true, hit);
        Assert.Equal(90, bat.HP);

        Assert.False(shot.IsAlive);

        // Back in the pool after its return delay: both shots can be pulled again.
        StageFixture.RunFrames(30);
        Assert.Contains(shot, new[] { pool.PullProjectile(), pool.PullProjectile() });
    }

    [Fact]
    public void AnOldSkysplitterShotFiresOneBeamForEachSideAngleOfItsRank() {
        Player player = S.SpawnPlayer();
        StageFixture.RunFrames(2);
        SkysplitterOld(player, 2);
        ProjectilePool beams = S.RunnerStage.ObjectPool.ProjectilePoolDictionary[PooledProjectileType.SkysplitterBeam];
        // With the energy for a powered shot.
        player.Energy = 1000;

        Press(Constants.Input.ActionId.Destroyer);
        StageFixture.RunFrames(1);

        // Rank 2's side angles are 0 and plus and minus 11 degrees: three of the pool's eight beams.
        Assert.Equal(5, beams.AvailableLaserBeamList.Count);
    }

    [Fact]
    public void AMuzzleFlashIsStillShownPastHalfItsLifespanAndEndsAfterIt() {
        Player player = S.SpawnPlayer();
        StageFixture.RunFrames(2);
        SkysplitterOld(player, 0);
        player.Energy = 1000;
        Press(Constants.Input.ActionId.Destroyer);
        StageFixture.RunFrames(1);
        MuzzleFlareInstant flash = Assert.Single(UnityEngine.Object.FindObjectsOfType<MuzzleFlareInstant>(), flare => flare.enabled);

        // Its lifespan is 1 s: shown 0.6 s after the shot, ended 1.1 s after it.
        StageFixture.RunFrames(29);
        Assert.True(flash.enabled);
        StageFixture.RunFrames(25);
        Assert.False(flash.enabled);
    }

    [Fact]
    public void APoweredUpAngelSlashesWithThePoweredUpDamageAndANormalOneWithTheNormalDamage() {
        Player player = S.SpawnPlayer();
        Bat normalTarget = S.SpawnBat(), poweredTarget = S.SpawnBat();
        StageFixture.RunFrames(2);
        S.AddEffectPools(PooledPTFXType.AngelMissileImpact);
        // As the Hellhammer spawns the angel, on a stage that isn't powered up yet.
        player.SpawnAngelOfDestruction(AngelOfDestructionPrefab());
        AngelOfDestruction angel = Assert.Single(UnityEngine.Object.FindObjectsOfType<AngelOfDestruction>());
        DamageCollider slash = Assert.Single(angel.GetComponentsInChildren<DamageCollider>());

        slash.Collision(normalTarget.HitColliders[0], normalTarget.CentralPoint, Vector3.right);
        // As the Hellhammer's PowerUp powers it up.
        player.PowerUpAngelOfDestruction();
        slash.Collision(poweredTarget.HitColliders[0], poweredTarget.CentralPoint, Vector3.right);

        Assert.Equal(100 - 60, normalTarget.HP);
        Assert.Equal(100 - 80, poweredTarget.HP);
    }

    [Fact]
    public void AMeleePressSlashesAnEnemyAndAPressDuringTheSlashChainsTheSecondSlash() {
        Player player = S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        MeleeWeapon sword = player.WeaponManager.MeleeWeapon;
        // Seeded, as the stage's Awake seeds it, here so that the first press's cry plays.
        UnityEngine.Random.InitState(2);

        for (int slash = 0; slash < 2; slash++) {
            Press(Constants.Input.ActionId.Melee);
            StageFixture.RunFrames(1);
            if (slash == 1) {
                // The first slash's animation ends as the second one blends in.
                player.AE_AttackFinished(0);
            }
            player.AE_SlashStart(slash);
            Assert.True(sword.IsSwinging);
            sword.DamageCollider.Collision(bat.HitColliders[0], bat.CentralPoint, Vector3.right);
            player.AE_ReadyForNextAttack(slash);
        }
        Assert.Equal(80, bat.HP);

        player.AE_SlashFinish(1);
        player.AE_AttackFinished(1);
        StageFixture.RunFrames(2);
        Assert.False(sword.IsSwinging);
        Assert.Equal(WeaponActionState.Off, player.WeaponManager.MeleeAction.ActionState);
    }

    [Fact]
    public void AReflectingSlashSendsAnEnemysShotBackAndTheShotIsRemovedOnceItHasLeftTheScreen() {
        Player player = S.SpawnPlayer();
        StageFixture.RunFrames(2);
        // An enemy's shot that a slash can reflect, fired as RunnerStage.FireProjectile fires
        // the shots that aren't pooled.
        GameObject shotObj = StandInEngine.NewAsset("Enemy Shot");
        ProjectileRaycast shotPrefab = shotObj.AddComponent<ProjectileRaycast>();
        shotPrefab.RB = shotObj.AddComponent<Rigidbody>();
        shotPrefab.HPBase = 1;
        shotPrefab.HitViewSize = new Vector2(1f, 1f);
        GameObject body = StageFixture.Child(shotObj, "Body");
        HitCollider hitCollider = body.AddComponent<HitCollider>();
        hitCollider.Collider = body.AddComponent<SphereCollider>();
        hitCollider.BodyType = BodyType.Stone;
        shotPrefab.HitColliders = new System.Collections.Generic.List<HitCollider> { hitCollider };
        shotPrefab.CanBeReflected = true;
        StageFixture.Set(shotPrefab, "IsConstrainedToCamera", false);
        StageFixture.Set(shotPrefab, "RayHitOriginTrans", shotObj.transform);
        shotPrefab.DamageCollider = StageFixture.CustomDamage(shotObj, 10, AttackType.Projectile);
        // As InitiateStage leaves it.
        S.RunnerStage.ProjectileHolder = new GameObject("PROJECTILES");
        Projectile shot = S.RunnerStage.FireProjectile(shotObj, player.Position3D + Vector3.right * 3f, Vector3.left, player.MainRouteForward, null, AttackerType.Enemy, 5f);

        // The sword with the reflector module (WA_MeleeStrike.ModulesUpdated), mid slash.
        MeleeWeapon sword = player.WeaponManager.MeleeWeapon;
        sword.SetAsProjectileReflector(true);
        Press(Constants.Input.ActionId.Melee);
        StageFixture.RunFrames(1);
        player.AE_SlashStart(0);
        sword.DamageCollider.Collision(shot.HitColliders[0], shot.CentralPoint, Vector3.right);
        StageFixture.RunFrames(1);

        Assert.True(shot.IsAlive);
        // Off the screen within a second, then destroyed two seconds after.
        StageFixture.RunFrames(200);
        Assert.True(shot == null);
    }

    [Fact]
    public void TheBoostShieldStrikesAnEnemyOncePerTouch() {
        S.SpawnPlayer();
        Bat bat = S.SpawnBat();
        StageFixture.RunFrames(2);
        Press(Constants.Input.ActionId.Boost);
        BoostShield shield = Assert.Single(S.RunnerStage.Player.GetComponentsInChildren<BoostShield>());
        Assert.True(shield.gameObject.activeSelf);

        // The engine reports the touch, then the stay, of the enemy's collider.
        Collider body = bat.HitColliders[0].Collider;
        typeof(BoostShield).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shield, new object[] { body });
        Assert.Equal(60, bat.HP);
        typeof(BoostShield).GetMethod("OnTriggerStay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(shield, new object[] { body });
        Assert.Equal(60, bat.HP);
    }

    [Fact]
    public void TheWrathOfKykrisAimsAgainAfterAStunCancelsItsLaunch() {
        Player player = S.SpawnPlayer();
        StageFixture.RunFrames(2);
        WrathOfKykrisData(S.CurrentGameData.AuxiliaryWeapons[AuxiliaryType.WrathOfKykris]);
        player.WeaponManager.SetAuxiliary(AuxiliaryType.WrathOfKykris);
        player.Energy = 1000;
        WeaponAction wrath = player.WeaponManager.AuxiliaryAction;

        // Held past the least hold and released: the worm is launched.
        Input.SetButton(Constants.Input.ActionId.Auxiliary, true);
        StageFixture.RunFrames(50);
        Input.SetButton(Constants.Input.ActionId.Auxiliary, false);
        StageFixture.RunFrames(1);
        Assert.Equal(WeaponActionState.InProgress, wrath.ActionState);
        // Within the launch's 0.3 s, a stunning shot hits the player, and the stun wears off.
        DamageCollider stunShot = StageFixture.CustomDamage(new GameObject("Stun Shot"), 1, AttackType.Projectile);
        stunShot.StatusEffect = AttackStatusEffect.Stun;
        stunShot.Collision(player.HitColliders[0], player.CentralPoint, Vector3.left);
        Assert.False(wrath.IsActive);
        StageFixture.RunFrames(100);

        Press(Constants.Input.ActionId.Auxiliary);
        Assert.True(wrath.IsActive);
    }

    /// <summary>The weapon's data: its cocoon, aim marker, worm and muzzle flare, and explosion pools.</summary>
    private static void WrathOfKykrisData(WeaponData weaponData) {
        WeaponBaseData baseData = weaponData.BaseData = StandInEngine.NewAsset("Weapon Data").AddComponent<WeaponBaseData>();
        WrathOfKykrisCocoon cocoon = Program.Display<WrathOfKykrisCocoon>("Wrath Of Kykris");
        cocoon.TurretTrans = StageFixture.Child(cocoon.gameObject, "Turret").transform;
        baseData.WeaponObj = cocoon.gameObject;
        MissileTarget target = Program.NewElement<MissileTarget>("Worm Target", null);
        StageFixture.Set(target, "BarImage", Program.NewElement<UIImage>("Bar", target.transform));
        StageFixture.Set(target, "CentreImage", Program.NewElement<UIImage>("Centre", target.transform));
        StageFixture.Set(target, "InnerRingImage", Program.NewElement<UIImage>("Inner Ring", target.transform));
        StageFixture.Set(target, "ImageArray", new UIImage[0]);
        KykrisWorm worm = StandInEngine.NewAsset("Kykris Worm").AddComponent<KykrisWorm>();
        StageFixture.Set(worm, "SegmentArray", Array.CreateInstance(typeof(FreeWorm).GetNestedType("FreeWormSegment", BindingFlags.NonPublic), 0));
        StageFixture.Set(worm, "MeshRenderer", worm.gameObject.AddComponent<SkinnedMeshRenderer>());
        StageFixture.Set(worm, "HeadRenderer", worm.gameObject.AddComponent<MeshRenderer>());
        StageFixture.Set(worm, "TrailPTFX", worm.gameObject.AddComponent<ParticleSystem>());
        StageFixture.Set(worm, "LaunchSound", worm.gameObject.AddComponent<SoundData>());
        GameObject flare = StandInEngine.NewAsset("Muzzle Flare");
        flare.AddComponent<MuzzleFlare>();
        baseData.ObjArray = new GameObject[] { target.gameObject, worm.gameObject, flare };
        baseData.PTFXPoolArray = new PTFXPool[4];
        for (int i = 0; i < 4; i++) {
            baseData.PTFXPoolArray[i] = new PTFXPool { PTFXObj = StandInEngine.NewAsset("Worm Explosion") };
        }
    }

    /// <summary>
    /// The old Skysplitter in the player's destroyer slot at the rank, initiated as SetDestroyer
    /// initiates a destroyer: the charge-up effects on the destroyer weapon, the weak and powered
    /// muzzle flares in its data, and the Object Pool prefab's beam pools and impact effect pools.
    /// No destroyer type names it, so SetDestroyer can't.
    /// </summary>
    private void SkysplitterOld(Player player, int rank) {
        ObjectPoolManager pool = S.RunnerStage.ObjectPool;
        pool.ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterBeam] = BeamPool("Skysplitter Beam");
        pool.ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterBeamWeak] = BeamPool("Skysplitter Beam Weak");
        pool.ProjectilePoolObjDictionary[PooledProjectileType.SkysplitterMegaBeam] = BeamPool("Skysplitter Mega Beam");
        S.AddEffectPools(PooledPTFXType.SkysplitterBeamImpact, PooledPTFXType.SkysplitterBeamImpactWeak, PooledPTFXType.SkysplitterBeamImpactMega);
        GameObject chargeUp = StandInEngine.NewAsset("Charge Up");
        chargeUp.AddComponent<ChargeUpFX>();
        player.WeaponManager.DestroyerWeapon.ObjArray = new GameObject[] { chargeUp, chargeUp };
        WeaponBaseData baseData = StandInEngine.NewAsset("Weapon Data").AddComponent<WeaponBaseData>();
        baseData.ObjArray = new GameObject[] { MuzzleFlash("Weak Muzzle Flash"), MuzzleFlash("Muzzle Flash") };
        WeaponData weaponData = new WeaponData(baseData, DestroyerType.None, true, new UpgradeCostData[3][]) { Rank = rank };

        WeaponAction skysplitter = player.gameObject.AddComponent<WA_Skysplitter_Old>();
        player.WeaponManager.DestroyerAction = skysplitter;
        skysplitter.Initiate(S.RunnerStage, player, player.WeaponManager, weaponData);
    }

    /// <summary>A pool of eight one-shot beams of the player.</summary>
    private static GameObject BeamPool(string name) {
        LaserBeam beam = StandInEngine.NewAsset(name).AddComponent<LaserBeam>();
        beam.IsContinuous = false;
        beam.BeamLayerArray = new LaserBeamLayer[0];
        beam.PTFX = new LaserBeamPTFX[0];
        beam.DamageCollider = StageFixture.CustomDamage(beam.gameObject, 25, AttackType.Beam);
        ProjectilePool pool = StandInEngine.NewAsset(name + " Pool").AddComponent<ProjectilePool>();
        pool.ProjectileObj = beam.gameObject;
        pool.ProjectileTotal = 8;
        pool.AttackerType = AttackerType.Player;
        return pool.gameObject;
    }

    /// <summary>A flash of particles with the default lifespan of 1 s.</summary>
    private static GameObject MuzzleFlash(string name) {
        MuzzleFlareInstant flash = StandInEngine.NewAsset(name).AddComponent<MuzzleFlareInstant>();
        StageFixture.Set(flash, "PTFX", flash.gameObject.AddComponent<ParticleSystem>());
        return flash.gameObject;
    }

    /// <summary>
    /// The Hellhammer's angel: its body, hair, sword and the slash's damage collider (60, or 80
    /// powered up), its charge-up and powered-up effects, its slash impact and lightning strike,
    /// and its beam pool.
    /// </summary>
    private static GameObject AngelOfDestructionPrefab() {
        GameObject obj = StandInEngine.NewAsset("Angel Of Destruction");
        AngelOfDestruction angel = obj.AddComponent<AngelOfDestruction>();
        angel.RB = obj.AddComponent<Rigidbody>();
        StageFixture.AddMeshFX(angel);
        FlickeringLight chargeUpLight = StageFixture.Child(obj, "Charge Up Light").AddComponent<FlickeringLight>();
        chargeUpLight.Light = chargeUpLight.gameObject.AddComponent<Light>();
        StageFixture.Set(angel, "ChargeUpLight", chargeUpLight);
        StageFixture.Set(angel, "HairRenderer", StageFixture.Child(obj, "Hair").AddComponent<MeshRenderer>());
        StageFixture.Set(angel, "SwordRenderer", StageFixture.Child(obj, "Sword").AddComponent<MeshRenderer>());
        StageFixture.Set(angel, "SlashCollider", StageFixture.CustomDamage(StageFixture.Child(obj, "Slash"), 0, AttackType.Melee));
        StageFixture.Set(angel, "PoweredUpPTFX", StageFixture.Child(obj, "Powered Up").AddComponent<ParticleSystem>());
        StageFixture.Set(angel, "LightningChargeUpPTFX", StageFixture.Child(obj, "Lightning Charge Up").AddComponent<ChargeUpFX>());
        ProjectilePool frenzyBeams = StageFixture.Child(obj, "Frenzy Beams").AddComponent<ProjectilePool>();
        frenzyBeams.ProjectileObj = StandInEngine.NewAsset("Frenzy Beam");
        StageFixture.Set(angel, "AngelFrenzyBeamPool", frenzyBeams);
        GameObject slashImpact = StandInEngine.NewAsset("Slash Impact");
        slashImpact.AddComponent<PooledPTFX>();
        StageFixture.Set(angel, "SlashImpactObj", slashImpact);
        LightningStrike lightning = StandInEngine.NewAsset("Lightning Strike").AddComponent<LightningStrike>();
        lightning.SplineHolder = StageFixture.Child(lightning.gameObject, "Splines").transform;
        lightning.SplineList = new System.Collections.Generic.List<GameObject> {
            StageFixture.Child(lightning.SplineHolder.gameObject, "Spline 0"), StageFixture.Child(lightning.SplineHolder.gameObject, "Spline 1")
        };
        StageFixture.Set(angel, "LightningStrikeObj", lightning.gameObject);
        return obj;
    }
}
