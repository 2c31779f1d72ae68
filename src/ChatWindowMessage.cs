/*
 * One chat row. It renders an IChatMessage as rich text, re-polls it while the message reports
 * itself incomplete, and turns its links into actions. A link named '$' plus a SteamID opens a
 * mute menu on right-click. A link named '#' plus an item ID shows the item tooltip while hovered.
 */
using System.Collections.Generic;
using Candlelight.UI;
using UnityEngine;

public class ChatWindowMessage : MonoBehaviour
{
	public HyperText MessageText;

	private IChatMessage _message;

	/// <summary>
	/// Counts re-polls; SetData resets it so a reused row starts over.
	/// </summary>
	private int _retryCount;

	public void SetData(IChatMessage message)
	{
		_message = message;
		_retryCount = 0;
		MessageText.supportRichText = true;
		RefreshMessage();
	}

	public void RefreshMessage()
	{
		bool isComplete;
		string messageString = _message.GetMessageString(out isComplete);
		MessageText.text = messageString;
		// Re-polls up to five times, 0.4 s apart, which covers about 2 s after SetData. Invoke
		// looks RefreshMessage up by name.
		if (!isComplete && _retryCount < 5)
		{
			Invoke("RefreshMessage", 0.4f);
			_retryCount++;
		}
	}

	public void OnLinkClicked(HyperText text, HyperText.LinkInfo info)
	{
		// Mouse button 1 is the right button, so other clicks do nothing.
		if (info.Name[0] == '$' && Input.GetMouseButtonUp(1))
		{
			ulong steamID = ulong.Parse(info.Name.Substring(1));
			// The local player's own name gets no mute menu.
			if (steamID != Singleton<SteamworksManagerClient>.Instance.GetSteamId().m_SteamID)
			{
                Singleton<HurtContextMenuManager>.Instance.ShowMenu(Input.mousePosition, new HurtContextMenuManager.Menu
                {
                    Items = new List<HurtContextMenuManager.Menu.MenuItem>
                    {
                        new HurtContextMenuManager.Menu.ActionMenuItem
                        {
                            Action = delegate
                            {
                                Singleton<ChatManagerClient>.Instance.Mute(steamID);
                            },
                            Name = "Mute " + steamID
                        }
                    }
                });
            }
		}
	}

	public void OnLinkEntered(HyperText text, HyperText.LinkInfo info)
	{
		if (info.Name[0] == '#')
		{
			int id = int.Parse(info.Name.Substring(1));
			ItemObject item = Singleton<GlobalItemManager>.Instance.GetItem(id, true);
			ItemTooltip window = WindowManager.GetWindow<ItemTooltip>(false);
			window.ShowToolTip(item, null, true);
			window.UpdatePosition(new Rect(Input.mousePosition, Vector2.zero));
		}
	}

	public void OnLinkExited(HyperText text, HyperText.LinkInfo info)
	{
		WindowManager.GetWindow<ItemTooltip>(false).HideToolTip();
	}
}
