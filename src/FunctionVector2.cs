/*
 * Delegate type for a void callback that takes one Vector2.
 */
using UnityEngine;

public delegate void FunctionVector2(Vector2 v2);
