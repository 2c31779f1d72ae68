/*
 * Attribute holding a single DeleteGameObject flag, with no logic of its own.
 */
using System;

[SDKScript]
public class StripComponentOnClientAttribute : Attribute
{
	public Boolean DeleteGameObject;
}
