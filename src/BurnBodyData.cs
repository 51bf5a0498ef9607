/*
 * Serializable burn area: parent transform, box size, local offset and surface area.
 */
using UnityEngine;

[System.Serializable]
public struct BurnBodyData
{
    public Transform Parent;
    public Vector3 Size;
    public Vector3 LocalOffset;
    public float SurfaceArea;
}
