/*
 * Per-point settings for a spline: speed, spacing and roll changes and an optional event trigger.
 */
using UnityEngine;
using System;

[Serializable]
public class SplinePathEventNode : MonoBehaviour
{
    public int Node;
    public bool ChangeSpeed;
    public bool ChangeSpacing;
    public bool ChangeRoll;
    public float Roll;
    public float SpeedMultiplier = 1;
    public float SpacingMultiplier = 1;
    public EventTrigger EventTrigger;
}
