using UnityEngine;

/// <summary>
/// Custom data structure holding all info needed for 3D box collision detection script in Module abstract class
/// </summary>
public struct BoxCollisionDetectionData
{
    public Vector3 OriginOffset;
    public Vector3 RayDir;
    public Vector3 BoxSize;
    public float RayLength;
    public Vector3 AxisDir;

    /// <summary>
    /// The parameter order differs from the field order: axisDir comes before rayLength and
    /// boxSize.
    /// </summary>
    public BoxCollisionDetectionData(Vector3 originOffset, Vector3 rayDir, Vector3 axisDir, float rayLength, Vector3 boxSize)
    {
        OriginOffset = originOffset;
        RayDir = rayDir;
        BoxSize = boxSize;
        AxisDir = axisDir;
        RayLength = rayLength;
    }
}
