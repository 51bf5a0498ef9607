// Stand-in for the Unity engine: UnityEngine.Shader, its property ids and global values.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		private static readonly Dictionary<int, float> s_GlobalFloats = new Dictionary<int, float>();

		/// <summary>The same name always gives the same id; ids count up from 1 in order of first use.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_Ids.TryGetValue(name, out id))
			{
				id = s_Ids.Count + 1;
				s_Ids.Add(name, id);
			}
			return id;
		}

		public static void SetGlobalFloat(int nameID, float value)
		{
			s_GlobalFloats[nameID] = value;
		}
	}
}
