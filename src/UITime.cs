using UnityEngine;
using TMPro;

/// <summary>
/// A text element showing a time in seconds as hours, minutes and seconds: 3725 shows as 1:02:05.
/// </summary>
public class UITime : UIText
{
	public void InitiateUITime(TextColourType textColourType, TimeDisplayAlignment alignment)
	{
		SetColour(textColourType, true);
		// The digits keep the Latin font in every language.
		SetToLatinFont();

		switch (alignment)
		{
			case TimeDisplayAlignment.Middle:
				TextMesh.alignment = TextAlignmentOptions.Midline;
				break;
			case TimeDisplayAlignment.Left:
				TextMesh.alignment = TextAlignmentOptions.MidlineLeft;
				break;
			case TimeDisplayAlignment.Right:
				TextMesh.alignment = TextAlignmentOptions.MidlineRight;
				break;
		}
	}

	/// <summary>
	/// Part seconds are dropped, so 59.9 shows as 0:00:59.
	/// </summary>
	public void SetTime(float timeSeconds)
	{
		int seconds = Mathf.FloorToInt(timeSeconds);
		TextMesh.text = string.Format("{0}:{1:00}:{2:00}", seconds / 3600, seconds / 60 % 60, seconds % 60);
	}
}
