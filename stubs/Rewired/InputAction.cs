// Stand-in for Rewired: InputAction, an action by id and name, as the host or a test adds it to ReInput.mapping.Actions.
namespace Rewired
{
	public enum InputActionType
	{
		Axis,
		Button
	}

	public class InputAction
	{
		public int id { get; set; }

		public string name { get; set; }

		public InputActionType type { get; set; }

		public string descriptiveName { get; set; }

		/// <summary>The name of an axis action's positive side; empty if it has none of its own.</summary>
		public string positiveDescriptiveName { get; set; }

		public string negativeDescriptiveName { get; set; }
	}
}
