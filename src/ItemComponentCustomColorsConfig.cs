/*
 * Holds default colours for the custom colour component, plus a flag telling
 * ItemComponentCustomColors.Awake to skip applying them. Its attribute and
 * ConstructRequiredComponents make sure an item with this config also gets an
 * ItemComponentCustomColors. Nothing is sent over the network.
 */
using ParadoxNotion.Design;
using uLink;
using UnityEngine;

[AOTRequireComponent(Type = typeof(ItemComponentCustomColors)), Name("Properties/Custom Colors")]
public class ItemComponentCustomColorsConfig : ItemComponentBase, IItemAppearanceModifyingComponent
{
    public Color Color1Default;
    public Color Color2Default;
    public Color Color3Default;
    /// <summary>
    /// When true, ItemComponentCustomColors.Awake returns without copying the defaults.
    /// </summary>
    public bool OverriddenElsewhere;
    public override ItemComponentBase Clone()
    {
        ItemComponentCustomColorsConfig itemComponentCustomColorsConfig = new ItemComponentCustomColorsConfig();
        itemComponentCustomColorsConfig.Color1Default = this.Color1Default;
        itemComponentCustomColorsConfig.Color2Default = this.Color2Default;
        itemComponentCustomColorsConfig.Color3Default = this.Color3Default;
        itemComponentCustomColorsConfig.OverriddenElsewhere = this.OverriddenElsewhere;
        return itemComponentCustomColorsConfig;
    }

    public void CopyTo(ItemComponentCustomColorsConfig target)
    {
        ItemComponentCustomColorsConfig itemComponentCustomColorsConfig = target as ItemComponentCustomColorsConfig;
        if (itemComponentCustomColorsConfig == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentCustomColorsConfig");
            return;
        }
        itemComponentCustomColorsConfig.Color1Default = this.Color1Default;
        itemComponentCustomColorsConfig.Color2Default = this.Color2Default;
        itemComponentCustomColorsConfig.Color3Default = this.Color3Default;
        itemComponentCustomColorsConfig.OverriddenElsewhere = this.OverriddenElsewhere;
    }

    /// <summary>
    /// Adds a new, reset colour component only when the item has none, so a second call does not
    /// add a duplicate.
    /// </summary>
    public override void ConstructRequiredComponents(ItemObject item)
    {
        ItemComponentCustomColors itemComponentCustomColors = item.GetComponent<ItemComponentCustomColors>();
        if (itemComponentCustomColors == null)
        {
            ItemComponentCustomColors newColors = (new ItemComponentCustomColors());
            newColors.Reset();
            item.AddUniqueComponent(newColors);
        }
    }

    /// <summary>
    /// All three defaults become transparent black and the override flag is cleared.
    /// </summary>
    public override void Reset()
    {
        Color color;
        color = default(Color);
        this.Color1Default = color;
        color = default(Color);
        this.Color2Default = color;
        color = default(Color);
        this.Color3Default = color;
        this.OverriddenElsewhere = false;
    }

    /// <summary>
    /// No stream data is written or read for the config.
    /// </summary>
    public override void WriteFrequent(uLink.BitStream stream)
    {
    }

    public override void ReadFrequent(uLink.BitStream stream)
    {
    }

    public override void WriteFull(uLink.BitStream stream)
    {
    }

    public override void ReadFull(uLink.BitStream stream)
    {
    }
}
