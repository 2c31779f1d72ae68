/*
 * Attribute base class whose only member is a Remove flag, false by default.
 */
using System;

public class AOTBaseAttribute : Attribute
{
	public bool Remove = false;
}
