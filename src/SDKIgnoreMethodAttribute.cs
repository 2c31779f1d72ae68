using System;

/// <summary>
/// When added, methods will not be parsed, or included in generation
/// </summary>
[AttributeUsage(AttributeTargets.Method )]
[SDKScript]
public class SDKIgnoreMethodAttribute : Attribute
{	
}
