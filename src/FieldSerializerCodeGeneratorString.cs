/*
 * Emits one generated line each to write and read a string field through the stream's String
 * methods.
 */
using System.Reflection;

public class FieldSerializerCodeGeneratorString : FieldSerializerCodeGenerator<string>
{
    public const string TypeName = "String";

    public override void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false)
    {
        // With cast true the output is, for a field named name, stream.WriteString((String)name);.
        generator.Append("stream.Write{0}({1}{2});", TypeName, cast ? $"({TypeName})" : string.Empty, field.Name);
    }

    public override void GenerateRead(FieldInfo field, AOTTemplate generator)
    {
        generator.Append("{0} = stream.Read{1}();", field.Name, TypeName);
    }
}
