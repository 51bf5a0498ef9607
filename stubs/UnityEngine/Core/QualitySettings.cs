// Stand-in for the Unity engine: UnityEngine.QualitySettings, keeping the vertical sync it is given, and the level from one start to the next (DisplayFile).
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return DisplayFile.Kept.QualityLevel;
		}

		public static void SetQualityLevel(int index)
		{
			DisplayFile.Kept.QualityLevel = index;
			DisplayFile.Kept.Save();
		}
	}
}
