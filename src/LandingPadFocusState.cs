/*
 * Landing pad focus is either centralised or on the weapon inventory.
 */
using UnityEngine;

public enum LandingPadFocusState
{
    Centralised,
    WeaponInventory
}
