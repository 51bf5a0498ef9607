/*
 * Delegate type for a void callback that takes one Vector2Int.
 */
using UnityEngine;

public delegate void FunctionVector2Int(Vector2Int v2Int);
