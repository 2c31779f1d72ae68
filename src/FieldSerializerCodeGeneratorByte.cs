/*
 * Emits a stream.WriteByte call and a matching ReadByte assignment for a field; with cast set, the
 * write becomes e.g. stream.WriteByte((Byte)health).
 */
using System;
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorByte : FieldSerializerCodeGenerator<Byte>
{
	public const string TypeName = "Byte";

	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		generator.Append( "stream.Write{0}({1}{2});", TypeName, (cast) ? "(Byte)" : string.Empty, field.Name );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		generator.Append( "{0} = stream.Read{1}();", field.Name, TypeName );
	}
}
