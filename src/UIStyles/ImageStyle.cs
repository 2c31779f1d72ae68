/*
 * Image style that adds sprite, image type and aspect setting to the shared graphic settings.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace UIStyles
{
    [Serializable]
    public class ImageStyle : BaseGraphicStyle<Image>
    {
        public Sprite Sprite;
        public Image.Type ImageType;
        public bool PreserveAspect;

        public override void CreateFromSelection(GameObject go)
        {
            var image = go.GetComponent<Image>();
            // Without an Image nothing is captured, the shared base fields included. Apply sets
            // the shared graphic fields before the image-specific ones.
            if (image)
            {
                Sprite = image.sprite;
                ImageType = image.type;
                PreserveAspect = image.preserveAspect;
                base.CreateFromSelection(go);
            }
        }

        public override void Apply(Image image)
        {
            base.Apply(image);
            image.sprite = Sprite;
            image.type = ImageType;
            image.preserveAspect = PreserveAspect;
        }
    }
}
