/*
 * Text style that adds font, size, style, rich-text and overflow settings to the shared graphic
 * settings. They are captured only when the GameObject has a Text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace UIStyles
{
    [Serializable]
    public class TextStyle : BaseGraphicStyle<Text>
    {
        public Font Font;
        public FontStyle FontStyle;
        public int FontSize = 11;
        public bool RichText = true;
        public VerticalWrapMode VerticalOverflow;
        public HorizontalWrapMode HorizontalOverflow;

        public override void CreateFromSelection(GameObject go)
        {
            var text = go.GetComponent<Text>();

            if (text)
            {
                Font = text.font;
                FontStyle = text.fontStyle;
                FontSize = text.fontSize;
                RichText = text.supportRichText;
                VerticalOverflow = text.verticalOverflow;
                HorizontalOverflow = text.horizontalOverflow;
                base.CreateFromSelection(go);
            }
        }

        /// <summary>
        /// Apply first writes the shared graphic fields through the base class, then sets font,
        /// size and style on the Text.
        /// </summary>
        public override void Apply(Text text)
        {
            base.Apply(text);
            text.font = Font;
            text.fontSize = FontSize;
            text.fontStyle = FontStyle;
        }
    }
}
