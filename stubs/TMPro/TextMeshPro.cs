// Stand-in for TextMesh Pro: TextMeshPro, the text component placed in the world.
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
