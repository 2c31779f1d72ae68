/// <summary>
/// Callback returning a string.
/// </summary>
public delegate string StringAction();
