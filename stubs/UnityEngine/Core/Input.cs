// Stand-in for the Unity engine: UnityEngine.Input and KeyCode, the keys of the Rewired stand-in's keyboard.
namespace UnityEngine
{
	public enum KeyCode
	{
		None,
		Backspace,
		Space,
		Minus,
		Equals,
		Alpha0,
		Alpha1,
		Alpha2,
		Alpha3,
		Alpha4,
		Alpha5,
		Alpha7,
		Alpha8,
		Alpha9,
		H,
		I,
		Keypad0,
		Keypad1,
		Keypad2,
		Keypad3,
		Keypad4,
		Keypad5,
		Keypad6,
		Keypad7,
		Keypad8,
		Keypad9,
		KeypadDivide,
		KeypadMultiply,
		KeypadMinus
	}

	public static class Input
	{
		/// <summary>True only in the frame the key went down on the keyboard that Rewired reads, which the host or a test feeds.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return Rewired.ReInput.players.GetPlayer(0).controllers.Keyboard.GetKeyDown(key);
		}
	}
}
