/*
 * A component with no data: Clone returns an empty instance, CopyTo only checks its argument, and
 * Reset and every stream method do nothing.
 */
using ParadoxNotion.Design;

[Name("Properties/Customisable")]
public class ItemComponentCustomisable : ItemComponentBase
{
    public override ItemComponentBase Clone()
    {
        ItemComponentCustomisable itemComponentCustomisable = new ItemComponentCustomisable();
   
        return itemComponentCustomisable;
    }

    /// <summary>
    /// The parameter is already typed, so this check only catches a null target; nothing is copied.
    /// </summary>
    public void CopyTo(ItemComponentCustomisable target)
    {
        ItemComponentCustomisable itemComponentCustomisable = target as ItemComponentCustomisable;
        if (itemComponentCustomisable == null)
        {
            UnityEngine.Debug.LogError("Mismatching type in overriden copy method ItemComponentCustomisable");
            return;
        }
    }

    public override void Reset()
    {
    }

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
