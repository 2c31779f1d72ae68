/// <summary>
/// Axis choice, X, Y or Z, for a turntable.
/// </summary>
public enum TurntableAxis
{
	X,
	Y,
	Z
}
