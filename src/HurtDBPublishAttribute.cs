/*
 * Empty marker attribute with no fields or behavior.
 */
using System;

public class HurtDBPublishAttribute : Attribute
{
}
