/*
 * Mood particle effects activate either by fading or by switching.
 */
using UnityEngine;

public enum MoodPTFXActivationMode
{
    Fade,
    Switch
}
