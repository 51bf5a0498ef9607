/*
 * Impact strength tiers, ordered weak, powerful, then super powerful.
 */
using UnityEngine;

public enum ImpactLevelType
{
    Weak,
    Powerful,
    SuperPowerful
}
