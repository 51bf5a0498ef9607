/*
 * Movement event step kinds, from pausing and moving to restoring control.
 */
using UnityEngine;

public enum MovementEventInstruction
{
    Pause,
    MoveToDestination,
    MoveInStraightLine,
    MoveToAxisDestination,
    RestoreControl
}
