// Stand-in for the Unity engine: UnityEngine.Animator, which keeps its parameters (nothing is animated).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private Dictionary<int, float> m_Floats = new Dictionary<int, float>();

		/// <summary>The same name always gives the same hash (32-bit FNV-1a of its UTF-16 code units).</summary>
		public static int StringToHash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
			{
				hash = (hash ^ c) * 16777619;
			}
			return (int)hash;
		}

		public float speed { get; set; } = 1f;

		public void SetFloat(string name, float value)
		{
			m_Floats[StringToHash(name)] = value;
		}

		public float GetFloat(string name)
		{
			float value;
			return m_Floats.TryGetValue(StringToHash(name), out value) ? value : 0f;
		}

		/// <summary>Goes to the state: nothing is animated.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
		}

		/// <summary>Goes to the state at once: the blend is not animated.</summary>
		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			Play(stateHashName, layer, 0f);
		}

		public void StopPlayback()
		{
		}

		/// <summary>Poses the model now: nothing is animated.</summary>
		public void Update(float deltaTime)
		{
		}
	}
}
