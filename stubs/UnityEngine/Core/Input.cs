// Stand-in for the Unity engine: UnityEngine.Input and KeyCode, a keyboard on which no key is pressed.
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
		/// <summary>No key goes down here: the game's input comes through Rewired.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}
	}
}
