/*
 * Shows a fill bar on a slot for items that carry an IIconSlider component, using that component's
 * colour and percentage. The bar is hidden for empty or invisible slots, for generators, for
 * spatial cells other than the main one and when the bar is full.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq; using System.Collections.Generic;

public class ItemSlotSlider : ItemSlotComponent
    {
        private Image _sliderImage;

        private Slider _slider;

        protected override void Initialise()
        {
            _slider = GetComponent<Slider>();
            _slider.SetValue(1, 0.01f);
            _sliderImage = _slider.fillRect.GetComponent<Image>();
        }

        protected override void OnInvalidated()
        {
            if (Slot.IsEmpty() || !Slot.IsVisible())
            {
                gameObject.SetActive(false);
                return;
            }

            var item = Slot.GetItem();
            if (item == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var iconSlider = item.GetComponentByInterface<IIconSlider>();
            if (iconSlider == null)
            {
                gameObject.SetActive(false);
                return;
            }

            var iconSize = item.GetIconSize();
            // In a spatial grid only the cell at iconSize minus One shows the bar, e.g. a 2x3 icon
            // uses offset (1,2).
            if (Slot.IsSpatial() && Slot.GetSlotOffset() != (iconSize - Coord.One))
            {
                gameObject.SetActive(false);
                return;
            }

            _sliderImage.color = iconSlider.GetColor();
            _slider.SetValue(iconSlider.GetPercentage(), 0.01f);
            // A full bar (value 1) is hidden, so only partly used items show it.
            gameObject.SetActive(_slider.value < 1);
        }
    }
