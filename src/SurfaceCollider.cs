/*
 * Per-collider surface settings, set in the inspector, with no logic of their own.
 */
using UnityEngine;

public class SurfaceCollider : MonoBehaviour {
    public SurfaceType SurfaceType;
    public bool AllowBOMPenetration;
    public bool CanCrush;
    public bool CanDetectSurface = true;
    public bool CanBeSplattered = true;
}
