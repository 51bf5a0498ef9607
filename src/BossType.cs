/*
 * Identifies each boss. Unity serializes enum fields as integers, so inserting or reordering
 * entries shifts every later value and changes what existing scene or prefab data refers to.
 */
using UnityEngine;

public enum BossType
{
    ShipBurster,
    JellyQueen,
    PowerCore,
    AncientFortress,
    Anvin,
    FireWorm,
    KykrisCocoon,
    Kykris,
    Tycrid,
    MegashipCore,
    Carnack,
    Vykham,
    Gorgoroth,
    FrostFlea,
    Herrick,
    Hern,
    Kingspin,
    Garrex,
    Kalmah,
    Valkyrie,
    LightGiver,

    UndeadKykris,
    UndeadTycrid,
    
    Zharn,

    JellyHeart,
    Gargoyle,
    DragonMech,
    DragonShip,
    Vroll
}
