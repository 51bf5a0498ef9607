/*
 * Flying enemy attack kinds: ranged, melee, or an alternate ranged attack.
 */
using UnityEngine;

public enum FlyingEnemyAttackType
{
    Ranged,
    Melee,
    RangedAlternate
}
