// Stand-in for TextMesh Pro: TextRenderFlags, whether a text is drawn.
namespace TMPro
{
	public enum TextRenderFlags
	{
		DontRender,
		Render
	}
}
