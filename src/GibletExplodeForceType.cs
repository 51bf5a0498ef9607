using UnityEngine;

/// <summary>
/// Normal is 0; the force ranges in the comments do not overlap.
/// </summary>
public enum GibletExplodeForceType
{
    Normal, //Between 0.01 and 0.08
    Large //Between 0.5 and 0.8
}
