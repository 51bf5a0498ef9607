/*
 * Colour choices for bloom effects; White is value zero and the default.
 */
using UnityEngine;

public enum BloomColourType
{
    White,
    Red,
    Yellow,
    Green,
    Purple,
    Cyan
}
