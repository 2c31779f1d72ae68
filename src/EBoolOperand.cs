/// <summary>
/// Two boolean combining operators, AND valued 0 and OR valued 1.
/// </summary>
public enum EBoolOperand
{
	AND,
	OR
}
