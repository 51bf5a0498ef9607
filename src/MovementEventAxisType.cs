/*
 * Movement event axes: all, X only, or Y only.
 */
using UnityEngine;

public enum MovementEventAxisType
{
    All,
    X,
    Y
}
