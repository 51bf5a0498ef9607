/*
 * Sorts weapons into four base categories: destroyer, melee, auxiliary and boost.
 */
using UnityEngine;

public enum BaseWeaponType
{
    Destroyer,
    Melee,
    Auxiliary,
    Boost
}
