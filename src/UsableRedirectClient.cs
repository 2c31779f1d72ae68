using UnityEngine;

/// <summary>
/// Put on a collider that stands in for another usable object (e.g. a displayed item's
/// sub-renderer). Interaction code swaps it for GetRedirectTarget(); the IUsableClient calls are
/// forwarded to that target too.
/// </summary>
public class UsableRedirectClient : MonoBehaviour, IUsableClient
{
	public GameObject Target { get; set; }

	/// <summary>
	/// The first usable on Target that is not itself a redirect; null without a target.
	/// </summary>
	public IUsableClient GetRedirectTarget()
	{
		if (Target == null)
		{
			return null;
		}
		IUsableClient[] usables = Target.GetComponents<IUsableClient>();
		for (int i = 0; i < usables.Length; i++)
		{
			if (!(usables[i] is UsableRedirectClient))
			{
				return usables[i];
			}
		}
		return null;
	}

	public InteractionDisplayData GetDisplayData()
	{
		IUsableClient target = GetRedirectTarget();
		return target == null ? null : target.GetDisplayData();
	}

	public void StartTouchClient()
	{
		IUsableClient target = GetRedirectTarget();
		if (target != null)
		{
			target.StartTouchClient();
		}
	}

	public void EndTouchClient()
	{
		IUsableClient target = GetRedirectTarget();
		if (target != null)
		{
			target.EndTouchClient();
		}
	}

	public void StartUse(WorldItemInteractClient usedBy, bool runServerBlastCast)
	{
		IUsableClient target = GetRedirectTarget();
		if (target != null)
		{
			target.StartUse(usedBy, runServerBlastCast);
		}
	}

	public void EndUse(WorldItemInteractClient usedBy)
	{
		IUsableClient target = GetRedirectTarget();
		if (target != null)
		{
			target.EndUse(usedBy);
		}
	}

	public Vector3 GetPosition()
	{
		IUsableClient target = GetRedirectTarget();
		return target == null ? transform.position : target.GetPosition();
	}

	public bool HoldToUse()
	{
		IUsableClient target = GetRedirectTarget();
		return target != null && target.HoldToUse();
	}

	public void ClientCloseInteraction()
	{
		IUsableClient target = GetRedirectTarget();
		if (target != null)
		{
			target.ClientCloseInteraction();
		}
	}

	public bool IsActive()
	{
		IUsableClient target = GetRedirectTarget();
		return target != null && target.IsActive();
	}

	public bool HasInterface()
	{
		IUsableClient target = GetRedirectTarget();
		return target != null && target.HasInterface();
	}

	public int GetViewId()
	{
		IUsableClient target = GetRedirectTarget();
		return target == null ? -1 : target.GetViewId();
	}

	public Sprite GetIcon()
	{
		IUsableClient target = GetRedirectTarget();
		return target == null ? null : target.GetIcon();
	}

	public string GetNameKey()
	{
		IUsableClient target = GetRedirectTarget();
		return target == null ? string.Empty : target.GetNameKey();
	}
}
