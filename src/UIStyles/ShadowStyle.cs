/*
 * Holds a shadow offset, color and graphic-alpha flag, defaulting to a 1,1 offset in
 * half-transparent white, and copies them onto the Shadow component of a Graphic's GameObject.
 */
using System;
using ParadoxNotion.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace UIStyles
{
	[Serializable]
	public class ShadowStyle
	{
		public Vector2 Distance = new Vector2(1f, 1f);

		public Color Color = new Color(1f, 1f, 1f, 0.5f);

		public bool UseGraphicAlpha = true;

		public void Apply(Graphic graphic)
		{
			Shadow orAddComponent = graphic.gameObject.GetOrAddComponent<Shadow>();
			orAddComponent.effectDistance = Distance;
			orAddComponent.effectColor = Color;
			orAddComponent.useGraphicAlpha = UseGraphicAlpha;
		}
	}
}
