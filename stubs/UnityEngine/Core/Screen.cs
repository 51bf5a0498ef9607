// Stand-in for the Unity engine: UnityEngine.Screen, a display that keeps the size and mode it is given, from one start to the next (DisplayFile).
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>The sizes the display offers, smallest first: the usual 16:9 and 16:10 ones up to its own, 1920x1080.</summary>
		private static readonly Resolution[] s_Resolutions = new Resolution[]
		{
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1280, height = 800 },
			new Resolution { width = 1440, height = 900 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1680, height = 1050 },
			new Resolution { width = 1920, height = 1080 }
		};

		public static int width
		{
			get { return DisplayFile.Kept.Width; }
		}

		public static int height
		{
			get { return DisplayFile.Kept.Height; }
		}

		public static FullScreenMode fullScreenMode
		{
			get { return DisplayFile.Kept.Mode; }
			set
			{
				DisplayFile.Kept.Mode = value;
				DisplayFile.Kept.Save();
			}
		}

		public static bool fullScreen
		{
			get { return fullScreenMode != FullScreenMode.Windowed; }
			set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		}

		public static Resolution[] resolutions
		{
			get { return (Resolution[])s_Resolutions.Clone(); }
		}

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			DisplayFile.Kept.Width = width;
			DisplayFile.Kept.Height = height;
			fullScreenMode = fullscreenMode;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			DisplayFile.Kept.Width = width;
			DisplayFile.Kept.Height = height;
			fullScreen = fullscreen;
		}
	}

	public struct Resolution
	{
		public int width { get; set; }

		public int height { get; set; }
	}

	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		Windowed
	}
}
