using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The characters' common parts (the Bat's, the player's body, the tests' enemies), and characters
/// beside the Bat: a boss that counts as a kill of its own, and Xyla's mech with the fighter
/// manager whose events fly it, and its ring of fighters.
/// </summary>
public sealed partial class StageFixture {
    /// <summary>A character of 100 HP with its rigidbody, its EnemyControl and a stone body on the layer.</summary>
    public static T NewCharacter<T>(GameObject obj, int layer = Constants.Layers.Default) where T : Character {
        T character = obj.AddComponent<T>();
        character.RB = obj.AddComponent<Rigidbody>();
        character.EnemyControl = obj.AddComponent<EnemyControl>();
        character.EnemyControl.Character = character;
        character.HPBase = 100;
        character.HitColliders = StoneBody<SphereCollider>(obj, layer);
        return character;
    }

    /// <summary>The character's mesh effects, with no meshes and the part that they shake.</summary>
    public static MeshFX AddMeshFX(Character character) {
        character.MeshFX = character.gameObject.AddComponent<MeshFX>();
        character.MeshFX.MeshList = new List<MeshData>();
        character.MeshFX.ShakeParent = Child(character.gameObject, "Mesh").transform;
        return character.MeshFX;
    }

    /// <summary>The module that turns the character about.</summary>
    private static void AddTurnModule(Character character) {
        character.TurnModule = character.gameObject.AddComponent<TurnModule>();
        Set(character.TurnModule, "Parent", character);
    }

    /// <summary>
    /// The body's hit collider on the layer, of stone: stone asks for no blood spray nor impact
    /// effect, so no effect pool is needed.
    /// </summary>
    private static List<HitCollider> StoneBody<T>(GameObject obj, int layer) where T : Collider {
        GameObject body = Child(obj, "Body");
        body.layer = layer;
        HitCollider hitCollider = body.AddComponent<HitCollider>();
        hitCollider.Collider = body.AddComponent<T>();
        hitCollider.BodyType = BodyType.Stone;
        return new List<HitCollider> { hitCollider };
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

    /// <summary>The wall stage's fighter manager, on an object of its own, with the mech prefab and its first flight points.</summary>
    public ResistanceFighterManager AddResistanceFighterManager() {
        RunnerStage.StageType = StageType.Wall;
        GameObject xylaObj = StandInEngine.NewAsset("Xyla Mech");
        XylaMech xyla = NewCharacter<XylaMech>(xylaObj);
        xyla.SwivelTrans = Child(xylaObj, "Swivel").transform;
        AddTurnModule(xyla);

        ResistanceFighterManager manager = new GameObject("Resistance Fighter Manager").AddComponent<ResistanceFighterManager>();
        Set(manager, "RunnerStage", RunnerStage);
        Set(manager, "XylaMechObj", xylaObj);
        Set(manager, "XylaFlightPoint1", new[] { new GameObject("Flight Point 1").transform, new GameObject("Flight Point 2").transform });
        return manager;
    }

    /// <summary>The manager's ring of fighters: the fighter prefab, their count and their laser pool (after SpawnPlayer).</summary>
    public void AddResistanceFighters(ResistanceFighterManager manager, int total) {
        GameObject fighterObj = StandInEngine.NewAsset("Resistance Fighter");
        ResistanceFighter fighter = NewCharacter<ResistanceFighter>(fighterObj);
        Set(fighter, "ChargeUp", Child(fighterObj, "Charge Up").AddComponent<ChargeUpFX>());
        Set(fighter, "JetArray", new ParticleSystem[0]);
        Set(manager, "FighterObj", fighterObj);
        Set(manager, "FighterTotal", total);
        RunnerStage.ObjectPool.ProjectilePoolObjDictionary[PooledProjectileType.ResistanceFighterLaser] = ProjectilePoolPrefab("Resistance Fighter Laser", 0);
    }
}
