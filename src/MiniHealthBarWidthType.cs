/*
 * Mini health bar width; Medium is zero, so values aren't in size order.
 */
using UnityEngine;

public enum MiniHealthBarWidthType
{
    Medium,
    Small,
    Large
}
