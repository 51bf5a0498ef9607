// Stand-in for TextMesh Pro: TMP_SpriteAsset, the sprite atlas that sprite tags draw from; only its name is kept.
namespace TMPro
{
	public class TMP_SpriteAsset : UnityEngine.Object
	{
	}
}
