/// <summary>
/// A death notice that carries localization keys instead of text, so each client translates it. The
/// server constructor stores the source description key (null becomes empty), the hitbox name, and
/// the entity source key from GameManager. Fields are read back in Serialize's order after the
/// leading byte. GetMessageString fills the translated death format with the name link as {0} and,
/// as {1}, the translated description, or the translated entity source when no description key is
/// set.
/// </summary>
public struct PlayerDeathMessage : IChatMessage
{
	public string PlayerName;

	public ulong SteamID;

	public string SourceDescriptionKey;

	public string HitboxKey;

	public string EntitySourceKey;

	public PlayerDeathMessage(string playerName, ulong steamID, EntityEffectSourceData source)
	{
		PlayerName = playerName;
		SteamID = steamID;
		SourceDescriptionKey = source.SourceDescriptionKey ?? string.Empty;
		HitboxKey = source.Hitbox.ToString();
		EntitySourceKey = Singleton<GameManager>.Instance.GetDescriptionKey(source.EntitySource);
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)2);
		stream.WriteString(PlayerName);
		stream.WriteUInt64(SteamID);
		stream.WriteString(SourceDescriptionKey);
		stream.WriteString(HitboxKey);
		stream.WriteString(EntitySourceKey);
	}

	public void Deserialize(uLink.BitStream stream)
	{
		PlayerName = stream.ReadString();
		SteamID = stream.ReadUInt64();
		SourceDescriptionKey = stream.ReadString();
		HitboxKey = stream.ReadString();
		EntitySourceKey = stream.ReadString();
	}

	public string GetMessageString(out bool isComplete)
	{
		string format = LocalizationUtilities.TryTranslation("UI/Chat/On Player Died");
		string arg = LocalizationUtilities.TryTranslation(EntitySourceKey);
		string arg2 = (!string.IsNullOrEmpty(SourceDescriptionKey)) ? LocalizationUtilities.TryTranslation(SourceDescriptionKey) : arg;
		string arg3 = $"<a name=\"${SteamID}\" class=\"name\">{PlayerChatMessage.EscapeMarkup(PlayerName)}</a>";
		isComplete = true;
		return string.Format(format, arg3, arg2);
	}
}
