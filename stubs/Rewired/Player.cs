// Stand-in for Rewired: Player, the button and axis state of each action for this frame, with its controllers and their maps.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// An action is held while it is fed held (SetButton) or while any element bound to it in the
	/// player's maps is held (Controller.SetButton). Its axis is the fed value plus one for each held
	/// element bound to it, signed by the binding's pole, kept within -1 and 1.
	/// </summary>
	public class Player
	{
		private readonly Dictionary<int, ButtonState> m_Buttons = new Dictionary<int, ButtonState>();
		private readonly Dictionary<int, float> m_Axes = new Dictionary<int, float>();

		public ControllerHelper controllers { get; private set; }

		internal Player()
		{
			controllers = new ControllerHelper();
		}

		/// <summary>Feeds the action's button: held (or released) from the next frame on.</summary>
		public void SetButton(int actionId, bool pressed)
		{
			ButtonState state;
			if (!m_Buttons.TryGetValue(actionId, out state))
			{
				state = new ButtonState();
				m_Buttons[actionId] = state;
			}
			state.Set(pressed, ReInput.InputFrame);
		}

		/// <summary>Feeds the action's axis value; it holds until fed again.</summary>
		public void SetAxis(int actionId, float value)
		{
			m_Axes[actionId] = value;
		}

		/// <summary>True while the action is held.</summary>
		public bool GetButton(int actionId)
		{
			return IsHeld(actionId, Time.frameCount);
		}

		/// <summary>True only in the frame the action went down.</summary>
		public bool GetButtonDown(int actionId)
		{
			return IsHeld(actionId, Time.frameCount) && !IsHeld(actionId, Time.frameCount - 1);
		}

		public float GetAxis(int actionId)
		{
			float value;
			m_Axes.TryGetValue(actionId, out value);
			foreach (ActionElementMap elementMap in controllers.maps.ActiveElementMapsWithAction(actionId))
			{
				if (elementMap.controllerMap.controller.IsHeld(elementMap.elementIdentifierId, Time.frameCount))
				{
					value += elementMap.axisContribution == Pole.Negative ? -1f : 1f;
				}
			}
			return Math.Clamp(value, -1f, 1f);
		}

		/// <summary>Every map is user assignable, so the flag changes nothing.</summary>
		public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
		{
			List<ControllerMapSaveData> mapSaveData = new List<ControllerMapSaveData>();
			foreach (ControllerMap map in controllers.maps.AllMaps)
			{
				mapSaveData.Add(new ControllerMapSaveData(map));
			}
			return new PlayerSaveData(mapSaveData);
		}

		private bool IsHeld(int actionId, int frame)
		{
			ButtonState state;
			if (m_Buttons.TryGetValue(actionId, out state) && state.IsHeld(frame))
			{
				return true;
			}
			foreach (ActionElementMap elementMap in controllers.maps.ActiveElementMapsWithAction(actionId))
			{
				if (elementMap.controllerMap.controller.IsHeld(elementMap.elementIdentifierId, frame))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The player's controllers: the keyboard, the mouse and the connected joysticks, each with one map.</summary>
		public class ControllerHelper
		{
			private readonly List<Joystick> m_Joysticks = new List<Joystick>();

			public MapHelper maps { get; private set; }

			public bool hasKeyboard { get; set; }

			/// <summary>While false, the mouse's bindings give no input.</summary>
			public bool hasMouse { get; set; }

			public Keyboard Keyboard
			{
				get { return ReInput.Keyboard; }
			}

			public Mouse Mouse
			{
				get { return ReInput.Mouse; }
			}

			public IList<Joystick> Joysticks
			{
				get { return m_Joysticks; }
			}

			public int joystickCount
			{
				get { return m_Joysticks.Count; }
			}

			internal ControllerHelper()
			{
				hasKeyboard = true;
				hasMouse = true;
				maps = new MapHelper(this);
				maps.AddMap(ReInput.Keyboard);
				maps.AddMap(ReInput.Mouse);
			}

			/// <summary>The controller that was last given input, or null if none was.</summary>
			public Controller GetLastActiveController()
			{
				return GetLastActive(null);
			}

			public Controller GetLastActiveController(ControllerType controllerType)
			{
				return GetLastActive(controllerType);
			}

			/// <summary>The keyboard (if the player has it), the mouse (if it has it) and the joysticks.</summary>
			internal IEnumerable<Controller> ActiveControllers
			{
				get
				{
					if (hasKeyboard)
					{
						yield return ReInput.Keyboard;
					}
					if (hasMouse)
					{
						yield return ReInput.Mouse;
					}
					foreach (Joystick joystick in m_Joysticks)
					{
						yield return joystick;
					}
				}
			}

			internal void AddJoystick(Joystick joystick)
			{
				m_Joysticks.Add(joystick);
				maps.AddMap(joystick);
			}

			private Controller GetLastActive(ControllerType? controllerType)
			{
				Controller lastActive = null;
				foreach (Controller controller in ActiveControllers)
				{
					if (controller.LastActiveStamp > 0 && (controllerType == null || controller.type == controllerType) &&
						(lastActive == null || controller.LastActiveStamp > lastActive.LastActiveStamp))
					{
						lastActive = controller;
					}
				}
				return lastActive;
			}

			/// <summary>The maps: one for each controller, in the one category and layout, id 0, named "Default".</summary>
			public class MapHelper
			{
				private const string DefaultName = "Default";

				private readonly ControllerHelper m_Controllers;
				private readonly List<ControllerMap> m_Maps = new List<ControllerMap>();

				internal MapHelper(ControllerHelper controllers)
				{
					m_Controllers = controllers;
				}

				internal IEnumerable<ControllerMap> AllMaps
				{
					get { return m_Maps; }
				}

				public ControllerMap GetMap(Controller controller, int categoryId, int layoutId)
				{
					if (categoryId != 0 || layoutId != 0)
					{
						return null;
					}
					return m_Maps.Find(map => map.controller == controller);
				}

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
				{
					if (categoryName != DefaultName || layoutName != DefaultName)
					{
						return null;
					}
					return GetMap(controllerType, controllerId);
				}

				/// <summary>Fills results (emptied first) with the bindings of the action on every controller of this type; returns their count.</summary>
				public int GetElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
				{
					results.Clear();
					foreach (ControllerMap map in m_Maps)
					{
						if (map.controllerType == controllerType)
						{
							results.AddRange(map.GetElementMapsWithAction(actionId));
						}
					}
					return results.Count;
				}

				public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
				{
					ControllerMap map = GetMap(controller, 0, 0);
					if (map == null)
					{
						return null;
					}
					ActionElementMap[] elementMaps = map.GetElementMapsWithAction(actionId);
					return elementMaps.Length > 0 ? elementMaps[0] : null;
				}

				/// <summary>Replaces the bindings of that controller's map with those of a string made by ControllerMap.ToXmlString.</summary>
				public void AddMapFromXml(ControllerType controllerType, int controllerId, string xmlString)
				{
					ControllerMap map = GetMap(controllerType, controllerId);
					if (map != null)
					{
						map.LoadXml(xmlString);
					}
				}

				public void LoadDefaultMaps(ControllerType controllerType)
				{
					foreach (ControllerMap map in m_Maps)
					{
						if (map.controllerType == controllerType)
						{
							ReInput.mapping.LoadDefaults(map);
						}
					}
				}

				internal void AddMap(Controller controller)
				{
					ControllerMap map = new ControllerMap(controller);
					ReInput.mapping.LoadDefaults(map);
					m_Maps.Add(map);
				}

				/// <summary>The action's bindings on the controllers that give the player input.</summary>
				internal IEnumerable<ActionElementMap> ActiveElementMapsWithAction(int actionId)
				{
					foreach (Controller controller in m_Controllers.ActiveControllers)
					{
						ControllerMap map = GetMap(controller, 0, 0);
						if (map == null)
						{
							continue;
						}
						foreach (ActionElementMap elementMap in map.GetElementMapsWithAction(actionId))
						{
							yield return elementMap;
						}
					}
				}

				private ControllerMap GetMap(ControllerType controllerType, int controllerId)
				{
					return m_Maps.Find(map => map.controllerType == controllerType && map.controller.id == controllerId);
				}
			}
		}
	}
}
