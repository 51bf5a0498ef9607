using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of a running stage that several jobs rest on: what counts as a kill, how Xyla's mech
/// turns, the text box of a line with no named speaker, and the prompt to mash Melee.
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
}
