/// <summary>
/// Three ambient blend modes, Normalize, Overlay and Greedy, valued 0 to 2.
/// </summary>
public enum EAmbientBlendType
{
	Normalize,
	Overlay,
	Greedy
}
