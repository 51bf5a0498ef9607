/*
 * Target platform choice with three values; PC is value zero and the default.
 */
using UnityEngine;

public enum ConsoleType
{
    PC,
    PS4,
    Switch
}
