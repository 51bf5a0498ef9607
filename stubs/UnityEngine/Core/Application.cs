// Stand-in for the Unity engine: UnityEngine.Application, the running program.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The environment variable that moves persistentDataPath (tests give each run its own folder).</summary>
		private const string PersistentDataPathVariable = "STANDIN_PERSISTENT_DATA_PATH";

		public static int targetFrameRate { get; set; } = -1;

		public static bool isEditor
		{
			get { return false; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		/// <summary>A folder on this machine: the environment variable's, else one under the user's home; made if missing.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Assembly-CSharp");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Asks the host to end its loop.</summary>
		public static void Quit()
		{
			StandInEngine.QuitRequested = true;
		}

		/// <summary>No browser here: the address is not opened.</summary>
		public static void OpenURL(string url)
		{
		}
	}
}
