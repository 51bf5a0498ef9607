/*
 * Delegate type for a void callback that takes one bool.
 */
using UnityEngine;

public delegate void FunctionBool(bool a);
