using System;

/// <summary>
/// Shows a 0-1 value as a percentage in the inspector.
/// </summary>
public class PercentAttribute : Attribute
{
}
