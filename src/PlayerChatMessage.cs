/*
 * A chat line typed by a player: an optional clan tag, a clickable name and the message, each in
 * its own color. The server constructors take the display name from the sender's identity and
 * throw if none is found. Deserialize reads the fields back in Serialize's order, skipping the
 * leading byte. GetMessageString escapes the name, message and tag before putting them into
 * markup.
 */
using System;
using Candlelight;
using UnityEngine;

public struct PlayerChatMessage : IChatMessage
{
	public static Color DefaultMessageColor = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	public static Color DefaultNameColor = new Color32(100, 149, 190, byte.MaxValue);

	public ulong SteamID;

	public string Name;

	public string ClanTag;

	public Color ClanColor;

	public Color NameColor;

	public string Message;

	public Color MessageColor;

	/// <summary>
	/// Uses the default colors, no clan tag and a white clan color.
	/// </summary>
	public PlayerChatMessage(ulong steamID, string message)
		: this(steamID, message, DefaultMessageColor, DefaultNameColor, string.Empty, Color.white)
	{
	}

	public PlayerChatMessage(ulong steamID, string message, Color messageColor, Color nameColor, string clanTag, Color clanColor)
	{
		// Off the server this only logs; the identity lookup still runs.
		if (!uLink.Network.isServer)
		{
			Debug.LogError("This constructor requires server info!");
		}
		SteamID = steamID;
		Message = message;
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(SteamID);
		if (identity == null)
		{
			throw new Exception("Failed to find Identity for ID " + SteamID);
		}
		Name = identity.Name;
		NameColor = nameColor;
		MessageColor = messageColor;
		ClanTag = clanTag;
		ClanColor = clanColor;
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)1);
		stream.WriteUInt64(SteamID);
		stream.WriteColor(NameColor);
		stream.WriteString(Name);
		stream.WriteColor(MessageColor);
		stream.WriteString(Message);
		stream.WriteString(ClanTag);
		stream.WriteColor(ClanColor);
	}

	public void Deserialize(uLink.BitStream stream)
	{
		SteamID = stream.ReadUInt64();
		NameColor = stream.ReadColor();
		Name = stream.ReadString();
		MessageColor = stream.ReadColor();
		Message = stream.ReadString();
		ClanTag = stream.ReadString();
		ClanColor = stream.ReadColor();
	}

	public string GetMessageString(out bool isComplete)
	{
		isComplete = true;
		// With no tag, the bracketed prefix is left out. With a tag such as ABC, the line begins
		// with [ABC] in ClanColor.
		if (string.IsNullOrEmpty(ClanTag))
		{
			return string.Format("<color={0}><a name=\"${1}\" class=\"name\">{2}:</a> </color><color={3}>{4}</color>", NameColor.ToHexString(), SteamID, EscapeMarkup(Name), MessageColor.ToHexString(), EscapeMarkup(Message));
		}
		return string.Format("<color={5}>[{6}]</color><color={0}><a name=\"${1}\" class=\"name\">{2}:</a> </color><color={3}>{4}</color>", NameColor.ToHexString(), SteamID, EscapeMarkup(Name), MessageColor.ToHexString(), EscapeMarkup(Message), ClanColor.ToHexString(), EscapeMarkup(ClanTag));
	}

	/// <summary>
	/// Puts a zero-width space after each '&lt;', so '&lt;b&gt;' becomes '&lt;', the zero-width
	/// space, then 'b&gt;', which no longer starts with a tag name. Null or empty text is returned
	/// unchanged.
	/// </summary>
	public static string EscapeMarkup(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		return text.Replace("<", "<\u200B");
	}
}
