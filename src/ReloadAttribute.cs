using System;

/// <summary>
/// Changing the value needs the sky resources to be rebuilt.
/// </summary>
public class ReloadAttribute : Attribute
{
}
