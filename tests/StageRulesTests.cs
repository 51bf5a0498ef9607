using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of a running stage that several jobs rest on: what counts as a kill, how Xyla's mech
/// turns, how the fighters fly away, the text box of a line with no named speaker, the prompt to
/// mash Melee, and a gate that opens once its locks are released.
/// </summary>
[Collection("StandInEngine")]
public class StageRulesTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void EveryEnemyKilledCountsOnceAndABossCountsAsOne() {
        StageFixture.Hit(S.SpawnBat(), 100);
        StageFixture.Hit(S.SpawnPooledBat(Vector3.zero), 100);
        Assert.Equal(2, S.CurrentGameData.KillCount);

        UndeadKykris kykris = S.AddUndeadKykris();
        StageFixture.Hit(kykris, 100);
        Assert.False(kykris.IsAlive);
        Assert.Equal(3, S.CurrentGameData.KillCount);
    }

    [Fact]
    public void XylasMechTurnsItsSwivelWithItsFacing() {
        ResistanceFighterManager manager = S.AddResistanceFighterManager();
        Stage.CanUpdate = true;
        manager.ET_SpawnXyla(new EventMessage { Quantity = 1 });
        Transform swivel = manager.XylaMech.SwivelTrans;

        // Flown to a point with a turn to the left, the mech turns its swivel round on the way.
        manager.ET_XylaFlyTo(new EventMessage { Quantity = 2, Object2 = new GameObject("Point") });
        StandInEngine.RunFrame(0.1f);
        Assert.InRange(swivel.localEulerAngles.y, 1f, 179f);
        StandInEngine.RunFrame(0.2f);
        Assert.Equal(-1, manager.XylaMech.FacingDir);
        Assert.Equal(180f, swivel.localEulerAngles.y, 0.01f);

        // Set to its flight point again, it faces right at once.
        manager.ET_SpawnXyla(new EventMessage { Quantity = 1 });
        Assert.Equal(0f, swivel.localEulerAngles.y, 0.01f);
    }

    [Fact]
    public void EveryFighterOfTheRingFliesAwayAndGoesEvenWhenOneIsLostMeanwhile() {
        S.SpawnPlayer();
        ResistanceFighterManager manager = S.AddResistanceFighterManager();
        S.AddResistanceFighters(manager, 3);
        Stage.CanUpdate = true;
        manager.ET_Go();
        manager.StopFiring();
        ResistanceFighter[] fighters = S.RunnerStage.EnemyHolder.GetComponentsInChildren<ResistanceFighter>();
        Assert.Equal(3, fighters.Length);

        // They peel off 0.4 s apart; the second is lost while the first leaves.
        manager.FlyAway();
        StandInEngine.RunFrame(0.2f);
        fighters[1].RemoveInstantly();
        Program.Run(9f);
        Assert.All(fighters, fighter => Assert.False(fighter.IsAlive));
    }

    [Fact]
    public void ALineWithNoNamedSpeakerShowsItsTextBoxAndItsTriggerFinishes() {
        S.AddUISystem();
        Stage.CanUpdate = true;
        TextTrigger trigger = new GameObject("Text Trigger").AddComponent<TextTrigger>();
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.TimedTextBox, Speaker = SpeakerType.None, TextCode = "TUT_Boost", TimeType = TextTimeType.Quick });

        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(0.5f);
        Assert.Contains("Boost", Program.VisibleTexts());
        Program.Run(2f);
        Assert.True(trigger.IsCompletelyFinished);
        Assert.DoesNotContain("Boost", Program.VisibleTexts());
    }

    [Fact]
    public void TheMashPromptShowsUntilItIsCancelled() {
        S.AddUISystem();
        Stage.CanUpdate = true;
        TextManager textManager = S.RunnerStage.UISystem.TextManager;
        // As a boss's stab (Lord Vroll's) asks for Melee again and again, then ends.
        textManager.ShowHitAttackRepeatedly();
        Program.Run(0.1f);
        Assert.Contains(Program.VisibleTexts(), text => text.StartsWith("Press "));
        textManager.CancelHitAttackRepeatedly();
        Program.Run(0.1f);
        Assert.DoesNotContain(Program.VisibleTexts(), text => text.StartsWith("Press "));
    }

    [Fact]
    public void AGateOpensOnItsCheckAfterALockHasFiredTwice() {
        GatewayManager gateway = new GameObject("Gateway").AddComponent<GatewayManager>();
        GameObject gate = new GameObject("Gate");
        StageFixture.Set(gateway, "RunnerStage", S.RunnerStage);
        StageFixture.Set(gateway, "DeactivateObjArray", new[] { gate });
        StageFixture.Set(gateway, "UnlockedTrigger", new GameObject("Unlocked").AddComponent<EventTrigger>());

        // Two locks, as the scene's lock events release them: the first one's fires twice.
        gateway.ET_Unlock();
        gateway.ET_Unlock();
        gateway.ET_Unlock();
        gateway.ET_OpenCheck();
        Assert.False(gate.activeSelf);
    }
}
