using System;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// The player's weapons on a stage: the destroyer's shot, the sword's combo, the boost shield and
/// the Wrath of Kykris's aim, with the hits that the engine's physics would report and the events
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
}
