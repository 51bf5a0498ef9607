/*
 * Module kinds; None is value zero, the default for unset fields.
 */
using UnityEngine;

public enum ModuleType
{
    None,
    CrashBurst,
    Reaper,
    ItemMagnet,
    RevengeBurst,
    Reflector,
    Locator,
    Energiser,
    HeartOfXyla,
    EnergyConverter,
    SoulOfTheTitan,
    SoulOfTheBanshee,
    Rally
}
