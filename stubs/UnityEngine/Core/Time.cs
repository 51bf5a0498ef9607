// Stand-in for the Unity engine: UnityEngine.Time, the clock that StandInEngine.RunFrame advances.
namespace UnityEngine
{
	public static class Time
	{
		private static double s_Time;
		private static double s_UnscaledTime;
		private static double s_FixedTime;
		private static float s_DeltaTime;
		private static float s_UnscaledDeltaTime;
		private static bool s_InFixedStep;

		public static float timeScale { get; set; } = 1f;

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static int frameCount { get; private set; }

		/// <summary>The scaled time; inside FixedUpdate the time of the fixed step.</summary>
		public static float time
		{
			get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
		}

		/// <summary>The scaled time of the frame; inside FixedUpdate the fixed step.</summary>
		public static float deltaTime
		{
			get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; }
		}

		public static float unscaledTime
		{
			get { return (float)s_UnscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return s_UnscaledDeltaTime; }
		}

		public static float fixedUnscaledDeltaTime
		{
			get { return timeScale == 0f ? fixedDeltaTime : fixedDeltaTime / timeScale; }
		}

		/// <summary>The unscaled time the frames have run for (frames are given their time, not measured).</summary>
		public static float realtimeSinceStartup
		{
			get { return (float)s_UnscaledTime; }
		}

		internal static void BeginFrame(float unscaledDelta)
		{
			frameCount++;
			s_UnscaledDeltaTime = unscaledDelta;
			s_DeltaTime = unscaledDelta * timeScale;
			s_UnscaledTime += unscaledDelta;
			s_Time += s_DeltaTime;
		}

		/// <summary>Starts the next fixed step if the fixed time is behind the frame's time.</summary>
		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time + 1E-06)
			{
				return false;
			}
			s_FixedTime += fixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedStep()
		{
			s_InFixedStep = false;
		}

		internal static void Reset()
		{
			s_Time = 0;
			s_UnscaledTime = 0;
			s_FixedTime = 0;
			s_DeltaTime = 0f;
			s_UnscaledDeltaTime = 0f;
			s_InFixedStep = false;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			frameCount = 0;
		}
	}
}
