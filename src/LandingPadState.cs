using UnityEngine;

/// <summary>
/// Inactive is 0; Destroyed is appended last.
/// </summary>
public enum LandingPadState
{
    Inactive,
    Active,
    Used,
    StartedOn,
    Destroyed //Only used for DragonMech Cutscene Stage
}
