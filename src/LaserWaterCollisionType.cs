/*
 * Serializable laser reaction to water: ignore it, penetrate and splash, or stop.
 */
using UnityEngine;

[System.Serializable]
public enum LaserWaterCollisionType
{
    IgnoresWater,
    PenetratesAndSplashes,
    StoppedByWater
}
