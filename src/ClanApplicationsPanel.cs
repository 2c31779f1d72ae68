/*
 * Rebuilds the list of pending clan applications from a network stream. It destroys the rows from
 * the previous call first, then instantiates one ClanApplicationEntry per record under the
 * container.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[SDKScript(NoMethods=true)]
public class ClanApplicationsPanel : MonoBehaviour
{
	public ClanApplicationEntry ApplicationPrefab;

	public Transform ContentContainer;

	public Text Header;

	private List<ClanApplicationEntry> _instancedEntries = new List<ClanApplicationEntry>();

	public void DeserializeApplications(uLink.BitStream stream)
	{
		ClearInstancedEntries();
		// The count is a single byte, so at most 255 records follow. Each record is a name string
		// followed by a 64-bit Steam ID, read in that order.
		byte b = stream.ReadByte();
		Header.text = $"{b} pending applications";
		for (byte b2 = 0; b2 < b; b2 = (byte)(b2 + 1))
		{
			string name = stream.ReadString();
			ulong steamID = stream.ReadUInt64();
			ClanApplicationEntry clanApplicationEntry = Object.Instantiate(ApplicationPrefab, ContentContainer);
			clanApplicationEntry.BindSteamID(steamID);
			clanApplicationEntry.NameLabel.text = name;
			_instancedEntries.Add(clanApplicationEntry);
		}
	}

	private void ClearInstancedEntries()
	{
		foreach (ClanApplicationEntry instancedEntry in _instancedEntries)
		{
			Object.Destroy(instancedEntry.gameObject);
		}
		_instancedEntries.Clear();
	}
}
