/*
 * Delegate type for a parameterless callback that returns a Vector3.
 */
using UnityEngine;

public delegate Vector3 FunctionReturnV3();
