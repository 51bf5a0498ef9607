/*
 * Serializable worm leap speed tiers, ordered normal, fast, then super fast.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormLeapSpeed
{
    Normal,
    Fast,
    SuperFast
}
