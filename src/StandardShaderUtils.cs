/*
 * Maps each BlendMode value to one case of ChangeRenderMode, which writes blend factors, depth
 * flag, keywords and queue straight onto the material it is given, so every renderer sharing that
 * material changes too.
 */
using UnityEngine;

/// <summary>
/// Switches a Standard shader material between its render modes at runtime: each mode sets its
/// own blend factors, depth writing, alpha keywords and render queue.
/// </summary>
public static class StandardShaderUtils
{
    /// <summary>
    /// A value outside these four matches no case, so the material is left as it was.
    /// </summary>
    public enum BlendMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent
    }

    public static void ChangeRenderMode(Material material, BlendMode blendMode)
    {
        switch (blendMode)
        {
            case BlendMode.Opaque:
                // One and Zero keep the material's colour alone, ignoring whatever lies behind it.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // -1 hands the queue back to the shader's own default.
                material.renderQueue = -1;
                break;
            case BlendMode.Cutout:
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // 2450 places cutouts after opaque geometry at 2000 and before transparent
                // surfaces at 3000.
                material.renderQueue = 2450;
                break;
            case BlendMode.Fade:
                // Colour is weighted by alpha: at alpha 0.25 a pixel is a quarter material and
                // three quarters background.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Blended modes write no depth, so they never hide what is drawn after them.
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case BlendMode.Transparent:
                // Source colour is added whole and only the background is scaled by 1 minus alpha,
                // matching colour already scaled by alpha under the premultiply keyword.
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }
}
