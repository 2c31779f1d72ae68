/*
 * Holds the Graphic settings shared by image and text styles: color, raycast target, and optional
 * outline and shadow effects. CreateFromSelection reads these from a GameObject's Graphic, and
 * Apply writes them back. When a flag is set, Apply adds or updates the matching effect component;
 * when it is clear, Apply removes it.
 */
using System;
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

namespace UIStyles
{
    public abstract class BaseGraphicStyle<T> : BaseStyle where T : UnityEngine.Object
    {
        public Color Color = Color.white;
        public bool RaycastTarget;
        public bool Outline;
        public bool Shadow;

        public OutlineStyle OutlineStyle = new OutlineStyle();
        public ShadowStyle ShadowStyle = new ShadowStyle();

        public override void CreateFromSelection(GameObject go)
        {
            var graphic = go.GetComponent<Graphic>();
            if (graphic == null)
            {
                return;
            }

            Color = graphic.color;
            RaycastTarget = graphic.raycastTarget;

            var outline = graphic.GetComponent<NicerOutline>();
            // Flags are only ever set to true here, so with no outline component Outline and
            // OutlineStyle keep whatever values they held before.
            if(outline)
            {
                Outline = true;
                OutlineStyle.Distance = outline.effectDistance;
                OutlineStyle.Color = outline.effectColor;
                OutlineStyle.UseGraphicAlpha = outline.useGraphicAlpha;
            }

            var shadow = graphic.GetComponent<UnityEngine.UI.Shadow>();
            if (shadow)
            {
                Shadow = true;
                ShadowStyle.Distance = shadow.effectDistance;
                ShadowStyle.Color = shadow.effectColor;
                ShadowStyle.UseGraphicAlpha = shadow.useGraphicAlpha;
            }
        }

        public virtual void Apply(T obj)
        {
            // T only needs to be a Unity object, so when the object is not a Graphic, Apply
            // returns without changing anything.
            var graphic = obj as Graphic;
            if (graphic == null)
            {
                return;
            }

            graphic.raycastTarget = RaycastTarget;
            graphic.color = Color;

            if (Outline)
            {
                OutlineStyle.Apply(graphic);
            }
            else
            {
                graphic.gameObject.TryDestroyComponent<NicerOutline>(false);
            }

            if (Shadow)
            {
                ShadowStyle.Apply(graphic);
            }
            else
            {
                graphic.gameObject.TryDestroyComponent<UnityEngine.UI.Shadow>(false);
            }
        }
    }
}
