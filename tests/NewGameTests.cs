using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A new game from the title: the save slot and the difficulty lead to the intro, whose end menu
/// starts the game in them; an erased slot starts a new game.
/// </summary>
[Collection("StandInEngine")]
public class NewGameTests : DataFolderTests {

    /// <summary>The intro's least: its camera, and a stage whose UI system holds the menu that CutsceneStage opens at its end.</summary>
    internal static void BuildIntroScene() {
        GameObject cameraObj = new GameObject("Main Camera");
        cameraObj.tag = "MainCamera";
        cameraObj.AddComponent<CamBase>().Cam = cameraObj.AddComponent<Camera>();
        new GameObject("Stage").AddComponent<Stage>();
    }

    [Fact]
    public void BeginASlotAndHardGoToTheIntroWhoseEndMenuStartsTheGameInThem() {
        StartToTitle();
        StandInEngine.RegisterScene(Constants.Scenes.Intro, "Intro", BuildIntroScene);
        StandInEngine.RegisterScene(Constants.Scenes.Space, "Space", () => { });
        Enter("Confirm", "MoveVertical -1", "MoveVertical -1", "Confirm", "MoveVertical -1", "Confirm", "1");
        Assert.Equal(Constants.Scenes.Intro, SceneManager.GetActiveScene().buildIndex);

        UISystem uiSystem = UnityEngine.Object.FindObjectsOfType<Stage>().Single().UISystem;
        uiSystem.MenuDictionary[MenuType.StartTutorial].GetComponent<MenuStartTutorial>().IsAtTheEndOfCutscene = true;
        uiSystem.OpenMenu(MenuType.StartTutorial);
        // No tutorial.
        Enter("1", "MoveVertical -1", "Confirm", "1");

        Assert.Equal(Constants.Scenes.Space, SceneManager.GetActiveScene().buildIndex);
        CurrentGameData currentGameData = UnityEngine.Object.FindObjectsOfType<CurrentGameData>().Single();
        Assert.Equal(2, currentGameData.SaveSlot);
        Assert.Equal(DifficultyType.Hard, currentGameData.DifficultyLevel);
    }

    [Fact]
    public void AnErasedSlotStartsANewGame() {
        StartToTitle();
        // A game saved in Space in slot 0.
        SaveSlotData saved = new SaveSlotData();
        saved.GameData.StageType = StageType.Space;
        using (FileStream stream = File.Create(DataPath + Constants.Save.BaseFileName + "Slot_0.dat")) {
            new BinaryFormatter().Serialize(stream, saved);
        }

        // Begin, Erase File, slot 0, Yes; then slot 0 again.
        Enter("Confirm", "MoveVertical -1", "MoveVertical -1", "MoveVertical -1", "Confirm", "Confirm", "MoveVertical 1", "Confirm", "1", "Confirm");

        Assert.Equal("ChooseDifficulty", Program.OpenMenu());
        Assert.Equal(0, UnityEngine.Object.FindObjectsOfType<MenuChooseDifficulty>().Single().SaveSlot);
    }
}
