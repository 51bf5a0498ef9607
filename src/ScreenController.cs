/*
 * Recomputes, on each fixed step, the rectangles and plane that describe the camera's visible area
 * along the route. Initiate stores the CamStage and the fixed base sizes, and must run before
 * UpdateFixed. UpdateFixed first rebuilds the sizes and the centring offset from the CamStage's
 * movement-area extensions. It then builds CameraPlaneRect, a larger CameraPlaneOuterRect and
 * ScreenRect, each widened horizontally as the camera view turns away from the route's forward
 * direction.
 */
using UnityEngine;

// controls the 3D culling area
public class ScreenController : MonoBehaviour {

    private Vector2 ScreenSize { get; set; }
    public Vector2 ScreenSizeHalf { get; set; }
    private Vector2 ScreenSizeOuter { get; set; }
    private Vector2 ScreenSizeOuterHalf { get; set; }

    public Rect CameraPlaneRect { get; set; }
    public Rect CameraPlaneOuterRect { get; set; }
    public Plane CameraPlane { get; set; }

    public Rect ScreenRect { get; set; }

    private CamStage CamStage { get; set; }
    private CamExtensionData CamExtensionData { get { return CamStage.ExtensionData; } }

    private Vector2 OuterAreaExtension { get; set; }
    private Vector2 ScreenSizeBase { get; set; }

    private Vector2 MovementAreaCentralOffset { get; set; }

    // initiate
    public void Initiate(CamStage camStage) {

        CamStage = camStage;
        CameraPlane = new Plane();

        // The full base size is 19 by 10.6875; UpdateScreenSize adds the movement-area extensions
        // to it.
        ScreenSizeBase = new Vector2(9.5f, 5.34375f) * 2.0f;
        OuterAreaExtension = new Vector2(2.85f, 1.8f);

        ScreenSizeOuterHalf = ScreenSizeHalf * 1.3f;
        ScreenSizeOuter = ScreenSizeOuterHalf * 2.0f;
    }

    // get, test and lerp side extension area
    public void UpdateFixed() {

        // For unit vectors the dot is the cosine of the angle between route and view. An aligned
        // view gives no extension, a 90 degree turn gives (1 - 0) * 60 = 60, and the clamp caps an
        // opposite view's 120 at 100.
        float dot = Vector3.Dot(CamStage.MainRouteData.ForwardDir, CamStage.CamRouteData.ViewRotation * Vector3.forward);
        float sideExtension = Mathf.Clamp(((1.0f - dot) * 60.0f), 0.0f, 100.0f);
        Vector2 sideExtensionVector = Vector2.right * sideExtension;
        Vector2 sideHalfExtensionVector = sideExtensionVector * 0.5f;

        UpdateScreenSize();

        // Rect origins are bottom-left corners, so the negative half size centres the area, and
        // subtracting half the side extension keeps the widening symmetric.
        CameraPlaneRect = new Rect(-ScreenSizeHalf + CamStage.ScreenOffsetV2 + MovementAreaCentralOffset - sideHalfExtensionVector, ScreenSize + sideExtensionVector);
        CameraPlaneOuterRect = new Rect(-ScreenSizeOuterHalf + CamStage.ScreenOffsetV2 + MovementAreaCentralOffset - sideHalfExtensionVector, ScreenSizeOuter + sideExtensionVector);
        float tE = CamExtensionData.ExtensionBackward + CamExtensionData.ExtensionPercentBackward + CamExtensionData.MovementAreaExtensionBackward;
        float bE = CamExtensionData.ExtensionLower + CamExtensionData.ExtensionPercentLower + CamExtensionData.MovementAreaExtensionLower;
        float rE = CamExtensionData.ExtensionForward + CamExtensionData.ExtensionPercentForward + CamExtensionData.MovementAreaExtensionForward;
        float lE = CamExtensionData.ExtensionUpper + CamExtensionData.ExtensionPercentUpper + CamExtensionData.MovementAreaExtensionUpper;
        ScreenRect = new Rect(-ScreenSizeHalf + Vector2.left * tE + Vector2.down * bE - sideHalfExtensionVector, ScreenSize + Vector2.right * (tE + rE) + Vector2.up * (lE + bE) + sideExtensionVector);

        // Plane is a struct, so it is copied out, changed and assigned back; calling
        // SetNormalAndPosition on the property itself would change only a temporary copy.
        Plane cameraPlane = CameraPlane;
        cameraPlane.SetNormalAndPosition(CamStage.MainRouteData.ForwardDir, CamStage.MainRouteData.Position);
        CameraPlane = cameraPlane;
    }

    // update screen size (varies as camera extension area moves)
    private void UpdateScreenSize() {

        ScreenSize = ScreenSizeBase + new Vector2(CamExtensionData.MovementAreaExtensionForward + CamExtensionData.MovementAreaExtensionBackward, CamExtensionData.MovementAreaExtensionUpper + CamExtensionData.MovementAreaExtensionLower);
        ScreenSizeHalf = ScreenSize * 0.5f;

        // The offset is half the difference between opposite extensions, so equal extensions on both
        // sides leave the area centred.
        MovementAreaCentralOffset = new Vector2(CamExtensionData.MovementAreaExtensionForward - CamExtensionData.MovementAreaExtensionBackward, CamExtensionData.MovementAreaExtensionUpper - CamExtensionData.MovementAreaExtensionLower) * 0.5f;

        // The outer area is 2.85 wider and 1.8 taller, a margin of 1.425 and 0.9 on each side.
        ScreenSizeOuter = ScreenSize + OuterAreaExtension;
        ScreenSizeOuterHalf = ScreenSizeOuter * 0.5f;
    }
}
