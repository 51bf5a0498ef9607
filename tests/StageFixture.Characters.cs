using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Characters beside the Bat: a boss that counts as a kill of its own.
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
}
