/*
 * Places an object on a spline path: ConnectToPath, when a path is set, moves the SplineMover to
 * the stored distance and copies its position and, if chosen, its rotation.
 */
using UnityEngine;

public class SplinePathConnected : MonoBehaviour
{
    public SplineMover SplineMover;
    public SplinePath SplinePath;
    public float DistanceAlongPath;
    public bool UsePathRotation;
    public Vector3 RotAngleOffset;

    public void ConnectToPath()
    {
        if(SplinePath != null)
        {
            SplineMover.SetPath(SplinePath, null);
            SplineMover.UpdateMovement(DistanceAlongPath);
            transform.position = SplineMover.MoverData.Position;

            if(UsePathRotation)
            {
                transform.rotation = GetRotFromPath;
            }
        }
    }

    public Quaternion GetRotFromPath
    {
        get
        {
            // Only RotAngleOffset.x is applied, as a turn about the mover's local up axis after
            // the path rotation.
            return SplineMover.MoverData.Rotation * Quaternion.AngleAxis(RotAngleOffset.x, Vector3.up);
        }
    }
}
