/*
 * Movement speed presets; Normal is first and default, Instant is last.
 */
using UnityEngine;

public enum MovementEventSpeedType
{
    Normal,
    Fast,
    Slow,
    VerySlow,
    Instant
}
