/*
 * Shows a tip alert while an item carrying this component is equipped, and removes it when the
 * item is unequipped. Both steps run only when the equip session comes from the standard client
 * tick, so server-side sessions leave the alert panel alone. Key names the alert for both the show
 * and the remove calls, and Content is the localized text. Nothing is sent over the network, so
 * each client builds its alert from its own copy of the data.
 */
using UnityEngine;

public class ItemComponentTipAlert : ItemComponentBase
{
	[LocalizationKey]
	public string Content;

	/// <summary>
	/// Reset clears this to null rather than back to this default.
	/// </summary>
	public string Key = "ItemTip";

	public override ItemComponentBase Clone()
	{
		ItemComponentTipAlert clone = new ItemComponentTipAlert();
		clone.Key = Key;
		clone.Content = Content;
		return clone;
	}

	public void CopyTo(ItemComponentTipAlert target)
	{
		ItemComponentTipAlert itemComponentTipAlert = target as ItemComponentTipAlert;
		if (itemComponentTipAlert == null)
		{
			Debug.LogError("Mismatching type in overriden copy method ItemComponentTipAlert");
		}
		else
		{
			itemComponentTipAlert.Key = Key.TryClone();
			itemComponentTipAlert.Content = Content.TryClone();
		}
	}

	public override void Reset()
	{
		Key = null;
		Content = null;
	}

	public override void WriteFrequent(uLink.BitStream stream)
	{
	}

	public override void ReadFrequent(uLink.BitStream stream)
	{
	}

	public override void WriteFull(uLink.BitStream stream)
	{
	}

	public override void ReadFull(uLink.BitStream stream)
	{
	}

	/// <summary>
	/// The session is checked on every call, so equipping on a server tick shows nothing.
	/// </summary>
	public override void InitEquip(EquipSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			Singleton<AlertPanelManager>.Instance.TipAlert(Key, Content, 999);
		}
	}

	/// <summary>
	/// Removal goes by Key alone, so Key must match the value used when the alert was shown.
	/// </summary>
	public override void TeardownEquip(EquipSession session)
	{
		if (session.ExecutionSource == EEventExecutionSource.StandardTickClient)
		{
			Singleton<AlertPanelManager>.Instance.RemoveAlert(Key);
		}
	}
}
