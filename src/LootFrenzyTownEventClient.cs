/*
 * Shows a loot frenzy event on the client. UpdateState converts network times to local Unity time,
 * and the progress bar runs between the two action times, refreshed every frame while the end time
 * is non-negative.
 */
using UnityEngine;
using uLink;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class LootFrenzyTownEventClient : BaseTownEventClient<LootFrenzyTownEventDataContainer>
{
	#region Protected private members

	protected string _stateString;

	#endregion

	#region Public members

	public float CaptureCompletionTime;
	public float CaptureStartTime;
	#endregion

	protected ControlTownEventWindow _typedWindow;

	[RPC]
	void UpdateState(int state, float currentActionStartTime, float nextActionTime, float shutdownTime)
	{
		var shutdownTimeFinal = (shutdownTime).ToUnityTime();
		// The bar fills from the current action start to the next action: the go-live time before
		// start, the next spawn while running.
		CaptureCompletionTime = nextActionTime.ToUnityTime();
		CaptureStartTime = currentActionStartTime.ToUnityTime();

		// Any other state value leaves the previous label in place.
		if (state == (int) TownEventState.LootFrenzyBeforeStart)
		{
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Event Starting");
		}
		else if (state == (int) TownEventState.LootFrenzyRunning)
		{
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Next Loot Spawn");
		}

		Invalidate();
		UpdateData();
	}

	protected override void OnPlayerActivated()
	{
		_typedWindow = _window as ControlTownEventWindow;
		UpdateData();
		base.OnPlayerActivated();
	}

	public void Update()
	{
		if (!IsActiveForMe || CaptureCompletionTime < 0)
		{
			return;
		}

		UpdateData();
	}

	void UpdateData()
	{
		if (_typedWindow != null)
		{
			// Clamped to 0..1: start 200, next 215 and Time.time 206 give 0.4.
			_typedWindow.SetData(_stateString, CaptureCompletionTime < 0 ? 0 : Mathf.InverseLerp(CaptureStartTime, CaptureCompletionTime, Time.time));
		}
	}
}
