/*
 * Serializable worm surface: sand or salt flats, with sand as default.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormSurfaceType
{
    Sand,
    SaltFlats
}
