/*
 * Blends the image between a pair of colours, or an alternate pair, by a time value supplied by
 * the caller and shifted by TimeOffset.
 */
using UnityEngine;

public class UISpriteFlicker : UIImage
{
	[SerializeField] private Color Colour1 = Color.white, Colour2 = Color.white;
	[SerializeField] private Color ColourAlternate1 = Color.white, ColourAlternate2 = Color.white;
	public bool IsUsingAlternateColour { get; set; }

	[SerializeField] [Range(0f, 2f)] private float TimeOffset;

	[SerializeField] private float OverallAlphaMultiplier = 1f;

    public void UpdateColour(float time)
	{
		float colour1Prop = Calculations.GetRigidMotionTime(time + TimeOffset);

		if (!IsUsingAlternateColour)
        {
			ColourDefault = Color.Lerp(Colour1, Colour2, colour1Prop);
		}
		else
        {
			ColourDefault = Color.Lerp(ColourAlternate1, ColourAlternate2, colour1Prop);
		}

		UpdateAlpha();
	}

	protected override void UpdateAlpha()
	{
		// Alpha comes only from Alpha times OverallAlphaMultiplier, so the alpha channels of the
		// four serialized colours have no effect.
		Image.color = new Color(ColourDefault.r, ColourDefault.g, ColourDefault.b, Alpha * OverallAlphaMultiplier);
	}
}
