/*
 * Per-layer and per-particle-system settings for a LaserBeam. LaserBeamLayer tints its material
 * between two colours by pulse time, fades the alpha while the beam fades, and scrolls the
 * texture. LaserBeamPTFX holds a particle system and records a base emission amount when it is
 * initiated.
 */
using UnityEngine;
using System;

[Serializable]
public struct LaserBeamLayer
{
	public MeshFilter MeshFilter;
	public MeshRenderer Renderer;
	public float RadiusMultiplier;	//Set in editor
	public Color Colour1;
	public Color Colour2;
	public float TextureScale;
	public Vector2 TextureScrollSpeed;
	public int CylinderSides;   //Only used for the impact layers

	/// <summary>
	/// Because this is a struct, the scroll offset builds up only because LaserBeam calls
	/// UpdateColour directly on the array element.
	/// </summary>
	Vector2 TextureOffset {get; set;}	//Used for texture scroll speed


	public void UpdateColour(float pulseTime, float fadeOutMultiplier)
	{
		var colour = Color.Lerp(Colour1, Colour2, pulseTime);

		// Alpha is scaled only while the beam fades, so at 0.5 the tint is half as opaque.
		if(fadeOutMultiplier < 1)
		colour.a *= fadeOutMultiplier;

		Renderer.material.SetColor("_TintColor", colour);


		TextureOffset += (TextureScrollSpeed * Time.deltaTime);
		Renderer.material.SetTextureOffset("_MainTex", TextureOffset);
	}
}

[Serializable]
public class LaserBeamPTFX
{
	public ParticleSystem PTFX;
	public float BeamStartOffset;
	[HideInInspector] public float EmissionMultiplier;  //Used for the pulse effect

	/// <summary>
	/// The multiplier is set to a tenth of the authored rate or maximum burst count. LaserBeam
	/// multiplies it by the beam length, so a beam 10 units long emits exactly the authored amount.
	/// </summary>
	public void Initiate(bool usesRateOverTime)
	{
		var emission = PTFX.emission;

		if(usesRateOverTime)
		EmissionMultiplier = emission.rateOverTimeMultiplier * 0.1f;
		else
		{
			var burst = emission.GetBurst(0);
			EmissionMultiplier = burst.maxCount * 0.1f;
		}
	}

	public float RadiusMultiplier = 1.0f;
}
