/*
 * Bundles per-route camera settings into a value type and builds the CamExtensionData that derives
 * screen bounds from the extension arguments.
 */
using UnityEngine;

public struct CamRouteData
{
    public Vector3 PositionOffset;
    public Quaternion ViewRotation;
    public Quaternion BaseRotation;
    public float DepthZ;
    public float Fov;
    public float Speed;
    /// <summary>
    /// CamExtensionData is a class, so copies of this struct share one extension instance instead
    /// of each holding its own.
    /// </summary>
    public CamExtensionData CamExtensionData;

    public CamRouteData(Vector3 posOffset, Vector2 viewOffset, float speed, Quaternion baseRotation, 
        Quaternion viewRotation, float depthZ, float fov, float extensionUpper, float extensionLower, float extensionForward, float extensionBackward, 
        float extensionPercentUpper, float extensionPercentLower, float extensionPercentForward, float extensionPercentBackward,
        float movementAreaExtensionUpper, float movementAreaExtensionLower, float movementAreaExtensionForward, float movementAreaExtensionBackward)
    {
        PositionOffset = posOffset;
        Speed = speed;
        ViewRotation = viewRotation;
        BaseRotation = baseRotation;
        DepthZ = depthZ;
        Fov = fov;

        // viewOffset is not stored on the struct itself; it is kept only inside the extension
        // data, where it widens the screen rectangle.
        CamExtensionData = new CamExtensionData(viewOffset, extensionUpper, extensionLower, extensionForward, extensionBackward,
            extensionPercentUpper, extensionPercentLower, extensionPercentForward, extensionPercentBackward,
            movementAreaExtensionUpper, movementAreaExtensionLower, movementAreaExtensionForward, movementAreaExtensionBackward);
    }
}
