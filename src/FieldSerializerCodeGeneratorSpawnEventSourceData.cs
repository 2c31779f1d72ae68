/*
 * Emits code that writes a SpawnEventSourceData field as a UInt16 level then one rarity byte, and
 * reads the two back in the same order.
 */
using System.Reflection;

public class FieldSerializerCodeGeneratorSpawnEventSourceData : FieldSerializerCodeGenerator<SpawnEventSourceData>
{
    public override void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false)
    {
        generator.Append("stream.WriteUInt16({0}.Level);", field.Name);
        // Rarity is narrowed to a byte, so only values in 0 to 255 round-trip.
        generator.Append("stream.WriteByte((byte){0}.Rarity);", field.Name);
    }

    public override void GenerateRead(FieldInfo field, AOTTemplate generator)
    {
        generator.Append(field.Name + ".Level = stream.ReadUInt16();");
        generator.Append(field.Name + ".Rarity = (ERarity)stream.ReadByte();");
    }
}
