/*
 * Cleanser states: normal, or reached the end with stop or special actions.
 */
using UnityEngine;

public enum CleanserState
{
    Normal,
    ReachedEndStopActions,
    ReachedEndSpecialActions
}
