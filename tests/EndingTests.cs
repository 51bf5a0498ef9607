/*
 * Runs the Credits scene that BuildCreditsScene assembles and checks which scene follows it. With
 * no clear saved, the full run ends at Title; after a saved completion, a Pause skips to
 * MissionComplete. Scenes are registered with StandInEngine by build index, and Title and
 * MissionComplete are empty builders, so only the switch is observed.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The ending: the credits roll to the title, or after a clear to the mission-complete screen;
/// Pause skips them.
/// </summary>
[Collection("StandInEngine")]
public class EndingTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    /// <summary>The credits scene's least: its stage with the spinning sword and the music.</summary>
    private static void BuildCreditsScene() {
        GameObject obj = new GameObject("Credits");
        // The object stays inactive while its fields are wired, since Unity holds back Awake and
        // OnEnable of components added to an inactive object until SetActive(true). Credits thus
        // first runs with its fields set.
        obj.SetActive(false);
        Credits credits = obj.AddComponent<Credits>();
        Transform swordHolder = StageFixture.Child(obj, "Sword Holder").transform;
        StageFixture.Set(credits, "SwordHolderTrans", swordHolder);
        StageFixture.Set(credits, "SwordTrans", StageFixture.Child(swordHolder.gameObject, "Sword").transform);
        MusicData music = StageFixture.Child(obj, "Credits Music").AddComponent<MusicData>();
        // The clip is 60 seconds long. The test sees the credits still up after 60 seconds and the
        // title after 120.
        music.AudioClip = new AudioClip { length = 60f };
        StageFixture.Set(credits, "CreditsMusic", music);
        obj.SetActive(true);
    }

    /// <summary>
    /// Loads the credits scene, runs the given seconds, and returns the build index of whatever
    /// scene is active then.
    /// </summary>
    private static int RunCredits(float seconds) {
        SceneManager.LoadScene(Constants.Scenes.Credits);
        Program.Run(seconds);
        return SceneManager.GetActiveScene().buildIndex;
    }

    [Fact]
    public void TheCreditsEndAtTheTitleOrAfterAClearAtTheMissionCompleteScreenAndPauseSkipsThem() {
        StandInEngine.RegisterScene(Constants.Scenes.Credits, "Credits", BuildCreditsScene);
        StandInEngine.RegisterScene(Constants.Scenes.Title, "Title", () => { });
        StandInEngine.RegisterScene(Constants.Scenes.MissionComplete, "Mission Complete", () => { });

        Assert.Equal(Constants.Scenes.Credits, RunCredits(60f));
        Assert.Contains("Sam Rowley", Program.VisibleTexts());
        Program.Run(60f);
        Assert.Equal(Constants.Scenes.Title, SceneManager.GetActiveScene().buildIndex);

        // A clear, saved as the game's completion saves it.
        S.RunnerStage.GameSaver.SaveGame(SaveType.CompletionStats);
        Assert.Equal(Constants.Scenes.Credits, RunCredits(1f));
        Assert.True(Program.Enter("Pause"));
        Program.Run(1f);
        Assert.Equal(Constants.Scenes.MissionComplete, SceneManager.GetActiveScene().buildIndex);
    }
}
