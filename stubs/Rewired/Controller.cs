// Stand-in for Rewired: Controller (keyboard, mouse, joystick), its elements named as the library names them, fed by the host or a test.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick,
		Custom
	}

	/// <summary>
	/// Elements are known by name ("Space", "Up Arrow", "Left Mouse Button", "A", "D-Pad", ...): each
	/// name gets the next element identifier id of its controller when first used.
	/// </summary>
	public class Controller
	{
		private static int s_ActivityCount;

		private readonly List<string> m_ElementNames = new List<string>();
		private readonly Dictionary<int, ButtonState> m_Buttons = new Dictionary<int, ButtonState>();

		public int id { get; private set; }

		public string name { get; private set; }

		public ControllerType type { get; private set; }

		public bool isConnected { get; private set; }

		public Guid deviceInstanceGuid { get; private set; }

		/// <summary>Grows with each press fed to any controller; 0 while this one has had none.</summary>
		internal int LastActiveStamp { get; private set; }

		internal Controller(int id, string name, ControllerType type)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			isConnected = true;
			deviceInstanceGuid = Guid.NewGuid();
		}

		/// <summary>
		/// Feeds the named element: held (or released) from the next frame on. A press makes this the
		/// last active controller and is mapped by the InputMappers listening on this controller.
		/// </summary>
		public void SetButton(string elementName, bool pressed)
		{
			int elementIdentifierId = GetElementId(elementName);
			ButtonState state;
			if (!m_Buttons.TryGetValue(elementIdentifierId, out state))
			{
				state = new ButtonState();
				m_Buttons[elementIdentifierId] = state;
			}
			bool wasHeld = state.IsHeld(ReInput.InputFrame);
			state.Set(pressed, ReInput.InputFrame);
			if (pressed && !wasHeld)
			{
				LastActiveStamp = ++s_ActivityCount;
				ReInput.ElementPressed(this, elementIdentifierId);
			}
		}

		internal bool IsHeld(int elementIdentifierId, int frame)
		{
			ButtonState state;
			return m_Buttons.TryGetValue(elementIdentifierId, out state) && state.IsHeld(frame);
		}

		internal int GetElementId(string elementName)
		{
			int elementIdentifierId = m_ElementNames.IndexOf(elementName);
			if (elementIdentifierId < 0)
			{
				m_ElementNames.Add(elementName);
				elementIdentifierId = m_ElementNames.Count - 1;
			}
			return elementIdentifierId;
		}

		internal string GetElementName(int elementIdentifierId)
		{
			return elementIdentifierId >= 0 && elementIdentifierId < m_ElementNames.Count ? m_ElementNames[elementIdentifierId] : null;
		}
	}

	public class Keyboard : Controller
	{
		internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard)
		{
		}

		/// <summary>True only in the frame the key went down, named here as KeyCode names it but with spaces ("Keypad 1" for Keypad1).</summary>
		internal bool GetKeyDown(KeyCode key)
		{
			string elementName;
			for (int elementIdentifierId = 0; (elementName = GetElementName(elementIdentifierId)) != null; elementIdentifierId++)
			{
				if (elementName.Replace(" ", string.Empty) == key.ToString())
				{
					return IsHeld(elementIdentifierId, Time.frameCount) && !IsHeld(elementIdentifierId, Time.frameCount - 1);
				}
			}
			return false;
		}
	}

	public class Mouse : Controller
	{
		internal Mouse() : base(0, "Mouse", ControllerType.Mouse)
		{
		}
	}

	public class Joystick : Controller
	{
		internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick)
		{
		}
	}

	public class ControllerStatusChangedEventArgs
	{
	}
}
