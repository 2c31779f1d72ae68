/*
 * Captures and reapplies a toggle's look: checkmark from toggle.graphic, background from that
 * graphic's parent, first child Text, plus inherited selectable settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UIStyles
{
	[Serializable]
	public class ToggleStyle : SelectableStyle<Toggle>
	{
		public ImageStyle Background = new ImageStyle();

		public ImageStyle Checkmark = new ImageStyle();

		public TextStyle Text = new TextStyle();

		public override void CreateFromSelection(GameObject go)
		{
			Toggle toggle = go.GetComponent<Toggle>();
			// Without a Toggle on go, the whole capture is skipped, base selectable values
			// included.
			if (!(bool)toggle)
			{
				return;
			}
			// The background is taken as the checkmark graphic's parent, so the checkmark must sit
			// directly under the background object.
			Background.CreateFromSelection(toggle.graphic.transform.parent.gameObject);
			Checkmark.CreateFromSelection(toggle.graphic.gameObject);
			Text text = go.GetComponentInChildren<Text>();
			if ((bool)text)
			{
				Text.CreateFromSelection(text.gameObject);
			}
			base.CreateFromSelection(go);
		}

		public override void Apply(Toggle toggle)
		{
			base.Apply(toggle);
			Image background = toggle.graphic.transform.parent.GetComponent<Image>();
			if ((bool)background)
			{
				Background.Apply(background);
			}
			Image checkmark = toggle.graphic.GetComponent<Image>();
			Checkmark.Apply(checkmark);
			Text text = toggle.GetComponentInChildren<Text>();
			if ((bool)text)
			{
				Text.Apply(text);
			}
		}
	}
}
