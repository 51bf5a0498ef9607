/*
 * How mood particle effects are constrained: free, to camera, axis, or route.
 */
using UnityEngine;

public enum MoodPTFXCameraConstraintMode
{
    Free,
    ConnectedToCamera,
    Axis,
    ConnectedToRoute
}
