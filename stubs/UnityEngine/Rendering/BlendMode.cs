// Stand-in for the Unity engine: UnityEngine.Rendering.BlendMode, the blend factors a material's blend properties take.
namespace UnityEngine.Rendering
{
	public enum BlendMode
	{
		Zero = 0,
		One = 1,
		SrcAlpha = 5,
		OneMinusSrcAlpha = 10
	}
}
