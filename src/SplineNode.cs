/*
 * One sampled point on a spline: position, orientation, width, length of the segment from the
 * previous node and running distance from the path start, plus speed and spacing multipliers. The
 * constructor derives local axes from the rotation, and the multipliers default to 0 when omitted.
 */
using UnityEngine;

[System.Serializable]
public struct SplineNode
{
    public int Id;
    public Vector3 Position;
    public Quaternion Rotation;
    public float Width;
    public float DistanceToPreviousNode;
    public float CumulativeDistance;
    public float SpeedMultiplier;
    public float SpacingMultiplier;
    public Vector3 ForwardDir;
    public Vector3 RightDir;
    public Vector3 UpDir;

    public SplineNode(int id, Vector3 position, Quaternion rotation, float width, float distanceToPreviousNode, float cumulativeDistance, float speedMultiplier = 0, float spacingMultiplier = 0)
    {
        Id = id;
        Position = position;
        Rotation = rotation;
        Width = width;
        DistanceToPreviousNode = distanceToPreviousNode;
        CumulativeDistance = cumulativeDistance;
        SpeedMultiplier = speedMultiplier;
        SpacingMultiplier = spacingMultiplier;
        ForwardDir = rotation * Vector3.forward;
        RightDir = rotation * Vector3.right;
        UpDir = rotation * Vector3.up;
    }
}
