using System;

/// <summary>
/// Marks a type or member for the modding SDK export and says how it is exported.
/// </summary>
public class SDKScriptAttribute : Attribute
{
	/// <summary>Export every member, not only the type.</summary>
	public bool Full { get; set; }

	/// <summary>The base type to export in place of the real one (spelled as the callers spell it).</summary>
	public string InheritOveride { get; set; }

	/// <summary>Export the type without its methods.</summary>
	public bool NoMethods { get; set; }

	/// <summary>Leave this out of the export.</summary>
	public bool Exclude { get; set; }

	/// <summary>Merge inherited members into the type instead of exporting the base types.</summary>
	public bool Flatten { get; set; }

	/// <summary>How many base levels are merged when flattening.</summary>
	public int InheritDepth { get; set; }

	/// <summary>Export the ToString override as well.</summary>
	public bool CopyToString { get; set; }

	/// <summary>Export the type as serializable even when it isn't marked so.</summary>
	public bool ForceSerializable { get; set; }

	/// <summary>Export every serialized field with the full serializer.</summary>
	public bool FullSerializer { get; set; }

	/// <summary>Export only the constants.</summary>
	public bool ConstantsOnly { get; set; }

	/// <summary>Name of an editor action offered for the type.</summary>
	public string QuickAction { get; set; }

	public SDKScriptAttribute()
	{
	}

	public SDKScriptAttribute(bool full)
	{
		Full = full;
	}
}
