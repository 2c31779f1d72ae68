using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The row of device tabs shown beside the character window: one tab per device the player is
/// touching (multitouch), plus a title that shows the hovered tab's name and otherwise the name of
/// the device in use.
/// </summary>
public class InteractionTabManager : Singleton<InteractionTabManager>
{
	/// <summary>
	/// Template cloned under TabContainer for each device.
	/// </summary>
	public InteractionTabButton TabPrefab;

	public RectTransform TabContainer;

	public Text Title;

	/// <summary>
	/// Title shown while no device is in use.
	/// </summary>
	[LocalizationKey]
	public string DefaultTitleKey;

	private readonly List<IUsableClient> _devices = new List<IUsableClient>();

	private readonly Dictionary<IUsableClient, InteractionTabButton> _tabs = new Dictionary<IUsableClient, InteractionTabButton>();

	private IUsableClient _selectedDevice;

	public bool IsActive { get; private set; }

	/// <summary>
	/// Shown while the character window is open.
	/// </summary>
	public void SetActive(bool active)
	{
		IsActive = active;
		if (TabContainer != null)
		{
			TabContainer.gameObject.SetActive(active);
		}
		SetTitleSelected();
	}

	public void AddDevice(IUsableClient device)
	{
		if (device.IsNullOrDestroyed() || _devices.Contains(device))
		{
			return;
		}
		_devices.Add(device);
		if (TabPrefab != null && TabContainer != null)
		{
			InteractionTabButton tab = Instantiate(TabPrefab, TabContainer, false);
			tab.gameObject.SetActive(true);
			tab.SetDevice(device);
			_tabs[device] = tab;
			SortTabs();
		}
		RefreshSelection();
	}

	public void RemoveDevice(IUsableClient device)
	{
		if (device == null || !_devices.Remove(device))
		{
			return;
		}
		InteractionTabButton tab;
		if (_tabs.TryGetValue(device, out tab))
		{
			_tabs.Remove(device);
			if (tab != null)
			{
				Destroy(tab.gameObject);
			}
		}
		if (_selectedDevice == device)
		{
			_selectedDevice = null;
		}
		RefreshSelection();
		SetTitleSelected();
	}

	/// <summary>
	/// The device now in use becomes the selected tab and the title.
	/// </summary>
	public void OnUseDevice(IUsableClient device)
	{
		_selectedDevice = device;
		RefreshSelection();
		SetTitleSelected();
	}

	public void SetTitleHover(string title)
	{
		if (Title != null)
		{
			Title.text = title;
		}
	}

	/// <summary>
	/// Restores the title to the device in use (or the default title).
	/// </summary>
	public void SetTitleSelected()
	{
		if (Title == null)
		{
			return;
		}
		string key = _selectedDevice.IsNullOrDestroyed() ? DefaultTitleKey : _selectedDevice.GetNameKey();
		Title.text = string.IsNullOrEmpty(key) ? string.Empty : LocalizationUtilities.TryTranslation(key).ToUpper();
	}

	/// <summary>
	/// Orders tabs by their UI priority (view id), so they keep a stable order.
	/// </summary>
	private void SortTabs()
	{
		var ordered = new List<InteractionTabButton>(_tabs.Values);
		ordered.Sort((a, b) => a.GetUIPriority().CompareTo(b.GetUIPriority()));
		for (int i = 0; i < ordered.Count; i++)
		{
			ordered[i].transform.SetSiblingIndex(i);
		}
	}

	private void RefreshSelection()
	{
		foreach (KeyValuePair<IUsableClient, InteractionTabButton> pair in _tabs)
		{
			if (pair.Value != null)
			{
				pair.Value.Invalidate(pair.Key == _selectedDevice);
			}
		}
	}
}
