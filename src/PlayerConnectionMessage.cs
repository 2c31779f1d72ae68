/*
 * A join notice, colored and localized on the client, with the player's name as a clickable link.
 */
using Candlelight;
using UnityEngine;

public struct PlayerConnectionMessage : IChatMessage
{
	public ulong SteamId;

	public string PlayerName;

	public static Color32 MessageColor => new Color32(byte.MaxValue, 191, 133, byte.MaxValue);

	public PlayerConnectionMessage(PlayerSession session)
	{
		SteamId = session.SteamId.m_SteamID;
		// The server cleans the name before it is sent.
		PlayerName = ChatManagerServer.CleanupGeneral(session.Identity.Name);
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)3);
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
		isComplete = true;
		// Formats twice: first the translated text is wrapped in the color tag, then its {0} is
		// filled with the name link.
		string format = LocalizationUtilities.TryTranslation("UI/Chat/On Player Connected");
		format = string.Format("<color={0}>{1}</color>", MessageColor.ToHexString(), format);
		string arg = string.Format("<a name=\"${0}\" class=\"name\">{1}</a>", SteamId, PlayerChatMessage.EscapeMarkup(PlayerName));
		return string.Format(format, arg);
	}
}
