/*
 * Serializable choice of auxiliary weapon; None is value zero, the default for new fields.
 */
using UnityEngine;

[System.Serializable]
public enum AuxiliaryType
{
    None,
    HomingSwords,
    Electroburst,
    BunkerBuster,
    WrathOfKykris
}
