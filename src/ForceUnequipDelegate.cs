/// <summary>
/// Parameterless callback with no return value, named for forcing an unequip.
/// </summary>
public delegate void ForceUnequipDelegate();
