using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// A checkpoint as the scene places it: a landing pad token with its pad prefab, and what the
/// pad's activation and landing read of the stage: the camera's bloom, the player's landing parts
/// and the landing-pad menu's art (the rank icon and weapon previews), blank.
/// </summary>
public sealed partial class StageFixture {
    public LandingPadToken LandingPadToken(int id, Vector3 position) {
        LandingPadToken token = new GameObject("Landing Pad Token").AddComponent<LandingPadToken>();
        token.Id = id;
        token.transform.position = position;
        token.SpawnObj = LandingPadPrefab();

        AddBloom();

        JoinPersistence();

        // The player's parts that landing reads.
        Player player = RunnerStage.Player;
        player.PlayerFX.DamageLightning = player.gameObject.AddComponent<Lightning>();
        player.PlayerFX.AfterBoostLightning = player.gameObject.AddComponent<Lightning>();
        player.MeshFX = player.gameObject.AddComponent<MeshFX>();
        player.MeshFX.MeshList = new System.Collections.Generic.List<MeshData>();
        PlayerAutoMovement autoMovement = player.gameObject.AddComponent<PlayerAutoMovement>();
        Set(autoMovement, "Player", player);
        Set(autoMovement, "PlayerControl", RunnerStage.PlayerControl);
        Set(autoMovement, "LandedPTFX", player.gameObject.AddComponent<PooledPTFX>());
        RunnerStage.PlayerControl.PlayerAutoMovement = autoMovement;

        // The landing-pad menu's art, blank.
        RunnerStage.ReferenceHolder.RankIconObj = Program.NewElement<RankIcon>("Rank Icon", null).gameObject;
        CurrentGameData data = RunnerStage.CurrentGameData;
        data.DestroyerWeapons[data.EquippedDestroyer].BaseData.DisplayObj = WeaponDisplayPrefab();
        data.AuxiliaryWeapons[data.EquippedAuxiliary].BaseData.DisplayObj = WeaponDisplayPrefab();
        WeaponData melee = data.MeleeWeapons[data.EquippedMelee];
        GameObject sword = melee.BaseData.ObjArray[melee.Rank];
        sword.GetComponent<WeaponDisplay>().RotationPointTrans = Child(sword, "Rotation Point").transform;
        // The points that the menu draws its lines to, as the prefabs hold them.
        player.CentralPointTrans = player.transform;
        player.WeaponManager.DestroyerWeapon.CentralPointTrans = player.WeaponManager.DestroyerWeapon.transform;
        player.WeaponManager.MeleeWeapon.CentralPointTrans = player.WeaponManager.MeleeWeapon.transform;
        return token;
    }

    private static GameObject LandingPadPrefab() {
        GameObject obj = StandInEngine.NewAsset("Landing Pad");
        LandingPad pad = obj.AddComponent<LandingPad>();
        FlickeringLight flame = obj.AddComponent<FlickeringLight>();
        flame.Light = obj.AddComponent<Light>();
        Set(pad, "FlameLight", flame);
        MeshRenderer mesh = Child(obj, "Mesh").AddComponent<MeshRenderer>();
        mesh.material = new Material((Shader)null);
        Set(pad, "MeshRenderer", mesh);
        Set(pad, "IlluminationTextureArray", new Texture[] { new Texture2D(), new Texture2D() });
        MeshRenderer sword = Child(obj, "Sword").AddComponent<MeshRenderer>();
        sword.materials = new[] { new Material((Shader)null), new Material((Shader)null) };
        Set(pad, "SwordRenderer", sword);
        foreach (string name in new[] { "InactivePTFX", "InactivePTFXTrails", "ActivationPTFX", "WarpRingPTFX" }) {
            Set(pad, name, Child(obj, name).AddComponent<ParticleSystem>());
        }
        ParticleSystemRenderer warpRings = Child(obj, "Warp Rings").AddComponent<ParticleSystemRenderer>();
        warpRings.material = new Material((Shader)null);
        Set(pad, "WarpRingPTFXRenderer", warpRings);
        Set(pad, "ActivateSound", obj.AddComponent<SoundData>());
        pad.CentralPointTrans = obj.transform;
        GameObject body = Child(obj, "Body");
        HitCollider hitCollider = body.AddComponent<HitCollider>();
        hitCollider.Collider = body.AddComponent<BoxCollider>();
        pad.HitColliders = new System.Collections.Generic.List<HitCollider> { hitCollider };
        return obj;
    }

    private static GameObject WeaponDisplayPrefab() {
        WeaponDisplay display = StandInEngine.NewAsset("Weapon Display").AddComponent<WeaponDisplay>();
        display.RotationPointTrans = Child(display.gameObject, "Rotation Point").transform;
        return display.gameObject;
    }

    /// <summary>The stage camera's effects, with the bloom that flashes on an activation or a boss's end.</summary>
    public void AddBloom() {
        CamFX camFX = RunnerStage.CamStage.gameObject.AddComponent<CamFX>();
        camFX.PostProcessVolume = camFX.gameObject.AddComponent<PostProcessVolume>();
        camFX.PostProcessVolume.profile = new PostProcessProfile();
        camFX.PostProcessVolume.profile.settings.Add(new Bloom());
        RunnerStage.CamStage.CamFX = camFX;
    }

    /// <summary>
    /// What Stage.Awake sets: the Persistence's saver (and its icon), input (and its key names),
    /// sound player and weapon previews work for this stage.
    /// </summary>
    public void JoinPersistence() {
        RunnerStage.GameSaver.NewStage(RunnerStage);
        RunnerStage.InputManager.NewStage(RunnerStage);
        RunnerStage.SoundPlayer = RunnerStage.Persistence.SoundPlayer;
        RunnerStage.SoundPlayer.NewStage(RunnerStage);
        RunnerStage.Persistence.RenderTextureManager.NewStage(RunnerStage);
    }
}
