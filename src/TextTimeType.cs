/*
 * Text timing kind stored in TextEventItem, next to its FloatTime value.
 */
using System;
using UnityEngine;

[System.Serializable]
public enum TextTimeType 
{ 
    Standard, 
    Custom, 
    Slow, 
    Quick 
}
