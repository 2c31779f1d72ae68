/*
 * Marker attribute carrying one flag, DestroyGameObject, set where it is applied.
 */
using System;

[SDKScript(Full = true)]
public class StripComponentOnBuildAttribute : Attribute
{
	public bool DestroyGameObject;
}
