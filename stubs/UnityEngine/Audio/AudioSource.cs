// Stand-in for the Unity engine: UnityEngine.AudioSource, which keeps its settings and plays a clip by the clock (nothing is heard).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private float m_Pitch = 1f;

		private bool m_Playing;

		/// <summary>The playback position when m_Since was taken.</summary>
		private float m_Time;

		/// <summary>The unscaled time at which m_Time was taken.</summary>
		private float m_Since;

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		/// <summary>Playback runs this many times as fast; changing it keeps the current position.</summary>
		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				m_Time = time;
				m_Since = Time.unscaledTime;
				m_Pitch = value;
			}
		}

		public bool loop { get; set; }

		public bool playOnAwake { get; set; } = true;

		public bool bypassEffects { get; set; }

		public bool bypassListenerEffects { get; set; }

		public bool bypassReverbZones { get; set; }

		public bool ignoreListenerPause { get; set; }

		/// <summary>True from Play until Stop or, unless looping, until the clip has run out.</summary>
		public bool isPlaying
		{
			get
			{
				Advance();
				return m_Playing;
			}
		}

		/// <summary>The playback position in seconds, moved on by the unscaled clock times the pitch while playing.</summary>
		public float time
		{
			get
			{
				Advance();
				return m_Time;
			}
			set
			{
				m_Time = value;
				m_Since = Time.unscaledTime;
			}
		}

		/// <summary>Plays the clip from the current position.</summary>
		public void Play()
		{
			m_Playing = clip != null;
			m_Since = Time.unscaledTime;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Time = 0f;
		}

		private void Advance()
		{
			if (!m_Playing)
			{
				return;
			}
			float now = Time.unscaledTime;
			m_Time += (now - m_Since) * Mathf.Abs(m_Pitch);
			m_Since = now;
			float length = clip != null ? clip.length : 0f;
			if (m_Time >= length)
			{
				if (loop && length > 0f)
				{
					m_Time %= length;
				}
				else
				{
					Stop();
				}
			}
		}
	}

	public sealed class AudioClip : Object
	{
		/// <summary>The clip's length in seconds.</summary>
		public float length { get; set; }
	}

	public class AudioListener : Behaviour
	{
		/// <summary>Kept only: nothing is heard.</summary>
		public static bool pause { get; set; }
	}

	public class AudioReverbFilter : Behaviour
	{
		public AudioReverbPreset reverbPreset { get; set; }
	}

	public enum AudioReverbPreset
	{
		Off
	}
}
