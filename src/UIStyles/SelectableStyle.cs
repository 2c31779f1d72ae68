/*
 * Generic base for Selectable styles that records and reapplies the transition mode and
 * ColorBlock, leaving the remaining graphic properties to the BaseGraphicStyle base calls.
 */
using ParadoxNotion.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace UIStyles
{
	public abstract class SelectableStyle<T> : BaseGraphicStyle<T> where T : Selectable
	{
		public Selectable.Transition Transition;

		/// <summary>
		/// All states start white, with multiplier 1 and a one-second fade, until
		/// CreateFromSelection copies real colors.
		/// </summary>
		public ColorBlock Colors = new ColorBlock
		{
			colorMultiplier = 1f,
			disabledColor = Color.white,
			fadeDuration = 1f,
			highlightedColor = Color.white,
			normalColor = Color.white,
			pressedColor = Color.white
		};

		public override void CreateFromSelection(GameObject go)
		{
			Selectable selectable = go.GetComponent<Selectable>();
			// Without a Selectable on go, Transition and Colors keep their values but the base
			// capture still runs.
			if ((bool)selectable)
			{
				Transition = selectable.transition;
				Colors = selectable.colors;
			}
			base.CreateFromSelection(go);
		}

		public override void Apply(T selectable)
		{
			base.Apply(selectable);
			selectable.colors = Colors;
			selectable.transition = Transition;
		}
	}
}
