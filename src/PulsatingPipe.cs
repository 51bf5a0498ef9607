/*
 * Scales a row of bones in a travelling wave. StartPulsate runs a coroutine in which each bone's
 * phase is offset by 0.075 per index, so the bulge moves along the array. StopPulsate ramps a
 * shared multiplier toward 0. This blends the bone scales back toward 1, and the main loop ends
 * when the multiplier reaches 0. Both coroutines advance only when Stage.CanUpdate is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PulsatingPipe : MonoBehaviour
{
	[SerializeField]
	private Transform[] BoneArray;

	[SerializeField]
	private float PulsateBoneScaleMin = 0.8f;
	[SerializeField]
	private float PulsateBoneScaleMax = 1.4f;

	//---------------------------------------------------------------------------------------------

	private float PulsateMultiplier { get; set; }
	public float PulsateSpeed { get; set; }
	
	//---------------------------------------------------------------------------------------------

	public void StartPulsate( float timeOffset, float pulsateSpeed )
	{
		PulsateSpeed = pulsateSpeed;
	
		// Wraps the offset into the 2-unit cycle. Negative offsets are not wrapped.
		while( timeOffset >= 2.0f )
		{
			timeOffset -= 2.0f;
		}
		
		PulsateMultiplier = 1.0f;

		StartCoroutine( RoutinePulsate( timeOffset ) );
	}

	public void UpdatePulsateBoneScale( float min, float max )
	{
		PulsateBoneScaleMin = min;
		PulsateBoneScaleMax = max;
	}
	
	private IEnumerator RoutinePulsate( float timeOffset )
	{
		float overalPulsateTime = timeOffset;
		float multiplier = 0.075f;	// Spacing between each point
		
		float[] pulsateOffset = new float[ BoneArray.Length ];
		for( int p = 0; p < pulsateOffset.Length; p++ )
		{
			pulsateOffset[ p ] = p * multiplier;
		}

		while( PulsateMultiplier > 0.0f )
		{
			if( Stage.CanUpdate )
			{
				// At a speed of 1, one cycle takes 2 s.
				overalPulsateTime += ( PulsateSpeed * Time.deltaTime );
				if( overalPulsateTime >= 2.0f )
				{
					overalPulsateTime -= 2.0f;
				}

				for( int p = 0; p < BoneArray.Length; p++ )
				{
					float timeDummy = Calculations.GetMotionTime( pulsateOffset[ p ] + overalPulsateTime, EaseType.EaseInOutSine );
					// Scales Y and Z only. A multiplier of 0.5 gives a scale halfway between 1 and
					// the pulse value.
					float multi = Mathf.Lerp( 1.0f, Mathf.Lerp( PulsateBoneScaleMin, PulsateBoneScaleMax, Calculations.GetEaseValue( timeDummy, EaseType.EaseInOutSine ) ), PulsateMultiplier );
					BoneArray[ p ].transform.localScale = new Vector3( 1.0f, multi, multi );
				}
			}
			
			yield return null;
		}
	}
	
	public void StopPulsate( float duration )
	{
		StartCoroutine( RoutineStopPulsate( duration ) );
	}

	private IEnumerator RoutineStopPulsate( float duration )
	{
		while( PulsateMultiplier > 0.0f )
		{
			if( Stage.CanUpdate )
			{
				// For example, a duration of 0.5 brings the multiplier from 1 to 0 in 0.5 s of
				// updating time.
				PulsateMultiplier = Mathf.MoveTowards( PulsateMultiplier, 0.0f, Time.deltaTime / duration );
			}
			
			yield return null;
		}
	}
}
