using System.Collections.Generic;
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
        MoodManager moodManager = new GameObject("Mood Manager").AddComponent<MoodManager>();
        moodManager.MainLight = moodManager.gameObject.AddComponent<Light>();
        Set(moodManager, "CamFX", RunnerStage.CamStage.CamFX);
        RunnerStage.CamStage.CamFX.VolumetricFog = RunnerStage.CamStage.gameObject.AddComponent<VolumetricFogAndMist.VolumetricFog>();
        moodManager.MoodList = new List<Mood>();
        foreach (string name in names) {
            Mood mood = new GameObject(name).AddComponent<Mood>();
            mood.AmbientSound = Program.Sound(name + " Ambience", mood.transform);
            mood.MoodElementList = new List<MoodElement>();
            moodManager.MoodList.Add(mood);
        }
        RunnerStage.MoodManager = moodManager;
        moodManager.InitiateMoodManager(RunnerStage);
        moodManager.SetInitialMood(moodManager.MoodList[0]);
        return moodManager.MoodList.ToArray();
    }
}
