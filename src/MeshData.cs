/*
 * Holds the settings for one material slot on one renderer, with MaterialID selecting the slot.
 */
using UnityEngine;

[System.Serializable]
public struct MeshData
{
    public Renderer Renderer;
    public Material BaseMaterial;
    public int MaterialID;

    public Texture EmissionTextureDefault;
    public Texture EmissionTextureDamage;
    public Texture Texture;

    public int RendererID;

    [HideInInspector]
    public string TintColourStr;

    [HideInInspector]
    public Color TintColourDefault;

    [HideInInspector]
    public Color LumosityColourDefault;

    [HideInInspector]
    public bool CanFlash;

    [HideInInspector]
    public bool IsVisibleDefault;

    public StandardShaderUtils.BlendMode BlendMode;

    /// <summary>
    /// Reads the shared material asset. MaterialRuntime instead goes through Renderer.materials,
    /// which gives the renderer its own material instances.
    /// </summary>
    public Material MaterialEditor => Renderer.sharedMaterials[MaterialID];

    public Material MaterialRuntime => Renderer.materials[MaterialID];
}
