// Stand-in for TextMesh Pro: TextAlignmentOptions, where the text sits in its box.
namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Right,
		MidlineLeft,
		Midline,
		MidlineRight
	}
}
