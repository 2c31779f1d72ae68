/// <summary>
/// Save hook that hands save and load streams to the sibling EntityStats's WriteSaveData and
/// ReadSaveDataServer.
/// </summary>
public class EntityStatsSerializer : HurtMonoBehavior, IComponentSerializable
{
    public void SerializeForSave(uLink.BitStream stream)
    {
        EntityStats stats = GetComponent<EntityStats>();
        stats.WriteSaveData(stream);

    }

    public void DeSerializeForSave(uLink.BitStream stream)
    {
        EntityStats stats = GetComponent<EntityStats>();
        stats.ReadSaveDataServer(stream);
    }
}
