using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies on a stage: a token spawns its enemy when the screen reaches it, an event that enables
/// the actions of a token not yet spawned goes on with its list, and a wave's last kill, or a
/// spawn point's lone enemy's kill, gives the wave's bonus.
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
