// Stand-in for the Unity engine: UnityEngine.Texture, Texture2D and RenderTexture (images; nothing is drawn).
namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class RenderTexture : Texture
	{
	}
}
