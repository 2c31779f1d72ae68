/*
 * A clone attribute that also holds a Type, set by the one-argument constructor.
 */
using System;

public class AOTRequireComponentAttribute : AOTCloneAttribute
{
	public Type Type;

	public AOTRequireComponentAttribute()
	{
	}

	public AOTRequireComponentAttribute(Type type)
	{
		Type = type;
	}
}
