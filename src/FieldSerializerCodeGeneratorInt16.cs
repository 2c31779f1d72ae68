/*
 * Emits stream.WriteInt16 and ReadInt16 lines for a field; with cast set, the write is e.g.
 * stream.WriteInt16((Int16)level).
 */
using System;
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorInt16 : FieldSerializerCodeGenerator<Int16>
{
	public const string TypeName = "Int16";

	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		generator.Append( "stream.Write{0}({1}{2});", TypeName, (cast) ? "(Int16)" : string.Empty, field.Name );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		generator.Append( "{0} = stream.Read{1}();", field.Name, TypeName );
	}
}
