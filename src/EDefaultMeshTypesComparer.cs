/*
 * Equality comparer for EDefaultMeshTypes: compares with == and hashes by the integer value.
 */
using System.Collections.Generic;

[SDKScript(Full=true)]
public class EDefaultMeshTypesComparer : IEqualityComparer<EDefaultMeshTypes>
{
	public bool Equals(EDefaultMeshTypes x, EDefaultMeshTypes y)
	{
		return x == y;
	}

	public int GetHashCode(EDefaultMeshTypes obj)
	{
		return (int)obj;
	}
}
