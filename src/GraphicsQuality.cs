using UnityEngine;

/// <summary>
/// Graphics quality levels, ordered low, medium, high as values zero to two.
/// </summary>
public enum GraphicsQuality
{
    Low,
    Medium,
    High
}
