/// <summary>
/// Named keys for DebugHelper.Dump lines; other lines use plain integer keys.
/// </summary>
public enum DebugGroup
{
	Equipment = 1
}
