using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Bosses and battles: a battle manager runs its waves to its finish, and the last boss's end runs
/// the game-completion event.
/// </summary>
[Collection("StandInEngine")]
public class BattleTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ALockInBattleRunsItsWavesOfPriestsAndItsEliteGroupToItsFinish() {
        // The scene's battle: three priests from two tokens, two at a time, then an elite group of
        // one; its finish trigger opens the way on.
        S.SpawnPlayer();
        S.RunnerStage.SoundPlayer = S.RunnerStage.Persistence.SoundPlayer;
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
        Assert.Equal(4, kills);
        Assert.True(elite.HasBeenDefeated);
    }
}
