// Stand-in for the Unity engine: UnityEngine.SceneManagement, scenes loaded from the builders the host registers.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		private readonly int m_BuildIndex;
		private readonly string m_Name;

		internal Scene(int buildIndex, string name)
		{
			m_BuildIndex = buildIndex;
			m_Name = name;
		}

		public int buildIndex
		{
			get { return m_BuildIndex; }
		}

		public string name
		{
			get { return m_Name; }
		}
	}

	public static class SceneManager
	{
		/// <summary>Loads the scene at the end of the frame, after destroying every object not kept by DontDestroyOnLoad.</summary>
		public static void LoadScene(int sceneBuildIndex)
		{
			StandInEngine.LoadScene(sceneBuildIndex);
		}

		public static Scene GetActiveScene()
		{
			return StandInEngine.s_ActiveScene;
		}
	}
}
