/*
 * Lock-on level with three values; Off is value zero and the default.
 */
using UnityEngine;

public enum LockOnLevel
{
    Off,
    BOM,
    On
}
