/*
 * Serializable melee weapon choice; None is zero, the default for unset fields.
 */
using UnityEngine;

[System.Serializable]
public enum MeleeType
{
    None,
    Bathoryn,
    PlasmaSword,
    TherionsFist,
    Draconis,
    SwordOfCarnage,
    IceAxe
}
