/*
 * Free flight target source: world, player, player X with world Y, or 3D world.
 */
using UnityEngine;

public enum FreeFlightTargetMode
{
    World,
    Player,
    PlayerXWorldY,
    World3D
}
