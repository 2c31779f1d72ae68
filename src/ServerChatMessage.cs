/*
 * A server announcement in a single color, optionally preceded by an announcement icon.
 */
using Candlelight;
using UnityEngine;

public struct ServerChatMessage : IChatMessage
{
	public string Message;

	public Color MessageColor;

	public bool ShowAnnouncementIcon;

	/// <summary>
	/// Defaults to white.
	/// </summary>
	public ServerChatMessage(string message, bool showAnnouncement = true)
		: this(message, Color.white, showAnnouncement)
	{
		ShowAnnouncementIcon = showAnnouncement;
	}

	public ServerChatMessage(string message, Color color, bool showAnnouncement = true)
	{
		Message = message;
		MessageColor = color;
		ShowAnnouncementIcon = showAnnouncement;
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)0);
		stream.WriteColor(MessageColor);
		stream.WriteString(Message);
		stream.WriteBoolean(ShowAnnouncementIcon);
	}

	public void Deserialize(uLink.BitStream stream)
	{
		MessageColor = stream.ReadColor();
		Message = stream.ReadString();
		ShowAnnouncementIcon = stream.ReadBoolean();
	}

	public string GetMessageString(out bool isComplete)
	{
		// With the icon, a quad of class servermessage comes before the colored text. Message is
		// inserted as given.
		string format = (!ShowAnnouncementIcon) ? ("<color={0}>{1}</color>") : ("<quad class=\"servermessage\"><color={0}>{1}</color>");
		isComplete = true;
		return string.Format(format, MessageColor.ToHexString(), Message);
	}
}
