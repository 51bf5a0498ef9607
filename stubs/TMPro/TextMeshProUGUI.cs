// Stand-in for TextMesh Pro: TextMeshProUGUI, the text component of a UI canvas.
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
