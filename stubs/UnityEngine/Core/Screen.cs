// Stand-in for the Unity engine: UnityEngine.Screen, a display that keeps the size and mode it is given.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static bool fullScreen
		{
			get { return fullScreenMode != FullScreenMode.Windowed; }
			set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		}

		/// <summary>The sizes the display offers: here the one it has.</summary>
		public static Resolution[] resolutions
		{
			get { return new Resolution[] { new Resolution { width = width, height = height } }; }
		}

		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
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
		MaximizedWindow,
		Windowed
	}
}
