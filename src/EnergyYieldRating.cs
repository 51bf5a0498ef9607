/*
 * Energy yield rating; Normal is value zero and the default, before High and Low.
 */
using UnityEngine;

public enum EnergyYieldRating
{
    Normal,
    High,
    Low
}
