// Stand-in for the Unity engine: UnityEngine.Sprite, a picture cut from a texture (nothing is drawn).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
	}
}
