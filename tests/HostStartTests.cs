using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The host's start: scene 0 with the logos, Confirm presses, then the title scene and its menu.
/// </summary>
[Collection("StandInEngine")]
public class HostStartTests : DataFolderTests {

    [Fact]
    public void ConfirmPassesTheLogosAndTheTitleMenuOffersBeginOptionsAndQuit() {
        Program.Start();
        Assert.Equal("Logos", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // Each logo takes input once it has faded in; Confirm skips it.
        Enter(ToTitle);

        Assert.Equal("Title", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("Title", Program.OpenMenu());
        UISystem uiSystem = UnityEngine.Object.FindObjectsOfType<UISystem>().Single();
        string[] options = uiSystem.MenuCurrent.MenuPanelList.Single().MenuOptionList1D.Select(option => option.Text.TextMesh.text).ToArray();
        Assert.Equal(new[] { "Begin", "Options", "Quit" }, options);
        Assert.Equal(new[] { "Steam  v." + Application.version, "Begin", "Options", "Quit" }, Program.VisibleTexts());
    }

    [Fact]
    public void BeginOpensTheNewGameMenuWithItsThreeSaveSlotsAndCancelGoesBack() {
        StartToTitle();
        Enter("Confirm");

        Assert.Equal("NewGame", Program.OpenMenu());
        string[] slots = UnityEngine.Object.FindObjectsOfType<PanelOption>().Select(slot => slot.name).ToArray();
        Assert.Equal(new[] { "Save Slot Panel 0", "Save Slot Panel 1", "Save Slot Panel 2" }, slots);
        Assert.Equal(new[] { "Steam  v." + Application.version, "~ New Game ~", "~ New Game ~", "~ New Game ~", "Erase File", "Back" }, Program.VisibleTexts());

        Assert.True(Program.Enter("Cancel"));
        Assert.Equal("Title", Program.OpenMenu());
    }

    [Fact]
    public void AKeyTypedOnMoveLeftIsShownThereAndStillAfterAnotherStart() {
        string[] toKeyboardControls = { "MoveVertical -1", "Confirm", "MoveVertical -1", "Confirm", "Confirm" };
        StartToTitle();
        Enter(toKeyboardControls);
        Enter("MoveVertical -1", "Confirm", "key A");
        List<string> texts = Program.VisibleTexts();
        Assert.Equal("<color=#ffe71c>A</color>", texts[texts.IndexOf("Move Left") + 1]);

        // Leaving the menu saves the controls; the next start reads them from the same data folder.
        Assert.True(Program.Enter("Cancel"));
        StandInEngine.Reset();
        StartToTitle();
        Enter(toKeyboardControls);
        texts = Program.VisibleTexts();
        Assert.Equal("<color=#ffe71c>A</color>", texts[texts.IndexOf("Move Left") + 1]);
    }

    [Fact]
    public void SetResolutionAppliesTheChosenSize() {
        StartToTitle();
        // Options > Display.
        Enter("MoveVertical -1", "Confirm", "MoveVertical -1", "MoveVertical -1", "Confirm");
        // The resolution arrow from 1920x1080 round to the second size, Set Resolution and no answer:
        // when the 6 s run out the old size comes back.
        Enter("MoveVertical -1", "MoveHorizontal 1");
        Assert.Contains("1280x720 (16:9)", Program.VisibleTexts());
        Enter("MoveVertical -1", "Confirm", "7");
        Assert.Equal(new Vector2Int(1920, 1080), new Vector2Int(Screen.width, Screen.height));
        // The arrow on to the third size, Set Resolution, then Yes.
        Enter("MoveVertical 1", "MoveHorizontal 1");
        Assert.Contains("1280x800 (8:5)", Program.VisibleTexts());
        Enter("MoveVertical -1", "Confirm", "Confirm");
        Assert.Equal(new Vector2Int(1280, 800), new Vector2Int(Screen.width, Screen.height));
    }

    [Fact]
    public void BeginOverAFinishedGameShowsTheUnlockThenTheNewGameMenuAndViewStatsListsTheRun() {
        // Slot 0 saved as the end of the game saves it, then the game started again.
        Program.Start();
        UnityEngine.Object.FindObjectsOfType<Stage>().Single().RunGameCompletionEvent();
        StandInEngine.Reset();
        StartToTitle();
        Enter("Confirm");
        Assert.Equal("Unlock", Program.OpenMenu());
        Assert.Contains("New Game Plus is unlocked.\n\nBegin a new journey with your equipment.", Program.VisibleTexts());

        foreach (string line in new[] { "3", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }
        Assert.Equal("NewGame", Program.OpenMenu());
        Assert.Contains("~ Game Clear ~", Program.VisibleTexts());

        foreach (string line in new[] { "Confirm", "MoveVertical -1", "Confirm", "4" }) {
            Assert.True(Program.Enter(line));
        }
        Assert.Equal("CompletionStats", Program.OpenMenu());
        List<string> texts = Program.VisibleTexts();
        Assert.Contains("Journey: 1", texts);
        Assert.Equal("Normal", texts[texts.IndexOf("Difficulty") + 1]);
        Assert.Equal("0:00:00", texts[texts.IndexOf("Game Time") + 1]);
        Assert.Equal("Back", texts.Last());
    }
}
