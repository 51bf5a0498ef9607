/*
 * Outcome of a hit: success, blocked, blocked but passing through, or fail.
 */
using UnityEngine;

public enum HitResultType
{
    Success,
    Blocked,
    BlockedPassThrough,
    Fail
}
