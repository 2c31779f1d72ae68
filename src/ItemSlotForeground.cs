/*
 * Draws the border sprite over an item slot, choosing it from whether the slot can be taken from
 * and put into. The sprite and its rotation come from the slot builder, for a single cell (size
 * One, offset Zero), and vary with whether the slot holds an item or generator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq; using System.Collections.Generic;

public class ItemSlotForeground : ItemSlotComponent
    {
        private Image _image;

        protected override void Initialise()
        {
            _image = GetComponent<Image>();
            _image.type = Image.Type.Sliced;
        }

        protected override void OnInvalidated()
        {
            var canTake = Slot.CanTake();
            // Note that locked holds CanPut; the branches below read it that way.
            var locked = Slot.CanPut();

            var item = Slot.GetItem() ?? (IItemComponentObject)Slot.GetGenerator();

            var slotSize = Coord.One;
            var slotOffset = Coord.Zero;

            // Reset Color
            _image.color = Color.white;

            // With both take and put allowed, no border is drawn; the image is disabled but the
            // GameObject is left as is.
            if (locked && canTake)
            {
                _image.enabled = false;
                return;
            }

            gameObject.SetActive(true);
            _image.enabled = true;

            var builder = Slot.GetSlotBuilder();

            int rotation;

            Sprite borderSource;
            // Take-only uses TakeForeground, put-only uses PutForeground, and neither allowed
            // falls to LockedForeground.
            if (canTake == true && locked == false)
            {
                borderSource = ItemSlotBuilder.GetSlotBorder(builder.TakeForeground, slotSize, slotOffset, item != null, out rotation);
            }
            else if (canTake == false && locked == true)
            {
                borderSource = ItemSlotBuilder.GetSlotBorder(builder.PutForeground, slotSize, slotOffset, item != null, out rotation);
            }
            else
            {
                borderSource = ItemSlotBuilder.GetSlotBorder(builder.LockedForeground, slotSize, slotOffset, item != null, out rotation);
            }

            _image.sprite = borderSource;
            // The rotation returned by GetSlotBorder turns the whole transform around Z.
            transform.rotation = Quaternion.Euler(0, 0, rotation);
        }
    }
