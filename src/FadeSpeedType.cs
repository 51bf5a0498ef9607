/*
 * Fade speed presets; Normal is zero and default, and the values aren't in speed order.
 */
using UnityEngine;

public enum FadeSpeedType
{
    Normal,
    Fast,
    Slow,
    VerySlow,
    SuperSlow
}
