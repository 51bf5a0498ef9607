/*
 * Five text colours, with Red as the zero default value.
 */
using UnityEngine;

public enum TextColourType
{ 
    Red, 
    White, 
    Orange, 
    Green, 
    Grey 
}
