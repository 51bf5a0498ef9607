using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What a boss's fight and end read of the stage, blank: the boss health bars, the effect pools
/// and the moods.
/// </summary>
public sealed partial class StageFixture {
    /// <summary>The boss slots that Stage.Awake makes.</summary>
    public void AddBossBars() {
        RunnerStage.BossModuleArray = new BossModule[3];
    }

    /// <summary>The stage's pools of the effects, empty, as the stage adds them at its start.</summary>
    public void AddEffectPools(params PooledPTFXType[] types) {
        RunnerStage.ObjectPool.PTFXPoolDictionary = new Dictionary<PooledPTFXType, PTFXPool>();
        foreach (PooledPTFXType type in types) {
            PTFXPool pool = new PTFXPool { PTFXObj = StandInEngine.NewAsset(type.ToString()) };
            RunnerStage.ObjectPool.PTFXPoolDictionary[type] = pool;
            RunnerStage.ObjectPool.InitiatePTFXPool(pool, RunnerStage);
        }
    }

    /// <summary>
    /// The stage's mood manager and its moods (blank: an ambient sound, no fog nor skybox),
    /// started in the first, as the stage starts its area's mood.
    /// </summary>
    public Mood[] AddMoods(params string[] names) {
        List<Mood> moods = names.Select(name => NewMood(new GameObject(name))).ToList();
        MoodManager moodManager = NewMoodManager(new GameObject("Mood Manager"), RunnerStage.CamStage.CamFX, moods);
        RunnerStage.MoodManager = moodManager;
        moodManager.InitiateMoodManager(RunnerStage);
        moodManager.SetInitialMood(moods[0]);
        return moods.ToArray();
    }

    /// <summary>A mood, blank: an ambient sound, no fog nor skybox.</summary>
    private static Mood NewMood(GameObject obj) {
        Mood mood = obj.AddComponent<Mood>();
        mood.AmbientSound = Program.Sound(obj.name + " Ambience", obj.transform);
        mood.MoodElementList = new List<MoodElement>();
        return mood;
    }

    /// <summary>The stage's mood manager, with its main light, the camera's effects and their fog, and the moods.</summary>
    private static MoodManager NewMoodManager(GameObject obj, CamFX camFX, List<Mood> moods) {
        MoodManager moodManager = obj.AddComponent<MoodManager>();
        moodManager.MainLight = obj.AddComponent<Light>();
        camFX.VolumetricFog = camFX.gameObject.AddComponent<VolumetricFogAndMist.VolumetricFog>();
        Set(moodManager, "CamFX", camFX);
        moodManager.MoodList = moods;
        return moodManager;
    }
}
