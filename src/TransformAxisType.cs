/*
 * Picks one transform axis, X, Y or Z, numbered zero to two.
 */
using System;
using UnityEngine;

[System.Serializable]
public enum TransformAxisType 
{ 
    X, 
    Y, 
    Z
}
