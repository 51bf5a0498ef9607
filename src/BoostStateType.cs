/*
 * Tracks boost as off, on, or slashing; Off is the zero default.
 */
using UnityEngine;

public enum BoostStateType
{
    Off,
    On,
    Slashing
}
