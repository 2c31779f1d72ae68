/*
 * Generates write and read code for a reflected field of its handled Type into an AOTTemplate.
 */
using System;
using System.Reflection;

public interface IFieldSerializerCodeGenerator
{
	void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false);

	void GenerateRead(FieldInfo field, AOTTemplate generator);

	Type GetHandledType();
}
