/*
 * Serializable worm step kind, leap or wait; Leap is the default.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormEventInstruction
{
    Leap,
    Wait
}
