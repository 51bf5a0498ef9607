// Stand-in for the Unity engine's player: what it keeps of the display from one start to the next,
// the size, the full-screen mode and the quality level, in a file of four lines (width, height,
// mode, level) under Application.persistentDataPath.
using System;
using System.IO;

namespace UnityEngine
{
	internal class DisplayFile
	{
		private const string FileName = "display.txt";

		private static DisplayFile s_Kept;

		public int Width = 1920;

		public int Height = 1080;

		public FullScreenMode Mode = FullScreenMode.FullScreenWindow;

		public int QualityLevel;

		/// <summary>This start's display: read from the file at first use, else the defaults.</summary>
		public static DisplayFile Kept
		{
			get
			{
				if (s_Kept == null)
				{
					s_Kept = new DisplayFile();
					if (File.Exists(FilePath))
					{
						string[] lines = File.ReadAllLines(FilePath);
						s_Kept.Width = int.Parse(lines[0]);
						s_Kept.Height = int.Parse(lines[1]);
						s_Kept.Mode = Enum.Parse<FullScreenMode>(lines[2]);
						s_Kept.QualityLevel = int.Parse(lines[3]);
					}
				}
				return s_Kept;
			}
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		/// <summary>Writes the values for the next start.</summary>
		public void Save()
		{
			File.WriteAllLines(FilePath, new string[] { Width.ToString(), Height.ToString(), Mode.ToString(), QualityLevel.ToString() });
		}

		/// <summary>Ends this start: the next use reads the file again.</summary>
		internal static void Reset()
		{
			s_Kept = null;
		}
	}
}
