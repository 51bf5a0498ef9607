/*
 * Serializable leap arc shape: normal, sharp rise, or sharp fall.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormArcType
{
    Normal,
    SharpRise,
    SharpFall
}
