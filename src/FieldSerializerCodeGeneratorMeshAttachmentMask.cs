/*
 * Emits code that writes a MeshAttachmentMask field as a guid string from RuntimeHurtDB.Instance
 * and, on read, resolves that string back to an object through the same instance.
 */
using System.Reflection;

public class FieldSerializerCodeGeneratorMeshAttachmentMask : FieldSerializerCodeGenerator<MeshAttachmentMask>
{
    public override void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false)
    {
        // A null field is written as an empty string, which the generated reader turns back into
        // null.
        generator.Append("var {0}_guid = {0} != null ? RuntimeHurtDB.Instance.GetGuid({0}) : \"\";", field.Name);
        generator.Append("stream.WriteString({0}_guid);", field.Name);
    }

    public override void GenerateRead(FieldInfo field, AOTTemplate generator)
    {
        generator.Append("var {0}_guid = stream.ReadString();", field.Name);
        generator.Append("{0} = string.IsNullOrEmpty({0}_guid) ? null : RuntimeHurtDB.Instance.GetObjectByGuid<MeshAttachmentMask>({0}_guid);", field.Name);
    }
}
