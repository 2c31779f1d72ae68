/// <summary>
/// Character mesh body parts: None at 0, then nine regions from Head through Beard.
/// </summary>
[SDKEnum]
public enum ECharacterMeshBodyPart
{
	None,
	Head,
	Torso,
	Hands,
	HalfLegs,
	LongLegs,
	HighFeet,
	LowFeet,
	Face,
	Beard
}
