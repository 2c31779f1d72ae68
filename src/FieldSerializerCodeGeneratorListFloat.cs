/*
 * Emits C# source that writes a List<float> field as an Int32 count followed by one Single per
 * element, and reads it back in that same order.
 */
using System.Collections.Generic;
using System.Reflection;

public class FieldSerializerCodeGeneratorListFloat : FieldSerializerCodeGenerator<List<float>>
{
    public const string CollectionType = "Single";
    public const string CountType = "Int32";

    public override void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false)
    {
        // Count first tells the reader how many items follow: 3 floats become one Int32 then 3
        // Singles.
        generator.Append("stream.Write{0}({1}.Count);", CountType, field.Name);
        generator.Append("for(int i = 0; i < {0}.Count; i++)", field.Name);
        generator.Append("{");
        generator.Append("\tstream.Write{0}({1}[i]);", CollectionType, field.Name);
        generator.Append("}");
    }

    public override void GenerateRead(FieldInfo field, AOTTemplate generator)
    {
        // The block keeps the count local to this field so several list fields can be read in one method.
        generator.Append("{");
        generator.Append("var count = stream.Read{0}();", CountType);
        // Clearing first makes the read replace the list's contents instead of appending to them.
        generator.Append(field.Name + ".Clear();");
        generator.Append("for(int i = 0; i < count; i++)");
        generator.Append("{");
        generator.Append("\t{0}.Add(stream.Read{1}());", field.Name, CollectionType);
        generator.Append("}");
        generator.Append("}");
    }
}
