/*
 * Serializable holder for three per-path float lists (speed multipliers, spacing multipliers and
 * roll), which the constructor stores exactly as given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SplinePathExtraData
{
    public List<float> SpeedMultiplierList;
    public List<float> SpacingMultiplierList;
    public List<float> RollList;

    public SplinePathExtraData(List<float> speedMultiplierList, List<float> spacingMultiplierList, List<float> rollList)
    {
        SpeedMultiplierList = speedMultiplierList;
        SpacingMultiplierList = spacingMultiplierList;
        RollList = rollList;
    }
}
