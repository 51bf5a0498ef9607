using System;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Dialogue on a stage: a text trigger shows its lines in turn, a skippable line waits for Confirm,
/// and the trigger finishes once.
/// </summary>
[Collection("StandInEngine")]
public class CutsceneTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ATextTriggerShowsItsLinesConfirmSkipsTheSkippableOneAndItFinishesOnce() {
        S.SpawnPlayer();
        TextTrigger trigger = new GameObject("Text Trigger").AddComponent<TextTrigger>();
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.TimedTextBox, Speaker = SpeakerType.Therion, TimeType = TextTimeType.Quick, TextCode = "SP_INTRO_00" });
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.SkippableTextBox, Speaker = SpeakerType.Hekate, TextCode = "SP_INTRO_01" });
        int finished = 0;
        trigger.FinishedFunction = () => finished++;

        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.Contains("Space intro, line 00.", Program.VisibleTexts());
        Program.Run(3f);
        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        Program.Run(5f);
        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        Assert.Equal(0, finished);

        Assert.True(Program.Enter("Confirm"));
        Program.Run(1f);
        Assert.DoesNotContain("Space intro, line 01.", Program.VisibleTexts());
        Assert.True(trigger.IsCompletelyFinished);
        Assert.False(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.Equal(1, finished);
    }
}
