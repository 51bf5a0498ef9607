using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// MeshFX fades a mesh out in the Standard shader's Fade mode and, faded back in, gives the mesh its
/// own render mode back (StandardShaderUtils switches the material). A flickering light set to
/// flicker on its own fades in as it comes into the scene.
/// </summary>
public class MeshFXTests : IDisposable {
    public void Dispose() {
        Stage.CanUpdate = false;
        StandInEngine.Reset();
    }

    [Fact]
    public void AFadeOutSwitchesTheMeshToFadeAndTheEndOfAFadeInGivesItsOwnModeBack() {
        // A cut-out mesh, as a Tycrid's MeshFX holds it.
        GameObject obj = new GameObject("Tycrid");
        MeshRenderer renderer = obj.AddComponent<MeshRenderer>();
        renderer.material = new Material((Shader)null) { color = Color.white };
        MeshFX meshFX = obj.AddComponent<MeshFX>();
        meshFX.MeshList = new List<MeshData> { new MeshData { Renderer = renderer, BaseMaterial = renderer.sharedMaterials[0], BlendMode = StandardShaderUtils.BlendMode.Cutout } };
        Material material = renderer.material;

        meshFX.FadeOut(0.5f, null);
        AssertMode(material, "_ALPHABLEND_ON", 3000);
        Program.Run(0.6f);
        Assert.Equal(0f, material.color.a);

        bool finished = false;
        meshFX.FadeIn(0.5f, () => finished = true);
        AssertMode(material, "_ALPHABLEND_ON", 3000);
        Program.Run(0.6f);
        Assert.True(finished);
        Assert.Equal(1f, material.color.a);
        AssertMode(material, "_ALPHATEST_ON", 2450);
    }

    [Fact]
    public void AnAutoFlickerLightFadesInWhenItsPrefabIsPlacedInTheScene() {
        GameObject prefab = StandInEngine.NewAsset("Glow");
        FlickeringLight prefabLight = prefab.AddComponent<FlickeringLight>();
        prefabLight.Light = prefab.AddComponent<Light>();
        prefabLight.Light.intensity = 2f;
        prefabLight.AutoFlicker = true;

        Stage.CanUpdate = true;
        FlickeringLight light = UnityEngine.Object.Instantiate(prefab).GetComponent<FlickeringLight>();
        Program.Run(0.3f);

        Assert.True(light.Light.enabled);
        Assert.True(light.Light.intensity > 0f, $"intensity {light.Light.intensity}");
    }

    private static void AssertMode(Material material, string keyword, int renderQueue) {
        foreach (string k in new[] { "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON" }) {
            Assert.True(material.IsKeywordEnabled(k) == (k == keyword), k);
        }
        Assert.Equal(renderQueue, material.renderQueue);
    }
}
