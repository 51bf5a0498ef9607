using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stage that starts as its scene starts it: its own Awake (RunnerStage's, or a subclass's) runs
/// over the fixture's player, HUD, weapons and camera, with the scene pieces that it reads: one
/// area whose route runs along the x axis, its mood and the mood manager, the player's start token,
/// the camera plane and sword lock manager prefabs, and a blank pool of every pooled type.
/// </summary>
public sealed partial class StageFixture {
    /// <summary>
    /// The stage of the type, in place of the fixture's inactive one, once its Awake has run.
    /// </summary>
    public T StartStage<T>(StageType stageType) where T : RunnerStage {
        GameObject stageObj = new GameObject("Stage");
        stageObj.SetActive(false);
        T stage = stageObj.AddComponent<T>();
        stage.StageType = stageType;
        // The fixture's pieces below are made for RunnerStage.
        UnityEngine.Object.Destroy(RunnerStage.gameObject);
        Set(this, nameof(RunnerStage), stage);
        // The Persistence's pool, which RunnerStage.Awake takes.
        stage.ObjectPool = stage.Persistence.ObjectPool;
        stage.ScreenController = stageObj.AddComponent<ScreenController>();
        stage.MainRouteTraveller = stageObj.AddComponent<CamRouteTraveller>();
        stage.LandingPadTokenArray = new LandingPadToken[0];
        stage.SecretAreaArray = new AreaTriggerBase[0];
        stage.PlayerStart = Child(stageObj, "Player Start").AddComponent<PlayerToken>();

        ReferenceHolder referenceHolder = SetupStagePrefabs();
        BlankPools(stage.ObjectPool);
        referenceHolder.CameraPlaneObj = StandInEngine.NewAsset("Camera Plane");
        referenceHolder.CameraPlaneObj.AddComponent<Rigidbody>();
        SwordLockManager swordLockManager = StandInEngine.NewAsset("Sword Lock Manager").AddComponent<SwordLockManager>();
        Set(swordLockManager, "SwordLockAreaFX", Child(swordLockManager.gameObject, "Sword Lock Area FX").AddComponent<PooledPTFX>());
        Set(swordLockManager, "SwordLockMood", NewMood(Child(swordLockManager.gameObject, "Sword Lock Mood")));
        referenceHolder.SwordLockManagerObj = swordLockManager.gameObject;
        CameraObject();

        Area area = Child(stageObj, "Area").AddComponent<Area>();
        area.Mood = NewMood(Child(area.gameObject, "Mood"));
        GameObject moodManagerObj = Child(stageObj, "Mood Manager");
        stage.MoodManager = NewMoodManager(moodManagerObj, moodManagerObj.AddComponent<CamFX>(), new List<Mood> { area.Mood });
        area.InitialRouteSpline = Child(area.gameObject, "Route").AddComponent<RouteSpline>();
        area.InitialRouteSpline.Area = area;
        Child(area.InitialRouteSpline.gameObject, "Point 0").AddComponent<RouteSplineCameraNode>();
        Child(area.InitialRouteSpline.gameObject, "Point 1").transform.position = new Vector3(200f, 0f, 0f);
        // The route's path as the editor leaves it calculated.
        area.InitialRouteSpline.CalculatePath(0f);
        stage.AreaManager = stageObj.AddComponent<AreaManager>();
        stage.AreaManager.AreaList = new List<Area> { area };

        stageObj.SetActive(true);
        return stage;
    }

    /// <summary>The Object Pool prefab's pools, one of each pooled type, with no objects made.</summary>
    private static void BlankPools(ObjectPoolManager pool) {
        foreach (PooledPTFXType type in Enum.GetValues(typeof(PooledPTFXType))) {
            pool.PTFXPoolDictionary[type] = new PTFXPool { PTFXObj = StandInEngine.NewAsset(type.ToString()) };
        }
        foreach (PooledEnemyType type in Enum.GetValues(typeof(PooledEnemyType))) {
            pool.EnemyPoolDictionary[type] = new EnemyPool { EnemyObj = StandInEngine.NewAsset(type.ToString()) };
        }
        foreach (PooledItemType type in Enum.GetValues(typeof(PooledItemType))) {
            pool.ItemDictionary[type] = new ItemPool { ItemObj = StandInEngine.NewAsset(type.ToString()) };
        }
        foreach (PooledProjectileType type in Enum.GetValues(typeof(PooledProjectileType))) {
            if (!pool.ProjectilePoolObjDictionary.ContainsKey(type)) {
                pool.ProjectilePoolObjDictionary[type] = ProjectilePoolPrefab(type.ToString(), 0);
            }
        }
        pool.SurfaceFireDictionary[SurfaceFireType.Normal] = new SurfaceFirePool { SurfaceFireObj = StandInEngine.NewAsset("Surface Fire"), SurfaceFireTotal = 0 };
    }
}
