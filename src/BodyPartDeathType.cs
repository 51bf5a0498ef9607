/*
 * On death, hides all body parts, only those in an array, or nothing.
 */
using UnityEngine;

public enum BodyPartDeathType
{
    HideAll,
    HideArray,
    HideNothing
}
