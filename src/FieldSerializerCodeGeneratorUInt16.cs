/*
 * Emits one generated line each to write and read a ushort field through the stream's UInt16
 * methods.
 */
using System.Reflection;

public class FieldSerializerCodeGeneratorUInt16 : FieldSerializerCodeGenerator<ushort>
{
    public const string TypeName = "UInt16";

    public override void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false)
    {
        // With cast true the output is, for a field named count,
        // stream.WriteUInt16((UInt16)count);.
        generator.Append("stream.Write{0}({1}{2});", TypeName, cast ? $"({TypeName})" : string.Empty, field.Name);
    }

    public override void GenerateRead(FieldInfo field, AOTTemplate generator)
    {
        generator.Append("{0} = stream.Read{1}();", field.Name, TypeName);
    }
}
