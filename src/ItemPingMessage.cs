/*
 * A chat message showing a player's name link followed by an item link. The server constructor
 * takes the sender's name from its identity and throws if no identity is found. Deserialize reads
 * back every field except the leading byte, in the order Serialize writes them. GetMessageString
 * reports incomplete until the item and its Generator exist, which lets ChatWindowMessage re-poll.
 */
using System;
using Candlelight;
using UnityEngine;

public struct ItemPingMessage : IChatMessage
{
	public ulong SteamID;

	public string Name;

	public int ItemID;

	public ItemPingMessage(ulong steamID, int itemID)
	{
		if (!uLink.Network.isServer)
		{
			Debug.LogError("This constructor requires server info!");
		}
		SteamID = steamID;
		ItemID = itemID;
		PlayerIdentity identity = Singleton<GameManager>.Instance.GetIdentity(SteamID);
		if (identity == null)
		{
			throw new Exception("Failed to find Identity for ID " + SteamID);
		}
		Name = identity.Name;
	}

	public void Serialize(uLink.BitStream stream)
	{
		stream.WriteByte((byte)5);
		stream.WriteUInt64(SteamID);
		stream.WriteString(Name);
		stream.WriteInt32(ItemID);
	}

	public void Deserialize(uLink.BitStream stream)
	{
		SteamID = stream.ReadUInt64();
		Name = stream.ReadString();
		ItemID = stream.ReadInt32();
	}

	public string GetMessageString(out bool isComplete)
	{
        ItemObject item = Singleton<GlobalItemManager>.Instance.GetItem(ItemID, true);
		if (item == null)
		{
			isComplete = false;
			return null;
		}
		isComplete = item.Generator != null;
		// ChatWindowMessage's link handlers parse the SteamID after '$' and the item ID after '#'.
		// '[...]' is shown until the Generator exists.
		return string.Format("<color={0}><a name=\"${1}\" class=\"name\">{2}:</a></color> <a name=\"#{3}\" class=\"item\">{4}</a>", PlayerChatMessage.DefaultNameColor.ToHexString(), SteamID, PlayerChatMessage.EscapeMarkup(Name), ItemID, (!(item.Generator == null)) ? LocalizationUtilities.TryTranslation(item.GetNameKey()) : "[...]");
	}
}
