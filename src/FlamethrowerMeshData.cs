/*
 * Holds serializable settings for one extruded flame mesh. Initiate builds a stretched-texture
 * cylinder extrusion with CylinderSides sides and moves the renderer to the world origin with zero
 * rotation and no parent, so meshes built from world-space spline points appear in place.
 */
using UnityEngine;

[System.Serializable]
public class FlamethrowerMeshData
{
    public string Name;

    public MeshFilter MeshFilter;
    public MeshRenderer MeshRenderer;
    /// <summary>
    /// This is the number of trailing spline nodes left out of this mesh.
    /// </summary>
    public int NodeCutOff;
    public float RadiusMultiplier = 1;
    public int CylinderSides = 12;

    public Extrusion.CylinderEXS ExtrusionShape { get; set; }


    public void Initiate()
    {
        ExtrusionShape = new Extrusion.CylinderEXS();
        ExtrusionShape.TextureMode = Extrusion.TextureMode.Stretched;
        ExtrusionShape.TextureScale = 1;
        ExtrusionShape.CylinderSetup(CylinderSides);

        MeshRenderer.transform.SetParent(null);
        MeshRenderer.transform.position = Vector3.zero;
        MeshRenderer.transform.localEulerAngles = Vector3.zero;
    }
}
