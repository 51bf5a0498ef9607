// Stand-in for the Unity engine: UnityEngine.QualitySettings, keeping the level and vertical sync it is given.
namespace UnityEngine
{
	public static class QualitySettings
	{
		private static int s_Level;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int index)
		{
			s_Level = index;
		}
	}
}
