// Stand-in for Rewired: ControllerMap, one controller's bindings of elements to actions, written to a string and read back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
	public enum AxisRange
	{
		Full,
		Positive,
		Negative
	}

	public enum Pole
	{
		Positive,
		Negative
	}

	public class ControllerMap
	{
		private readonly List<ActionElementMap> m_ElementMaps = new List<ActionElementMap>();

		public Controller controller { get; private set; }

		public ControllerType controllerType
		{
			get { return controller.type; }
		}

		internal ControllerMap(Controller controller)
		{
			this.controller = controller;
		}

		public ActionElementMap[] GetElementMapsWithAction(int actionId)
		{
			return m_ElementMaps.FindAll(elementMap => elementMap.actionId == actionId).ToArray();
		}

		public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
		{
			return GetElementMapsWithAction(actionId);
		}

		/// <summary>The binding of that id in this map, or null.</summary>
		public ActionElementMap GetElementMap(int elementMapId)
		{
			return m_ElementMaps.Find(elementMap => elementMap.id == elementMapId);
		}

		public bool ContainsElementMap(int elementMapId)
		{
			return GetElementMap(elementMapId) != null;
		}

		public bool DeleteElementMap(int elementMapId)
		{
			return m_ElementMaps.RemoveAll(elementMap => elementMap.id == elementMapId) > 0;
		}

		/// <summary>Rebinds the binding whose id the assignment names, or adds a new binding if this map has none of that id.</summary>
		public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment)
		{
			ActionElementMap elementMap = GetElementMap(elementAssignment.elementMapId);
			if (elementMap == null)
			{
				CreateElementMap(elementAssignment.elementIdentifierId, elementAssignment.actionId, elementAssignment.axisRange,
					elementAssignment.axisContribution, elementAssignment.keyboardKey, elementAssignment.modifierKeyFlags);
			}
			else
			{
				elementMap.Set(elementAssignment.elementIdentifierId, elementAssignment.actionId, elementAssignment.axisRange,
					elementAssignment.axisContribution, elementAssignment.keyboardKey, elementAssignment.modifierKeyFlags);
			}
			return true;
		}

		/// <summary>The bindings as XML: one element a binding, in order, each element named as its controller names it.</summary>
		public string ToXmlString()
		{
			XElement root = new XElement("ControllerMap");
			foreach (ActionElementMap elementMap in m_ElementMaps)
			{
				root.Add(new XElement("ActionElementMap",
					new XAttribute("actionId", elementMap.actionId),
					new XAttribute("elementIdentifierName", elementMap.elementIdentifierName ?? string.Empty),
					new XAttribute("axisRange", elementMap.axisRange),
					new XAttribute("axisContribution", elementMap.axisContribution),
					new XAttribute("keyCode", (int)elementMap.keyCode),
					new XAttribute("modifierKeyFlags", (int)elementMap.modifierKeyFlags)));
			}
			return root.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>Replaces the bindings with those of a string made by ToXmlString.</summary>
		internal void LoadXml(string xmlString)
		{
			XElement root = XElement.Parse(xmlString);
			Clear();
			foreach (XElement element in root.Elements("ActionElementMap"))
			{
				CreateElementMap(controller.GetElementId((string)element.Attribute("elementIdentifierName")),
					int.Parse((string)element.Attribute("actionId"), CultureInfo.InvariantCulture),
					(AxisRange)Enum.Parse(typeof(AxisRange), (string)element.Attribute("axisRange")),
					(Pole)Enum.Parse(typeof(Pole), (string)element.Attribute("axisContribution")),
					(KeyCode)int.Parse((string)element.Attribute("keyCode"), CultureInfo.InvariantCulture),
					(ModifierKeyFlags)int.Parse((string)element.Attribute("modifierKeyFlags"), CultureInfo.InvariantCulture));
			}
		}

		internal void Clear()
		{
			m_ElementMaps.Clear();
		}

		internal ActionElementMap CreateElementMap(int elementIdentifierId, int actionId, AxisRange axisRange, Pole axisContribution, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
		{
			ActionElementMap elementMap = new ActionElementMap(this);
			elementMap.Set(elementIdentifierId, actionId, axisRange, axisContribution, keyCode, modifierKeyFlags);
			m_ElementMaps.Add(elementMap);
			return elementMap;
		}

		/// <summary>The bindings of this element, but the one given.</summary>
		internal List<ActionElementMap> GetElementMapsWithElement(int elementIdentifierId, ActionElementMap except)
		{
			return m_ElementMaps.FindAll(elementMap => elementMap.elementIdentifierId == elementIdentifierId && elementMap != except);
		}
	}

	/// <summary>One binding in a ControllerMap: an element of the controller to an action, with the pole it gives an axis.</summary>
	public class ActionElementMap
	{
		private static int s_NextId = 1;

		public int id { get; private set; }

		public ControllerMap controllerMap { get; private set; }

		public int actionId { get; private set; }

		public int elementIdentifierId { get; private set; }

		public string elementIdentifierName { get; private set; }

		public AxisRange axisRange { get; private set; }

		public Pole axisContribution { get; private set; }

		public KeyCode keyCode { get; private set; }

		public ModifierKeyFlags modifierKeyFlags { get; private set; }

		internal ActionElementMap(ControllerMap controllerMap)
		{
			id = s_NextId++;
			this.controllerMap = controllerMap;
		}

		/// <summary>A copy of every value, id and map included; the copy belongs to no map's list.</summary>
		public ActionElementMap(ActionElementMap source)
		{
			id = source.id;
			controllerMap = source.controllerMap;
			actionId = source.actionId;
			elementIdentifierId = source.elementIdentifierId;
			elementIdentifierName = source.elementIdentifierName;
			axisRange = source.axisRange;
			axisContribution = source.axisContribution;
			keyCode = source.keyCode;
			modifierKeyFlags = source.modifierKeyFlags;
		}

		/// <summary>
		/// Whether a UI field for this part of an action shows this binding: a full axis field shows
		/// full axis bindings, a positive or negative field the bindings of that pole.
		/// </summary>
		public bool ShowInField(AxisRange fieldAxisRange)
		{
			if (fieldAxisRange == AxisRange.Full)
			{
				return axisRange == AxisRange.Full;
			}
			return axisRange != AxisRange.Full && axisContribution == (fieldAxisRange == AxisRange.Negative ? Pole.Negative : Pole.Positive);
		}

		internal void Set(int elementIdentifierId, int actionId, AxisRange axisRange, Pole axisContribution, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags)
		{
			this.elementIdentifierId = elementIdentifierId;
			elementIdentifierName = controllerMap.controller.GetElementName(elementIdentifierId);
			this.actionId = actionId;
			this.axisRange = axisRange;
			this.axisContribution = axisContribution;
			this.keyCode = keyCode;
			this.modifierKeyFlags = modifierKeyFlags;
		}
	}

	public enum ElementAssignmentType
	{
		Button,
		FullAxis
	}

	[Flags]
	public enum ModifierKeyFlags
	{
	}

	/// <summary>What to bind in a ControllerMap; an elementMapId of -1 names no binding, so a new one is made.</summary>
	public struct ElementAssignment
	{
		public ElementAssignmentType type;
		public int elementMapId;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;

		public static ElementAssignment CompleteAssignment(ElementAssignmentType type, int elementIdentifierId, AxisRange axisRange,
			KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId = -1)
		{
			ElementAssignment assignment = new ElementAssignment();
			assignment.type = type;
			assignment.elementMapId = elementMapId;
			assignment.elementIdentifierId = elementIdentifierId;
			assignment.axisRange = axisRange;
			assignment.keyboardKey = keyboardKey;
			assignment.modifierKeyFlags = modifierKeyFlags;
			assignment.actionId = actionId;
			assignment.axisContribution = axisContribution;
			assignment.invert = invert;
			return assignment;
		}
	}
}
