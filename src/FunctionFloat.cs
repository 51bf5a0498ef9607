/*
 * Delegate type for a void callback that takes one float.
 */
using UnityEngine;

public delegate void FunctionFloat(float a);
