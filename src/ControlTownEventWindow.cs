/*
 * UI window that shows a label and pushes progress through an event without locking input.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlTownEventWindow : SimpleWindow<ControlTownEventWindow> {
	public FloatEvent CaptureProgressUpdate;
	public Text Text;

	public void SetData(string text, float progress)
	{
		CaptureProgressUpdate.Invoke(progress);
		Text.text = text;
	}

	public override bool ShouldLockInput4RealThisTime()
	{
		return false;
	}
}
