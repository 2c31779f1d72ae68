/// <summary>
/// Fifteen default mesh types, from FingerEnds at 0 through AlwaysShow at 14.
/// </summary>
public enum EDefaultMeshTypes
{
	FingerEnds,
	Hand,
	LowerArms,
	UpperArms,
	Torso,
	Crotch,
	LegAboveKnee,
	LegBelowKnee,
	Feet,
	Neck,
	Head,
	Hair,
	Beard,
	Eyes,
	AlwaysShow
}
