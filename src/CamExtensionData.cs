/*
 * Holds a camera's extension settings and, once at construction, derives from them a centre and
 * half-width for each axis and the overall rectangle the view may cover. The constructor stores
 * every value and then runs UpdateScreenCentre, the only place the Screen* properties are
 * computed. Changing the public fields afterwards therefore leaves those derived values as they
 * were. Forward and upper extend the positive side of an axis, while backward and lower extend the
 * negative side.
 */
using UnityEngine;

public class CamExtensionData
{
    public float ExtensionUpper;
    public float ExtensionLower;
    public float ExtensionForward;
    public float ExtensionBackward;

    public float ExtensionPercentUpper;
    public float ExtensionPercentLower;
    public float ExtensionPercentForward;
    public float ExtensionPercentBackward;

    public float MovementAreaExtensionUpper;
    public float MovementAreaExtensionLower;
    public float MovementAreaExtensionForward;
    public float MovementAreaExtensionBackward;

    public float ScreenPercentXRadius { get; set; }
    public float ScreenPercentXCentre { get; set; }
    public float ScreenPercentYRadius { get; set; }
    public float ScreenPercentYCentre { get; set; }

    public float ScreenXRadius { get; set; }
    public float ScreenXCentre { get; set; }
    public float ScreenYRadius { get; set; }
    public float ScreenYCentre { get; set; }

    public Vector2 ViewOffset { get; set; }

    public Rect ScreenSize { get; set; }
    public float ScreenTotalExtensionForward { get; set; }
    public float ScreenTotalExtensionBackward { get; set; }
    public float ScreenTotalExtensionUp { get; set; }
    public float ScreenTotalExtensionDown { get; set; }

    public CamExtensionData(Vector2 viewOffset, float extensionUpper, float extensionLower, float extensionForward, float extensionBackward, 
        float extensionPercentUpper, float extensionPercentLower, float extensionPercentForward, float extensionPercentBackward, 
        float movementAreaExtensionUpper, float movementAreaExtensionLower, float movementAreaExtensionForward, float movementAreaExtensionBackward)
    {
        ViewOffset = viewOffset;
        ExtensionUpper = extensionUpper;
        ExtensionLower = extensionLower;
        ExtensionForward = extensionForward;
        ExtensionBackward = extensionBackward;

        ExtensionPercentUpper = extensionPercentUpper;
        ExtensionPercentLower = extensionPercentLower;
        ExtensionPercentForward = extensionPercentForward;
        ExtensionPercentBackward = extensionPercentBackward;

        MovementAreaExtensionUpper = movementAreaExtensionUpper;
        MovementAreaExtensionLower = movementAreaExtensionLower;
        MovementAreaExtensionForward = movementAreaExtensionForward;
        MovementAreaExtensionBackward = movementAreaExtensionBackward;

        UpdateScreenCentre();
    }

    /// <summary>
    /// Each pair is turned into a centre and radius spanning -backward to +forward: forward 4 and
    /// backward 2 give radius (4 + 2) / 2 = 3 and centre 4 - 3 = 1, so centre ± radius covers -2 to
    /// 4. The percent pairs and the absolute pairs are handled the same way but kept separate.
    /// </summary>
    private void UpdateScreenCentre()
    {
        // When both sides are near zero, centre and radius are set to exactly 0 rather than to a
        // tiny computed value.
        if (Mathf.Approximately(ExtensionPercentForward, 0f) && Mathf.Approximately(ExtensionPercentBackward, 0f))
        {
            ScreenPercentXCentre = 0f;
            ScreenPercentXRadius = 0f;
        }
        else
        {
            float xRange = ExtensionPercentForward + ExtensionPercentBackward;
            ScreenPercentXRadius = xRange / 2f;
            ScreenPercentXCentre = ExtensionPercentForward - ScreenPercentXRadius;
        }

        if (Mathf.Approximately(ExtensionPercentUpper, 0f) && Mathf.Approximately(ExtensionPercentLower, 0f))
        {
            ScreenPercentYCentre = 0f;
            ScreenPercentYRadius = 0f;
        }
        else
        {
            float yRange = ExtensionPercentUpper + ExtensionPercentLower;
            ScreenPercentYRadius = yRange / 2f;
            ScreenPercentYCentre = ExtensionPercentUpper - ScreenPercentYRadius;
        }

        if (Mathf.Approximately(ExtensionForward, 0f) && Mathf.Approximately(ExtensionBackward, 0f))
        {
            ScreenXCentre = 0f;
            ScreenXRadius = 0f;
        }
        else
        {
            float xRange = ExtensionForward + ExtensionBackward;
            ScreenXRadius = xRange / 2f;
            ScreenXCentre = ExtensionForward - ScreenXRadius;
        }

        if (Mathf.Approximately(ExtensionUpper, 0f) && Mathf.Approximately(ExtensionLower, 0f))
        {
            ScreenYCentre = 0f;
            ScreenYRadius = 0f;
        }
        else
        {
            float yRange = ExtensionUpper + ExtensionLower;
            ScreenYRadius = yRange / 2f;
            ScreenYCentre = ExtensionUpper - ScreenYRadius;
        }

        // A view offset widens only the side it points toward: x = -2 leaves offsetXPos at 0 and
        // sets offsetXNeg to 2, so only the backward total grows.
        float offsetXPos = 0f;
        float offsetXNeg = 0f;
        float offsetYPos = 0f;
        float offsetYNeg = 0f;

        if (!Mathf.Approximately(ViewOffset.x, 0f))
        {
            if (ViewOffset.x > 0f)
            {
                offsetXPos = ViewOffset.x;
            }
            else
            {
                offsetXNeg = -ViewOffset.x;
            }
        }

        if (!Mathf.Approximately(ViewOffset.y, 0f))
        {
            if (ViewOffset.y > 0f)
            {
                offsetYPos = ViewOffset.y;
            }
            else
            {
                offsetYNeg = -ViewOffset.y;
            }
        }

        // Each total is a fixed base half-extent (9.5 horizontally, 5.34375 vertically) plus the
        // percent value, the absolute value and the offset for that side.
        ScreenTotalExtensionBackward = 9.5f + ExtensionPercentBackward + ExtensionBackward + offsetXNeg;
        ScreenTotalExtensionDown = 5.34375f + ExtensionPercentLower + ExtensionLower + offsetYNeg;
        ScreenTotalExtensionForward = 9.5f + ExtensionPercentForward + ExtensionForward + offsetXPos;
        ScreenTotalExtensionUp = 5.34375f + ExtensionPercentUpper + ExtensionUpper + offsetYPos;

        // The rectangle starts at the negative corner and spans both sides; with every input zero
        // it is x -9.5, y -5.34375, width 19, height 10.6875.
        ScreenSize = new Rect(-ScreenTotalExtensionBackward, -ScreenTotalExtensionDown,
            ScreenTotalExtensionBackward + ScreenTotalExtensionForward, ScreenTotalExtensionDown + ScreenTotalExtensionUp);
    }
}
