using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies on a stage: a token spawns its enemy when the screen reaches it, an event that enables
/// the actions of a token not yet spawned goes on with its list, a wave's last kill, or a spawn
/// point's lone enemy's kill, gives the wave's bonus, a tentacle spawner's tentacle sways, and a
/// megaship block's turret fires the shot type of its reference.
/// </summary>
[Collection("StandInEngine")]
public class EnemyTests : IDisposable {
    private readonly StageFixture S = new StageFixture();

    public void Dispose() {
        S.Dispose();
    }

    [Fact]
    public void ATokenSpawnsItsEnemyWhenTheScreenReachesIt() {
        // The screen spans x -10..10; the Bat's view (2, plus 2 of padding) at x 20 spans 18..22.
        EnemyToken token = S.Token(new Vector3(20f, 0f, 0f));
        token.IsActive = false;
        token.SpawnObj = S.BatPrefab;
        S.EnterRoute(token);
        Stage.CanUpdate = true;
        Program.Run(0.5f);
        Assert.Null(token.EnemyControl);

        // The screen moves 10 along the route, as RunnerStage.UpdateScreen leaves it.
        S.RunnerStage.AxisPosition = new Vector3(10f, 0f, 0f);
        Program.Run(0.1f);

        Bat bat = (Bat)token.EnemyControl.Character;
        Assert.True(bat.IsAlive);
        Assert.True(token.HasAlreadySpawned);
        Assert.Equal(new Vector3(20f, 0f, 0f), bat.transform.position);
    }

    [Fact]
    public void AWavesLastKillGivesItsBonus() {
        S.SpawnPlayer();
        EnemyGroup group = new GameObject("Wave").AddComponent<EnemyGroup>();
        group.EnemyTokenArray = new[] { S.Token(Vector3.zero), S.Token(Vector3.up) };
        StageFixture.Set(group, "EnemyTotal", 2);
        foreach (EnemyToken token in group.EnemyTokenArray) {
            token.SpawnObj = S.BatPrefab;
        }
        // As the stage's event trigger activates it.
        group.Activate(S.RunnerStage);

        StageFixture.Hit(group.EnemyTokenArray[0].EnemyControl.Character, 500);
        Assert.Equal((50, 0), (S.CurrentGameData.BloodMetal, S.CurrentGameData.WavesDestroyed));

        StageFixture.Hit(group.EnemyTokenArray[1].EnemyControl.Character, 500);
        Assert.Equal((50 + 50 + 30, 1), (S.CurrentGameData.BloodMetal, S.CurrentGameData.WavesDestroyed));
        Assert.True(group.HasBeenDefeated);
    }

    [Fact]
    public void ASpawnPointsLoneEnemysKillGivesTheWavesBonus() {
        S.SpawnPlayer();
        EnemySpawnPoint point = new GameObject("Spawn Point").AddComponent<EnemySpawnPoint>();
        point.SplinePath = SplinePath(new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f), new Vector3(20f, 0f, 0f));
        point.EnemyObj = FlyerPrefab();
        point.SpawnTotal = 1;
        // As the route's event node starts it.
        point.Go(S.RunnerStage);

