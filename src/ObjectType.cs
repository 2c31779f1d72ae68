/// <summary>
/// What kind of object a documented member refers to (see ScriptDocAttribute).
/// </summary>
public enum ObjectType
{
	Default,
	Prefab
}
