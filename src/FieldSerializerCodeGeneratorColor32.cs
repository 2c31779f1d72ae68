/*
 * Writes the r, g, b and a bytes straight from the field and reads them back in the same order. No
 * local variable is declared, so no enclosing block is emitted.
 */
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorColor32 : FieldSerializerCodeGenerator<Color32>
{
	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		generator.Append( "stream.WriteByte({0}.r);", field.Name );
		generator.Append( "stream.WriteByte({0}.g);", field.Name );
		generator.Append( "stream.WriteByte({0}.b);", field.Name );
		generator.Append( "stream.WriteByte({0}.a);", field.Name );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		generator.Append( "{0}.r = stream.ReadByte();", field.Name );
		generator.Append( "{0}.g = stream.ReadByte();", field.Name );
		generator.Append( "{0}.b = stream.ReadByte();", field.Name );
		generator.Append( "{0}.a = stream.ReadByte();", field.Name );
	}
}
