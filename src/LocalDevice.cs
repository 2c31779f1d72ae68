using UnityEngine;

/// <summary>
/// A client-only usable "device" that has no world object or network view: using it opens the
/// window made from InterfacePrefab (handcrafting, clans, item inspection), ending use closes it.
/// It gets no touch events and no multitouch tab.
/// </summary>
public class LocalDevice : MonoBehaviour, IUsableClient
{
	/// <summary>
	/// Window prefab; resolved to its instantiated window the first time it is used.
	/// </summary>
	public GameObject InterfacePrefab;

	public Sprite Icon;

	[LocalizationKey]
	public string NameKey;

	public bool IsHoldToUse;

	private ISimpleWindow _window;

	private WorldItemInteractClient _localUser;

	private readonly InteractionDisplayData _displayData = new InteractionDisplayData();

	private ISimpleWindow GetWindow()
	{
		if (_window == null && InterfacePrefab != null)
		{
			GameObject instance = WindowManager.ResolveWindowFromPrefab(InterfacePrefab);
			if (instance == null)
			{
				instance = InterfacePrefab;
			}
			_window = instance.GetComponentByInterface<ISimpleWindow>();
			if (_window == null)
			{
				Debug.LogError("No window found on interface prefab of local device " + name, this);
			}
		}
		return _window;
	}

	public InteractionDisplayData GetDisplayData()
	{
		return _displayData;
	}

	public void StartTouchClient()
	{
	}

	public void EndTouchClient()
	{
	}

	public void StartUse(WorldItemInteractClient usedBy, bool runServerBlastCast)
	{
		_localUser = usedBy;
		ISimpleWindow window = GetWindow();
		if (window != null)
		{
			window.Open();
		}
	}

	public void EndUse(WorldItemInteractClient usedBy)
	{
		ISimpleWindow window = GetWindow();
		if (window != null)
		{
			window.Close();
		}
		_localUser = null;
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public bool HoldToUse()
	{
		return IsHoldToUse;
	}

	public void ClientCloseInteraction()
	{
		if (_localUser != null)
		{
			_localUser.EndUse();
		}
	}

	public bool IsActive()
	{
		return isActiveAndEnabled;
	}

	public bool HasInterface()
	{
		return InterfacePrefab != null;
	}

	/// <summary>
	/// Local devices have no network view; 0 sorts them before networked devices.
	/// </summary>
	public int GetViewId()
	{
		return 0;
	}

	public Sprite GetIcon()
	{
		return Icon;
	}

	public string GetNameKey()
	{
		return NameKey;
	}
}
