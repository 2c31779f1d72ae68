using System;

/// <summary>
/// Scripting documentation for a type or member: a description, or a marker that hides it.
/// </summary>
public class ScriptDocAttribute : Attribute
{
	public enum Type
	{
		DEFAULT,
		HIDE_IN_DOCS
	}

	public string Description { get; private set; }

	public ObjectType ObjectType { get; private set; }

	public Type DocType { get; private set; }

	public ScriptDocAttribute(string description)
	{
		Description = description;
	}

	public ScriptDocAttribute(string description, ObjectType objectType)
	{
		Description = description;
		ObjectType = objectType;
	}

	public ScriptDocAttribute(Type docType)
	{
		DocType = docType;
	}
}
