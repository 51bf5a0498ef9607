// Stand-in for Rewired: InputMapper, which binds an action to the next element pressed on a controller, with its events and conflict handling.
using System;
using System.Collections.Generic;

namespace Rewired
{
	/// <summary>
	/// Once started, the next element pressed on the context map's controller (see Controller.SetButton)
	/// is bound to the context's action, replacing the context's binding if it has one. If that
	/// element is already bound in the map, ConflictFoundEvent asks what to do (or, with no handler,
	/// options.defaultActionWhenConflictFound is taken): Replace deletes the conflicting bindings and
	/// binds, Ignore drops this press and listens on, Cancel stops. A binding raises InputMappedEvent,
	/// then the mapper stops; it also stops after options.timeout seconds of real time (TimedOutEvent).
	/// Every stop raises StoppedEvent.
	/// </summary>
	public class InputMapper
	{
		public enum ConflictResponse
		{
			Cancel,
			Replace,
			Ignore
		}

		public class Options
		{
			public bool ignoreMouseXAxis;
			public bool ignoreMouseYAxis;
			public bool allowKeyboardKeysWithModifiers;
			public ConflictResponse defaultActionWhenConflictFound = ConflictResponse.Replace;

			/// <summary>Seconds to listen; 0 listens until stopped.</summary>
			public float timeout;
		}

		public class Context
		{
			public int actionId;
			public ControllerMap controllerMap;
			public AxisRange actionRange;
			public ActionElementMap actionElementMapToReplace;
		}

		/// <summary>The binding waiting on a conflict: its action, the binding it would replace (or null), and the pole it would give.</summary>
		public class ElementAssignmentInfo
		{
			public InputAction action;
			public ActionElementMap elementMap;
			public ControllerType controllerType;
			public Pole axisContribution;
		}

		public class ConflictFoundEventData
		{
			public ElementAssignmentInfo assignment;
			public IList<ElementAssignmentConflictInfo> conflicts;
			public Action<ConflictResponse> responseCallback;
		}

		public class InputMappedEventData
		{
			public ActionElementMap actionElementMap;
		}

		public class TimedOutEventData
		{
		}

		public class StoppedEventData
		{
		}

		public class CanceledEventData
		{
		}

		private Context m_Context;
		private ConflictFoundEventData m_PendingConflict;
		private float m_ListenTime;

		public Options options { get; private set; }

		public event Action<ConflictFoundEventData> ConflictFoundEvent;

		public event Action<InputMappedEventData> InputMappedEvent;

		public event Action<TimedOutEventData> TimedOutEvent;

		public event Action<StoppedEventData> StoppedEvent;

		public InputMapper()
		{
			options = new Options();
		}

		private bool IsRunning
		{
			get { return m_Context != null; }
		}

		public void Start(Context context)
		{
			if (!IsRunning)
			{
				ReInput.Mappers.Add(this);
			}
			m_Context = context;
			m_PendingConflict = null;
			m_ListenTime = 0f;
		}

		public void Stop()
		{
			if (!IsRunning)
			{
				return;
			}
			m_Context = null;
			m_PendingConflict = null;
			ReInput.Mappers.Remove(this);
			if (StoppedEvent != null)
			{
				StoppedEvent(new StoppedEventData());
			}
		}

		internal void Tick(float unscaledDeltaTime)
		{
			m_ListenTime += unscaledDeltaTime;
			if (IsRunning && options.timeout > 0f && m_ListenTime >= options.timeout)
			{
				if (TimedOutEvent != null)
				{
					TimedOutEvent(new TimedOutEventData());
				}
				Stop();
			}
		}

