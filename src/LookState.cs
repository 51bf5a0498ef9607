/*
 * Look state: none, looking at a target, or fixed in place.
 */
using UnityEngine;

public enum LookState
{
    None,
    LookingAtTarget,
    FixedInPlace
}
