/*
 * Builds one AxisData per constraint type in Initiate and stores it by type; AxisDataDictionary is
 * null until Initiate runs. CreateAxisData picks the slot count and the per-slot input and aiming
 * tables, then derives each slot's angle range. Slot i is centred i × 360/count degrees from 0°,
 * with the first slot straddling 0°, matching the order of the tables.
 */
using System.Collections.Generic;

using UnityEngine;

//This class contains a dictionary for axes details

public class AxisDictionary : MonoBehaviour
{
    public Dictionary<AxisConstraintType, AxisData> AxisDataDictionary { get; set; }

    public void Initiate()
    {
        AxisDataDictionary = new Dictionary<AxisConstraintType, AxisData>();

        AxisDataDictionary[AxisConstraintType.Left_And_Right] = CreateAxisData(AxisConstraintType.Left_And_Right);
        AxisDataDictionary[AxisConstraintType.Four_Directions] = CreateAxisData(AxisConstraintType.Four_Directions);
        AxisDataDictionary[AxisConstraintType.Eight_Directions] = CreateAxisData(AxisConstraintType.Eight_Directions);
        AxisDataDictionary[AxisConstraintType.Sixteen_Directions] = CreateAxisData(AxisConstraintType.Sixteen_Directions);
    }

    private AxisData CreateAxisData(AxisConstraintType type)
    {
        Vector2[] axisRanges = new Vector2[0];
        Vector2Int[] positiveDir = new Vector2Int[0];
        int[] aimingInputDir = new int[0];

        int dirCount = 0;

        // startAngle and endAngle track the current slot centre; starting them at 360 and 0 makes
        // slot 0's range wrap as (360 − half, half).
        float startAngle = 360;
        float endAngle = 0;

        switch (type)
        {
            case AxisConstraintType.Left_And_Right:
                dirCount = 2;
                // With two slots of 180° each, centred on 90 and 270, the ranges are (360, 180) and
                // (180, 360). The first slot still uses the wrapping OR test, so it covers 0 to 180.
                startAngle = 450;
                endAngle = 90;
                positiveDir = new Vector2Int[] { new Vector2Int(1, 0), new Vector2Int(-1, 0) };
                aimingInputDir = new int[2];
                break;
        
            case AxisConstraintType.Four_Directions:
                dirCount = 4;
                positiveDir = new Vector2Int[] { new Vector2Int(0, 1), new Vector2Int(1, 0), new Vector2Int(0, -1), new Vector2Int(-1, 0) };
                aimingInputDir = new int[] { 4, 0, -4, 0 };
                break;
        
            case AxisConstraintType.Eight_Directions:
                dirCount = 8;
                positiveDir = new Vector2Int[]{new Vector2Int(0, 1), new Vector2Int(1, 1), new Vector2Int(1, 0), new Vector2Int(1, -1), new Vector2Int(0, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 0), new Vector2Int(-1, 1)};
                aimingInputDir = new int[]{4, 2, 0, -2, -4, -2, 0, 2};
                break;
            
            case AxisConstraintType.Sixteen_Directions:
                dirCount = 16;
                aimingInputDir = new int[] { 4, 3, 2, 1, 0, -1, -2, -3, -4, -3, -2, -1, 0, 1, 2, 3 };
                // Sixteen slots share coarser input directions: slots 2 to 6 all give (1, 0) and
                // slots 10 to 14 give (−1, 0).
                positiveDir = new Vector2Int[]{new Vector2Int(0, 1), new Vector2Int(1, 1), new Vector2Int(1, 0), new Vector2Int(1, 0),
                                                new Vector2Int(1, 0), new Vector2Int(1, 0), new Vector2Int(1, 0), new Vector2Int(1, -1),
                                                new Vector2Int(0, -1), new Vector2Int(-1, -1), new Vector2Int(-1, 0), new Vector2Int(-1, 0),
                                                new Vector2Int(-1, 0), new Vector2Int(-1, 0), new Vector2Int(-1, 0), new Vector2Int(-1, 1)};
                break;
        }

        axisRanges = new Vector2[dirCount];

        float anglePerDir = 360f / dirCount;
        float angleOffset = anglePerDir * 0.5f;

        // With four slots (90° each, 45° half-width), slot 0 is (315, 45). startAngle 450 then
        // wraps to 90 while endAngle reaches 90, giving (45, 135), (135, 225) and (225, 315). Only
        // startAngle needs wrapping, since endAngle begins at 0.
        for (int i = 0; i < dirCount; i++)
        {
            axisRanges[i] = new Vector2(startAngle - angleOffset, endAngle + angleOffset);
            startAngle += anglePerDir;
            endAngle += anglePerDir;

            if (startAngle > 360)
            {
                startAngle -= 360;
            }
        }
        
        return new AxisData(type, axisRanges, positiveDir, aimingInputDir);
    }
}
