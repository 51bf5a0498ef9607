/*
 * Spins the centre and inner-ring images of a targeting marker and recolours them according to
 * whether it overlaps a target. OverlapTarget switches both the colour and the speed; the ring
 * always turns at half the centre's speed. RoutineUpdate rotates the two images in opposite
 * directions while the marker is visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TherionTarget : ControllableTarget
{
    [SerializeField]
    private Color ColourNoTarget;
    [SerializeField]
    private Color ColourOverlappingTarget;

    private bool IsOverlappingTarget { get; set; }

    private float RotationSpeed { get; set; }
    private float RotationSpeedRing { get; set; }

    /// <summary>
    /// Presets the flag to true so that OverlapTarget(false) passes its change check and actually
    /// applies the no-target colour and speed.
    /// </summary>
    public override void Initiate(UISystem uiSystem)
    {
        base.Initiate(uiSystem);

        this.IsOverlappingTarget = true;
        OverlapTarget(false);
    }

    /// <summary>
    /// Does nothing if the state is unchanged. Overlapping gives the centre 280°/s and the ring
    /// 140°/s; not overlapping gives 190°/s and 95°/s.
    /// </summary>
    public void OverlapTarget(bool com)
    {
        if(this.IsOverlappingTarget != com)
        {
            this.IsOverlappingTarget = com;

            if(com)
            {
                this.RotationSpeed = 280f;

                foreach(UIImage image in this.ImageArray)
                {
                    image.SetColour(this.ColourOverlappingTarget);
                }
            }
            else
            {
                this.RotationSpeed = 190f;

                foreach (UIImage image in this.ImageArray)
                {
                    image.SetColour(this.ColourNoTarget);
                }
            }

            this.RotationSpeedRing = this.RotationSpeed * 0.5f;
        }
    }

    /// <summary>
    /// Uses unscaled time but advances only while Stage.CanUpdate. The loop ends once IsVisible
    /// turns false.
    /// </summary>
    protected override IEnumerator RoutineUpdate()
    {
        float centreAngle = 0f;
        float innerRingAngle = 0f;

        float angleLimit = 360f;

        while (IsVisible)
        {
            if (Stage.CanUpdate)
            {
                centreAngle += Time.unscaledDeltaTime * this.RotationSpeed;
                // Subtracting one full turn keeps the angle within 0–360; a single frame adds far
                // less than 360°.
                if (centreAngle >= angleLimit)
                {
                    centreAngle -= angleLimit;
                }

                innerRingAngle += Time.unscaledDeltaTime * this.RotationSpeedRing;
                if (innerRingAngle >= angleLimit)
                {
                    innerRingAngle -= angleLimit;
                }

                this.CentreImage.RectTransform.localEulerAngles = new Vector3(0f, 0f, centreAngle);
                // The negated angle makes the ring turn the opposite way from the centre.
                this.InnerRingImage.RectTransform.localEulerAngles = new Vector3(0f, 0f, -innerRingAngle);
            }

            yield return null;
        }
    }
}
