using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// A checkpoint as the scene places it, on the stage of SpawnPlayer: a landing pad token with its
/// pad prefab, and the camera's bloom that the pad's activation flashes.
/// </summary>
public sealed partial class StageFixture {
    public LandingPadToken LandingPadToken(int id, Vector3 position) {
        LandingPadToken token = PadToken(id, position);
        AddBloom();
        return token;
    }

    /// <summary>A landing pad token at the position, which spawns the pad prefab.</summary>
    private static LandingPadToken PadToken(int id, Vector3 position) {
        LandingPadToken token = new GameObject("Landing Pad Token").AddComponent<LandingPadToken>();
        token.Id = id;
        token.transform.position = position;
        token.SpawnObj = LandingPadPrefab();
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

    /// <summary>The stage camera's effects, with the bloom that flashes on an activation or a boss's end.</summary>
    public void AddBloom() {
        CamFX camFX = RunnerStage.CamStage.gameObject.AddComponent<CamFX>();
        camFX.PostProcessVolume = camFX.gameObject.AddComponent<PostProcessVolume>();
        camFX.PostProcessVolume.profile = new PostProcessProfile();
        camFX.PostProcessVolume.profile.settings.Add(new Bloom());
        RunnerStage.CamStage.CamFX = camFX;
    }
}
