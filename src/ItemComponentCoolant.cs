/*
 * Holds two float properties, Speed and Temperature, for an item; clone and copy move them, Reset
 * zeroes them, and no stream data is written or read.
 */
using ParadoxNotion.Design;

[Name("Properties/Coolant")]
public class ItemComponentCoolant : ItemComponentBase
{
    public float Speed;
    public float Temperature;

    public override ItemComponentBase Clone()
    {
        ItemComponentCoolant itemComponentCoolant = new ItemComponentCoolant();
        itemComponentCoolant.Speed = this.Speed;
        itemComponentCoolant.Temperature = this.Temperature;
        return itemComponentCoolant;
    }

    /// <summary>
    /// The parameter is already typed, so the cast check only catches a null target.
    /// </summary>
    public void CopyTo(ItemComponentCoolant target)
    {
        ItemComponentCoolant itemComponentCoolant = target as ItemComponentCoolant;
        if (itemComponentCoolant == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentCoolant");
            return;
        }
        itemComponentCoolant.Speed = this.Speed;
        itemComponentCoolant.Temperature = this.Temperature;
    }

    /// <summary>
    /// Both values return to 0.
    /// </summary>
    public override void Reset()
    {
        this.Speed = 0f;
        this.Temperature = 0f;
    }

    /// <summary>
    /// The frequent and full streams carry no bytes for this component.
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
