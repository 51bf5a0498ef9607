/*
 * Resistance levels: normal, half, double, one fifth, absorb or nullify.
 */
using UnityEngine;

public enum DamageResistanceType
{
    Normal,
    Half,
    Double,
    OneFifth,
    Absorb,
    Nullify
}
