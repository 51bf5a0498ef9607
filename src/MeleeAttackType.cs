/*
 * Melee attack kinds: normal, critical, or backward.
 */
using UnityEngine;

public enum MeleeAttackType
{
    Normal,
    Critical,
    Backward
}
