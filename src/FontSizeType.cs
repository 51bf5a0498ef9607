/*
 * Font size presets; the two in-between sizes come last, so value order isn't size order.
 */
using UnityEngine;

public enum FontSizeType
{
    Normal,
    Small,
    Large,
    Huge,
    Gargantuan,
    BetweenSmallAndNormal,
    BetweenNormalAndLarge
}
