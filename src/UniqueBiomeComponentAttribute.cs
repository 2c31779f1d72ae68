/*
 * Marks component types that HurtBiome allows only once per biome.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class UniqueBiomeComponentAttribute : Attribute
{
}
