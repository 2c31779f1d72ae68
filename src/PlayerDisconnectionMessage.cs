/*
 * A leave notice, built on the server from the session and shown on the client with the player's
 * name as a link, in the same color as join notices.
 */
using Candlelight;
using UnityEngine;

public struct PlayerDisconnectionMessage : IChatMessage
{
	public ulong SteamId;

	public string PlayerName;

	public static Color32 MessageColor => new Color32(byte.MaxValue, 191, 133, byte.MaxValue);

	public PlayerDisconnectionMessage(PlayerSession session)
	{
		SteamId = session.SteamId.m_SteamID;
		PlayerName = GetSafeName(session);
	}

	/// <summary>
	/// Falls back to 'UNKNOWN' without a session and to the SteamID text without an identity;
	/// otherwise returns the cleaned name.
	/// </summary>
	private static string GetSafeName(PlayerSession session)
	{
		if (session == null)
		{
			return "UNKNOWN";
		}
		if (session.Identity == null)
		{
			return session.SteamId.ToString();
		}
		return ChatManagerServer.CleanupGeneral(session.Identity.Name);
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)4);
		stream.WriteUInt64(SteamId);
		stream.WriteString(PlayerName);
	}

	public void Deserialize(uLink.BitStream stream)
	{
		SteamId = stream.ReadUInt64();
		PlayerName = stream.ReadString();
	}

	public string GetMessageString(out bool isComplete)
	{
		// The color tag wraps the translated text first; the second Format then fills its {0} with
		// the name link.
		string format = LocalizationUtilities.TryTranslation("UI/Chat/On Player Disconnected");
		format = string.Format("<color={0}>{1}</color>", MessageColor.ToHexString(), format);
		string arg = $"<a name=\"${SteamId}\" class=\"name\">{PlayerChatMessage.EscapeMarkup(PlayerName)}</a>";
		isComplete = true;
		return string.Format(format, arg);
	}
}
