/*
 * Client-side usable providing display data, icon and name key, touch and use start and end calls,
 * interface and activity checks, and a view id.
 */
using uLink;
using UnityEngine;

[SDKScript]
public interface IUsableClient
{
	InteractionDisplayData GetDisplayData();

	void StartTouchClient();

	void EndTouchClient();

	void StartUse(WorldItemInteractClient usedBy, bool runServerBlastCast);

	void EndUse(WorldItemInteractClient usedBy);

	Vector3 GetPosition();

	bool HoldToUse();

	void ClientCloseInteraction();

	bool IsActive();

	bool HasInterface();

	int GetViewId();

	Sprite GetIcon();

	string GetNameKey();
}
