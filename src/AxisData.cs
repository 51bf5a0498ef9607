/*
 * Maps a 2D direction to one of a fixed set of angular slots and returns that slot's index, input
 * direction, unit direction or aiming value. Each public lookup turns the vector into an angle
 * with GetAngleFromDir, then scans AxisRanges in GetAxisSlot. The slot index then selects an entry
 * in InputDir, AngleConstraints or AimingInputDir, so all these arrays must share the slot order
 * of AxisRanges.
 */
using UnityEngine;

public struct AxisData
{
    public Vector2[] AxisRanges;
    public Vector2[] AngleConstraints;
    public Vector2Int[] InputDir;
    public int[] AimingInputDir;
    
    public AxisData(AxisConstraintType constraintType, Vector2[] angleRanges, Vector2Int[] inputDir, int[] aimingInputDir)
    {
        AxisRanges = angleRanges;
        InputDir = inputDir;
        AimingInputDir = aimingInputDir;

        AngleConstraints = new Vector2[InputDir.Length];
        
        // The sixteen-direction InputDir repeats entries, so its unit vectors come from rotating
        // up clockwise by i × 22.5° instead. Other types normalise InputDir, e.g. (1, 1) becomes
        // about (0.707, 0.707).
        if (constraintType == AxisConstraintType.Sixteen_Directions)
        {
            float anglePerDir = 360f / AngleConstraints.Length;

            for (int i = 0; i < AngleConstraints.Length; i++)
            {
                AngleConstraints[i] = Quaternion.AngleAxis(i * -anglePerDir, Vector3.forward) * Vector2.up;
            }
        }
        else
        {
            for (int i = 0; i < AngleConstraints.Length; i++)
            {
                AngleConstraints[i] = new Vector2(InputDir[i].x, InputDir[i].y).normalized;
            }
        }
    }
    
    public Vector2Int GetInputDirFromDir(Vector2 dir)
    {
        float angle = GetAngleFromDir(dir);
        
        return InputDir[GetAxisSlot(angle)];
    }
    
    public int GetAxisSlotFromDir(Vector2 dir)
    {
        float angle = GetAngleFromDir(dir);
        
        return GetAxisSlot(angle);
    }
    
    public Vector2 GetConstrainedDirFromDir(Vector2 dir)
    {
        float angle = GetAngleFromDir(dir);
        
        return AngleConstraints[GetAxisSlot(angle)];
    }
    
    public int GetAimingInputDirFromDir(Vector2 dir)
    {
        float angle = GetAngleFromDir(dir);
        
        return AimingInputDir[GetAxisSlot(angle)];
    }
    
    private int GetAxisSlot(float angle)
    {
        // Slot 0 straddles 0°, so it is tested with OR (above x or below y); other slots need the
        // angle strictly inside. An angle exactly on a boundary passes no test and ends in slot 0.
        for (int i = 0; i < AxisRanges.Length; i++)
        {
            if (i != 0)
            {
                if (angle > AxisRanges[i].x && angle < AxisRanges[i].y)
                {
                    return i;
                }
            }
            else if (angle > AxisRanges[i].x || angle < AxisRanges[i].y)
            {
                return i;
            }
        }

        return 0;
    }
    
    private float GetAngleFromDir(Vector2 dir)
    {
        float angle = Calculations.GetAngle(dir.x, dir.y);
        
        // Negative angles are shifted up by 360, e.g. −90 becomes 270.
        if (angle < 0)
        {
            angle = 360 - -angle;
        }

        return angle;
    }
}