		internal void ElementPressed(Controller controller, int elementIdentifierId)
		{
			if (!IsRunning || m_PendingConflict != null || m_Context.controllerMap.controller != controller)
			{
				return;
			}
			string elementName = controller.GetElementName(elementIdentifierId);
			if (controller.type == ControllerType.Mouse &&
				((options.ignoreMouseXAxis && elementName == "Mouse Horizontal") || (options.ignoreMouseYAxis && elementName == "Mouse Vertical")))
			{
				return;
			}

			Context context = m_Context;
			Pole axisContribution = context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
			List<ElementAssignmentConflictInfo> conflicts = new List<ElementAssignmentConflictInfo>();
			foreach (ActionElementMap elementMap in context.controllerMap.GetElementMapsWithElement(elementIdentifierId, context.actionElementMapToReplace))
			{
				conflicts.Add(new ElementAssignmentConflictInfo(elementMap));
			}
			if (conflicts.Count == 0)
			{
				Assign(context, elementIdentifierId, axisContribution);
				return;
			}

			ConflictFoundEventData data = new ConflictFoundEventData();
			data.assignment = new ElementAssignmentInfo();
			data.assignment.action = ReInput.mapping.GetAction(context.actionId);
			data.assignment.elementMap = context.actionElementMapToReplace;
			data.assignment.controllerType = controller.type;
			data.assignment.axisContribution = axisContribution;
			data.conflicts = conflicts;
			data.responseCallback = response => Respond(data, context, elementIdentifierId, axisContribution, response);
			m_PendingConflict = data;
			if (ConflictFoundEvent != null)
			{
				ConflictFoundEvent(data);
			}
			else
			{
				data.responseCallback(options.defaultActionWhenConflictFound);
			}
		}

		/// <summary>Cancel stops the mapper while it listens; Replace and Ignore answer the conflict still waiting, once.</summary>
		private void Respond(ConflictFoundEventData data, Context context, int elementIdentifierId, Pole axisContribution, ConflictResponse response)
		{
			if (response == ConflictResponse.Cancel)
			{
				Stop();
				return;
			}
			if (m_PendingConflict != data)
			{
				return;
			}
			m_PendingConflict = null;
			if (response == ConflictResponse.Replace)
			{
				foreach (ElementAssignmentConflictInfo conflict in data.conflicts)
				{
					conflict.controllerMap.DeleteElementMap(conflict.elementMap.id);
				}
				Assign(context, elementIdentifierId, axisContribution);
			}
		}

		private void Assign(Context context, int elementIdentifierId, Pole axisContribution)
		{
			ActionElementMap elementMap = context.actionElementMapToReplace;
			if (elementMap != null && context.controllerMap.ContainsElementMap(elementMap.id))
			{
				context.controllerMap.ReplaceOrCreateElementMap(ElementAssignment.CompleteAssignment(ElementAssignmentType.Button, elementIdentifierId,
					AxisRange.Positive, default(UnityEngine.KeyCode), default(ModifierKeyFlags), context.actionId, axisContribution, false, elementMap.id));
			}
			else
			{
				elementMap = context.controllerMap.CreateElementMap(elementIdentifierId, context.actionId, AxisRange.Positive, axisContribution,
					default(UnityEngine.KeyCode), default(ModifierKeyFlags));
			}
			if (InputMappedEvent != null)
			{
				InputMappedEventData data = new InputMappedEventData();
				data.actionElementMap = elementMap;
				InputMappedEvent(data);
			}
			if (m_Context == context)
			{
				Stop();
			}
		}
	}

	/// <summary>A binding already on the pressed element: its action and the map that holds it.</summary>
	public class ElementAssignmentConflictInfo
	{
		public int actionId { get; private set; }

		public InputAction action { get; private set; }

		public ActionElementMap elementMap { get; private set; }

		public ControllerMap controllerMap { get; private set; }

		internal ElementAssignmentConflictInfo(ActionElementMap elementMap)
		{
			actionId = elementMap.actionId;
			action = ReInput.mapping.GetAction(elementMap.actionId);
			this.elementMap = elementMap;
			controllerMap = elementMap.controllerMap;
		}
	}
}
