using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using BlendFactor = UnityEngine.Rendering.BlendMode;

public class StandardShaderUtilsTests {
    private static readonly string[] Keywords = { "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON" };

    [Fact]
    public void EachRenderModeSetsItsBlendDepthWriteKeywordAndQueueAndClearsThePreviousModes() {
        Material material = new Material((Shader)null);

        // In turn, as MeshFX switches a mesh to Fade for a fade out and back to its own mode after.
        AssertMode(material, StandardShaderUtils.BlendMode.Fade, BlendFactor.SrcAlpha, BlendFactor.OneMinusSrcAlpha, 0, "_ALPHABLEND_ON", 3000);
        AssertMode(material, StandardShaderUtils.BlendMode.Transparent, BlendFactor.One, BlendFactor.OneMinusSrcAlpha, 0, "_ALPHAPREMULTIPLY_ON", 3000);
        AssertMode(material, StandardShaderUtils.BlendMode.Cutout, BlendFactor.One, BlendFactor.Zero, 1, "_ALPHATEST_ON", 2450);
        AssertMode(material, StandardShaderUtils.BlendMode.Opaque, BlendFactor.One, BlendFactor.Zero, 1, null, -1);
    }

    private static void AssertMode(Material material, StandardShaderUtils.BlendMode mode, BlendFactor src, BlendFactor dst, int zWrite, string keyword, int queue) {
        StandardShaderUtils.ChangeRenderMode(material, mode);

        Assert.Equal(new float[] { (int)src, (int)dst, zWrite },
            new[] { GetFloat(material, "_SrcBlend"), GetFloat(material, "_DstBlend"), GetFloat(material, "_ZWrite") });
        foreach (string k in Keywords) {
            Assert.True(material.IsKeywordEnabled(k) == (k == keyword), mode + ": " + k);
        }
        Assert.Equal(queue, material.renderQueue);
    }

    /// <summary>The value the material keeps under the name (the game reads none back itself).</summary>
    private static float GetFloat(Material material, string name) {
        var floats = (Dictionary<string, float>)typeof(Material).GetField("m_Floats", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(material);
        return floats[name];
    }
}
