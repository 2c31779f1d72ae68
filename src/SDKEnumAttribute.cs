/*
 * A marker attribute with no members, itself tagged with SDKScript.
 */
using System;

[SDKScript]
public class SDKEnumAttribute : Attribute
{
}
