using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// What the tests that start the game share: a data folder of their own for
/// Application.persistentDataPath, the host's typed lines, and the engine's world reset at the end,
/// with the statics that a start or a test sets (release mode, debug flags, volumes) as they were.
/// </summary>
public abstract class DataFolderTests : IDisposable {
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
    private readonly ReleaseModeType ReleaseMode = Persistence.ReleaseMode;
    private readonly bool IsDebug = Stage.IsDebug;
    private readonly bool FindAllRoutesOnStartUp = Stage.FindAllRoutesOnStartUp;
    private readonly int[] Volumes = { StaticGameData.VolumeMaster, StaticGameData.VolumeSFX, StaticGameData.VolumeMusic };

    protected DataFolderTests() {
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", DataPath);
    }

    public virtual void Dispose() {
        Persistence.ReleaseMode = ReleaseMode;
        Stage.IsDebug = IsDebug;
        Stage.FindAllRoutesOnStartUp = FindAllRoutesOnStartUp;
        StaticGameData.VolumeMaster = Volumes[0];
        StaticGameData.VolumeSFX = Volumes[1];
        StaticGameData.VolumeMusic = Volumes[2];
        StandInEngine.Reset();
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(DataPath)) {
            Directory.Delete(DataPath, true);
        }
    }

    /// <summary>Past the two logos to the title menu, with Begin highlighted.</summary>
    protected static readonly string[] ToTitle = { "1", "Confirm", "1", "Confirm", "2" };

    /// <summary>The game started and past the logos to the title menu.</summary>
    protected static void StartToTitle() {
        Program.Start();
        Enter(ToTitle);
    }

    /// <summary>Typed lines, as the host takes them.</summary>
    protected static void Enter(params string[] lines) {
        foreach (string line in lines) {
            Assert.True(Program.Enter(line), line);
        }
    }
}
