/*
 * How an item moves: static, circling, rotating in place, flying in, or bursting out.
 */
using UnityEngine;

public enum ItemMovementType
{
    Static,
    Circling,
    StaticRotating,
    FlyIntoPlayer,
    FlyToTherion,
    BurstOut
}
