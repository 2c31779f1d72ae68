/*
 * Always writes an enum field as one byte, whatever cast says, so only values 0 to 255 round-trip
 * unchanged; the read casts back using the full type name, with '+' turned into '.' so that nested
 * enums compile.
 */
using System;
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorEnum : FieldSerializerCodeGenerator<Enum>
{
	public const string TypeName = "Byte";

	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		generator.Append( "stream.Write{0}({1}{2});", TypeName, "(Byte)", field.Name );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		generator.Append( "{0} = ({2})stream.Read{1}();", field.Name, TypeName, field.FieldType.FullName.Replace( '+', '.' ) );
	}
}
