// Stand-in for Rewired Player/ReInput (input library): there is no input device, so buttons read false, axes 0,
// polls find nothing and registered input-event delegates are kept but never raised.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public struct ControllerPollingInfo
	{
		public bool success;
		public int elementIdentifierId;
		public string elementIdentifierName;
		public KeyCode keyboardKey;
	}

	public class Controller
	{
		public ControllerType type;
		internal Controller(ControllerType type) { this.type = type; }
	}

	public class Keyboard : Controller
	{
		internal Keyboard() : base(ControllerType.Keyboard) { }
		public ControllerPollingInfo PollForFirstKey() { return new ControllerPollingInfo(); }
	}

	public class Mouse : Controller
	{
		internal Mouse() : base(ControllerType.Mouse) { }
		public ControllerPollingInfo PollForFirstButton() { return new ControllerPollingInfo(); }
	}

	public class KeyboardMapSaveData
	{
		public KeyboardMap keyboardMap;
	}

	public class MouseMapSaveData
	{
		public MouseMap mouseMap;
		public T GetMap<T>() where T : ControllerMap { return mouseMap as T; }
	}

	public class PlayerSaveData
	{
		public KeyboardMapSaveData[] keyboardMapSaveData;
		public MouseMapSaveData[] mouseMapSaveData;
	}

	public class Player
	{
		private readonly List<Tuple<Action<InputActionEventData>, UpdateLoopType, InputActionEventType, string>> _delegates = new List<Tuple<Action<InputActionEventData>, UpdateLoopType, InputActionEventType, string>>();

		public readonly int id;
		public bool isPlaying = true;
		public readonly ControllerHelper controllers;

		internal Player(int id)
		{
			this.id = id;
			controllers = new ControllerHelper();
		}

		public bool GetButton(string actionName) { return false; }
		public float GetAxis(string actionName) { return 0f; }

		public void AddInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName)
		{
			_delegates.Add(Tuple.Create(callback, updateLoop, eventType, actionName));
		}

		public void RemoveInputEventDelegate(Action<InputActionEventData> callback, UpdateLoopType updateLoop, InputActionEventType eventType, string actionName)
		{
			_delegates.Remove(Tuple.Create(callback, updateLoop, eventType, actionName));
		}

		/// <summary>
		/// userAssignableMapsOnly is ignored here, so every keyboard and mouse map goes in, whereas
		/// Rewired keeps only user-assignable maps when it is true.
		/// </summary>
		public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
		{
			return new PlayerSaveData
			{
				keyboardMapSaveData = controllers.maps.Maps.OfType<KeyboardMap>().Select(m => new KeyboardMapSaveData { keyboardMap = m }).ToArray(),
				mouseMapSaveData = controllers.maps.Maps.OfType<MouseMap>().Select(m => new MouseMapSaveData { mouseMap = m }).ToArray()
			};
		}

		public class ControllerHelper
		{
			public readonly MapHelper maps = new MapHelper();
			public Keyboard Keyboard { get { return ReInput.controllers.Keyboard; } }
			public Mouse Mouse { get { return ReInput.controllers.Mouse; } }

			public class MapHelper
			{
				internal readonly List<ControllerMap> Maps = new List<ControllerMap>();

				internal MapHelper()
				{
					LoadDefaultMaps(ControllerType.Keyboard);
					LoadDefaultMaps(ControllerType.Mouse);
				}

				/// <summary>
				/// controllerId is ignored here, and only one map per controller type is kept;
				/// Rewired attaches the map to the controller that id names.
				/// </summary>
				public void AddMap(ControllerType controllerType, int controllerId, ControllerMap map)
				{
					if (map == null) return;
					Maps.RemoveAll(m => m.controllerType == controllerType);
					Maps.Add(map);
				}

				// The defaults are the configured maps, and none are configured: an empty map per controller.
				public void LoadDefaultMaps(ControllerType controllerType)
				{
					AddMap(controllerType, 0, ControllerMap.CreateFromXml(controllerType, null));
				}

				public void SetAllMapsEnabled(bool state)
				{
					foreach (var m in Maps) m.enabled = state;
				}

				public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName, bool skipDisabledMaps)
				{
					var action = ReInput.mapping.GetAction(actionName);
					if (action == null) return Enumerable.Empty<ActionElementMap>();
					return Maps.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.AllMaps).Where(e => e.actionId == action.id && e.elementType == ControllerElementType.Button);
				}
			}
		}
	}

	public static class ReInput
	{
		private static readonly List<Player> _players = new List<Player> { new Player(0) };

		public static readonly PlayerHelper players = new PlayerHelper();
		public static readonly ControllerHelper controllers = new ControllerHelper();
		public static readonly MappingHelper mapping = new MappingHelper();

		public class PlayerHelper
		{
			/// <summary>
			/// Only player 0 exists here, so any other id gives null.
			/// </summary>
			public Player GetPlayer(int playerId) { return playerId >= 0 && playerId < _players.Count ? _players[playerId] : null; }
		}

		public class ControllerHelper
		{
			public readonly Keyboard Keyboard = new Keyboard();
			public readonly Mouse Mouse = new Mouse();
		}

		public class MappingHelper
		{
			private readonly List<InputAction> _actions = new List<InputAction>();
			private readonly InputBehavior _behavior = new InputBehavior();

			public IList<InputAction> Actions { get { return _actions; } }
			public InputAction GetAction(int actionId) { return _actions.FirstOrDefault(a => a.id == actionId); }
			public InputAction GetAction(string actionName) { return _actions.FirstOrDefault(a => a.name == actionName); }
			public InputBehavior GetInputBehavior(int playerId, int behaviorId) { return _behavior; }

			/// <summary>
			/// categoryId and layoutId are ignored and the map is always empty here, whereas
			/// Rewired copies the configured map for that category and layout.
			/// </summary>
			public ControllerMap GetControllerMapInstance(Controller controller, int categoryId, int layoutId)
			{
				return ControllerMap.CreateFromXml(controller.type, null);
			}
		}
	}
}
