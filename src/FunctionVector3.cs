/*
 * Delegate type for a void callback that takes one Vector3.
 */
using UnityEngine;

public delegate void FunctionVector3(Vector3 v3);
