/*
 * Alignment of a time display; Middle, not Left, is the zero default.
 */
using UnityEngine;

public enum TimeDisplayAlignment
{ 
    Middle,
    Left,
    Right
}
