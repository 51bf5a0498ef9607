/*
 * Orb kinds: energy, fuel or vigor, with energy as the default.
 */
using UnityEngine;

public enum OrbType
{
    Energy,
    Fuel,
    Vigor
}
