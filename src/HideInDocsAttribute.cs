using System;

/// <summary>
/// Leaves the member out of the scripting documentation.
/// </summary>
public class HideInDocsAttribute : Attribute
{
}
