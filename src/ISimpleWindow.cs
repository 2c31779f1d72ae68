/*
 * Window with open, close, focus, title and key queries, UI builder access, initialisation and two
 * input-lock checks.
 */
using UnityEngine;

[HurtDBPublish]
[SDKScript]
public interface ISimpleWindow
{
	void Close();

	void Open();

	GameObject GetGameObject();

	string GetWindowTitle();

	HurtUIBuilder GetUIBuilder();

	bool HasFocus();

	string GetWindowIdentifierKey();

	void Initialise();

	bool ShouldLockInput();

	bool ShouldLockInput4RealThisTime();
}
