using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Entity's own rules, on a Bat: health on a new game plus, damage through a hit collider's
/// resistance, a holy hit's build-up, the heavy-impact upgrade of accumulated damage, and the view
/// checks.
/// </summary>
[Collection("StandInEngine")]
public class EntityTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Theory]
    [InlineData(false, 1, 100)]
    [InlineData(true, 1, 160)]
    public void HealthComesFromHPBasePlusOnlyOnANewGamePlusForAnEntityThatUsesIt(bool usesNewGamePlusHP, int newGameCurrent, int hpMax) {
        StageFixture.Set(S.BatPrefab.GetComponent<Bat>(), "UsesNewGamePlusHP", usesNewGamePlusHP);
        StageFixture.Set(S.BatPrefab.GetComponent<Bat>(), "HPBasePlus", 160);
        S.CurrentGameData.NewGameCurrent = newGameCurrent;

        Bat bat = S.SpawnBat();

        Assert.Equal(hpMax, bat.HPMax);
        Assert.Equal(hpMax, bat.HP);
    }

    [Theory]
    [InlineData(DamageResistanceType.Normal, 60, 1)]
    [InlineData(DamageResistanceType.Nullify, 100, 0)]
    public void AHitIsScaledByTheCollidersResistanceAndAnInvulnerableEntityTakesNone(DamageResistanceType resistance, int hpAfter, int damageCalls) {
        S.BatPrefab.GetComponent<Bat>().HitColliders[0].PhysicalResistance = resistance;
        Bat bat = S.SpawnBat();
        int taken = 0;
        bat.EntityTakenDamageFunction = entity => taken++;

        // A hit that comes to nothing still lands.
        Assert.Equal(HitResultType.Success, StageFixture.Hit(bat, 40));
        Assert.Equal(hpAfter, bat.HP);
        Assert.Equal(damageCalls, taken);

        bat.IsInvulnerable = true;
        Assert.Equal(HitResultType.Fail, StageFixture.Hit(bat, 40));
        Assert.Equal(hpAfter, bat.HP);
        Assert.True(bat.IsAlive);
    }

    [Fact]
    public void AHolyHitLandsWhileEveryHolyEffectOfThePoolIsInUse() {
        S.SpawnPlayer();
        Bat prefab = S.BatPrefab.GetComponent<Bat>();
        prefab.BurnHandler = S.BatPrefab.AddComponent<BurnHandler>();
        prefab.BurnHandler.HolyBeamType = HolyBeamType.Small;
        StageFixture.Set(prefab.BurnHandler, "Parent", prefab);
        StageFixture.Set(prefab.BurnHandler, "BurnBodyList", new List<BurnBodyData> { new BurnBodyData { Parent = S.BatPrefab.transform, Size = Vector3.one, SurfaceArea = 1f } });
        // The stage's pool of holy effects, none of them free.
        S.AddEffectPools(PooledPTFXType.Holy);
        Bat bat = S.SpawnBat();
        DamageCollider holyShot = StageFixture.CustomDamage(new GameObject("Holy Shot"), 10, AttackType.Projectile);
        holyShot.StatusEffect = AttackStatusEffect.HolyBeam;
        holyShot.BurnBuildUp = 20;

        Assert.Equal(HitResultType.Success, holyShot.Collision(bat.HitColliders[0], bat.CentralPoint, Vector3.right));
        Assert.Equal(90, bat.HP);
    }

    [Fact]
    public void DamageAccumulatedWithinTheWindowUpgradesTheHitThatCrossesTheThresholdOncePerWindow() {
        S.BatPrefab.GetComponent<Bat>().HPBase = 300;
        Bat bat = S.SpawnPooledBat(Vector3.zero);
        Stage.CanUpdate = true;
        // A powerful impact shows as the mesh's heavy-damage shake.
        int shakes = 0;
        Func<int, bool> heavyHit = damage => {
            StageFixture.Hit(bat, damage);
            int now = bat.MeshFX.Shaker.ShakeList == null ? 0 : bat.MeshFX.Shaker.ShakeList.Count;
            bool shook = now > shakes;
            shakes = now;
            return shook;
        };

        // 40 opens the window, 80 crosses 70 and becomes a powerful impact, 120 is past it.
        Assert.False(heavyHit(40));
        Assert.True(heavyHit(40));
        Assert.False(heavyHit(40));

        // The window closes 0.1 s after it opened, and the total starts again from 0.
        StandInEngine.RunFrame(0.2f);
        shakes = bat.MeshFX.Shaker.ShakeList.Count;
        Assert.False(heavyHit(30));
        Assert.False(heavyHit(30));
        Assert.True(heavyHit(30));
        Assert.Equal(90, bat.HP);
    }

    [Fact]
    public void AnEnemyIsHittableAndActiveWhileItsViewOverlapsTheScreenAndLeavesBothWhenItGoesOff() {
        Bat bat = S.SpawnPooledBat(Vector3.zero);
        HitCollider hitCollider = bat.HitColliders[0];
        Stage.CanUpdate = true;

        StandInEngine.RunFrame(0.02f);
        Assert.True(bat.InHitView);
        Assert.True(bat.InActiveView);
        Assert.Contains(hitCollider, S.RunnerStage.HitCollidersInView);

        bat.SetPosition3D(new Vector3(30f, 0f, 0f));
        StandInEngine.RunFrame(0.02f);
        Assert.False(bat.InHitView);
        Assert.False(bat.InActiveView);
        Assert.DoesNotContain(hitCollider, S.RunnerStage.HitCollidersInView);
        // A bat that leaves the view is taken out of play.
        Assert.False(bat.IsAlive);
    }

    [Fact]
    public void ASeparateLargerActiveViewMakesAnEnemyActiveBeforeItIsHittable() {
        Bat prefab = S.BatPrefab.GetComponent<Bat>();
        prefab.ActiveViewSameAsHitView = false;
        prefab.ActiveViewSize = new Vector2(10f, 10f);
        // Hit view 12..14 is off the screen (-10..10); active view 8..18 overlaps it.
        Bat bat = S.SpawnPooledBat(new Vector3(13f, 0f, 0f));
        Stage.CanUpdate = true;

        StandInEngine.RunFrame(0.02f);
        Assert.True(bat.InActiveView);
        Assert.False(bat.InHitView);
        Assert.Empty(S.RunnerStage.HitCollidersInView);

        bat.SetPosition3D(Vector3.zero);
        StandInEngine.RunFrame(0.02f);
        Assert.True(bat.InActiveView);
        Assert.True(bat.InHitView);
    }
}
