using UnityEngine;

/// <summary>
/// HUD marker shown while the local player holds the voice chat button.
/// </summary>
public class VoiceChatIndicator : Singleton<VoiceChatIndicator>
{
	/// <summary>
	/// The visual that is toggled; defaults to this object's first child, or this object.
	/// </summary>
	public GameObject Indicator;

	public void Show()
	{
		SetVisible(true);
	}

	public void Hide()
	{
		SetVisible(false);
	}

	private void SetVisible(bool visible)
	{
		GameObject target = Indicator;
		if (target == null)
		{
			target = transform.childCount > 0 ? transform.GetChild(0).gameObject : null;
		}
		if (target != null)
		{
			target.SetActive(visible);
		}
	}
}
