/*
 * How an object is destroyed: default, removal, mesh change, animation or texture shift.
 */
using UnityEngine;

public enum DestructionType
{
    Default,
    Destroy,
    ChangeMesh,
    Animation,
    ShiftTexture
}
