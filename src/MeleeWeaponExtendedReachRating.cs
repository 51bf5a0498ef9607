/*
 * Extended reach for melee weapons: none, normal, or a custom value.
 */
using UnityEngine;

public enum MeleeWeaponExtendedReachRating
{
    None,
    Normal,
    Custom
}
