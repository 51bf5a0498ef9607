/*
 * Delegate type for a parameterless callback that returns a bool.
 */
using UnityEngine;

public delegate bool FunctionReturnBool();
