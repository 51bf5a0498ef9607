using UnityEngine;

/// <summary>
/// Soft is 0, so unset colliders let attacks pass through.
/// </summary>
public enum ColliderHardnessType
{
    Soft, //AKA Nothing, you can pass on through
    SlashBounceBack,
    CauseCriticalSlash
}
