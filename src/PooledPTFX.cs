/*
 * A reusable effect built on PTFXBase. Initiate runs once to bind the pool and the stage and to
 * prepare the explosion collider and shock waves. Each Go overload places the effect and then
 * calls GoPrivate, which starts the lights, collider, shock waves, particles, blood burst, sound,
 * lightning and camera shake, unless the effect is already active. While enabled, Update carries
 * the effect along with the camera and counts its lifespan. When the lifespan ends, the effect is
 * unparented and then returned to the pool or destroyed. Stop halts emission and, for pooled
 * effects, restarts the lifespan so the particles already emitted can finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class PooledPTFX : PTFXBase
{
	[SerializeField]
	private float Lifespan = 1.5f;
	[SerializeField]
	private bool UseDistanceVolume = true;

	[SerializeField]
	private FlashOfLight FlashOfLight;

	[SerializeField]
	private float CameraVelocityInheritance;	// How much Camera velocity the PTFX "Inherit"

	[SerializeField]
	private ExplosionCollider ExplosionCollider;
	
	[SerializeField]
	private ShockWaveData[] ShockWaveArray;

	[SerializeField]
	private bool IsLooping;	// Eg. Burning engine, fire
	
	[SerializeField]
	private SoundData Sound;

	[SerializeField]
	private BloodBurst BloodBurst;

	[SerializeField]
	private bool UseScreenShake;
	[SerializeField]
	private ShakeInstruction ShakeInstruction;

	[SerializeField]
	private bool DestroyAtEnd;
	
	//--------------------------------------------------------------

	private bool FollowsCamera { get; set; }
	
	private PTFXPool PTFXPool { get; set; }

	private bool IsConnectedToParent { get; set; }

	// Optional
	private bool HasBeenSetupForFading = false;
	private Renderer PTFXRenderer { get; set; }
	private string ColourStr { get; set; }
	private Color ColourCurrent;
	private float AlphaDefault { get; set; }
	private float AlphaMultiplierCurrent { get; set; }
	
	private bool UsingLifespan { get; set; }
	private float LifespanCounter { get; set; }

	//--------------------------------------------------------------
	
	public void Initiate( PTFXPool ptfxPool, RunnerStage runnerStage )
	{
		BaseInitiate( runnerStage );
		
		PTFXPool = ptfxPool;
		
		if( ExplosionCollider )
		{
			ExplosionCollider.Initiate();
		}

		if( ShockWaveArray != null )
		{
			for( int i = 0; i < ShockWaveArray.Length; i++ )
			{
				ShockWaveArray[ i ].ShockWave.Initiate( runnerStage.CamStage.Cam );
			}
		}
	}
	
	/// <summary>
	/// The scale is reset to 1, so a size left from an earlier use is not kept. Marking the effect
	/// as connected lets DisconnectFromParent move it back under PTFXHolder later.
	/// </summary>
	public void Go( Transform connectedTrans, Vector3 localPos, Vector3 localEuler )
	{
		transform.SetParent( connectedTrans );
		transform.localPosition = localPos;
		transform.localEulerAngles = localEuler;
		transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

		IsConnectedToParent = true;

		GoPrivate();
	}
	
	public void Go( Vector3 pos, Quaternion rot )
	{
		transform.position = pos;
		transform.rotation = rot;

		GoPrivate();
	}

	/// <summary>
	/// Keeps the current transform. Passing playSound as false skips the sound.
	/// </summary>
	public void Go( Stage stage, bool playSound = true )
	{
		Stage = stage;

		GoPrivate( playSound );
	}
	
	public void Go( RunnerStage runnerStage, Vector3 pos, Quaternion rot )
	{
		transform.position = pos;
		transform.rotation = rot;

		Stage = runnerStage;

		GoPrivate();
	}

	/// <summary>
	/// The overloads set the transform before this guard, so calling Go on an active effect moves
	/// it without restarting anything.
	/// </summary>
	protected virtual void GoPrivate( bool playSound = true )
	{
		if( !IsActive )
		{
			UsingLifespan = false;

			if( FlashOfLight )
			{
				FlashOfLight.Go();
			}
			
			if( FlickeringLight )
			{
				FlickeringLight.Play();
			}

			if( ExplosionCollider != null )
			{
				ExplosionCollider.Go();
			}

			if( ShockWaveArray != null )
			{
				foreach( ShockWaveData shockWaveData in ShockWaveArray )
				{
					// Shock waves with no delay start now; the rest wait for their delay in a
					// coroutine.
					if( Mathf.Approximately( shockWaveData.TimeDelay, 0.0f ) )
					{
						ShockWaveGo( shockWaveData.ShockWave );
					}
					else
					{
						StartCoroutine( RoutineShockWave( shockWaveData ) );
					}
				}
			}

			if( PTFX != null )
			{
				PTFX.Play();
			}

			if( BloodBurst != null )
			{
				BloodBurst.Go( Stage );
			}
			
			if( Sound != null && playSound )
			{
				if( !Sound.Loops )
				{
					if( !UseDistanceVolume )
					{
						SoundPlayer.PlaySound( Sound );
					}
					else
					{
						SoundPlayer.PlaySound( Sound, transform.position );
					}
				}
				else
				{
					SoundLooper = Stage.CreateSoundLooper( Sound, transform, UseDistanceVolume, true, false );
					SoundLooper.FadeIn( 0.15f );
				}
			}

			// A looping effect stays active with no lifespan and only ends through Stop. A
			// non-looping effect with a lifespan of about 0 is never enabled, so this component
			// neither returns it to the pool nor destroys it.
			if( IsLooping )
			{
				IsActive = true;
				enabled = true;
			}
			else if( !Mathf.Approximately( Lifespan, 0.0f ) )
			{
				LifespanCounter = 0.0f;

				UsingLifespan = true;
				IsActive = true;
				enabled = true;
			}

			if( !Mathf.Approximately( CameraVelocityInheritance, 0.0f ) )
			{
				FollowsCamera = true;
			}

			StartLightning();

			// Screen Shake?
			if( UseScreenShake )
			{
				// When UseCameraDistance is set, the effect's position is passed along with the
				// shake.
				if( ShakeInstruction.UseCameraDistance )
				{
					Stage.ShakeCamera( ShakeInstruction.Magnitude, ShakeInstruction.Duration, transform.position, ShakeInstruction.ShakeID );
				}
				else
				{
					Stage.ShakeCamera( ShakeInstruction.Magnitude, ShakeInstruction.Duration, ShakeInstruction.ShakeID );
				}
			}
		}
	}
	
	protected override void Update()
	{
		if( Stage.CanUpdate )
		{
			base.Update();
			
			if( FollowsCamera )
			{
				// For example, an inheritance of 0.5 with the camera moving at 10 units/s moves
				// the effect 5 units/s in the same direction.
				transform.position += ( Stage.CameraVelocity * CameraVelocityInheritance * Time.deltaTime );
			}

			if( UsingLifespan )
			{
				LifespanCounter += Time.deltaTime;

				// With the default Lifespan of 1.5, this fires 1.5 s of updating time after Go.
				// When a pool exists, the effect is returned to it even if DestroyAtEnd is set.
				if( LifespanCounter >= Lifespan )
				{
					LifespanCounter = 0.0f;

					DisconnectFromParent();

					// Return to pool or destroy?
					if( PTFXPool != null )
					{
						PTFXPool.ReturnPTFX( this );
					}
					else if( DestroyAtEnd )
					{
						Destroy( gameObject );
					}

					IsActive = false;
					enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless the effect is active. A pooled effect stays active and restarts its
	/// lifespan, so it returns to the pool after Lifespan seconds. An unpooled effect becomes
	/// inactive at once. Its countdown is restarted only when it is looping and DestroyAtEnd is
	/// set.
	/// </summary>
	public void Stop( float soundFadeOutDuration = 0.2f )
	{
		if( IsActive )
		{
			if( PTFX != null )
			{
				PTFX.Stop();
			}

			if( FlickeringLight )
			{
				FlickeringLight.Stop();
			}

			if( PTFXPool != null )
			{
				LifespanCounter = 0.0f;

				UsingLifespan = true;
			}
			else
			{
				IsActive = false;
				
				// If its looping, then generally we want to destroy it when done (doesn't matter, can be pooled)
				if( IsLooping && DestroyAtEnd )
				{
					LifespanCounter = 0.0f;

					UsingLifespan = true;
				}
			}

			if( BloodBurst )
			{
				BloodBurst.Stop();
			}
			
			if( ExplosionCollider )
			{
				ExplosionCollider.ForceStop();
			}
			
			if( SoundLooper != null )
			{
				SoundLooper.FadeOut( soundFadeOutDuration );
				
				// The looper object is destroyed 0.1 s after its fade ends. With the default fade
				// of 0.2 s, that is 0.3 s.
				Destroy( SoundLooper.gameObject, soundFadeOutDuration + 0.1f );
			}

			// Looping screen shake
			if( UseScreenShake )
			{
				// A camera shake is stopped only when it has an ID.
				if( ShakeInstruction.ShakeID != null )
				{
					Stage.StopCameraShake( ShakeInstruction.ShakeID );
				}
			}
		}
	}

	public void DisconnectFromParent()
	{
		if( IsConnectedToParent )
		{
			// SetParent keeps the world pose by default, so the effect stays where it was.
			transform.SetParent( Stage.PTFXHolder.transform );
		
			IsConnectedToParent = false;
		}
	}

	//-----------------------------------------------------------------------------------------------
	// Utility

	private IEnumerator RoutineShockWave( ShockWaveData shockWaveData )
	{
		// WaitForSeconds uses scaled time and does not check the Stage flags.
		yield return new WaitForSeconds( shockWaveData.TimeDelay );

		ShockWaveGo( shockWaveData.ShockWave );
	}
	
	private void ShockWaveGo( ShockWave shockWave )
	{
		shockWave.Go( 1.0f, false );
	}
	
	//-----------------------------------------------------------------------------------------------
	// Optional

	private void SetupForFading()
	{
		HasBeenSetupForFading = true;

		PTFXRenderer = PTFX.GetComponent<Renderer>();
		ColourStr = Constants.MaterialProperties.GetColourString( PTFXRenderer.material );
		ColourCurrent = PTFXRenderer.material.GetColor( ColourStr );
		AlphaDefault = ColourCurrent.a;
		AlphaMultiplierCurrent = 1.0f;
	}

	/// <summary>
	/// targetAlpha is a multiplier on the stored alpha, so this can fade down as well as up.
	/// </summary>
	public void FadeIn( float targetAlpha, float duration )
	{
		if( !HasBeenSetupForFading )
		{
			SetupForFading();
		}

		StartCoroutine( RoutineFade( targetAlpha, duration ) );
	}

	/// <summary>
	/// Starts from the current multiplier, so a fade that takes over from another one continues
	/// without a jump. For example, with a stored alpha of 0.8 and a target of 0.5, the final alpha
	/// is 0.4.
	/// </summary>
	private IEnumerator RoutineFade( float targetAlpha, float duration )
	{
		float timer = 0.0f;
		float startAlpha = AlphaMultiplierCurrent;
		
		while( timer < 1.0f )
		{
			if( Stage.CanUpdate )
			{
				timer = Mathf.MoveTowards( timer, 1.0f, Time.deltaTime / duration );
				AlphaMultiplierCurrent = Mathf.Lerp( startAlpha, targetAlpha, timer );

				ColourCurrent.a = AlphaDefault * AlphaMultiplierCurrent;
				PTFXRenderer.material.SetColor( ColourStr, ColourCurrent );
			}
			
			yield return null;
		}
	}
	
	public void SetEntityToIgnoreForExplosionCollider( Entity entityToIgnore )
	{
		ExplosionCollider.SetEntityToIgnore( entityToIgnore );
	}
}
