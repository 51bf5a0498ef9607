/*
 * Serializable explosion collider shape: sphere, box or mesh, with sphere default.
 */
using UnityEngine;

[System.Serializable]
public enum ExplosionColliderShapeType
{
    Sphere,
    Box,
    Mesh
}
