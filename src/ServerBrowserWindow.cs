using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main-menu server browser. Opening it asks the ServerManager for a fresh Steam server list;
/// each response redraws the rows. After the list query completes, the window crawls the servers
/// one at a time for their rules (wipe times, reported players, queue size). A double click on a
/// row, or ConnectSelected, joins the selected server.
/// </summary>
public class ServerBrowserWindow : SimpleWindow<ServerBrowserWindow>
{
	/// <summary>
	/// Row template, cloned once per listed server under ListContainer.
	/// </summary>
	public ServerListEntry EntryPrefab;

	public RectTransform ListContainer;

	private readonly List<ServerListEntry> _rows = new List<ServerListEntry>();

	private ServerListEntry _selected;

	/// <summary>
	/// Index of the server whose rules were last requested; -1 before the first.
	/// </summary>
	private int _crawlIndex = -1;

	private bool _crawling;

	protected override void OnOpen()
	{
		RefreshServers();
	}

	protected override void OnClose()
	{
		CancelServerRefresh();
	}

	/// <summary>
	/// Starts a new Steam query; rows are redrawn as responses arrive.
	/// </summary>
	public void RefreshServers()
	{
		CancelServerRefresh();
		Singleton<ServerManager>.Instance.RefreshAllServersAsync();
	}

	/// <summary>
	/// Stops the running list query and rules crawl, e.g. when connecting to a server.
	/// </summary>
	public void CancelServerRefresh()
	{
		_crawling = false;
		_crawlIndex = -1;
		if (Singleton<ServerManager>.HasInstance())
		{
			Singleton<ServerManager>.Instance.CancelServerRefresh();
		}
	}

	/// <summary>
	/// Binds one row per server in the manager's current (sorted) order, reusing rows and hiding
	/// the surplus.
	/// </summary>
	public void RefreshUI()
	{
		if (!Singleton<ServerManager>.HasInstance())
		{
			return;
		}
		List<IServerListEntry> servers = Singleton<ServerManager>.Instance.GetServerList();
		if (servers == null)
		{
			return;
		}
		for (int i = 0; i < servers.Count; i++)
		{
			ServerListEntry row = GetRow(i);
			if (row == null)
			{
				break;
			}
			row.gameObject.SetActive(true);
			row.transform.SetSiblingIndex(i);
			row.Init(servers[i]);
		}
		for (int i = servers.Count; i < _rows.Count; i++)
		{
			if (_rows[i] == _selected)
			{
				_selected.SetInactive();
				_selected = null;
			}
			_rows[i].gameObject.SetActive(false);
		}
	}

	private ServerListEntry GetRow(int index)
	{
		while (_rows.Count <= index)
		{
			if (EntryPrefab == null || ListContainer == null)
			{
				return null;
			}
			ServerListEntry row = Instantiate(EntryPrefab, ListContainer, false);
			_rows.Add(row);
		}
		return _rows[index];
	}

	/// <summary>
	/// Called when the Steam list query has finished: redraws and starts the rules crawl from the
	/// first server.
	/// </summary>
	public void OnServerRefreshCompleted()
	{
		RefreshUI();
		_crawlIndex = -1;
		_crawling = true;
		CrawlMoveNext();
	}

	/// <summary>
	/// Requests the rules of the next server in the list; called again by the ServerManager when
	/// that request responds or fails. Ends after the last server.
	/// </summary>
	public void CrawlMoveNext()
	{
		if (!_crawling || !Singleton<ServerManager>.HasInstance())
		{
			return;
		}
		List<IServerListEntry> servers = Singleton<ServerManager>.Instance.GetServerList();
		_crawlIndex++;
		if (servers == null || _crawlIndex >= servers.Count)
		{
			_crawling = false;
			RefreshUI();
			return;
		}
		Singleton<ServerManager>.Instance.RefreshServerRules(servers[_crawlIndex]);
	}

	/// <summary>
	/// Marks the row as the selected one (the previous one is deselected).
	/// </summary>
	public void SetActiveServerListEntry(ServerListEntry entry)
	{
		if (_selected != null && _selected != entry)
		{
			_selected.SetInactive();
		}
		_selected = entry;
		if (_selected != null)
		{
			_selected.SetActive();
		}
	}

	/// <summary>
	/// Connects to the selected server's connection address ("ip:port").
	/// </summary>
	public void ConnectSelected()
	{
		if (_selected == null || _selected.Game == null || !_selected.Game.IsValid())
		{
			return;
		}
		string address = _selected.Game.GetConnectionAddressString();
		int colon = address.LastIndexOf(':');
		int port;
		if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
		{
			Debug.LogError("Invalid server address " + address);
			return;
		}
		Singleton<GameManager>.Instance.Connect(address.Substring(0, colon), port);
	}
}
