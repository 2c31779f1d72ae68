/// <summary>
/// Per-item generation parameters, pooled through ClassInstancePool and serialized with the item's
/// baseline. The base block carries no data: derived blocks override every member for their fields.
/// </summary>
public abstract class ItemGeneratorConfigurationBlock
{
    protected ItemGeneratorConfigurationBlock()
    {
    }

    public virtual ItemGeneratorConfigurationBlock Clone()
    {
        return (ItemGeneratorConfigurationBlock)MemberwiseClone();
    }

    public virtual void CopyTo(ItemGeneratorConfigurationBlock target)
    {
        if (target == null || target.GetType() != GetType())
        {
            UnityEngine.Debug.LogError("Mismatching type in copy method " + GetType().Name);
        }
    }

    public virtual void WriteFull(uLink.BitStream stream)
    {
    }

    public virtual void ReadFull(uLink.BitStream stream)
    {
    }

    /// <summary>
    /// Hash of the generation parameters, used to tell apart items of the same generator.
    /// </summary>
    public virtual int GetCustomHash()
    {
        return GetType().FullName.GetHashCode();
    }
}
