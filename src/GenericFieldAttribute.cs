using System;

/// <summary>
/// Draws the type with the generic field drawer in the inspector.
/// </summary>
public class GenericFieldAttribute : Attribute
{
}
