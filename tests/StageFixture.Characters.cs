using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Characters beside the Bat: a boss that counts as a kill of its own, and Xyla's mech with the
/// fighter manager whose events fly it.
/// </summary>
public sealed partial class StageFixture {
    /// <summary>A character with its rigidbody, its EnemyControl and one stone hit collider.</summary>
    private static T NewCharacter<T>(GameObject obj) where T : Character {
        T character = obj.AddComponent<T>();
        character.RB = obj.AddComponent<Rigidbody>();
        character.EnemyControl = obj.AddComponent<EnemyControl>();
        character.EnemyControl.Character = character;
        character.HPBase = 100;
        GameObject body = Child(obj, "Body");
        HitCollider hitCollider = body.AddComponent<HitCollider>();
        hitCollider.Collider = body.AddComponent<SphereCollider>();
        hitCollider.BodyType = BodyType.Stone;
        character.HitColliders = new List<HitCollider> { hitCollider };
        return character;
    }

    /// <summary>The boss placed in the scene with a loose EnemyControl, initiated as the stage initiates those.</summary>
    public UndeadKykris AddUndeadKykris() {
        GameObject obj = new GameObject("Undead Kykris");
        UndeadKykris kykris = NewCharacter<UndeadKykris>(obj);
        kykris.EnemyControl.IsLooseEnemy = true;
        kykris.DeathSound = obj.AddComponent<SoundData>();
        Set(kykris, "DeathLoopPTFX", Child(obj, "Death Loop").AddComponent<PooledPTFX>());
        Set(kykris, "SwarmSpawnModule", obj.AddComponent<SpawnerModule>());
        Set(kykris, "TerrainBodyCollider", Child(obj, "Terrain Body").AddComponent<SphereCollider>());
        kykris.EnemyControl.InitiateEnemyControl(RunnerStage);
        return kykris;
    }

    /// <summary>The wall stage's fighter manager, on the stage object, with the mech prefab and its first flight points.</summary>
    public ResistanceFighterManager AddResistanceFighterManager() {
        RunnerStage.StageType = StageType.Wall;
        GameObject xylaObj = StandInEngine.NewAsset("Xyla Mech");
        XylaMech xyla = NewCharacter<XylaMech>(xylaObj);
        xyla.SwivelTrans = Child(xylaObj, "Swivel").transform;
        xyla.TurnModule = xylaObj.AddComponent<TurnModule>();
        Set(xyla.TurnModule, "Parent", xyla);

        ResistanceFighterManager manager = RunnerStage.gameObject.AddComponent<ResistanceFighterManager>();
        Set(manager, "RunnerStage", RunnerStage);
        Set(manager, "XylaMechObj", xylaObj);
        Set(manager, "XylaFlightPoint1", new[] { new GameObject("Flight Point 1").transform, new GameObject("Flight Point 2").transform });
        return manager;
    }
}
