using UnityEngine;

/// <summary>
/// Off is 0, which matches an inactive beam.
/// </summary>
public enum HolyBeamType
{
    Off, //When the Beam is inactive
    Small, //It waits enabled in the scene and can be activated on command - HolyBeamSmall (i.e. Celistha's Bracelet)
    Large //It is a pooled enemy that can be spawned and destroyed - HolyBeam (i.e. Carnack's Beam)
}
