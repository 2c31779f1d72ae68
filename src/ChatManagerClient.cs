/*
 * Holds the client's chat history and notifies listeners through OnChange whenever a message is
 * added or the history is cleared. Incoming server RPCs arrive in ReceiveChatMessage, which builds
 * a message object from a leading type byte. Outgoing chat, whispers and item pings go to the
 * server by RPC after an empty-text or zero-ID check. Two display flags are kept in PlayerPrefs,
 * and a local list of muted Steam IDs is kept in clientmutes.txt under the configuration path.
 * Start loads both, clears the history on game-state changes and tracks the chat-sound option.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

public class ChatManagerClient : Singleton<ChatManagerClient>
{
	public enum EChatMode
	{
		Global,
		Whisper
	}

	public UnityEvent OnChange;

	public List<IChatMessage> ChatHistory = new List<IChatMessage>();

	/// <summary>
	/// This stays false until OptionsManager first raises OnInvalidated. PlayClick plays nothing
	/// while it is false.
	/// </summary>
	private bool _chatSoundsEnabled;

	private HashSet<ulong> _clientSideMutes = new HashSet<ulong>();

	private bool __connectionMessagesDisabled;

	private bool __deathMessagesDisabled;

	public bool ConnectionMessagesDisabled
	{
		get
		{
			return __connectionMessagesDisabled;
		}
		set
		{
			__connectionMessagesDisabled = value;
			// Each set writes the preference, including the loads in Start, which write back the
			// value just read.
			PlayerPrefs.SetInt("ChatConnectionMessagesDisabled", __connectionMessagesDisabled ? 1 : 0);
		}
	}

	public bool DeathMessagesDisabled
	{
		get
		{
			return __deathMessagesDisabled;
		}
		set
		{
			__deathMessagesDisabled = value;
			PlayerPrefs.SetInt("ChatDeathMessagesDisabled", __deathMessagesDisabled ? 1 : 0);
		}
	}

	private void Start()
	{
		GameManager gameManager = Singleton<GameManager>.Instance;
		gameManager.OnGameStateChange = (GameManager.GameStateChangeEvent)Delegate.Combine(gameManager.OnGameStateChange, new GameManager.GameStateChangeEvent(OnGameStateChange));
		Singleton<OptionsManager>.Instance.OnInvalidated.AddListener(OnOptionsInvalidated);
		ConnectionMessagesDisabled = PlayerPrefs.GetInt("ChatConnectionMessagesDisabled", 0) == 1;
		DeathMessagesDisabled = PlayerPrefs.GetInt("ChatDeathMessagesDisabled", 0) == 1;
		LoadClientMutes();
	}

	private void LoadClientMutes()
	{
		// The file holds one decimal ID per line. Lines that fail to parse are logged and skipped,
		// and duplicate IDs collapse in the set.
		string path = GameManagerUtilities.GetConfigurationPath() + "clientmutes.txt";
		if (!File.Exists(path))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			ulong steamId;
			if (!ulong.TryParse(line, out steamId))
			{
				Debug.LogError("Failed to parse ClientMute entry: " + line);
			}
			else
			{
				_clientSideMutes.Add(steamId);
			}
		}
	}

	private void SaveClientMutes()
	{
		// An empty mute set deletes the file instead of writing an empty one, so LoadClientMutes
		// later finds no file and returns early.
		if (_clientSideMutes.Count == 0)
		{
			string emptyPath = GameManagerUtilities.GetConfigurationPath() + "clientmutes.txt";
			if (File.Exists(emptyPath))
			{
				File.Delete(emptyPath);
			}
			return;
		}
		string configurationPath = GameManagerUtilities.GetConfigurationPath();
		if (!Directory.Exists(configurationPath))
		{
			Directory.CreateDirectory(configurationPath);
		}
		string path = configurationPath + "clientmutes.txt";
		string[] lines = new string[_clientSideMutes.Count];
		int index = 0;
		// HashSet order is unspecified, so the order of lines in the file is not kept between
		// saves.
		foreach (ulong steamId in _clientSideMutes)
		{
			lines[index] = steamId.ToString();
			index++;
		}
		File.WriteAllLines(path, lines);
	}

	private void OnOptionsInvalidated(OptionsConfiguration config)
	{
		_chatSoundsEnabled = config.EnableChatSounds;
	}

	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		// Leaving ClientPlaying for any other state wipes the history and notifies listeners.
		if (newState != EGameState.ClientPlaying)
		{
			ClearChat();
		}
	}

	public void SendPlayerWhisper(ulong steamID, string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			RPC("SendPlayerWhisper", uLink.RPCMode.Server, steamID, text);
		}
	}

	public void SendPlayerMessage(string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			RPC("SendPlayerMessage", uLink.RPCMode.Server, text);
		}
	}

	public void SendItemPing(int itemId)
	{
		// An item ID of 0 is never sent to the server.
		if (itemId != 0)
		{
			RPC("SendPlayerItemPing", uLink.RPCMode.Server, itemId);
		}
	}

	[uLink.RPC]
	public void ReceiveChatMessage(uLink.BitStream stream)
	{
		// The first byte selects the message class, and that class's Deserialize reads the rest of
		// the stream. A byte with no case here leaves chatMessage null, so the message is logged
		// and dropped.
		EChatMessageType messageType = (EChatMessageType)stream.ReadByte();
		IChatMessage chatMessage = null;
		switch (messageType)
		{
		case EChatMessageType.PlayerMessage:
			chatMessage = new PlayerChatMessage();
			break;
		case EChatMessageType.ServerAnnouncement:
			chatMessage = new ServerChatMessage();
			break;
		case EChatMessageType.PlayerDeath:
			chatMessage = new PlayerDeathMessage();
			break;
		case EChatMessageType.PlayerConnection:
			chatMessage = new PlayerConnectionMessage();
			break;
		case EChatMessageType.PlayerDisconnection:
			chatMessage = new PlayerDisconnectionMessage();
			break;
		case EChatMessageType.ItemPing:
			chatMessage = new ItemPingMessage();
			break;
		case EChatMessageType.LocalizedChatMessage:
			chatMessage = new LocalizedChatMessage();
			break;
		}
		if (chatMessage == null)
		{
			Debug.LogError("Failed to deserialize chat message!");
			return;
		}
		chatMessage.Deserialize(stream);
		ChatHistory.Add(chatMessage);
		OnChange.Invoke();
	}

	/// <summary>
	/// Adds a locally built message without any network round trip. Mute and Unmute use it to post
	/// their yellow notices.
	/// </summary>
	public void ReceiveChatMessageExplicit(IChatMessage message)
	{
		ChatHistory.Add(message);
		OnChange.Invoke();
	}

	public void ClearChat()
	{
		ChatHistory.Clear();
		OnChange.Invoke();
	}

	public void PlayClick()
	{
		if (_chatSoundsEnabled)
		{
			Singleton<UIReferenceTracker>.Instance.Click();
		}
	}

	public void Mute(ulong steamID)
	{
		if (steamID == Singleton<SteamworksManagerClient>.Instance.GetSteamId().m_SteamID)
		{
			ReceiveChatMessageExplicit(new ServerChatMessage("You cannot mute yourself", Color.yellow, true));
		}
		else if (_clientSideMutes.Contains(steamID))
		{
			ReceiveChatMessageExplicit(new ServerChatMessage(steamID + " is already muted", Color.yellow, true));
		}
		else
		{
			_clientSideMutes.Add(steamID);
			SaveClientMutes();
			ReceiveChatMessageExplicit(new ServerChatMessage(string.Format("Muted {0}", steamID), Color.yellow, true));
		}
	}

	public void Unmute(ulong steamID)
	{
		if (steamID == Singleton<SteamworksManagerClient>.Instance.GetSteamId().m_SteamID)
		{
			ReceiveChatMessageExplicit(new ServerChatMessage("You cannot mute yourself", Color.yellow, true));
			return;
		}
		// Remove does nothing for an ID that is not in the set, but the file is still rewritten
		// and the "Unmuted" notice still shown.
		_clientSideMutes.Remove(steamID);
		SaveClientMutes();
		ReceiveChatMessageExplicit(new ServerChatMessage(string.Format("Unmuted {0}", steamID), Color.yellow, true));
	}

	/// <summary>
	/// Reads only the local set. Nothing in this class sends it to the server.
	/// </summary>
	public bool IsMuted(ulong steamId)
	{
		return _clientSideMutes.Contains(steamId);
	}
}
