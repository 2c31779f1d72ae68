/*
 * Tints a slot's background with the rarity colour of its item, or its generator when there is no
 * item, faded to FadeAmount alpha. Empty, hidden or rarity-None slots get a clear colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq; using System.Collections.Generic;

public class ItemSlotRarityBackground : ItemSlotComponent
    {
        private Image _image;
        private HurtUIBuilder _builder;

        /// <summary>
        /// Alpha applied to the rarity colour, e.g. 0.5 gives a half-transparent tint.
        /// </summary>
        public float FadeAmount = 0.5f;

        protected override void Initialise()
        {
            _image = GetComponent<Image>();
            _image.type = Image.Type.Sliced;

            _builder = Slot.GetUIBuilder();

            _image.material = Slot.GetSlotBuilder().SlotBackgroundMaterial;
        }

        protected override void OnInvalidated()
        {
            // A generator stands in for the item when the slot has no item.
            var item = Slot.GetItem() ?? (IItemComponentObject)Slot.GetGenerator();

            if (item != null && Slot.IsVisible())
            {
                var rarity = item.GetRarity();
                if (rarity == ERarity.None)
                {
                    _image.color = Color.clear;
                    return;
                }

                var itemColor = _builder.GetRarityColor(item.GetRarity());

                _image.color = itemColor.WithAlpha(FadeAmount);
            }
            else
            {
                _image.color = Color.clear;
            }
        }
    }
