/*
 * Delegate type for a void callback that takes one int.
 */
using UnityEngine;

public delegate void FunctionInt(int a);
