using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The jobs that start at the title, from Program.Start with the host's typed lines.
/// </summary>
[Collection("StandInEngine")]
public class TitleJobTests : DataFolderTests {
    /// <summary>The source that MusicController plays the music on.</summary>
    private static AudioSource MusicSource() {
        return UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(source => source.name == "music");
    }

    [Fact]
    public void ContinueOnASavedSlotLoadsItsStagesSceneWithItsDifficulty() {
        // The slot as a stage saves it, then a new start of the game over the same data folder.
        Persistence saved = GameSaverTests.NewPersistenceInStage();
        saved.CurrentGameData.SaveSlot = 1;
        saved.CurrentGameData.StageType = StageType.Ruins;
        saved.CurrentGameData.DifficultyLevel = DifficultyType.Hard;
        // 666 kills, the count that unlocks KILL_666 as the slot is read back.
        GameData slot = saved.GameSaver.GetGameDataSnapshot(false);
        slot.KillCount = Constants.Achievements.ManyKills;
        saved.GameSaver.SavePreparedGameData(slot);
        StandInEngine.Reset();
        // The stage scenes are engine data: an empty scene stands in for the one asked for.
        StandInEngine.RegisterScene(Constants.Scenes.Ruins, "Ruins", () => { });

        StartToTitle();
        Enter("Confirm", "MoveVertical -1", "Confirm", "1");

        Assert.Equal(Constants.Scenes.Ruins, SceneManager.GetActiveScene().buildIndex);
        CurrentGameData loaded = UnityEngine.Object.FindObjectsOfType<Persistence>().Single().CurrentGameData;
        Assert.Equal(1, loaded.SaveSlot);
        Assert.Equal(DifficultyType.Hard, loaded.DifficultyLevel);
    }

    [Fact]
    public void ALoweredMusicVolumeReachesTheMusicAndIsReadBackAfterARestart() {
        StartToTitle();
        float full = MusicSource().volume;
        Assert.True(full > 0f);

        // Options > Sound, down to Music Volume, one step lower, back (which saves the settings).
        Enter("MoveVertical -1", "Confirm", "Confirm", "MoveVertical -1", "MoveVertical -1", "MoveHorizontal -1");
        Assert.Equal(full * 0.9f, MusicSource().volume, 4);
        Enter("Cancel");

        // A new start of the game begins at the default volume and reads the saved one.
        StandInEngine.Reset();
        StaticGameData.VolumeMusic = 10;
        StartToTitle();
        Assert.Equal(full * 0.9f, MusicSource().volume, 4);
    }

    [Fact]
    public void ADemosBeginGoesToTheDifficultyOrToTheChoiceOfItsLevels() {
        Persistence.ReleaseMode = ReleaseModeType.SteamDemo;
        StartToTitle();
        Enter("Confirm");
        Assert.Equal("ChooseDifficulty", Program.OpenMenu());

        StandInEngine.Reset();
        Persistence.ReleaseMode = ReleaseModeType.DevGAMM;
        StartToTitle();
        Enter("Confirm");
        Assert.Equal("ChooseDemoLevel", Program.OpenMenu());
        Assert.Equal(new[] { "Stage 1\nSpace", "Stage 2\nRuins", "Back" },
            UnityEngine.Object.FindObjectsOfType<PanelOption>().Select(option => option.Text.TextMesh.text).ToArray());
    }

    [Fact]
    public void TheTitleMusicPlaysAfterTheLogosAndAMenuMovePlaysItsSound() {
        StartToTitle();
        AudioSource music = MusicSource();
        MusicData titleMusic = UnityEngine.Object.FindObjectsOfType<MusicData>().Single(data => data.name == "Title Music");
        Assert.Same(titleMusic.AudioClip, music.clip);
        Assert.True(music.isPlaying);

        AudioClip move = UnityEngine.Object.FindObjectsOfType<CommonSounds>().Single().UIMoveSound1.AudioClip;
        Assert.DoesNotContain(move, UnityEngine.Object.FindObjectsOfType<AudioSource>().Select(source => source.clip));
        Enter("MoveVertical -1");
        Assert.Contains(move, UnityEngine.Object.FindObjectsOfType<AudioSource>().Select(source => source.clip));
    }
}
