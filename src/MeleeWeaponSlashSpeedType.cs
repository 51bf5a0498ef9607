/*
 * Melee slash speed: normal, slow or fast, with normal as default.
 */
using UnityEngine;

public enum MeleeWeaponSlashSpeedType
{
    Normal,
    Slow,
    Fast
}
