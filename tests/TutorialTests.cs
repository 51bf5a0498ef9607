/*
 * Covers the tutorial stage in two ways. The turn tutorial pauses the game with an Auto or Manual
 * choice, and picking Manual sets Stage.ManualTurnOn. A new game then runs from the title through
 * the intro to the tutorial and leaves the player at full base HP. Dispose clears the static
 * ManualTurnOn and InvulnerabilityOn flags before releasing the fixture and the data folder. These
 * flags outlive each test instance.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The tutorial stage: the turn tutorial's choice of turning mode, and the new game's player.
/// </summary>
[Collection("StandInEngine")]
public class TutorialTests : DataFolderTests {
    private readonly StageFixture S = new StageFixture();

    public override void Dispose() {
        Stage.ManualTurnOn = false;
        Stage.InvulnerabilityOn = false;
        S.Dispose();
        base.Dispose();
    }

    [Fact]
    public void TheTurnTutorialsManualChoiceTurnsManualTurningOn() {
        TutorialStage stage = S.StartStage<TutorialStage>(StageType.Tutorial);
        // The group that the tutorial sends in behind the player: one fighter from the stage's pool.
        StraightLineGroupSpawner group = new GameObject("Group Behind").AddComponent<StraightLineGroupSpawner>();
        // A spawner that pulls exactly one ClawFighter from the stage's pool, because
        // UseSpawnTotal caps it at SpawnTotal.
        group.PooledEnemyRef = group.gameObject.AddComponent<PooledEnemyReference>();
        group.PooledEnemyRef.EnemyType = PooledEnemyType.ClawFighter;
        group.UseSpawnTotal = true;
        group.SpawnTotal = 1;
        stage.StraightLineGroupBehindSpawner = group;
        Program.Run(1f);

        stage.ET_BeginTurnTutorial();
        // Eight seconds give the tutorial time to run up to its choice menu.
        Program.Run(8f);
        Assert.Equal("TurnTutorial", Program.OpenMenu());
        Assert.Equal(0f, Time.timeScale);
        // The two options are the last two visible texts.
        Assert.Equal(new[] { "Auto", "Manual" }, Program.VisibleTexts().GetRange(Program.VisibleTexts().Count - 2, 2));
        // One step down from Auto selects Manual.
        Assert.True(Program.Enter("MoveVertical -1"));
        Assert.True(Program.Enter("Confirm"));
        // This second lets the menu close and the time scale go back to 1.
        Program.Run(1f);

        Assert.True(Stage.ManualTurnOn);
        Assert.Null(Program.OpenMenu());
        Assert.Equal(1f, Time.timeScale);
        // Manual turning shows the Turn key.
        Assert.Contains("<color=#ffe71c>Left Shift</color>: Turn", Program.VisibleTexts());
    }

    [Fact]
    public void ATutorialStageStartedFromANewGameGivesThePlayerItsBaseHP() {
        StartToTitle();
        TutorialStage stage = null;
        StandInEngine.RegisterScene(Constants.Scenes.Intro, "Intro", NewGameTests.BuildIntroScene);
        // The tutorial scene's builder starts the stage through the fixture and keeps it in the
        // local variable, so the player can be checked once the scene is active.
        StandInEngine.RegisterScene(Constants.Scenes.Tutorial, "Tutorial", () => stage = S.StartStage<TutorialStage>(StageType.Tutorial));
        // Begin, slot 1, Normal; then at the intro's end, the tutorial.
        Enter("Confirm", "Confirm", "Confirm", "1");
        UISystem uiSystem = UnityEngine.Object.FindObjectsOfType<Stage>().Single().UISystem;
        // This flag makes the StartTutorial menu act as it does at the end of the intro's
        // cutscene, so it can be opened directly here.
        uiSystem.MenuDictionary[MenuType.StartTutorial].GetComponent<MenuStartTutorial>().IsAtTheEndOfCutscene = true;
        uiSystem.OpenMenu(MenuType.StartTutorial);
        Assert.True(Program.Enter("1"));
        Assert.True(Program.Enter("Confirm"));
        Program.Run(1f);

        Assert.Equal(Constants.Scenes.Tutorial, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        // The new game's player starts at a base HP of 3, with its HP filled to that base.
        Assert.Equal(3, stage.Player.HPBase);
        Assert.Equal(stage.Player.HPBase, stage.Player.HP);
    }
}
