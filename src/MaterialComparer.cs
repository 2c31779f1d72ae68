/*
 * Equality comparer for EMaterialType whose Equals compares the two values with ==.
 */
using System.Collections.Generic;

[SDKScript(Full=true)]
public class MaterialComparer : IEqualityComparer<EMaterialType>
{
	public bool Equals(EMaterialType x, EMaterialType y)
	{
		return x == y;
	}

	public int GetHashCode(EMaterialType obj)
	{
		return base.GetHashCode();
	}
}
