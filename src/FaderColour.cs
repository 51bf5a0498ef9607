/*
 * Colours a fader can use; Black is value zero and the default.
 */
using UnityEngine;

public enum FaderColour
{
    Black,
    White,
    Red,
    NavyBlue
}
