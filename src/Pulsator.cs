/*
 * Sets the local scale to BaseScale times a factor between the minimum and maximum. The factor
 * comes from a shared base time plus this object's offset, so pulsators driven by the same time
 * can pulse out of step. BaseScale defaults to the zero vector.
 */
using UnityEngine;

public class Pulsator : MonoBehaviour
{
	[SerializeField]
	private float PulsateScaleMin = 0.8f;
	[SerializeField]
	private float PulsateScaleMax = 1.2f;

	[SerializeField]
	[Range( 0.0f, 2.0f )]
	private float PulsateTimeOffset;

	//---------------------------------------------------------------------------------------------

	public Vector3 BaseScale { get; set; }

	public void UpdateTime( float baseTime )
	{
		// Calculate
		float time = Calculations.GetMotionTime( baseTime + PulsateTimeOffset, EaseType.EaseInOutSine );
		float multi = Mathf.Lerp( PulsateScaleMin, PulsateScaleMax, time );
		
		// Set transform
		transform.localScale = BaseScale * multi;
	}
}