        StageFixture.Hit(point.SpawnList[0], 500);
        Assert.Equal((30, 1), (S.CurrentGameData.BloodMetal, S.CurrentGameData.WavesDestroyed));
    }

    [Fact]
    public void AnEventThatEnablesTheActionsOfATokenNotYetSpawnedGoesOnWithItsList() {
        EnemyToken token = S.Token(Vector3.zero);
        GameObject wayOn = new GameObject("Way On");
        wayOn.SetActive(false);
        EventTrigger trigger = new GameObject("Event").AddComponent<EventTrigger>();
        trigger.EventList.Add(new EventTriggerItem { Instruction = EventTriggerInstruction.EnableActions, ObjectParam1 = token.gameObject, BoolParam = true });
        trigger.EventList.Add(new EventTriggerItem { Instruction = EventTriggerInstruction.ActivateOpen, ObjectParam1 = wayOn });

        trigger.Trigger(S.RunnerStage);
        Program.Run(0.1f);
        Assert.True(wayOn.activeSelf);
    }

    [Fact]
    public void ATentacleSpawnersTentacleGrowsUnderItAndSwaysOnItsTimer() {
        GameObject tentacleObj = StandInEngine.NewAsset("Tentacle");
        EnemyTentacle tentacle = StageFixture.NewCharacter<EnemyTentacle>(tentacleObj, Constants.Layers.EnemyHit);
        tentacle.HitViewSize = new Vector2(2f, 2f);
        StageFixture.Set(tentacle, "TentacleSegmentArray", TentacleSegments(StageFixture.Child(tentacleObj, "Bone").transform));
        TentacleSpawner spawner = new GameObject("Tentacle Spawner").AddComponent<TentacleSpawner>();
        StageFixture.Set(spawner, "TentacleObj", tentacleObj);
        UniversalTimer timer = new GameObject("Timer").AddComponent<UniversalTimer>();
        timer.Initiate(S.RunnerStage);
        // As the stage's Awake sets it.
        S.RunnerStage.StandardScale = Vector3.one;
        Stage.CanUpdate = true;

        spawner.Initiate(S.RunnerStage, timer);
        spawner.GenerateTentacle();
        StageFixture.RunFrames(1);

        EnemyTentacle grown = Assert.Single(spawner.GetComponentsInChildren<EnemyTentacle>());
        Assert.True(grown.IsAlive && grown.InActiveView);
        Assert.Equal(Vector3.one, grown.transform.localScale);
        // At the timer's start the sway is at its far side, the weave's 30 degrees back.
        Assert.Equal(-30f, Mathf.DeltaAngle(0f, Array.Find(grown.GetComponentsInChildren<Transform>(), bone => bone.name == "Bone").localEulerAngles.z), 2);
    }

    [Fact]
    public void AMegashipBlocksTurretFiresTheProjectileTypeOfItsPooledProjectileReference() {
        S.SpawnPlayer();
        // Two of the stage's standard pools, of one shot each.
        foreach (PooledProjectileType type in new[] { PooledProjectileType.GreenPlasmaShot, PooledProjectileType.PlasmaOrb }) {
            S.RunnerStage.ObjectPool.ProjectilePoolObjDictionary[type] = StageFixture.ProjectilePoolPrefab(type.ToString(), 1);
            S.RunnerStage.ObjectPool.AddProjectilePool(type);
        }

        GameObject blockObj = StandInEngine.NewAsset("Megaship Block");
        blockObj.transform.position = new Vector3(5f, -3f, 0f);
        MegashipBlock block = StageFixture.NewCharacter<MegashipBlock>(blockObj, Constants.Layers.EnemyHit);
        block.HitViewSize = new Vector2(4f, 4f);
        GameObject turretObj = StageFixture.Child(blockObj, "Turret");
        SingleAxisTurretBodyPart turret = turretObj.AddComponent<SingleAxisTurretBodyPart>();
        turret.HitViewSize = new Vector2(2f, 2f);
        turret.HitColliders = new List<HitCollider>();
        turret.CanCheckIfInView = true;
        turret.Turret = StageFixture.Child(turretObj, "Barrels").transform;
        StageFixture.Set(turret, "BaseTrans", turretObj.transform);
        StageFixture.Set(turret, "BarrelsTrans", turret.Turret);
        StageFixture.Set(turret, "ChargeUp", StageFixture.Child(turretObj, "Charge Up").AddComponent<ChargeUpFX>());
        StageFixture.Set(turret, "ProjectileSpeed", 10f);
        // Fires as the block's shot cycle first wraps, 0.1 of a cycle in.
        StageFixture.Set(turret, "FireTimeOffset", 0.9f);
        PooledProjectileReference projectileRef = turretObj.AddComponent<PooledProjectileReference>();
        projectileRef.ProjectileType = PooledProjectileType.PlasmaOrb;
        StageFixture.Set(turret, "PooledProjectileRef", projectileRef);
        block.BodyPartList = new List<BodyPart> { turret };
        StageFixture.Set(block, "TurretList", new List<SingleAxisTurretBodyPart> { turret });
        StageFixture.Set(block, "CannonList", new List<MegashipCannon>());
        // Its EnemyControl updates the block, as its megaship does.
        turret = (SingleAxisTurretBodyPart)S.RunnerStage.SpawnEnemy(blockObj).Character.BodyPartList[0];

        // The block's shooting routine, started as it comes into view, counts the turrets' shot
        // cycle; the part's own update, as a ship that updates its parts runs it, aims the turret.
        for (int frame = 0; frame < 60; frame++) {
            turret.UpdateNonFixed();
            StageFixture.RunFrames(1);
        }

        // The plasma orb is out; the green plasma shot stays in its pool.
        Assert.Equal((true, false), (Shot(PooledProjectileType.PlasmaOrb).IsAlive, Shot(PooledProjectileType.GreenPlasmaShot).IsAlive));
    }

    /// <summary>The one shot of the stage's pool of the type.</summary>
    private Projectile Shot(PooledProjectileType type) {
        return Assert.Single(S.RunnerStage.ProjectilePoolDictionary[type].AllProjectileList);
    }

    /// <summary>The tentacle's one segment, its bone at rest, with no weave offset.</summary>
    private static Array TentacleSegments(Transform bone) {
        Type segmentType = typeof(EnemyTentacle).GetNestedType("TentacleSegmentData", BindingFlags.NonPublic);
        object segment = Activator.CreateInstance(segmentType);
        segmentType.GetField("BoneTrans").SetValue(segment, bone);
        Array segments = Array.CreateInstance(segmentType, 1);
        segments.SetValue(segment, 0);
        return segments;
    }

    /// <summary>A path through the points, each an event node of the path's default speed and spacing.</summary>
    private static EnemySplinePath SplinePath(params Vector3[] points) {
        EnemySplinePath path = new GameObject("Path").AddComponent<EnemySplinePath>();
        foreach (Vector3 position in points) {
            Transform point = StageFixture.Child(path.gameObject, "Point").transform;
            point.position = position;
            point.gameObject.AddComponent<SplinePathEventNode>();
            path.Points.Add(point);
        }
        path.CalculatePath();
        return path;
    }

    /// <summary>A flying enemy that moves along a spline path.</summary>
    private static GameObject FlyerPrefab() {
        GameObject obj = StandInEngine.NewAsset("Flyer");
        FlyingEnemy flyer = StageFixture.NewCharacter<FlyingEnemy>(obj, Constants.Layers.EnemyHit);
        StageFixture.AddMeshFX(flyer);
        StageFixture.Set(flyer, "PooledDeathPTFX", obj.AddComponent<PooledPTFXReference>());
        EnemySplineMovementModule module = obj.AddComponent<EnemySplineMovementModule>();
        module.SplineMover = obj.AddComponent<SplineMover>();
        StageFixture.Set(flyer, "SplineMovementModule", module);
        return obj;
    }
}
