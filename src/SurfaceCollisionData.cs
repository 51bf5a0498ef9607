/*
 * Carries the result of a surface check: whether a surface was found, where it was and which
 * collider it belongs to, or which side had no surface. The constructor's parameters come in a
 * different order from the fields.
 */
using UnityEngine;

public struct SurfaceCollisionData
{
    public bool SurfaceFound;
    public Vector2 SurfacePos;
    public SurfaceCollider SurfaceCollider;
    public int SurfaceNotFoundOnSide;
    public SurfaceCollisionData(bool surfaceFound, int surfaceNotFoundOnSide, Vector2 surfacePos, SurfaceCollider surfaceCollider)
    {
        SurfaceFound = surfaceFound;
        SurfaceNotFoundOnSide = surfaceNotFoundOnSide;
        SurfacePos = surfacePos;
        SurfaceCollider = surfaceCollider;
    }
}
