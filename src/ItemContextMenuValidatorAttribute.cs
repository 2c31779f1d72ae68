/*
 * Attribute type that likewise holds only a public NameKey string.
 */
using System;

public class ItemContextMenuValidatorAttribute : Attribute
{
    public string NameKey;
}
