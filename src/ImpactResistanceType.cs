/*
 * Resistance to impacts: none, standard or resistant; None is the default.
 */
using UnityEngine;

public enum ImpactResistanceType
{
    None,
    Standard,
    Resistant
}
