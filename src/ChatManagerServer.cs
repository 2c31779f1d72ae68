/*
 * Handles chat on the server. Player messages and item pings arrive by RPC and pass through Oxide
 * hooks, a per-player spam budget and text cleanup. They are then sent to clients'
 * ReceiveChatMessage as serialized messages and appended to chatlog.txt. The budget dictionary is
 * charged in IsMuted, refilled each frame in Update and set directly by Mute and Unmute, so a mute
 * is simply a negative budget. Banned words are fetched from the master server at Start, with
 * bannedwords.txt added after a successful fetch, and CleanupGeneral reads them from a static
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Oxide.Core;
using Steamworks;
using UnityEngine;

public class ChatManagerServer : Singleton<ChatManagerServer>, IPlayerConnectedCallback, IPlayerDisconnectedCallback
{
	public static int MessageLengthLimit = 100;

	/// <summary>
	/// The list is static and read by CleanupGeneral. It is empty until GetBannedWords completes a
	/// successful fetch.
	/// </summary>
	private static List<string> _bannedWords = new List<string>();

	public Action<PlayerIdentity, string> OnClientCommandReceived;

	/// <summary>
	/// Holds a budget per identity. Each chat message or ping costs 30, and Update refills it. A
	/// negative value means muted, and its magnitude is roughly the seconds left, because refill
	/// below zero is 1 per second.
	/// </summary>
	private Dictionary<PlayerIdentity, float> _playerChatBudgets = new Dictionary<PlayerIdentity, float>();

	private HashSet<PlayerIdentity> _budgetedIdentities = new HashSet<PlayerIdentity>();

	private static HashSet<char> _naughtyChars = new HashSet<char>(new char[2] { '⠀', 'ᗽ' });

	private void Start()
	{
		Singleton<GameManager>.Instance.OnPlayerConnected.Add(this);
		Singleton<GameManager>.Instance.OnPlayerDisconnected.Add(this);
		StartCoroutine(GetBannedWords());
	}

	public void OnPlayerDisconnect(PlayerSession session)
	{
		if (session != null)
		{
			// The hook fires before the notice, and its return value is ignored here.
			Interface.CallHook("IOnPlayerDisconnected", session);
			if (Singleton<GameManager>.Instance.ServerConfig.ChatConnectionMessagesEnabled)
			{
				SendChatMessage(new PlayerDisconnectionMessage(session));
			}
		}
	}

	public void OnPlayerConnect(PlayerSession session)
	{
		if (session != null)
		{
			Interface.CallHook("OnPlayerConnected", session);
			ServerConfig serverConfig = Singleton<GameManager>.Instance.ServerConfig;
			if (serverConfig.ChatConnectionMessagesEnabled)
			{
				SendChatMessage(new PlayerConnectionMessage(session));
			}
			if (!string.IsNullOrEmpty(serverConfig.GreetingMessage))
			{
				// The greeting goes only to the connecting player and is shown as an announcement.
				SendChatMessage(new ServerChatMessage(serverConfig.GreetingMessage, showAnnouncement: true), session.Player);
			}
		}
	}

	private IEnumerator GetBannedWords()
	{
		MasterServerInterface.ReqGetBannedWords req = new MasterServerInterface.ReqGetBannedWords();
		yield return StartCoroutine(MasterServerInterface.GetBannedWords(req));
		// On failure the method stops before reading bannedwords.txt, so the local file is used
		// only when the master server fetch succeeds.
		if (!req.Success)
		{
			Debug.LogError("Failed to fetch global banned words list!");
			yield break;
		}
		// RemoveEmptyEntries keeps blank lines out of the list, so no empty word reaches
		// CleanupGeneral.
		string[] words = req.BannedWords.Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		_bannedWords = new List<string>(words);
		try
		{
			string path = "bannedwords.txt";
			// The path is relative to the process working directory. Read errors are swallowed,
			// and the master list stays in place.
			if (File.Exists(path))
			{
				words = File.ReadAllText(path).Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < words.Length; i++)
				{
					_bannedWords.Add(words[i]);
				}
			}
		}
		catch (Exception)
		{
		}
	}

	[uLink.RPC]
	public void SendPlayerItemPing(int itemID, uLink.NetworkMessageInfo info)
	{
		if (!Singleton<GameManager>.Instance.ServerConfig.ItemPingEnabled)
		{
			return;
		}
		PlayerSession session = Singleton<GameManager>.Instance.GetSession(info.sender);
		if (session == null)
		{
			Debug.LogError("ChatManagerServer.SendPlayerItemPing(): Session was null!");
			return;
		}
		PlayerIdentity identity = session.Identity;
		if (identity == null)
		{
			Debug.LogError("ChatManagerServer.SendPlayerItemPing(): Identity was null!");
			return;
		}
		// Pings draw on the same budget as chat. This check runs before the Oxide hook, so a ping
		// the hook cancels still costs budget.
		if (IsMuted(session))
		{
			return;
		}
		if (Singleton<GlobalItemManager>.Instance.GetItem(itemID, true) == null)
		{
			Debug.LogError("ChatManagerServer.SendPlayerItemPing(): Attempted to ping nonexistent item " + itemID);
			return;
		}
		ItemPingMessage itemPingMessage = new ItemPingMessage(identity.SteamId.m_SteamID, itemID);
		if (Interface.CallHook("OnPlayerItemPing", session, itemPingMessage) != null)
		{
			return;
		}
		SendChatMessage(itemPingMessage);
		try
		{
			LogToFile($"({DateTime.Now}) SteamID: {identity.SteamId} Name: {identity.Name} Item Ping: {itemPingMessage.ItemID}");
		}
		catch (Exception)
		{
		}
	}

	private bool IsMuted(PlayerSession session)
	{
		// Admins skip the budget entirely and are never charged.
		if (session.IsAdmin)
		{
			return false;
		}
		PlayerIdentity identity = session.Identity;
		// On first contact the player starts at the full ChatSpamBudget and is registered for
		// refill in Update.
		if (!_playerChatBudgets.ContainsKey(identity))
		{
			_playerChatBudgets[identity] = Singleton<GameManager>.Instance.ServerConfig.ChatSpamBudget;
			_budgetedIdentities.Add(identity);
		}
		// Charging stops once the budget is at or below -600, which caps how far repeated attempts
		// can push it.
		if (_playerChatBudgets[identity] > -600f)
		{
			_playerChatBudgets[identity] -= 30f;
		}
		// Example with a budget of 60: messages leave 30, then 0, then -30, so the third is
		// refused and the notice shows 30. A budget of exactly 0 still passes. Refused attempts
		// are charged too, so a player at -60 who tries again drops to -90.
		if (_playerChatBudgets[identity] < 0f)
		{
			string format = LocalizationUtilities.TryTranslation("UI/Chat/Muted Format");
			ServerChatMessage message = new ServerChatMessage(string.Format(format, Mathf.Round(Mathf.Abs(_playerChatBudgets[identity]))), Color.yellow, true);
			SendChatMessage(message, session.Player);
			return true;
		}
		return false;
	}

	[uLink.RPC]
	public void SendPlayerMessage(string text, uLink.NetworkMessageInfo info)
	{
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		PlayerSession session = Singleton<GameManager>.Instance.GetSession(info.sender);
		if (session == null)
		{
			Debug.LogError("ChatManagerServer.SendPlayerMessage(): Session was null!");
			return;
		}
		PlayerIdentity identity = session.Identity;
		if (identity == null)
		{
			Debug.LogError("ChatManagerServer.SendPlayerMessage(): Identity was null!");
			return;
		}
		// Commands skip the spam budget, cleanup and length cap. The delegate receives the text
		// without its leading slash.
		if (text[0] == '/')
		{
			if (Interface.CallHook("IOnPlayerCommand", session, text) != null)
			{
				return;
			}
			OnClientCommandReceived(identity, text.Substring(1));
		}
		else
		{
			if (Interface.CallHook("IOnPlayerChat", session, text) != null)
			{
				return;
			}
			if (IsMuted(session))
			{
				return;
			}
			// Cleanup runs before the length cap, so banned-word replacements count toward
			// MessageLengthLimit and truncation can never split a tag before it is stripped.
			text = text.Trim();
			text = CleanupGeneral(text);
			// Cleanup can remove every character, for example when a message is made only of tags.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			if (text.Length > MessageLengthLimit)
			{
				text = text.Substring(0, MessageLengthLimit);
			}
			PlayerChatMessage message = default(PlayerChatMessage);
			// The cast makes the comparison use Unity's overloaded equality, which also treats a
			// destroyed clan object as null.
			if ((UnityEngine.Object)identity.Clan == (UnityEngine.Object)null)
			{
				message = new PlayerChatMessage(identity.SteamId.m_SteamID, text);
			}
			else
			{
				message = new PlayerChatMessage(identity.SteamId.m_SteamID, text, PlayerChatMessage.DefaultMessageColor, PlayerChatMessage.DefaultNameColor, identity.Clan.ClanTag, session.Identity.Clan.ClanColor);
			}
			SendChatMessage(message);
			try
			{
				// The log gets the cleaned, truncated text, not the raw input.
				LogToFile($"({DateTime.Now}) SteamID: {identity.SteamId} Name: {identity.Name} : {text}");
			}
			catch (Exception)
			{
			}
		}
	}

	public void SendChatMessage(IChatMessage message)
	{
		BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		message.Serialize(lease.Stream);
		// RPCMode.Others sends to every connection except this one.
		RPCS("ReceiveChatMessage", uLink.RPCMode.Others, true, lease);
	}

	public void SendChatMessage(IChatMessage message, uLink.NetworkPlayer player)
	{
		BitStreamPooled lease = Singleton<HNetworkManager>.Instance.BitStreamPool.GetNonBufferedRPCLease();
		message.Serialize(lease.Stream);
		RPCS("ReceiveChatMessage", player, true, lease);
	}

	public static void LogToFile(string s)
	{
		try
		{
			// The file is opened and closed for each line, relative to the working directory. Any
			// I/O error is swallowed, so logging cannot interrupt chat.
			using (StreamWriter streamWriter = File.AppendText("./chatlog.txt"))
			{
				streamWriter.WriteLine(s);
			}
		}
		catch (Exception)
		{
		}
	}

	public static string CleanupGeneral(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return s;
		}
		int lastLength = -1;
		int passes = 0;
		// Tag removal repeats until the length stops changing, so nested tags are also removed.
		// For "<<b>b>", pass one removes the inner "<b>" and leaves "<b>", pass two removes that,
		// and pass three changes nothing and ends the loop.
		while (s.Length != lastLength)
		{
			lastLength = s.Length;
			s = Regex.Replace(s, "\\<\\/?(i|b|size|material|quad|color|y)[^\\>]*\\>", string.Empty, RegexOptions.IgnoreCase);
			passes++;
			// More than 10 passes replace the whole text with a fixed string.
			if (passes > 10)
			{
				s = "Douchebag";
				break;
			}
		}
		s = s.Trim();
		if (_bannedWords != null)
		{
			for (int i = 0; i < _bannedWords.Count; i++)
			{
				// Each banned word is passed along with a replacement made of '♥' repeated to that
				// word's length.
				s = s.ReplaceCaseInsensitive(_bannedWords[i], string.Empty.PadRight(_bannedWords[i].Length, '♥'));
			}
		}
		// The loop walks backwards so each Remove shifts only characters already visited. It drops
		// characters outside the letter, digit, whitespace, punctuation and symbol categories,
		// such as most control characters, and also the two characters in _naughtyChars.
		for (int index = s.Length - 1; index >= 0; index--)
		{
			if (!char.IsLetterOrDigit(s[index]) && !char.IsWhiteSpace(s[index]) && !char.IsPunctuation(s[index]) && !char.IsSymbol(s[index]))
			{
				s = s.Remove(index, 1);
			}
			else if (_naughtyChars.Contains(s[index]))
			{
				s = s.Remove(index, 1);
			}
		}
		return s;
	}

	private void Update()
	{
		// Refill runs every frame for every registered identity: 10 per second while above 0 and 1
		// per second at or below 0, clamped to ChatSpamBudget. After Mute(id, 60), the budget
		// climbs from -60 to 0 in 60 seconds.
		foreach (PlayerIdentity budgetedIdentity in _budgetedIdentities)
		{
			if (budgetedIdentity == null)
			{
				continue;
			}
			if (!_playerChatBudgets.ContainsKey(budgetedIdentity))
			{
				Debug.LogError("Something went wrong!");
				continue;
			}
			if (_playerChatBudgets[budgetedIdentity] > 0f)
			{
				_playerChatBudgets[budgetedIdentity] += Time.deltaTime * 10f;
			}
			else
			{
				_playerChatBudgets[budgetedIdentity] += Time.deltaTime;
			}
			_playerChatBudgets[budgetedIdentity] = Mathf.Min(_playerChatBudgets[budgetedIdentity], Singleton<GameManager>.Instance.ServerConfig.ChatSpamBudget);
		}
	}

	public void Mute(ulong steamID, float seconds)
	{
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(steamID);
		if (identity == null)
		{
			Debug.LogError("No player found with ID " + steamID);
			return;
		}
		// The mute drives the budget to -seconds, and refill at 1 per second lifts it back in
		// about that many seconds. IsMuted returns false for admins, so this has no effect on
		// them.
		_playerChatBudgets[identity] = 0f - seconds;
		if (!_budgetedIdentities.Contains(identity))
		{
			_budgetedIdentities.Add(identity);
		}
		Debug.Log(string.Format("Muted player {0} for {1} seconds", steamID, seconds));
	}

	public void Unmute(ulong steamID)
	{
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(steamID);
		if (identity == null)
		{
			Debug.LogError("No player found with ID " + steamID);
			return;
		}
		// Unmute restores the full budget rather than 0, so the player can send again right away.
		_playerChatBudgets[identity] = Singleton<GameManager>.Instance.ServerConfig.ChatSpamBudget;
		if (!_budgetedIdentities.Contains(identity))
		{
			_budgetedIdentities.Add(identity);
		}
		Debug.Log($"Unmuted player {steamID}");
	}
}
