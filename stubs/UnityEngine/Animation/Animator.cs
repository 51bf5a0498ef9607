// Stand-in for the Unity engine: UnityEngine.Animator, which keeps its parameters and the state asked for (nothing is animated).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		private Dictionary<int, float> m_Floats = new Dictionary<int, float>();

		private AnimatorStateInfo m_State;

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

		/// <summary>Goes to the state (the point in it is not animated); a hash of 0 keeps the current state.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			if (stateNameHash != 0)
			{
				m_State.shortNameHash = stateNameHash;
			}
		}

		/// <summary>Goes to the state at once: the blend is not animated.</summary>
		public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
		{
			Play(stateHashName, layer, 0f);
		}

		/// <summary>The state last asked for.</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return m_State;
		}

		public void StopPlayback()
		{
		}

		/// <summary>Poses the model now: nothing is animated.</summary>
		public void Update(float deltaTime)
		{
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
	}
}
