/*
 * Draws a slot's background frame. On each invalidation it takes the slot's item, or the slot's
 * generator when the slot is empty, and tints it by rarity when ColorOutline is set. It then asks
 * the slot builder for the border sprite and rotation that match the item's icon size and this
 * cell's offset.
 */
using UnityEngine;
using UnityEngine.UI;
public class ItemSlotBackground : ItemSlotComponent
{
    Image _image;
    HurtUIBuilder _builder;
    public bool ColorOutline;

    protected override void Initialise()
    {
        _image = GetComponent<Image>();
        _image.type = Image.Type.Sliced;
        _builder = Slot.GetUIBuilder();
        _image.material = Slot.GetSlotBuilder().SlotBackgroundMaterial;
    }

    protected override void OnInvalidated()
    {
        IItemComponentObject item = Slot.GetItem();

        // An empty slot falls back to its generator, so the expected item type still shapes and
        // colours the frame.
        if (item == null)
        {
            item = Slot.GetGenerator();
        }

        Coord iconSize = Coord.One;
        Coord offset = Coord.Zero;

        _image.color = Color.white;

        // A hidden slot, such as one whose item is being dragged, keeps the 1x1 size, zero offset
        // and white colour.
        if (item != null && Slot.IsVisible())
        {
            if (Slot.IsSpatial())
            {
                iconSize = item.GetIconSize();
                offset = Slot.GetSlotOffset();
            }

            Color col = _builder.GetRarityColor(item.GetRarity());
            _image.color = ColorOutline ? col : Color.white;
        }

        int rotation;
        // The builder also returns a z rotation, which is applied to the image's transform.
        _image.sprite = ItemSlotBuilder.GetSlotBorder(Slot.GetSlotBuilder().Background, iconSize, offset, item != null, out rotation);
        _image.transform.rotation = Quaternion.Euler(0, 0, rotation);
        // The image is disabled when the builder has no border sprite for this shape.
        _image.enabled = _image.sprite != null;
    }
}
