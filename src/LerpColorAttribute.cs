using System;

/// <summary>
/// Blends the colour in RGB space when sky settings are interpolated.
/// </summary>
public class LerpColorAttribute : Attribute
{
}
