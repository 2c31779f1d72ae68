/*
 * Serializes a list of BlueprintIngredient as a one-byte count followed by GeneratorId and
 * StackSize as two UInt16 values per entry. The read side uses the same layout, so the two methods
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class FieldSerializerCodeGeneratorListBlueprintIngredient : FieldSerializerCodeGenerator<List<BlueprintIngredient>>
{
	public const string CountType = "Byte";

	public override void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false )
	{
		// The count is cast to byte, so a single byte prefix is all the read side expects before
		// the entries.
		generator.Append( "stream.Write{0}((byte){1}.Count);", CountType, field.Name );
		generator.Append( "for(int i = 0; i < {0}.Count; i++)", field.Name );
		generator.Append( "{" );
		generator.Append( "\tstream.WriteUInt16({0}[i].GeneratorId);", field.Name );
		generator.Append( "\tstream.WriteUInt16({0}[i].StackSize);", field.Name );
		generator.Append( "}" );
	}

	public override void GenerateRead( FieldInfo field, AOTTemplate generator )
	{
		// The braces scope the count local, so more than one such list can be read in the same
		// generated method.
		generator.Append( "{" );
		generator.Append( "var count = stream.Read{0}();", CountType );
		// Clear runs before the loop, so the read replaces the list contents rather than
		// appending; the field must already hold a list instance.
		generator.Append( field.Name + ".Clear();" );
		generator.Append( "for(int i = 0; i < count; i++)" );
		generator.Append( "{" );
		generator.Append( "\t" + field.Name + ".Add(new BlueprintIngredient {GeneratorId = stream.ReadUInt16(), StackSize = stream.ReadUInt16()});" );
		generator.Append( "}" );
		generator.Append( "}" );
	}
}
