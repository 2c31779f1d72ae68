/*
 * Shows this object only when the bound crafter's network view is not owned by this peer.
 */
using UnityEngine;

[SDKScript]
public class CrafterWindowStorage : MonoBehaviour, IMachineUIComponent<Crafter>
{
	public void SetTarget(Crafter target)
	{
		base.gameObject.SetActive(!target.networkView.isOwner);
	}

	public void Clear()
	{
	}

	public void Invalidated()
	{
	}
}
