// Stand-in for the Unity engine: UnityEngine.Cursor, keeping whether it is shown.
namespace UnityEngine
{
	public static class Cursor
	{
		public static bool visible { get; set; } = true;
	}
}
