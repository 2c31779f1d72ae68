/*
 * Runs the local player's HUD windows: the character (inventory) window, one tracked interaction
 * window with its storage, chat and the expanded map. Start works only on the owning client, since
 * other copies destroy the component, and it hooks respawn events and binds the Inventory and Menu
 * input actions, which open or close windows. Interaction windows report their opening and closing
 * through InteractionWindowOpened and InteractionWindowClosed, which record the window and its
 * storage so GetAutoMoveTarget can choose where a quick-moved item goes. Update records whether
 * any window has focus, and OnMenuActionPressed reads that record to decide whether to close
 * everything.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class PlayerHudManager : HurtMonoBehavior
{
	/// <summary>
	/// Kept so OnDestroy tears down the same bindings that Start set up.
	/// </summary>
	private List<InputBinding> _inputBindings;
	private IInteractionWindow _interactionWindow;
	private EntityStats _entityStats;
	/// <summary>
	/// The player's own inventory on this GameObject; GetAutoMoveTarget compares against it to tell
	/// backpack moves from moves out of another container.
	/// </summary>
	private Inventory _backpackStorage;
	/// <summary>
	/// Storage of the tracked interaction window, or null when none is open or when that window's
	/// storage is the backpack itself.
	/// </summary>
	private Inventory _interactionStorage;
	private Player _currentPlayerInput;
	/// <summary>
	/// Focus state found by the last RefreshFocusState call; OnMenuActionPressed reads it.
	/// </summary>
	private bool _lastHudFocusState;
	private const float NonInteractionTimeout = 0.1f;
	/// <summary>
	/// RefreshFocusState resets this to NonInteractionTimeout whenever the focus state flips, then
	/// lowers it by each frame's delta time.
	/// </summary>
	private float _nonInteractionTimer = NonInteractionTimeout;

	/// <summary>
	/// These window properties ask WindowManager on each access and cache nothing.
	/// </summary>
	private CharacterWindow CharacterWindow
	{
		get { return WindowManager.GetWindow<CharacterWindow>(); }
	}

	private ConsoleUIManager ConsoleManager
	{
		get { return WindowManager.GetWindow<ConsoleUIManager>(); }
	}

	private ChatWindow ChatWindow
	{
		get { return WindowManager.GetWindow<ChatWindow>(); }
	}

	/// <summary>
	/// Makes this object the GameManager's focused player; ToggleInventory and
	/// InteractionWindowClosed later go through the cached reference cache set here.
	/// </summary>
	private void OnNetInstantiate()
	{
		Singleton<GameManager>.Instance.FocusedPlayer = gameObject;
		Singleton<GameManager>.Instance.FocusedPlayerReferenceCache = gameObject.GetComponent<EntityReferenceCache>();
		Singleton<CrosshairManager>.Instance.ResetToDefault();
	}

	private void Start()
	{
		// Copies not owned by this client remove the component, so only the local player's HUD
		// reacts to input and stat events.
		if (!networkView.isMine)
		{
			Destroy(this);
			return;
		}

		_backpackStorage = GetComponent<Inventory>();
		_entityStats = GetComponent<EntityStats>();
		_entityStats.OnEventPublished += EntityStatsOnOnEventPublished;
		Singleton<Hotbar>.Instance.InitPanel(gameObject);

		_inputBindings = new List<InputBinding>
			{
				new InputBinding("Inventory", OnInventoryActionPressed),
				new InputBinding("Menu", OnMenuActionPressed),
			};

		InputUtilites.SetupBindings(_inputBindings);
	}

	private void OnMenuActionPressed(InputActionEventData obj)
	{
		// Acts only when a HUD window had focus at the last refresh and the menu itself is not
		// focused; otherwise the press does nothing here.
		if (_lastHudFocusState && !Singleton<UIFocusManager>.Instance.MenuFocused)
		{
			CloseAll(true);
		}
	}

	private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
	{
		// Only events that carry an event type are checked, and a respawn closes every window, the
		// character window included.
		var typeEvent = eventData as IEventTypeEventData;
		if (typeEvent != null)
		{
			if (typeEvent.EventType == EEntityEventType.Respawn)
			{
				CloseAll(true);
			}
		}
	}

	private void OnInventoryActionPressed(InputActionEventData inputActionEventData)
	{
		// While UI input is locked the key is ignored; exceptions from toggling are logged rather
		// than thrown out of the input callback.
		if (Singleton<UIFocusManager>.Instance.InputLocked) return;

		try
		{
			ToggleInventory();
		}
		catch (Exception e)
		{
			Debug.LogError("Exception in keypress stack " + e.Message + "\n" + e.StackTrace);
		}
	}

	private void Update()
	{
		RefreshFocusState();
	}

	/// <summary>
	/// Closes in turn the tracked interaction window, active chat, the character window (only when
	/// charWindow is true) and the map, which is collapsed only if it is active in the hierarchy
	/// and expanded.
	/// </summary>
	public void CloseAll(bool charWindow = true)
	{
		if (_interactionWindow != null && _interactionWindow.IsOpen)
		{
			_interactionWindow.Close();
		}

		if (ChatWindow.IsChatting)
		{
			ChatWindow.StopChatting();
		}

		if (CharacterWindow.IsOpen)
		{
			if (charWindow)
			{
				CharacterWindow.Close();
			}
		}

		var mapWindow = WindowManager.GetWindow<MapWindow>();
		if (mapWindow.gameObject.activeInHierarchy && mapWindow.Expanded)
		{
			mapWindow.Collapse();
		}
	}

	public void ToggleInventory()
	{
		// An open character window closes everything; otherwise it is opened and the focused
		// player's interact client is told to cast, which needs OnNetInstantiate to have set the
		// reference cache.
		if (CharacterWindow.IsOpen)
		{
			CloseAll(true);
		}
		else
		{
			OpenInventory();
			Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient.BlastCastClient();
		}
	}

	private void OpenInventory()
	{
		if (CharacterWindow.IsOpen) return;

		CharacterWindow.Open();
	}

	private void RefreshFocusState()
	{
		var newHudFocusState = WindowManager.AnyWindowsFocused();
		if (newHudFocusState != _lastHudFocusState)
		{
			_nonInteractionTimer = NonInteractionTimeout;
		}

		_lastHudFocusState = newHudFocusState;

		_nonInteractionTimer -= Time.deltaTime;
	}

	/// <summary>
	/// Storage equal to the backpack is stored as null, so GetAutoMoveTarget never treats the
	/// backpack as an outside container.
	/// </summary>
	public void InteractionWindowOpened(IInteractionWindow window, Inventory interactionStorage)
	{
		if (interactionStorage != _backpackStorage)
		{
			_interactionStorage = interactionStorage;
		}
		else
		{
			_interactionStorage = null;
		}

		_interactionWindow = window;
		// Refreshed at once so the focus state covers the new window before the next Update.
		RefreshFocusState();

		if (window.RequiresInventory())
		{
			OpenInventory();
		}
	}

	public void InteractionWindowClosed(IInteractionWindow window)
	{
		// A close from a window other than the tracked one leaves the tracked window and storage
		// in place.
		if (window == _interactionWindow)
		{
			_interactionWindow = null;
			_interactionStorage = null;
		}

		// Handcrafting is restarted whenever the tab manager is active, whichever window closed.
		if (Singleton<InteractionTabManager>.Instance.isActiveAndEnabled)
		{
			Singleton<GameManager>.Instance.FocusedPlayerReferenceCache.InteractClient.GoGoHandcrafting();
		}
	}

	/// <summary>
	/// Picks the target inventory and inclusive slot range for a quick move from the given slot; it
	/// returns false only for a negative backpack slot with neither the character window nor
	/// interaction storage open.
	/// </summary>
	public bool GetAutoMoveTarget(Inventory source, int slotNumber, out Inventory target, out int minSlot, out int maxSlot)
	{
		if (source == _backpackStorage)
		{
			if (slotNumber < 0)
			{
				if (CharacterWindow.IsOpen)
				{
					target = source;
					minSlot = PlayerInventory.InventoryStartSlot;
					maxSlot = source.Capacity - 1;
				}
				else if (_interactionWindow != null && _interactionStorage != null)
				{
					target = _interactionStorage;
					minSlot = 0;
					maxSlot = _interactionStorage.Capacity - 1;
				}
				else if (CharacterWindow.IsOpen)
				{
					target = source;
					minSlot = PlayerInventory.GearStartSlot;
					maxSlot = PlayerInventory.GearEndSlot;
				}
				else
				{
					target = null;
					minSlot = 0;
					maxSlot = 0;
					return false;
				}

				return true;
			}

			// Example: a backpack slot below InventoryStartSlot moves to
			// InventoryStartSlot..Capacity-1 while the character window is open, else to
			// 0..HotbarEndSlot.
			if (slotNumber < PlayerInventory.InventoryStartSlot)
			{
				if (CharacterWindow.IsOpen)
				{
					target = source;
					minSlot = PlayerInventory.InventoryStartSlot;
					maxSlot = source.Capacity - 1;
				}
				else
				{
					target = source;
					minSlot = 0;
					maxSlot = PlayerInventory.HotbarEndSlot;
				}

				return true;
			}

			// Other backpack slots go to the interaction storage first, then to gear slots, then
			// to the hotbar.
			if (_interactionWindow != null && _interactionStorage != null)
			{
				var restriction = _interactionStorage.AutomoveRestriction;
				// A non-zero restriction gives its X..Y as the slot range; Coord.Zero means the
				// whole container.
				if (restriction != Coord.Zero)
				{
					minSlot = restriction.X;
					maxSlot = restriction.Y;
					target = _interactionStorage;
				}
				else
				{
					target = _interactionStorage;
					minSlot = 0;
					maxSlot = _interactionStorage.Capacity - 1;
				}
			}
			else if (CharacterWindow.IsOpen)
			{
				target = source;
				minSlot = PlayerInventory.GearStartSlot;
				maxSlot = PlayerInventory.GearEndSlot;
			}
			else
			{
				target = source;
				minSlot = 0;
				maxSlot = PlayerInventory.HotbarEndSlot;
			}

			return true;
		}

		// Items from any other container always go back into the backpack.
		if (CharacterWindow.IsOpen)
		{
			target = _backpackStorage;
			minSlot = PlayerInventory.InventoryStartSlot;
			maxSlot = _backpackStorage.Capacity - 1;
		}
		else
		{
			target = _backpackStorage;
			minSlot = 0;
			maxSlot = PlayerInventory.HotbarEndSlot;
		}

		return true;
	}

	public void OnDestroy()
	{
		InputUtilites.TeardownBindings(_inputBindings);
	}
}
