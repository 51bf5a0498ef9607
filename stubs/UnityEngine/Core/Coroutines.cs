// Stand-in for the Unity engine: Coroutine and the yield instructions that a coroutine waits on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();

		/// <summary>What the coroutine yielded last and waits on.</summary>
		internal object m_Wait;

		/// <summary>The frame in which it yielded last.</summary>
		internal int m_WaitFrame;

		/// <summary>The scaled time at which a WaitForSeconds ends.</summary>
		internal float m_WaitEnd;

		internal bool m_Done;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Waits while keepWaiting is true; a coroutine runs it like a nested routine.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		private readonly float m_Time;
		private float m_WaitUntil = -1f;

		public WaitForSecondsRealtime(float time)
		{
			m_Time = time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f)
				{
					m_WaitUntil = Time.realtimeSinceStartup + m_Time;
				}
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait)
				{
					m_WaitUntil = -1f;
				}
				return wait;
			}
		}
	}
}
