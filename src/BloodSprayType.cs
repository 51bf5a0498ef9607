/*
 * Substance a spray shows: blood, jelly or acid, with blood as the default.
 */
using UnityEngine;

public enum BloodSprayType
{
    Blood,
    Jelly,
    Acid
}
