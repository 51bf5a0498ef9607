/*
 * Serializable worm sound choice: none, appear, or leap.
 */
using UnityEngine;

[System.Serializable]
public enum LeapingWormSoundType
{
    None,
    Appear,
    Leap
}
