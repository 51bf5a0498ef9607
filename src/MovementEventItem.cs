/*
 * One serializable movement step: instruction, destination object or 2D point, direction angle,
 * acceleration, speed, axis and time.
 */
using UnityEngine;

[System.Serializable]
public struct MovementEventItem
{
    public MovementEventInstruction Instruction;
    public GameObject DestinationObj;
    public Vector2 Destination2D;
    public float MovementDirAngle;
    public MovementEventAccelerationType AccelerationType;
    public MovementEventSpeedType SpeedType;
    public MovementEventAxisType AxisType;
    public float FloatTime;
}
