// Stand-in for the Unity engine: UnityEngine.Video.VideoPlayer, which runs its clip by the clock and tells when it ends (nothing is shown or heard).
namespace UnityEngine.Video
{
	public class VideoPlayer : MonoBehaviour
	{
		public delegate void EventHandler(VideoPlayer source);

		private bool m_Playing;

		private double m_Time;

		/// <summary>Raised when the clip has run to its end.</summary>
		public event EventHandler loopPointReached;

		public VideoClip clip { get; set; }

		/// <summary>Nothing is heard.</summary>
		public void SetDirectAudioVolume(ushort trackIndex, float volume)
		{
		}

		/// <summary>Plays the clip from its start, or on from where it is if already playing.</summary>
		public void Play()
		{
			if (!m_Playing)
			{
				m_Time = 0.0;
			}
			m_Playing = clip != null;
		}

		/// <summary>Moves the clip on by the unscaled frame time; at its end it stops and raises loopPointReached.</summary>
		private void Update()
		{
			if (!m_Playing)
			{
				return;
			}
			m_Time += Time.unscaledDeltaTime;
			if (m_Time >= clip.length)
			{
				m_Playing = false;
				m_Time = 0.0;
				loopPointReached?.Invoke(this);
			}
		}
	}

	public sealed class VideoClip : Object
	{
		/// <summary>The clip's length in seconds.</summary>
		public double length { get; set; }
	}
}
