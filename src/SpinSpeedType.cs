/*
 * Two spin speeds, Normal and Slow, with Normal as the zero default.
 */
using UnityEngine;

public enum SpinSpeedType
{ 
    Normal,
    Slow
}
