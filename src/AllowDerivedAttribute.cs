using System;

/// <summary>
/// Lets the inspector pick an instance of any type derived from the field's type.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class AllowDerivedAttribute : Attribute
{
}
