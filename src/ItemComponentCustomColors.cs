/*
 * Stores three per-item colours and sends them in the frequent stream as 12 bytes. On Awake they
 * are seeded from an ItemComponentCustomColorsConfig on the same item, unless that config sets
 * OverriddenElsewhere. On the server, RandomizeColors picks new colours and pushes the same set to
 * nested items held in the parent's storage. Each changed item is then invalidated.
 */
using ParadoxNotion.Design;
using uLink;
using UnityEngine;
using System;

[Name("Internal/Custom Colors")]
public class ItemComponentCustomColors : ItemComponentBase, IItemAppearanceModifyingComponent
{
    [SFreq]
    public Color Color1;
    [SFreq]
    public Color Color2;
    [SFreq]
    public Color Color3;

    public override ItemComponentBase Clone()
    {
        ItemComponentCustomColors itemComponentCustomColors = new ItemComponentCustomColors();
        itemComponentCustomColors.Color1 = this.Color1;
        itemComponentCustomColors.Color2 = this.Color2;
        itemComponentCustomColors.Color3 = this.Color3;
        return itemComponentCustomColors;
    }

    public void CopyTo(ItemComponentCustomColors target)
    {
        ItemComponentCustomColors itemComponentCustomColors = target as ItemComponentCustomColors;
        if (itemComponentCustomColors == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentCustomColors");
            return;
        }
        itemComponentCustomColors.Color1 = this.Color1;
        itemComponentCustomColors.Color2 = this.Color2;
        itemComponentCustomColors.Color3 = this.Color3;

    }

    /// <summary>
    /// default(Color) is all zeros, meaning transparent black.
    /// </summary>
    public override void Reset()
    {
        Color color;
        color = default(Color);
        this.Color1 = color;
        color = default(Color);
        this.Color2 = color;
        color = default(Color);
        this.Color3 = color;
    }

    /// <summary>
    /// Each colour becomes a Color32 and is written as r, g, b, a bytes, giving 12 bytes.
    /// Components are clamped to 0–1 and scaled, so 1.0 becomes 255 and values above 1 are lost.
    /// The order must match ReadFrequent.
    /// </summary>
    public override void WriteFrequent(uLink.BitStream stream)
    {

        Color32 color = this.Color1;
        stream.WriteByte(color.r);
        stream.WriteByte(color.g);
        stream.WriteByte(color.b);
        stream.WriteByte(color.a);
        Color32 color2 = this.Color2;
        stream.WriteByte(color2.r);
        stream.WriteByte(color2.g);
        stream.WriteByte(color2.b);
        stream.WriteByte(color2.a);
        Color32 color3 = this.Color3;
        stream.WriteByte(color3.r);
        stream.WriteByte(color3.g);
        stream.WriteByte(color3.b);
        stream.WriteByte(color3.a);

    }

    /// <summary>
    /// Reads the bytes in the same order WriteFrequent writes them; the colours come back with byte
    /// precision.
    /// </summary>
    public override void ReadFrequent(uLink.BitStream stream)
    {
        Color32 color1;
        color1.r = stream.ReadByte();
        color1.g = stream.ReadByte();
        color1.b = stream.ReadByte();
        color1.a = stream.ReadByte();
        this.Color1 = color1;
        Color32 color2;
        color2.r = stream.ReadByte();
        color2.g = stream.ReadByte();
        color2.b = stream.ReadByte();
        color2.a = stream.ReadByte();
        this.Color2 = color2;
        Color32 color3;
        color3.r = stream.ReadByte();
        color3.g = stream.ReadByte();
        color3.b = stream.ReadByte();
        color3.a = stream.ReadByte();
        this.Color3 = color3;

    }

    /// <summary>
    /// The full stream carries nothing, so the colours are only sent through the frequent stream.
    /// </summary>
    public override void WriteFull(uLink.BitStream stream)
    {
        
    }

    public override void ReadFull(uLink.BitStream stream)
    {
        
    }

    /// <summary>
    /// If the item has no config component, the colours keep their current values.
    /// </summary>
    public override void Awake(ItemObject item, bool firstCreation)
    {
        var configComponent = item.GetComponent<ItemComponentCustomColorsConfig>();
        if (configComponent != null)
        {
            if (configComponent.OverriddenElsewhere)
            {
                // Configuration resides elsewhere
                return;
            }
            this.Color1 = configComponent.Color1Default;
            this.Color2 = configComponent.Color2Default;
            this.Color3 = configComponent.Color3Default;
        }
    }

    /// <summary>
    /// Warns and returns unless running as the server, and does nothing if the parent has no custom
    /// colour component.
    /// </summary>
    public void RandomizeColors(ItemObject parent)
    {
        if (!uLink.Network.isServer)
        {
            UnityEngine.Debug.LogWarning("RandomizeColors needs be called from server");
            return;
        }
        if (parent.GetUniqueComponent<ItemComponentCustomColors>() == null)
            return;

        // ColorHSV with no arguments draws hue, saturation and value from 0–1 with alpha 1.
        this.Color1 = UnityEngine.Random.ColorHSV();
        this.Color2 = UnityEngine.Random.ColorHSV();
        this.Color3 = UnityEngine.Random.ColorHSV();


        ItemComponentItemStorage itemComponentItemStorage = parent.GetComponent<ItemComponentItemStorage>();
        if (itemComponentItemStorage != null)
        {
            // Null slots and nested items without the component are skipped, and only direct
            // children of the storage are changed. Each changed child is invalidated on its own.
            ItemObject[] nestedItems = itemComponentItemStorage.NestedItems;
            foreach (ItemObject itemObject in nestedItems)
            {
                if (itemObject == null)
                    continue;
                if (itemObject.GetUniqueComponent<ItemComponentCustomColors>() == null)
                    continue;

                var nestedColors = itemObject.GetUniqueComponent<ItemComponentCustomColors>();
                nestedColors.Color1 = this.Color1;
                nestedColors.Color2 = this.Color2;
                nestedColors.Color3 = this.Color3;

                nestedColors.Invalidate(itemObject);
            }
        }
       

        // The parent is invalidated after all nested items have been updated.
        Invalidate(parent);
    }

  }
