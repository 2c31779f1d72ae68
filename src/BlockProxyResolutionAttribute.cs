/*
 * Declares an empty marker attribute with no data or behavior.
 */
using System;

public class BlockProxyResolutionAttribute : Attribute
{
}
