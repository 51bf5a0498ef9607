using UnityEngine;

/// <summary>
/// The first three members match BaseWeaponType in order; Ram replaces Boost.
/// </summary>
public enum PlayerAttackType
{
    Destroyer,
    Melee,
    Auxiliary,
    Ram //HasBoost and is in the Air
}
