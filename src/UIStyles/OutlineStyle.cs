/*
 * Outline effect settings that Apply pushes onto a graphic's NicerOutline, reusing or adding that
 * component. The defaults are a one-unit offset in half-transparent white.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace UIStyles
{
    [Serializable]
    public class OutlineStyle
    {
        public Vector2 Distance = new Vector2(1f, 1f);
        public Color Color = new Color(1f, 1f, 1f, 0.5f);
        public bool UseGraphicAlpha = true;

        public void Apply(Graphic graphic)
        {
            var outline = graphic.gameObject.GetOrAddComponent<NicerOutline>();
            outline.effectDistance = Distance;
            outline.effectColor = Color;
            outline.useGraphicAlpha = UseGraphicAlpha;
        }
    }
}
