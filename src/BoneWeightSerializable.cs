using System;

/// <summary>
/// Serializable copy of a BoneWeight: up to four bone indices and their weights.
/// </summary>
[Serializable]
public class BoneWeightSerializable
{
	public int BoneIndex0;
	public int BoneIndex1;
	public int BoneIndex2;
	public int BoneIndex3;

	public float BoneWeight0;
	public float BoneWeight1;
	public float BoneWeight2;
	public float BoneWeight3;
}
