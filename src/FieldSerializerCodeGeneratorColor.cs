/*
 * Stores a Color as four bytes by converting it to Color32, which limits each channel to 256
 * steps. The read rebuilds a Color32 in the same r, g, b, a order and assigns it back to the
 * field.
 */
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorColor : FieldSerializerCodeGenerator<Color>
{
	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		// The braces scope col32, so several Color fields can be handled in one generated method
		// without a name clash.
		generator.Append( "{" );
		generator.Append( "var col32 = (UnityEngine.Color32){0};", field.Name );
		generator.Append( "stream.WriteByte(col32.r);" );
		generator.Append( "stream.WriteByte(col32.g);" );
		generator.Append( "stream.WriteByte(col32.b);" );
		generator.Append( "stream.WriteByte(col32.a);" );
		generator.Append( "}" );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		generator.Append( "{" );
		generator.Append( "UnityEngine.Color32 col32;" );
		generator.Append( "col32.r = stream.ReadByte();" );
		generator.Append( "col32.g = stream.ReadByte();" );
		generator.Append( "col32.b = stream.ReadByte();" );
		generator.Append( "col32.a = stream.ReadByte();" );
		generator.Append( "{0} = col32;", field.Name );
		generator.Append( "}" );
	}
}
