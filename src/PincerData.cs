/*
 * Serializable pincer part: transform, axis type, angle multiplier and angle offset.
 */
using UnityEngine;

[System.Serializable]
public struct PincerData
{
    public Transform PincerTrans;
    public TransformAxisType AxisType;
    public float AngleMultiplier;
    public float AngleOffset;
}
