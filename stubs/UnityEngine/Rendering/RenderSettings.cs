// Stand-in for the Unity engine: UnityEngine.RenderSettings, the scene's lighting and fog values, kept (nothing is drawn).
namespace UnityEngine
{
	public sealed class RenderSettings : Object
	{
		public static Material skybox { get; set; }

		public static Color ambientLight { get; set; }

		public static float ambientIntensity { get; set; } = 1f;

		public static bool fog { get; set; }

		public static Color fogColor { get; set; }

		public static float fogDensity { get; set; }
	}

	/// <summary>Low-level drawing: nothing is drawn.</summary>
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
