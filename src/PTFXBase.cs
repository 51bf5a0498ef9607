/*
 * Base for a particle effect that holds a ParticleSystem, an optional flickering light, lightning
 * bolts, and the Stage it runs in. BaseInitiate must run first: it stores the stage and puts each
 * bolt in manual mode with the stage camera, so bolts fire only when this code triggers them.
 * StartLightning fires one-shot bolts once and gives each looping bolt a coroutine that keeps
 * firing while IsActive is true. The component disables itself in Awake, and subclasses enable it
 * when needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PTFXBase : MonoBehaviour 
{	
	[SerializeField]
	protected ParticleSystem PTFX;
	[SerializeField]
	protected FlickeringLight FlickeringLight;
	
	[SerializeField]
	private LightningBoltData[] LightningBoltArray;

	//----------------------------------------------------------------
	
	protected Stage Stage { get; set; }
	
	//----------------------------------------------------------------

	protected SoundPlayer SoundPlayer { get { return Stage.SoundPlayer; } }
	protected SoundLooper SoundLooper { get; set; }

	//----------------------------------------------------------------

	public bool IsActive { get; set; }
	
	//----------------------------------------------------------------
	
	void Awake()
	{
		enabled = false;
	}

	public virtual void BaseInitiate( RunnerStage runnerStage )
	{
		Stage = runnerStage;

		if( LightningBoltArray != null )
		{
			foreach( LightningBoltData lightningBolt in LightningBoltArray )
			{
				lightningBolt.LightningBolt.ManualMode = true;
				lightningBolt.LightningBolt.Camera = runnerStage.CamBase.Cam;
			}
		}
	}

	protected void StartLightning()
	{
		if( LightningBoltArray != null )
		{
			foreach( LightningBoltData lightningBolt in LightningBoltArray )
			{
				// Looping
				if( !lightningBolt.IsOneShot )
				{
					StartCoroutine( RoutineLightning( lightningBolt ) );
				}
				else
				{
					lightningBolt.LightningBolt.Trigger();
				}
			}
		}
	}
	
	protected virtual void Update()
	{
		// Overriden e.g. Burning Gasoline
	}

	/// <summary>
	/// Because timeTarget starts at 0, the first trigger happens on the first updating frame. Each
	/// later gap is a random value between the bolt's minimum and maximum interval, for example 0.2
	/// to 0.6 s. A positive Duration stops the loop after that much updating time. Otherwise it
	/// runs until IsActive becomes false. No time passes while Stage.CanUpdate is false.
	/// </summary>
	private IEnumerator RoutineLightning( LightningBoltData lightningBolt )
	{
		float timer = 0.0f;
		float timeTarget = 0.0f;

		float intervalMin = lightningBolt.LightningBolt.IntervalRange.Minimum;
		float intervalMax = lightningBolt.LightningBolt.IntervalRange.Maximum;

		float overallTimer = 0.0f;
		bool usesOverallTimer = false;
		
		if( lightningBolt.Duration > 0.0f )
		{
			usesOverallTimer = true;
		}

		bool isPlaying = true;
		
		while( IsActive && isPlaying )
		{
			if( Stage.CanUpdate )
			{
				timer += Time.deltaTime;

				if( timer >= timeTarget )
				{
					lightningBolt.LightningBolt.Trigger();

					timer = 0.0f;
					timeTarget = Random.Range( intervalMin, intervalMax );
				}

				// Should the lightning stop?
				if( usesOverallTimer )
				{
					overallTimer += Time.deltaTime;

					if( overallTimer >= lightningBolt.Duration )
					{
						isPlaying = false;
					}
				}
			}
			
			yield return null;
		}
	}
	
	public ParticleSystem GetPTFX { get { return PTFX; } }

	public void StopPTFX()
	{
		PTFX.Stop();
	}
}
