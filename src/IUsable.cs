/*
 * Usable object with per-interacter touch start and end, permission checks, hold-to-use, an
 * enumerator of current users, position, network view and name.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript]
public interface IUsable
{
	void StartTouch(WorldItemInteractServer usedBy);

	void EndTouch(WorldItemInteractServer usedBy);

	bool IsAllowed(WorldItemInteractServer player);

	Vector3 GetPosition();

	bool HoldToUse();

	IEnumerator<WorldItemInteractServer> GetCurrentlyUsingEnumerator();

	HNetworkView GetNetworkView();

	string GetName();
}
