// Stand-in for the Unity engine: UnityEngine.MonoBehaviour, the base of the game's scripts, with coroutines and InvokeRepeating.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;

		/// <summary>OnEnable has run and OnDisable not since.</summary>
		internal bool m_EnabledCalled;

		/// <summary>Runs the routine up to its first yield now, then on through the frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StandInEngine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		/// <summary>Starts the routine method by name; StopCoroutine(string) stops it by that name.</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = (IEnumerator)StandInEngine.CallMethod(this, methodName, value);
			return StandInEngine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			StandInEngine.StopCoroutines(this, methodName);
		}

		/// <summary>Calls the method by name after the time, then every repeat rate (scaled time).</summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			StandInEngine.InvokeRepeating(this, methodName, time, repeatRate);
		}

		public bool IsInvoking(string methodName)
		{
			return StandInEngine.IsInvoking(this, methodName);
		}

		public void CancelInvoke()
		{
			StandInEngine.CancelInvoke(this);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
