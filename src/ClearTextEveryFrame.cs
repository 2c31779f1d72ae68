using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ClearTextEveryFrame clears the attached text element during LateUpdate.
/// </summary>
public class ClearTextEveryFrame : HurtMonoBehavior
{
	private Text _text;

	private void Start()
	{
		_text = GetComponent<Text>();
	}

	/// <summary>
	/// Wipes the text each frame, so a writer must set it again every frame.
	/// </summary>
	private void LateUpdate()
	{
		_text.text = string.Empty;
	}
}
