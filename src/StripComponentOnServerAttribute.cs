/*
 * Attribute holding a single DeleteGameObject flag, with no logic of its own.
 */
using System;

[SDKScript]
public class StripComponentOnServerAttribute : Attribute
{
	public Boolean DeleteGameObject;
}
