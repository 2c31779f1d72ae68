/*
 * Window opened and closed for an interaction context GameObject, stating whether it needs an
 * inventory.
 */
using UnityEngine;

[SDKScript]
public interface IInteractionWindow
{
	bool IsOpen { get; }

	void Open();

	void Close();

	void SetContext(GameObject gameObject);

	bool RequiresInventory();
}
