/*
 * Shows a control town event on the client. The buffered UpdateState call sets a label and a
 * capture window in local Unity time, and Update refreshes the progress bar every frame while a
 * capture runs.
 */
using UnityEngine;
using uLink;
using UnityEngine.UI;

[SDKScript(Full = true)]
public class ControlTownEventClient : BaseTownEventClient<ControlTownEventDataContainer>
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
	void UpdateState(int state, string playerName, float time)
	{
		_stateString = playerName;
		// Converts server time to local time: 560 sent, with client server time 520 and Time.time
		// 30, gives 70.
		time = time - (float)uLink.NetworkTime.serverTime + Time.time;

		if (state == (int) TownEventState.AtPoint)
		{
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Capturing") + playerName;
			CaptureCompletionTime = (float) time;
		}
		else if (state == (int) TownEventState.Contested)
		{
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Point Contested");
			CaptureCompletionTime = -1;
		}
		else if (state == (int) TownEventState.NoOne)
		{
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Capture the Point");
			CaptureCompletionTime = -1;
		}
		else
		{
			CaptureCompletionTime = -1;
			_stateString = LocalizationUtilities.TryTranslation("UI/TownEvents/Event Starting");
		}

		// For states with completion -1 this start is never used, because UpdateData then shows 0.
		CaptureStartTime = CaptureCompletionTime - DataContainer.CaptureTime;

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
		// Skips per-frame refresh unless this client is in the event and a capture is running.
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
			// Progress is clamped to 0..1: start 10, completion 70 and Time.time 40 give 0.5.
			_typedWindow.SetData(_stateString, CaptureCompletionTime < 0 ? 0 : Mathf.InverseLerp(CaptureStartTime, CaptureCompletionTime, Time.time));
		}
	}
}
