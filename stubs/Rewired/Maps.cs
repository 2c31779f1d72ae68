// Stand-in for Rewired (input library) actions and controller maps: element maps are kept in a list and
// round-trip through ToXmlString/CreateFromXml; no actions are configured, so lists start empty.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Rewired
{
	public class InputAction
	{
		public int id;
		public string name;
		public string descriptiveName;
		public InputActionType type;
		public bool userAssignable;
	}

	public class ActionElementMap
	{
		public int id;
		public int actionId;
		public int elementIdentifierId;
		public string elementIdentifierName;
		public ControllerElementType elementType;
		public AxisRange axisRange;
		public KeyCode keyCode;
		public ModifierKeyFlags modifierKeyFlags;
		public Pole axisContribution;
		public bool invert;
	}

	public struct ElementAssignment
	{
		public ControllerType controllerType;
		public ControllerElementType elementType;
		public int elementIdentifierId;
		public AxisRange axisRange;
		public KeyCode keyboardKey;
		public ModifierKeyFlags modifierKeyFlags;
		public int actionId;
		public Pole axisContribution;
		public bool invert;
		public int elementMapId;

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert)
			: this(controllerType, elementType, elementIdentifierId, axisRange, keyCode, modifierKeyFlags, actionId, axisContribution, invert, -1)
		{
		}

		public ElementAssignment(ControllerType controllerType, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange, KeyCode keyCode, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
		{
			this.controllerType = controllerType;
			this.elementType = elementType;
			this.elementIdentifierId = elementIdentifierId;
			this.axisRange = axisRange;
			keyboardKey = keyCode;
			this.modifierKeyFlags = modifierKeyFlags;
			this.actionId = actionId;
			this.axisContribution = axisContribution;
			this.invert = invert;
			this.elementMapId = elementMapId;
		}
	}

	public class ControllerMap
	{
		private static int _nextMapId = 1;
		private readonly List<ActionElementMap> _maps = new List<ActionElementMap>();
		private int _nextElementMapId = 1;

		public int id;
		public ControllerType controllerType;
		public bool enabled = true;

		public ControllerMap() { id = _nextMapId++; }

		public IList<ActionElementMap> AllMaps { get { return _maps; } }

		public bool ContainsAction(int actionId) { return _maps.Any(m => m.actionId == actionId); }

		public ActionElementMap GetFirstElementMapWithAction(int actionId) { return _maps.FirstOrDefault(m => m.actionId == actionId); }

		public bool DoesElementAssignmentConflict(ActionElementMap map)
		{
			return _maps.Any(m => m.actionId != map.actionId && m.elementIdentifierId == map.elementIdentifierId && m.keyCode == map.keyCode && m.modifierKeyFlags == map.modifierKeyFlags);
		}

		/// <summary>
		/// Always returns true and adds the map as given, whereas Rewired's version reports false
		/// when the map cannot be created.
		/// </summary>
		public bool CreateElementMap(ElementAssignment a)
		{
			_maps.Add(FromAssignment(a, _nextElementMapId++));
			return true;
		}

		public bool ReplaceOrCreateElementMap(ElementAssignment a)
		{
			int index = _maps.FindIndex(m => m.id == a.elementMapId);
			if (index < 0)
			{
				return CreateElementMap(a);
			}
			_maps[index] = FromAssignment(a, a.elementMapId);
			return true;
		}

		public bool DeleteElementMap(int elementMapId) { return _maps.RemoveAll(m => m.id == elementMapId) > 0; }

		private static ActionElementMap FromAssignment(ElementAssignment a, int mapId)
		{
			// elementIdentifierName is the KeyCode's name here, even for mouse or joystick
			// elements, while Rewired takes the element's own name from the controller.
			return new ActionElementMap
			{
				id = mapId, actionId = a.actionId, elementIdentifierId = a.elementIdentifierId, elementIdentifierName = a.keyboardKey.ToString(),
				elementType = a.elementType, axisRange = a.axisRange, keyCode = a.keyboardKey, modifierKeyFlags = a.modifierKeyFlags,
				axisContribution = a.axisContribution, invert = a.invert
			};
		}

		public string ToXmlString()
		{
			return new XElement("ControllerMap", new XAttribute("type", controllerType),
				_maps.Select(m => new XElement("ActionElementMap",
					new XAttribute("actionId", m.actionId), new XAttribute("elementIdentifierId", m.elementIdentifierId),
					new XAttribute("elementType", m.elementType), new XAttribute("axisRange", m.axisRange),
					new XAttribute("keyCode", (int)m.keyCode), new XAttribute("modifierKeyFlags", m.modifierKeyFlags),
					new XAttribute("axisContribution", m.axisContribution), new XAttribute("invert", m.invert)))).ToString();
		}

		public static ControllerMap CreateFromXml(ControllerType controllerType, string xml)
		{
			ControllerMap map = controllerType == ControllerType.Keyboard ? new KeyboardMap() : controllerType == ControllerType.Mouse ? (ControllerMap)new MouseMap() : new ControllerMap();
			map.controllerType = controllerType;
			if (string.IsNullOrEmpty(xml))
			{
				return map;
			}
			try
			{
				foreach (var e in XElement.Parse(xml).Elements("ActionElementMap"))
				{
					map.CreateElementMap(new ElementAssignment(controllerType,
						(ControllerElementType)System.Enum.Parse(typeof(ControllerElementType), (string)e.Attribute("elementType")),
						(int)e.Attribute("elementIdentifierId"),
						(AxisRange)System.Enum.Parse(typeof(AxisRange), (string)e.Attribute("axisRange")),
						(KeyCode)(int)e.Attribute("keyCode"),
						(ModifierKeyFlags)System.Enum.Parse(typeof(ModifierKeyFlags), (string)e.Attribute("modifierKeyFlags")),
						(int)e.Attribute("actionId"),
						(Pole)System.Enum.Parse(typeof(Pole), (string)e.Attribute("axisContribution")),
						(bool)e.Attribute("invert")));
				}
			}
			catch (System.Exception)
			{
				return null;
			}
			return map;
		}
	}

	public class KeyboardMap : ControllerMap
	{
		public KeyboardMap() { controllerType = ControllerType.Keyboard; }
	}

	public class MouseMap : ControllerMap
	{
		public MouseMap() { controllerType = ControllerType.Mouse; }
	}

	public class InputBehavior
	{
		public float mouseXYAxisSensitivity = 1f;

		/// <summary>
		/// Only mouseXYAxisSensitivity is written and read in this stub; Rewired's InputBehavior
		/// carries further settings that its XML also round-trips.
		/// </summary>
		public string ToXmlString()
		{
			return new XElement("InputBehavior", new XAttribute("mouseXYAxisSensitivity", mouseXYAxisSensitivity)).ToString();
		}

		public bool ImportXmlString(string xml)
		{
			try
			{
				var attr = XElement.Parse(xml).Attribute("mouseXYAxisSensitivity");
				if (attr == null) return false;
				mouseXYAxisSensitivity = (float)attr;
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}
	}
}
