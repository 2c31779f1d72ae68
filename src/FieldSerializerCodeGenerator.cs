/*
 * Base class for per-type emitters: GetHandledType reports T, and subclasses append generated
 * write and read statements to an AOTTemplate.
 */
using System;
using System.Reflection;
using UnityEngine;

public abstract class FieldSerializerCodeGenerator<T> : IFieldSerializerCodeGenerator
{
	public Type GetHandledType()
	{
		return typeof( T );
	}

	public abstract void GenerateWrite( FieldInfo field, AOTTemplate generator, bool cast = false );
	public abstract void GenerateRead( FieldInfo field, AOTTemplate generator );
}
