// Stand-in for TextMesh Pro: TMP_FontAsset, a font asset; only its name is kept.
namespace TMPro
{
	public class TMP_FontAsset : UnityEngine.Object
	{
	}
}
