/*
 * Projectile flight categories: basic, homing, parabolic, dropped missile, or boomerang.
 */
using UnityEngine;

public enum ProjectileCategoryType
{
    Basic,
    Homing,
    Parabolic,
    DroppedMissile,
    Boomerang
}
