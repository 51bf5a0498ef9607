/*
 * Picks which side of a barricade, upper or lower, something is on.
 */
using UnityEngine;

public enum BarricadeSideType
{
    Upper,
    Lower
}
