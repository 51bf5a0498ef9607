/*
 * Item kinds held in pools, from energy and fuel to hearts.
 */
using UnityEngine;

public enum PooledItemType
{
    Energy,
    Fuel,
    PowerUp,
    Heart,
    Orbiter,
    VigorOrb,
    BloodOfValfaris,
    Beserk,
    SoulEaterPiece,
    BlueHeart
}
