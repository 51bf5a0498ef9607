using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The stage's pause and stage-complete menus, on a stage built over the host's prefabs.
/// </summary>
[Collection("StandInEngine")]
public class StageMenuTests : IDisposable {
    private readonly StageFixture Stage = new StageFixture();

    public void Dispose() {
        Stage.Dispose();
    }

    [Fact]
    public void PauseOpensThePauseMenuAndFinishingTheStageShowsItsResults() {
        Stage.AddUISystem();

        Stage.RunnerStage.PausePressed();
        Program.Run(1f);
        Assert.Equal("Pause", Program.OpenMenu());
        Assert.Contains("Resume", Program.VisibleTexts());

        Stage.RunnerStage.PausePressed();
        Program.Run(1f);
        Stage.RunnerStage.FinishStage();
        Program.Run(3f);
        Assert.Equal("StageComplete", Program.OpenMenu());
        List<string> texts = Program.VisibleTexts();
        Assert.Contains("Clear", texts);
        Assert.Equal("Continue", texts[texts.Count - 1]);
    }
}
