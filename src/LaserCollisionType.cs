/*
 * Serializable laser collision filter: everything, target only, or terrain only.
 */
using UnityEngine;

[System.Serializable]
public enum LaserCollisionType
{
    Everything,
    TargetOnly,
    TerrainOnly
}
