/*
 * Scales a particle system's emission rates by the current graphics quality level when the object
 * wakes.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class ParticleLimiter : MonoBehaviour 
{	
	public ParticleSystem PTFX;

	public LimitModeType LimitMode;

	public bool UsesLowQualityOverride;
	public float LowQualityMultiplierOverride = 1.0f;
	
	//----------------------------------------------------------------

	private ParticleSystem.EmissionModule EmissionModule;
	
	private float EmissionDefault { get; set; }
	private float EmissionOverDistanceDefault { get; set; }
	
	//----------------------------------------------------------------
	
	private void Awake()
	{
		EmissionModule = PTFX.emission;
		
		// A negative LimitMode turns emission off on low quality levels. For example, an integer
		// value of -2 turns it off on levels 0 and 1. In that case the defaults stay 0, so
		// UpdateParticleEmission changes nothing afterwards.
		if( ( int )LimitMode + QualitySettings.GetQualityLevel() < 0 )
		{
			EmissionModule.enabled = false;

			return;
		}

		// Only the constant part of each rate is captured, and it is captured once. Repeated
		// updates therefore scale the original rate instead of compounding.
		EmissionDefault = EmissionModule.rateOverTime.constant;
		EmissionOverDistanceDefault = EmissionModule.rateOverDistance.constant;

		UpdateParticleEmission();
	}

	public void UpdateParticleEmission()
	{
		float multiplier = GetParticleMultiplier;

		// Rates of zero are left alone.
		if( EmissionDefault > 0 )
		{
			EmissionModule.rateOverTime = EmissionDefault * multiplier;
		}

		if( EmissionOverDistanceDefault > 0 )
		{
			EmissionModule.rateOverDistance = EmissionOverDistanceDefault * multiplier;
		}
	}
	
	private float GetParticleMultiplier
	{
		get
		{
			// Low quality uses 0.4, or the override value when UsesLowQualityOverride is set.
			// Medium uses 0.7, and every other level uses 1.
			switch( ( GraphicsQuality )QualitySettings.GetQualityLevel() )
			{
				case GraphicsQuality.Low :
					return ( UsesLowQualityOverride ) ? LowQualityMultiplierOverride : 0.4f;
				case GraphicsQuality.Medium :
					return 0.7f;
				case GraphicsQuality.High :
					return 1.0f;
				default :
					return 1.0f;
			}
		}
	}
}
