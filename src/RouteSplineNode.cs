/*
 * Serializable value type holding one route node's data: position, three rotations, movement
 * direction, distances, camera speed, depth, field of view and offsets, and screen and
 * movement-area extensions for each side. As a struct it is copied on assignment, so editing a
 * copy taken from a collection leaves the stored node unchanged.
 */
using UnityEngine;

[System.Serializable]
[ExecuteInEditMode]
public struct RouteSplineNode
{
    public int Id;
    public Vector3 Position;

    public Quaternion RotationBase;
    public Quaternion RotationRoute;
    public Quaternion RotationCamera;

    public Vector3 MovementDir;

    /// <summary>
    /// Both distances are supplied by the caller; nothing here computes them or checks that they
    /// agree.
    /// </summary>
    public float DistanceToPreviousNode;
    public float CumulativeDistance;
    public float CamSpeed;

    public float CamDepthZ;
    public float CamFov;
    public Vector2 CamPositionOffset;
    public Vector2 CamViewOffset;

    public float ScreenExtensionUpper;
    public float ScreenExtensionLower;
    public float ScreenExtensionForward;
    public float ScreenExtensionBackward;

    /// <summary>
    /// These are a separate set from the absolute screen extensions above; the two sets are not
    /// linked here.
    /// </summary>
    public float ScreenExtensionPercentUpper;
    public float ScreenExtensionPercentLower;
    public float ScreenExtensionPercentForward;
    public float ScreenExtensionPercentBackward;

    public float MovementAreaExtensionUpper;
    public float MovementAreaExtensionLower;
    public float MovementAreaExtensionForward;
    public float MovementAreaExtensionBackward;

    /// <summary>
    /// Takes 25 positional arguments, most of them float, so swapped arguments still compile. Note
    /// that movementDir comes before the rotations here, which is not the order of the field
    /// declarations.
    /// </summary>
    public RouteSplineNode(int id, Vector3 pos, Vector3 movementDir, Quaternion rotationBase, Quaternion rotationRoute, Quaternion rotationCamera, float distanceToPreviousNode, float cumulativeDistance, float camSpeed, float camDepthZ, float camFov, Vector2 camPosOffset, Vector2 camViewOffset, float screenExtensionUpper, float screenExtensionLower, float screenExtensionForward, float screenExtensionBackward, float screenExtensionPercentUpper, float screenExtensionPercentLower, float screenExtensionPercentForward, float screenExtensionPercentBackward, float movementAreaExtensionUpper, float movementAreaExtensionLower, float movementAreaExtensionForward, float movementAreaExtensionBackward)
    {
        Id = id;
        Position = pos;
        MovementDir = movementDir;
        RotationBase = rotationBase;
        RotationRoute = rotationRoute;
        RotationCamera = rotationCamera;
        DistanceToPreviousNode = distanceToPreviousNode;
        CumulativeDistance = cumulativeDistance;
        CamSpeed = camSpeed;
        CamDepthZ = camDepthZ;
        CamFov = camFov;
        CamPositionOffset = camPosOffset;
        CamViewOffset = camViewOffset;
        ScreenExtensionUpper = screenExtensionUpper;
        ScreenExtensionLower = screenExtensionLower;
        ScreenExtensionForward = screenExtensionForward;
        ScreenExtensionBackward = screenExtensionBackward;
        ScreenExtensionPercentUpper = screenExtensionPercentUpper;
        ScreenExtensionPercentLower = screenExtensionPercentLower;
        ScreenExtensionPercentForward = screenExtensionPercentForward;
        ScreenExtensionPercentBackward = screenExtensionPercentBackward;
        MovementAreaExtensionUpper = movementAreaExtensionUpper;
        MovementAreaExtensionLower = movementAreaExtensionLower;
        MovementAreaExtensionForward = movementAreaExtensionForward;
        MovementAreaExtensionBackward = movementAreaExtensionBackward;
    }
}
