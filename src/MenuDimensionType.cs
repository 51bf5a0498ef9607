/*
 * Menu layout is either one-dimensional or two-dimensional.
 */
using UnityEngine;

public enum MenuDimensionType
{
    OneDimensional,
    TwoDimensional
}
