using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Bosses and battles: a battle manager runs its waves to its finish, and the last boss's end runs
/// the game-completion event.
/// </summary>
[Collection("StandInEngine")]
public class BattleTests : IDisposable {
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own fixture.
    /// </summary>
    private readonly StageFixture S = new StageFixture();

    /// <summary>
    /// xUnit calls Dispose once the test on this instance ends, which disposes the fixture the test
    /// used.
    /// </summary>
    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ALockInBattleRunsItsWavesOfPriestsAndItsEliteGroupToItsFinish() {
        // The scene's battle: three priests from two tokens, two at a time, then an elite group of
        // one; its finish trigger opens the way on.
        S.SpawnPlayer();
        // The pool holds two bats, and the priest tokens below are pointed at PooledEnemyType.Bat
        // to draw from it.
        S.AddPool(PooledEnemyType.Bat, S.BatPrefab, 2);
        CathedralLockInBattle battle = new GameObject("Battle").AddComponent<CathedralLockInBattle>();
        StageFixture.Set(battle, "RunnerStage", S.RunnerStage);
        EnemyToken[] priests = { S.Token(Vector3.zero), S.Token(Vector3.up) };
        foreach (EnemyToken token in priests) {
            token.PooledEnemy = token.gameObject.AddComponent<PooledEnemyReference>();
            token.PooledEnemy.EnemyType = PooledEnemyType.Bat;
        }
        StageFixture.Set(battle, "EnemyTokenArray", priests);
        StageFixture.Set(battle, "EnemyTotal", 3);
        EnemyGroup elite = new GameObject("Elite Guard").AddComponent<EnemyGroup>();
        elite.EnemyTokenArray = new[] { S.Token(Vector3.down) };
        // The elite token is given the bat prefab directly as its spawn object rather than a
        // pooled enemy reference.
        elite.EnemyTokenArray[0].SpawnObj = S.BatPrefab;
        StageFixture.Set(elite, "EnemyTotal", 1);
        StageFixture.Set(battle, "EliteGuardGroup", elite);
        GameObject wayOn = new GameObject("Way On");
        wayOn.SetActive(false);
        EventTrigger finish = new GameObject("Battle Finished").AddComponent<EventTrigger>();
        finish.EventList.Add(new EventTriggerItem { Instruction = EventTriggerInstruction.ActivateOpen, ObjectParam1 = wayOn });
        StageFixture.Set(battle, "BattleFinishedTrigger", finish);
        Stage.CanUpdate = true;

        // As the stage's event trigger starts it.
        battle.ET_BattleGo();
        int kills = 0;
        // Runs at most ten rounds of one simulated second and stops once the way on is active.
        // Each round hits every token's live enemy once for 500, and only those hits are counted.
        for (int i = 0; i < 10 && !wayOn.activeSelf; i++) {
            Program.Run(1f);
            foreach (EnemyToken token in priests.Concat(elite.EnemyTokenArray)) {
                if (token.EnemyControl != null && token.EnemyControl.Character.IsAlive) {
                    StageFixture.Hit(token.EnemyControl.Character, 500);
                    kills++;
                }
            }
        }
        Program.Run(0.1f);

        Assert.True(wayOn.activeSelf);
        // 4 is the battle's EnemyTotal of 3 plus the elite group's EnemyTotal of 1. Each enemy is
        // counted once because only living enemies are hit.
        Assert.Equal(4, kills);
        Assert.True(elite.HasBeenDefeated);
    }

    [Fact]
    public void TheLastBosssEndRunsTheGameCompletionEvent() {
        S.SpawnPlayer();
        S.AddBloom();
        S.AddBossBars();
        S.AddEffectPools(PooledPTFXType.CriticalSlashHit);
        // The moods come back in the order named: index 0 is "Space" and index 1 is "Vroll
        // Explode".
        Mood[] moods = S.AddMoods("Space", "Vroll Explode");
        GameObject battleObj = new GameObject("Dragon Battle");
        // The object stays inactive while the manager's fields are set and is only activated
        // afterwards, so its start-up finds RunnerStage and the moods already in place.
        battleObj.SetActive(false);
        DragonBattleManager battle = battleObj.AddComponent<DragonBattleManager>();
        StageFixture.Set(battle, "RunnerStage", S.RunnerStage);
        StageFixture.Set(battle, "SpaceMood", moods[0]);
        battle.VrollExplodeMood = moods[1];
        battleObj.SetActive(true);
        Stage.CanUpdate = true;

        // As the battle brings Lord Vroll out, impales him and stabs him to death, then pushes him
        // away.
        LordVroll vroll = UnityEngine.Object.Instantiate(VrollPrefab()).GetComponent<LordVroll>();
        vroll.EnemyControl.InitiateEnemyControl(S.RunnerStage);
        vroll.BurstFromShip(battle, Vector3.zero, Vector3.zero);
        vroll.Impaled();
        // A 500-damage projectile hit, which the next assert shows is lethal.
        vroll.StabHit(StageFixture.CustomDamage(new GameObject("Stab"), 500, AttackType.Projectile));
        Assert.False(vroll.IsAlive);
        vroll.PushAway();
        // Six simulated seconds for his end to play out after the push.
        Program.Run(6f);

        Assert.Equal(StageType.Finished, S.CurrentGameData.StageType);
        Assert.Equal(1, S.CurrentGameData.UnlockProgress);
    }

    /// <summary>Lord Vroll, with the effects, sounds and meshes of his end.</summary>
    private static GameObject VrollPrefab() {
        // An asset that is later cloned by Instantiate, so the test works on a copy of it.
        GameObject obj = StandInEngine.NewAsset("Lord Vroll");
        LordVroll vroll = StageFixture.NewCharacter<LordVroll>(obj);
        vroll.Animator = obj.AddComponent<Animator>();
        StageFixture.Set(vroll, "StabPointTrans", StageFixture.Child(obj, "Stab Point").transform);
        // Five separate SoundData voices, all on the prefab's own object.
        StageFixture.Set(vroll, "VrollVoiceArray", Enumerable.Range(0, 5).Select(i => obj.AddComponent<SoundData>()).ToArray());
        StageFixture.Set(vroll, "GushingBloodSound", obj.AddComponent<SoundData>());
        StageFixture.Set(vroll, "FlyOutOfShipSmokeArray", new ParticleSystem[0]);
        StageFixture.Set(vroll, "StabImpactPTFX", Effect(obj));
        StageFixture.Set(vroll, "BackBloodBurst", Effect(obj));
        StageFixture.Set(vroll, "BloodSprayPTFXArray", new[] { Effect(obj), Effect(obj) });
        StageFixture.Set(vroll, "DeathExplosion", new[] { Effect(obj), Effect(obj), Effect(obj) });
        StageFixture.Set(vroll, "DeathDissolveMaterial", new Material((Shader)null));
        StageFixture.AddMeshFX(vroll).Dissolver = obj.AddComponent<MeshDissolver>();
        StageFixture.Set(vroll.MeshFX.Dissolver, "MeshFX", vroll.MeshFX);
        return obj;
    }

    /// <summary>
    /// Each call makes a fresh child named "Effect", so every array slot holds a distinct
    /// PooledPTFX.
    /// </summary>
    private static PooledPTFX Effect(GameObject parent) {
        return StageFixture.Child(parent, "Effect").AddComponent<PooledPTFX>();
    }
}
