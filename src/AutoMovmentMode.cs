/*
 * Picks how automatic movement runs; Off is value zero, so it is the default.
 */
using UnityEngine;

public enum AutoMovmentMode
{
    Off,
    UsingPlayerMovement,
    FreeMovement,
    NoRigidbody,
    TherionBattle,
    CompletelyFree,
    FreeMovementWithCollision,
    FreeMovementNoAutoTurn
}
