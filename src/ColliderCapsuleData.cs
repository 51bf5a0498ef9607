/*
 * Value type holding a capsule shape as two end points and one radius.
 */
using UnityEngine;

public struct ColliderCapsuleData
{
    public Vector3 Point1;
    public Vector3 Point2;

    public float Radius;

    public ColliderCapsuleData(Vector3 point1, Vector3 point2, float radius)
    {
        Point1 = point1;
        Point2 = point2;

        Radius = radius;
    }
}
