using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The least of a running stage that Entity and Character read, set as the scene would set it, over
/// the host's prefabs and a data folder of its own: a RunnerStage with its CurrentGameData, ScreenController, main route, SoundPlayer, enemy holder
/// and ObjectPool, and a Bat prefab. Stage objects stay inactive, so their Awake (which builds the
/// whole game) doesn't run.
/// </summary>
public sealed partial class StageFixture : IDisposable {
    public readonly RunnerStage RunnerStage;
    public readonly CurrentGameData CurrentGameData;
    public readonly GameObject BatPrefab;
    private readonly string DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "stage-" + Guid.NewGuid().ToString("N"));

    public StageFixture() {
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", DataPath);
        // The stage finds no Persistence in the scene and makes it from the host's prefabs.
        Program.RegisterPrefabs();

        GameObject stageObj = new GameObject("Stage");
        stageObj.SetActive(false);
        RunnerStage = stageObj.AddComponent<RunnerStage>();
        RunnerStage.HitCollidersInView = new List<HitCollider>();
        RunnerStage.EnemyHolder = new GameObject("Enemies");
        RunnerStage.SoundPlayer = stageObj.AddComponent<SoundPlayer>();
        RunnerStage.ScreenController = stageObj.AddComponent<ScreenController>();
        RunnerStage.ScreenController.ScreenRect = new Rect(-10f, -6f, 20f, 12f);
        // A route along the world axes: right is x, up is y, forward is z.
        RunnerStage.MainRouteTraveller = stageObj.AddComponent<CamRouteTraveller>();
        RunnerStage.MainRouteTraveller.RouteData = new RouteData(Vector3.zero, Vector3.right, Quaternion.AngleAxis(90f, Vector3.up), 0f);
        RunnerStage.ObjectPool = stageObj.AddComponent<ObjectPoolManager>();
        RunnerStage.ObjectPool.EnemyPoolDictionary = new Dictionary<PooledEnemyType, EnemyPool>();
        CurrentGameData = RunnerStage.CurrentGameData;

        BatPrefab = StandInEngine.NewAsset("Bat");
        // On the enemies' hit layer, which the player's attacks hit and homing swords lock on.
        Bat bat = NewCharacter<Bat>(BatPrefab, Constants.Layers.EnemyHit);
        bat.HitViewSize = new Vector2(2f, 2f);
        bat.DeathSound = BatPrefab.AddComponent<SoundData>();
        Set(bat, "BloodMetalValue", 50);
        Set(bat, "PooledDeathPTFX", BatPrefab.AddComponent<PooledPTFXReference>());
        AddMeshFX(bat);
        AddTurnModule(bat);
    }

    public void Dispose() {
        Stage.CanUpdate = false;
        StandInEngine.Reset();
        Environment.SetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH", null);
        if (System.IO.Directory.Exists(DataPath)) {
            System.IO.Directory.Delete(DataPath, true);
        }
    }

    public static GameObject Child(GameObject parent, string name) {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>A non-public field, set as the scene or the editor sets it.</summary>
    public static void Set(object target, string fieldName, object value) {
        Program.Set(target, fieldName, value);
    }

    /// <summary>The pool the stage fills when it starts: its enemies made from the prefab, inactive.</summary>
    public EnemyPool AddPool(PooledEnemyType enemyType, GameObject prefab, int total = 1) {
        EnemyPool pool = new EnemyPool { EnemyObj = prefab, EnemyTotal = total };
        RunnerStage.ObjectPool.EnemyPoolDictionary[enemyType] = pool;
        RunnerStage.ObjectPool.InitiateEnemyPool(pool, RunnerStage, true);
        return pool;
    }

    /// <summary>A token that has come into view, as its view detection leaves it.</summary>
    public EnemyToken Token(Vector3 position) {
        EnemyToken token = new GameObject("Token").AddComponent<EnemyToken>();
        token.transform.position = position;
        token.IsActive = true;
        return token;
    }

    /// <summary>A Bat pulled from its pool (made on first use) for a token at the position.</summary>
    public Bat SpawnPooledBat(Vector3 position) {
        if (!RunnerStage.ObjectPool.EnemyPoolDictionary.ContainsKey(PooledEnemyType.Bat)) {
            AddPool(PooledEnemyType.Bat, BatPrefab);
        }
        return (Bat)RunnerStage.SpawnEnemy(PooledEnemyType.Bat, Token(position)).Character;
    }

    /// <summary>A Bat made from its prefab, not pooled, as a group spawns it.</summary>
    public Bat SpawnBat() {
        return (Bat)RunnerStage.SpawnEnemy(BatPrefab).Character;
    }

    /// <summary>Runs frames of 0.02 s, the engine's fixed step.</summary>
    public static void RunFrames(int frames) {
        for (int i = 0; i < frames; i++) {
            StandInEngine.RunFrame(0.02f);
        }
    }

    /// <summary>A shot's collision with the entity's first hit collider.</summary>
    public static HitResultType Hit(Entity entity, int damage, AttackType attackType = AttackType.Projectile) {
        return CustomDamage(new GameObject("Shot"), damage, attackType).Collision(entity.HitColliders[0], entity.CentralPoint, Vector3.right);
    }

    /// <summary>A damage collider that deals its own amount of damage of the attack type.</summary>
    public static DamageCollider CustomDamage(GameObject obj, int damage, AttackType attackType) {
        DamageCollider damageCollider = obj.AddComponent<DamageCollider>();
        damageCollider.DamageAmountType = DamageAmountType.Custom;
        damageCollider.Damage = damage;
        damageCollider.AttackType = attackType;
        return damageCollider;
    }
}
