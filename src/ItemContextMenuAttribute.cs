/*
 * Attribute type whose only data is a public NameKey string.
 */
using System;

public class ItemContextMenuAttribute : Attribute
{
    public string NameKey;
}
