/*
 * Draws a straight UI segment by placing a rect at the first point, rotating it and stretching it
 * to the second.
 */
using UnityEngine;

public class UILine : UIImage
{
	[SerializeField] private float ThicknessDefault = 2f;
	
	public void DrawLine(Vector2 point1, Vector2 point2)
	{
		SetPosition(point1);

		Vector2 dirNorm = (Vector2)Calculations.GetDirBetween2Vectors(point1, point2);
		float distance = Vector2.Distance(point1, point2);
		float angle = 360 - Calculations.GetAngle(dirNorm);

		RectTransform.localEulerAngles = new Vector3(0f, 0f, angle);
		// The length is laid along the rect's height and the width stays ThicknessDefault.
		SetSize(new Vector2(ThicknessDefault, distance));
	}
}
