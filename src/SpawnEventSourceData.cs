/*
 * Level, rarity and position of the source of a loot spawn, read by loot filter nodes.
 */
using UnityEngine;

[SDKScript(Full = true)]
public struct SpawnEventSourceData
{
	public ushort Level;
	public ERarity Rarity;
	public Vector3 Position;

	public SpawnEventSourceData( ushort level, ERarity rarity, Vector3 position)
	{
		Level = level;
		Rarity = rarity;
		Position = position;
	}

	public float GetRarityFloat()
	{
		// Divides the rarity's byte value by 4; a value of 2 gives 0.5.
		float rarityfloat = (((byte)Rarity) / 4f);
		return rarityfloat;
	}

	public static SpawnEventSourceData Default = new SpawnEventSourceData( 0, ERarity.Common, Vector3.zero );
}
