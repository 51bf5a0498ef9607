// Stand-in for Rewired: ReInput, the input library's entry: the player, the actions and default maps, joystick connection and its events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// The library starts on first use: it makes a hidden "Rewired Input Manager" object that lives
	/// across scenes and times the running InputMappers. When the engine destroys that object (a
	/// reset), the next use starts the library afresh: player, actions, maps and events.
	/// Input is fed from outside: Player.SetButton / SetAxis by action id, Controller.SetButton by
	/// element name; ConnectJoystick plugs a pad in.
	/// </summary>
	public static class ReInput
	{
		private static InputUpdater s_Updater;
		private static PlayerHelper s_Players;
		private static MappingHelper s_Mapping;
		private static int s_NextJoystickId;

		/// <summary>Raised when a joystick is connected; keyboard and mouse never raise it.</summary>
		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

		public static PlayerHelper players
		{
			get
			{
				Initiate();
				return s_Players;
			}
		}

		public static MappingHelper mapping
		{
			get
			{
				Initiate();
				return s_Mapping;
			}
		}

		/// <summary>Plugs in a joystick of this name, assigns it to the player with the default joystick map, then raises ControllerConnectedEvent.</summary>
		public static Joystick ConnectJoystick(string name)
		{
			Initiate();
			Joystick joystick = new Joystick(s_NextJoystickId++, name);
			s_Players.Player.controllers.AddJoystick(joystick);
			if (ControllerConnectedEvent != null)
			{
				ControllerConnectedEvent(new ControllerStatusChangedEventArgs());
			}
			return joystick;
		}

		internal static Keyboard Keyboard { get; private set; }

		internal static Mouse Mouse { get; private set; }

		/// <summary>The InputMappers listening now.</summary>
		internal static List<InputMapper> Mappers { get; private set; }

		/// <summary>The frame that input fed now takes effect in: the next one.</summary>
		internal static int InputFrame
		{
			get { return Time.frameCount + 1; }
		}

		private static void Initiate()
		{
			if (s_Updater != null)
			{
				return;
			}
			GameObject managerObj = new GameObject("Rewired Input Manager");
			UnityEngine.Object.DontDestroyOnLoad(managerObj);
			s_Updater = managerObj.AddComponent<InputUpdater>();

			ControllerConnectedEvent = null;
			s_NextJoystickId = 0;
			Keyboard = new Keyboard();
			Mouse = new Mouse();
			Mappers = new List<InputMapper>();
			s_Mapping = new MappingHelper();
			s_Players = new PlayerHelper(new Player());
		}

		/// <summary>Called each frame by the hidden manager object: times the listening InputMappers.</summary>
		internal static void Tick(float unscaledDeltaTime)
		{
			foreach (InputMapper mapper in Mappers.ToArray())
			{
				mapper.Tick(unscaledDeltaTime);
			}
		}

		/// <summary>An element went down: the listening InputMappers of its controller map it.</summary>
		internal static void ElementPressed(Controller controller, int elementIdentifierId)
		{
			foreach (InputMapper mapper in Mappers.ToArray())
			{
				mapper.ElementPressed(controller, elementIdentifierId);
			}
		}

		public class PlayerHelper
		{
			internal PlayerHelper(Player player)
			{
				Player = player;
			}

			/// <summary>The one player, id 0.</summary>
			internal Player Player { get; private set; }

			public Player GetPlayer(int playerId)
			{
				return playerId == 0 ? Player : null;
			}
		}

		public class MappingHelper
		{
			private readonly List<DefaultElementMap> m_Defaults = new List<DefaultElementMap>();

			/// <summary>The actions, each at the index of its id: the host or a test adds them in id order.</summary>
			public List<InputAction> Actions { get; private set; }

			internal MappingHelper()
			{
				Actions = new List<InputAction>();
			}

			/// <summary>
			/// Adds a binding to the default map of this controller type (what LoadDefaultMaps and a
			/// newly connected joystick get), and to the player's current maps of that type.
			/// </summary>
			public void AddDefaultElementMap(ControllerType controllerType, string elementName, int actionId, Pole axisContribution)
			{
				DefaultElementMap defaultMap = new DefaultElementMap(controllerType, elementName, actionId, axisContribution);
				m_Defaults.Add(defaultMap);
				if (s_Players == null)
				{
					return;
				}
				foreach (ControllerMap map in s_Players.Player.controllers.maps.AllMaps)
				{
					if (map.controllerType == controllerType)
					{
						defaultMap.AddTo(map);
					}
				}
			}

			internal InputAction GetAction(int actionId)
			{
				return Actions.Find(action => action.id == actionId);
			}

			/// <summary>Empties the map and fills it with the defaults of its controller type.</summary>
			internal void LoadDefaults(ControllerMap map)
			{
				map.Clear();
				foreach (DefaultElementMap defaultMap in m_Defaults)
				{
					if (defaultMap.ControllerType == map.controllerType)
					{
						defaultMap.AddTo(map);
					}
				}
			}

			private class DefaultElementMap
			{
				public ControllerType ControllerType { get; private set; }

				private string ElementName { get; set; }

				private int ActionId { get; set; }

				private Pole AxisContribution { get; set; }

				public DefaultElementMap(ControllerType controllerType, string elementName, int actionId, Pole axisContribution)
				{
					ControllerType = controllerType;
					ElementName = elementName;
					ActionId = actionId;
					AxisContribution = axisContribution;
				}

				public void AddTo(ControllerMap map)
				{
					map.CreateElementMap(map.controller.GetElementId(ElementName), ActionId, AxisRange.Positive, AxisContribution, default(KeyCode), default(ModifierKeyFlags));
				}
			}
		}
	}

	/// <summary>The hidden manager object's component: times the listening InputMappers each frame.</summary>
	internal class InputUpdater : MonoBehaviour
	{
		private void Update()
		{
			ReInput.Tick(Time.unscaledDeltaTime);
		}
	}
}
