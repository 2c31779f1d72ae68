/// <summary>
/// Seven chat message kinds, from ServerAnnouncement at 0 to LocalizedChatMessage at 6.
/// </summary>
public enum EChatMessageType
{
	ServerAnnouncement,
	PlayerMessage,
	PlayerDeath,
	PlayerConnection,
	PlayerDisconnection,
	ItemPing,
	LocalizedChatMessage
}
