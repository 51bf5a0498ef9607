// Stand-in for Rewired: the held state of one fed button over the frames (the stand-in's own feeding).
namespace Rewired
{
	/// <summary>
	/// Holds the latest value, the frame it starts in and the value before it, so that the state of
	/// this frame and of the one before are both known. A press and a release fed for the same frame
	/// cancel out.
	/// </summary>
	internal class ButtonState
	{
		private bool m_Held;
		private bool m_HeldBefore;
		private int m_ChangeFrame;

		public bool IsHeld(int frame)
		{
			return frame >= m_ChangeFrame ? m_Held : m_HeldBefore;
		}

		public void Set(bool held, int frame)
		{
			if (IsHeld(frame) == held)
			{
				return;
			}
			m_HeldBefore = IsHeld(frame - 1);
			m_Held = held;
			m_ChangeFrame = frame;
		}
	}
}
