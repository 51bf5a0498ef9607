/*
 * Limits the allowed directions, ordered from left and right up to any direction.
 */
using UnityEngine;

public enum AxisConstraintType
{
    Left_And_Right,
    Four_Directions,
    Eight_Directions,
    Sixteen_Directions,
    Any_Direction
}
