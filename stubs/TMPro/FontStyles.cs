// Stand-in for TextMesh Pro: FontStyles, the style flags of a text.
namespace TMPro
{
	[System.Flags]
	public enum FontStyles
	{
		Normal = 0,
		UpperCase = 1,
		SmallCaps = 2
	}
}
