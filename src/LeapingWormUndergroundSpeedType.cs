/*
 * Serializable worm underground speed; Normal is value zero, before Slow and Fast.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormUndergroundSpeedType
{
    Normal,
    Slow,
    Fast
}
