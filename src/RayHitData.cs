/*
 * Bundles a hit flag with a point, a normal and an offset, stored as passed.
 */
using UnityEngine;

public struct RayHitData
{
    public bool Hit;
    public Vector3 Point;
    public Vector3 Normal;
    public Vector3 Offset;

    public RayHitData(bool hit, Vector3 point, Vector3 normal, Vector3 offset)
    {
        Hit = hit;
        Point = point;
        Normal = normal;
        Offset = offset;
    }
}
