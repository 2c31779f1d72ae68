/// <summary>
/// Serializable holder of six tuning values, each with its default; it has no logic of its own.
/// </summary>
[System.Serializable]
[SDKScript]
public class SimpleSmoothModifierParameters
{
	public int Subdivisions = 2;

	public float TangentLength = 0.4f;

	public int Iterations = 2;

	public float Strength = 0.5f;

	public float MaxSegmentLength = 2f;

	public bool UniformLength = true;
}
