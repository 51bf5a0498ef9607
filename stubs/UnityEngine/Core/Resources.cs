// Stand-in for the Unity engine: UnityEngine.Resources, answering from the assets the host registers by path.
using System;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return StandInEngine.LoadResource(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			return StandInEngine.LoadResource(path, systemTypeInstance);
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)StandInEngine.LoadResource(path, typeof(T));
		}
	}
}
