/*
 * A target marker whose bar shows a countdown and whose centre and inner ring spin in opposite
 * directions until the marker is hidden.
 */
using UnityEngine;
using System.Collections;

public class MissileTarget : ControllableTarget 
{
	[SerializeField] private UIImage BarImage = null;

	public void UpdateCountDown(float timer)
	{
		// The fill is the inverse of the timer, so a timer of 0.25 shows a 0.75 fill.
		BarImage.Image.fillAmount = 1f - timer;
	}

	protected override IEnumerator RoutineUpdate()
	{
		float centreAngle = 0f;
		float centreRotSpeed = 200f;

		float innerRingAngle = 0f;
		float innerRingRotSpeed = 100f;

		float angleLimit = 360f;

		// Rotation pauses while Stage.CanUpdate is false. The centre turns at 200 and the ring at
		// 100 degrees per second of unscaled time.
		while(IsVisible)
		{
			if(Stage.CanUpdate)
			{
				centreAngle += Time.unscaledDeltaTime * centreRotSpeed;
				if (centreAngle >= angleLimit) {centreAngle -= angleLimit;}
				innerRingAngle += Time.unscaledDeltaTime * innerRingRotSpeed;
				if (innerRingAngle >= angleLimit) {innerRingAngle -= angleLimit;}

				CentreImage.RectTransform.localEulerAngles = new Vector3(0f, 0f, centreAngle);
				InnerRingImage.RectTransform.localEulerAngles = new Vector3(0f, 0f, -innerRingAngle);
			}

			yield return null;
		}
	}
}
