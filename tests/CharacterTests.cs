/*
 * Tests what Character does on real enemies spawned through a StageFixture: killing, rewarding,
 * returning to a pool, restoring, removing and turning. Many checks come after
 * StandInEngine.RunFrame or StageFixture.RunFrames. This is because the pool return, the destroy
 * and the end of a turn only show up once frames have run. Bats come from the fixture, while the
 * spider test builds its own prefab, whose enemy returns itself to its pool after its death
 * effects. Each test gets its own fixture and disposes it afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Character's jobs on real enemies: a lethal hit, the return to the pool and the restore from
/// it, removal without a death, and facing.
/// </summary>
[Collection("StandInEngine")]
public class CharacterTests : IDisposable {
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own fixture and
    /// disposes it in Dispose.
    /// </summary>
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ALethalHitKillsOnceRewardsAndReportsTheDeathToTheToken() {
        Bat bat = S.SpawnPooledBat(Vector3.zero);
        EnemyToken token = bat.EnemyToken;
        // These count calls to the two callbacks. The tuple asserts below check both counts at
        // once.
        int unregistered = 0, died = 0;
        bat.EntityUnregisteredFunction = entity => unregistered++;
        bat.EntityDeathFunction = entity => died++;

        Assert.Equal(HitResultType.Success, StageFixture.Hit(bat, 500));

        Assert.False(bat.IsAlive);
        Assert.Equal(0, bat.HP);
        // Each callback ran exactly once, and the next two asserts show both were then set to
        // null.
        Assert.Equal((1, 1), (unregistered, died));
        Assert.Null(bat.EntityUnregisteredFunction);
        Assert.Null(bat.EntityDeathFunction);
        // 50 is the bat's reward. A restored bat gets the same value back.
        Assert.Equal(50, S.CurrentGameData.BloodMetal);
        Assert.True(token.HasBeenDefeated);
        // A dead bat's hit collider is moved to the Default layer. Restoring the bat puts it back
        // on EnemyHit.
        Assert.Equal(Constants.Layers.Default, bat.HitColliders[0].gameObject.layer);

        // An instant kill passes the collider's checks, and still finds the entity dead.
        Assert.Equal(HitResultType.Fail, StageFixture.Hit(bat, 500, AttackType.InstantKill));
        // Still 50, so the failed instant kill gives no second reward.
        Assert.Equal(50, S.CurrentGameData.BloodMetal);
    }

    [Fact]
    public void AKilledPooledEnemyGoesBackToItsPoolAFrameLaterUnlinkedFromItsToken() {
        Bat bat = S.SpawnPooledBat(Vector3.zero);
        EnemyPool pool = S.RunnerStage.EnemyPoolDictionary[PooledEnemyType.Bat];
        EnemyToken token = bat.EnemyToken;
        Assert.Same(bat.EnemyControl, token.EnemyControl);

        StageFixture.Hit(bat, 500);
        // Right after the hit, the pool is still empty and the token still holds the control. The
        // return waits for the next frame.
        Assert.Empty(pool.AvailableList);
        Assert.Same(bat.EnemyControl, token.EnemyControl);

        StandInEngine.RunFrame(0.02f);
        // After one 0.02 s frame, the control is back in the pool and disabled, and the token and
        // the bat no longer point at each other.
        Assert.Equal(new[] { bat.EnemyControl }, pool.AvailableList);
        Assert.False(bat.EnemyControl.enabled);
        Assert.Null(token.EnemyControl);
        Assert.Null(bat.EnemyToken);
    }

    [Fact]
    public void AnEnemyPulledAgainAfterItsDeathIsRestoredAtItsNewToken() {
        Bat bat = S.SpawnPooledBat(Vector3.zero);
        // A spawner takes the reward off an enemy it makes.
        bat.BloodMetalValueCurrent = 0;
        StageFixture.Hit(bat, 500);
        StandInEngine.RunFrame(0.02f);

        Bat again = S.SpawnPooledBat(new Vector3(3f, 2f, 0f));

        // The same bat comes back from the pool, now placed at the new token's position.
        Assert.Same(bat, again);
        Assert.True(bat.IsAlive);
        Assert.Equal(bat.HPMax, bat.HP);
        Assert.Equal(50, bat.BloodMetalValueCurrent);
        Assert.True(bat.IsVisible);
        Assert.Equal(Constants.Layers.EnemyHit, bat.HitColliders[0].gameObject.layer);
        Assert.Equal(new Vector3(3f, 2f, 0f), bat.transform.position);
        Assert.True(bat.EnemyControl.enabled);
    }

    [Fact]
    public void AnEnemyThatReturnsItselfToThePoolIsNotSentBackByItsDeath() {
        EnemyPool pool = S.AddPool(PooledEnemyType.Spider, SpiderPrefab());
        // SpawnEnemy returns the control; its Character is cast to Spider.
        Spider spider = (Spider)S.RunnerStage.SpawnEnemy(PooledEnemyType.Spider).Character;

        StageFixture.Hit(spider, 500);
        StandInEngine.RunFrame(0.02f);
        // Unlike the bat, the spider is not in the pool after one frame, because its death does
        // not send it back.
        Assert.Empty(pool.AvailableList);

        // The spider's own return, after its death effects.
        for (int i = 0; i < 8; i++) {
            StandInEngine.RunFrame(0.25f);
        }
        Assert.Equal(new[] { spider.EnemyControl }, pool.AvailableList);
    }

    [Fact]
    public void RemovingAnEnemyInstantlyUnregistersItWithoutADeathAndDestroysItAtTheFrameEnd() {
        Bat bat = S.SpawnBat();
        int unregistered = 0, died = 0;
        bat.EntityUnregisteredFunction = entity => unregistered++;
        bat.EntityDeathFunction = entity => died++;

        bat.RemoveInstantly();
        // The second call adds nothing: the counts stay at one unregister and no death, and no
        // reward is paid.
        bat.RemoveInstantly();

        Assert.False(bat.IsAlive);
        Assert.Equal((1, 0), (unregistered, died));
        Assert.Equal(0, S.CurrentGameData.BloodMetal);
        // This uses the engine's overloaded equality on objects. It is false until the destroy at
        // the frame's end and true afterwards.
        Assert.False(bat == null);
        StandInEngine.RunFrame(0.02f);
        Assert.True(bat == null);
    }

    [Fact]
    public void AnEnemyFacesRightOnSpawnAndItsTurnModuleTurnsIt() {
        Bat bat = S.SpawnBat();
        // 1 is facing right; -1 is facing left.
        Assert.Equal(1, bat.FacingDir);

        bat.TurnModule.Turn(-1);
        Assert.Equal(-1, bat.FacingDir);
        // Turn sets FacingDir at once, while the turn itself carries on over the following frames.
        Assert.True(bat.TurnModule.IsTurning);

        Stage.CanUpdate = true;
        // Fifteen frames of 0.02 s (0.3 s) are enough, as the assert shows, for the turn to
        // finish.
        for (int i = 0; i < 15; i++) {
            StandInEngine.RunFrame(0.02f);
        }
        Assert.False(bat.TurnModule.IsTurning);
    }

    [Fact]
    public void AForcedTurnInTheCoolDownAfterATurnDropsTheTurnQueuedThere() {
        Bat bat = S.SpawnBat();
        Stage.CanUpdate = true;
        bat.TurnModule.Turn(-1);
        StageFixture.RunFrames(15);

        // In the cool-down after the turn: a turn back is queued, then a forced turn keeps the facing.
        bat.TurnModule.Turn(1);
        // The forced turn to -1 comes after a turn back to 1 was queued during the cool-down.
        bat.TurnModule.Turn(-1, forced: true);
        // Sixty frames leave time for any queued turn to run. FacingDir staying at -1 shows the
        // queued turn back was dropped.
        StageFixture.RunFrames(60);
        Assert.Equal(-1, bat.FacingDir);
    }

    /// <summary>A Spider prefab: it plays out its death and then returns itself to its pool.</summary>
    private static GameObject SpiderPrefab() {
        GameObject obj = StandInEngine.NewAsset("Spider");
        Spider spider = StageFixture.NewCharacter<Spider>(obj);
        spider.SwivelTrans = StageFixture.Child(obj, "Swivel").transform;
        // The terrain collider sits on its own child object, not on the spider's root.
        StageFixture.Set(spider, "TerrainCollider", StageFixture.Child(obj, "Terrain").AddComponent<SphereCollider>());
        StageFixture.Set(spider, "DeathSoundArray", new[] { obj.AddComponent<SoundData>() });
        StageFixture.Set(spider, "PooledExplosionPTFX", obj.AddComponent<PooledPTFXReference>());
        // The part manager starts with an empty list, so no parts are thrown when the spider dies.
        ExplodingPartManager parts = obj.AddComponent<ExplodingPartManager>();
        parts.ExplodingPartList = new List<ExplodingPart>();
        StageFixture.Set(spider, "ExplodingPartManager", parts);
        return obj;
    }
}
