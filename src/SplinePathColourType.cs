/*
 * Six colours a spline path can take, with White as the zero default.
 */
using UnityEngine;

public enum SplinePathColourType { White, Blue, Red, Green, Yellow, Cyan }
