/*
 * Free flight turns either directly or by circling around.
 */
using UnityEngine;

public enum FreeFlightTurnType
{
    Direct,
    CircleAround
}
