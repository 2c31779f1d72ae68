/// <summary>
/// Whether a skybox modifier adds or multiplies.
/// </summary>
[SDKEnum]
public enum SkyboxModifierType
{
	Add,
	Multiply
}
