/*
 * Captures a button's look from a sample object and reapplies it: an image style and a first child
 * Text style, layered on the inherited selectable transition and colors.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UIStyles
{
	[Serializable]
	public class ButtonStyle : SelectableStyle<Button>
	{
		public ImageStyle Image = new ImageStyle();

		public TextStyle Text = new TextStyle();

		public override void CreateFromSelection(GameObject go)
		{
			Image.CreateFromSelection(go);
			// Text capture is skipped when no Text exists at or below go, so Text keeps its
			// previous values.
			Text text = go.GetComponentInChildren<Text>();
			if ((bool)text)
			{
				Text.CreateFromSelection(text.gameObject);
			}
			base.CreateFromSelection(go);
		}

		public override void Apply(Button button)
		{
			base.Apply(button);
			Image image = button.image;
			if (image != null)
			{
				Image.Apply(image);
			}
			Text text = button.GetComponentInChildren<Text>();
			if (text != null)
			{
				Text.Apply(text);
			}
		}
	}
}
