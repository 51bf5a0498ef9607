/*
 * Liquid kind: water or blood, with water as the default.
 */
using UnityEngine;

public enum LiquidType
{
    Water,
    Blood
}
