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
public class HostStartTests : IDisposable {
    private readonly string DataPath = Path.Combine(Path.GetTempPath(), "host-start-" + Guid.NewGuid().ToString("N"));

    public HostStartTests() {
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", DataPath);
    }

    public void Dispose() {
        StandInEngine.Reset();
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(DataPath)) {
            Directory.Delete(DataPath, true);
        }
    }

    [Fact]
    public void ConfirmPassesTheLogosAndTheTitleMenuOffersBeginOptionsAndQuit() {
        Program.Start();
        Assert.Equal("Logos", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        // Each logo takes input once it has faded in; Confirm skips it.
        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2" }) {
            Assert.True(Program.Enter(line));
        }

        Assert.Equal("Title", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal("Title", Program.OpenMenu());
        UISystem uiSystem = UnityEngine.Object.FindObjectsOfType<UISystem>().Single();
        string[] options = uiSystem.MenuCurrent.MenuPanelList.Single().MenuOptionList1D.Select(option => option.Text.TextMesh.text).ToArray();
        Assert.Equal(new[] { "Begin", "Options", "Quit" }, options);
        Assert.Equal(new[] { "Steam  v." + Application.version, "Begin", "Options", "Quit" }, Program.VisibleTexts());
    }

    [Fact]
    public void BeginOpensTheNewGameMenuWithItsThreeSaveSlotsAndCancelGoesBack() {
        Program.Start();
        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }

        Assert.Equal("NewGame", Program.OpenMenu());
        string[] slots = UnityEngine.Object.FindObjectsOfType<PanelOption>().Select(slot => slot.name).ToArray();
        Assert.Equal(new[] { "Save Slot Panel 0", "Save Slot Panel 1", "Save Slot Panel 2" }, slots);
        Assert.Equal(new[] { "Steam  v." + Application.version, "~ New Game ~", "~ New Game ~", "~ New Game ~", "Erase File", "Back" }, Program.VisibleTexts());

        Assert.True(Program.Enter("Cancel"));
        Assert.Equal("Title", Program.OpenMenu());
    }

    [Fact]
    public void OptionsControlsKeyboardShowsEachActionWithItsKeyAndCancelGoesBack() {
        Program.Start();
        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2", "MoveVertical -1", "Confirm", "MoveVertical -1", "Confirm", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }

        Assert.Equal("ControllerConfigKeyboard", Program.OpenMenu());
        // Each action's row shows its label, then the key bound to it.
        List<string> texts = Program.VisibleTexts();
        Assert.Equal("<color=#ffe71c>Enter</color>", texts[texts.IndexOf("Confirm") + 1]);
        Assert.Equal("<color=#ffe71c>Up Arrow</color>", texts[texts.IndexOf("Move Up") + 1]);
        Assert.Equal("<color=#ffe71c>Space</color>", texts[texts.IndexOf("Boost") + 1]);

        Assert.True(Program.Enter("Cancel"));
        Assert.Equal("Controls", Program.OpenMenu());
    }

    [Fact]
    public void BeginOverAFinishedGameShowsTheUnlockThenTheNewGameMenuAndViewStatsListsTheRun() {
        // Slot 0 saved as the end of the game saves it, then the game started again.
        Program.Start();
        UnityEngine.Object.FindObjectsOfType<Stage>().Single().RunGameCompletionEvent();
        StandInEngine.Reset();
        Program.Start();

        foreach (string line in new[] { "1", "Confirm", "1", "Confirm", "2", "Confirm" }) {
            Assert.True(Program.Enter(line));
        }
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
