/// <summary>
/// Serializable settings with a radius defaulting to 1 and a detail value defaulting to 5.
/// </summary>
[System.Serializable]
[SDKScript]
public class RadiusModifierParameters
{
	public float Radius = 1f;

	public float Detail = 5f;
}
