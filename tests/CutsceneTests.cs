/*
 * Drives TextTrigger and Cutscene components added to bare GameObjects on a StageFixture's
 * RunnerStage. Each test advances time with Program.Run, sends input as typed host lines through
 * Program.Enter, and reads the screen through Program.VisibleTexts. Trigger returns whether the
 * trigger started, and a FinishedFunction callback counts how often it completes. The fixture is
 * disposed after each test.
 */
using System;
using Rewired;
using UnityEngine;
using Xunit;

/// <summary>
/// Dialogue on a stage: a text trigger shows its lines in turn, a skippable line waits for Confirm,
/// and the trigger finishes once; a cutscene that waits on an inner cutscene goes on after it; a
/// trigger started right after a cancelled one shows its line for its time; one that can trigger
/// again can be cancelled on its second run.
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
        // The Quick timed line shows and moves on by itself; the skippable line after it stays up
        // until Confirm.
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.TimedTextBox, Speaker = SpeakerType.Therion, TimeType = TextTimeType.Quick, TextCode = "SP_INTRO_00" });
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.SkippableTextBox, Speaker = SpeakerType.Hekate, TextCode = "SP_INTRO_01" });
        int finished = 0;
        trigger.FinishedFunction = () => finished++;

        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.Contains("Space intro, line 00.", Program.VisibleTexts());
        Program.Run(3f);
        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        // Nine seconds in, the skippable line still shows and finished is still 0, so it waits on
        // input rather than on a timer.
        Program.Run(5f);
        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        Assert.Equal(0, finished);

        // Enter returns true when the host took the line.
        Assert.True(Program.Enter("Confirm"));
        Program.Run(1f);
        Assert.DoesNotContain("Space intro, line 01.", Program.VisibleTexts());
        Assert.True(trigger.IsCompletelyFinished);
        // Once completely finished, a second Trigger returns false. A second later finished is
        // still 1, so the callback ran once.
        Assert.False(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ACutsceneThatWaitsOnAnInnerCutsceneGoesOnOnceTheInnerOneEnds() {
        S.SpawnPlayer();
        Cutscene inner = new GameObject("Inner Cutscene").AddComponent<Cutscene>();
        inner.EventList.Add(new CutsceneItem { Instruction = CutsceneInstruction.Wait, FloatTime = 0.5f });
        TextTrigger line = new GameObject("Text Trigger").AddComponent<TextTrigger>();
        line.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.TimedTextBox, Speaker = SpeakerType.Therion, TimeType = TextTimeType.Quick, TextCode = "SP_INTRO_00" });
        Cutscene outer = new GameObject("Cutscene").AddComponent<Cutscene>();
        // The outer list runs the inner cutscene, holds at WaitForEventFinish until the inner 0.5
        // second wait ends, and only then runs the text trigger. So at 0.3 seconds the line is
        // absent, and by 1.3 seconds it shows.
        outer.EventList.Add(new CutsceneItem { Instruction = CutsceneInstruction.RunEvent, ObjectParam1 = inner.gameObject });
        outer.EventList.Add(new CutsceneItem { Instruction = CutsceneInstruction.WaitForEventFinish });
        outer.EventList.Add(new CutsceneItem { Instruction = CutsceneInstruction.RunEvent, ObjectParam1 = line.gameObject });

        Assert.True(outer.Trigger(S.RunnerStage));
        Program.Run(0.3f);
        Assert.DoesNotContain("Space intro, line 00.", Program.VisibleTexts());
        Program.Run(1f);
        Assert.Contains("Space intro, line 00.", Program.VisibleTexts());
    }

    [Fact]
    public void ATextTriggerStartedRightAfterAnotherIsCancelledShowsItsLineForItsTime() {
        S.SpawnPlayer();
        TextTrigger cancelled = new GameObject("Cancelled Text Trigger").AddComponent<TextTrigger>();
        cancelled.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.SkippableTextBox, Speaker = SpeakerType.Therion, TextCode = "SP_INTRO_00" });
        TextTrigger trigger = new GameObject("Text Trigger").AddComponent<TextTrigger>();
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.TimedTextBox, Speaker = SpeakerType.Hekate, TimeType = TextTimeType.Quick, TextCode = "SP_INTRO_01" });
        int finished = 0;
        trigger.FinishedFunction = () => finished++;

        // The cancelled trigger's skippable line is up for a second before the cancel and the next
        // Trigger happen with no frame run between them.
        Assert.True(cancelled.Trigger(S.RunnerStage));
        Program.Run(1f);
        // The box shrinks for the cancel and opens again for the next line before it has closed.
        cancelled.Cancel(S.RunnerStage);
        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);

        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        Assert.Equal(0, finished);
        Program.Run(3f);
        Assert.DoesNotContain("Space intro, line 01.", Program.VisibleTexts());
        Assert.Equal(1, finished);
    }

    [Fact]
    public void ATextTriggerThatCanTriggerAgainIsCancelledOnItsSecondRun() {
        S.SpawnPlayer();
        TextTrigger trigger = new GameObject("Text Trigger").AddComponent<TextTrigger>();
        // StageFixture.Set writes the field by name. With it true, Trigger returns true again
        // after the first run has completely finished.
        StageFixture.Set(trigger, "CanTriggerMultipleTimes", true);
        trigger.TextEventList.Add(new TextEventItem { Instruction = TextEventInstruction.SkippableTextBox, Speaker = SpeakerType.Hekate, TextCode = "SP_INTRO_01" });
        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.True(Program.Enter("Confirm"));
        Program.Run(1f);
        Assert.True(trigger.IsCompletelyFinished);

        // Fired again, its line shows until the cancel closes it.
        Assert.True(trigger.Trigger(S.RunnerStage));
        Program.Run(1f);
        Assert.Contains("Space intro, line 01.", Program.VisibleTexts());
        // Cancelling the second run closes its line within a second and leaves the trigger
        // completely finished again.
        trigger.Cancel(S.RunnerStage);
        Program.Run(1f);
        Assert.DoesNotContain("Space intro, line 01.", Program.VisibleTexts());
        Assert.True(trigger.IsCompletelyFinished);
    }
}
